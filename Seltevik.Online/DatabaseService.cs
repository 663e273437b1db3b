/*
 * Reads and writes JSON documents through a document service, and every request carries the app
 * number as a query parameter and the token as a bearer header. UpdateMachineModel is an upsert:
 * it looks the machine up by Serial, then either posts a new document or copies the stored _id and
 * _rev and puts the update. UpdateBackupData fetches the newest stored document with the same
 * table and serial, and posts a new one only when the content differs, so unchanged backups are
 * not written again. Both raise Succeeded after finishing without an exception; the public methods
 * log exceptions and do not rethrow them.
 */
using Seltevik.Core.Data;
using Seltevik.Online.Models;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace Seltevik.Online
{
    internal class DatabaseService
    {
        public event EventHandler<EventArgs> Succeeded;

        private CancellationTokenSource cancellationTokenSource;

        private string docUrl;
        private int app;
        private string token;

        Serilog.ILogger logger;



        public DatabaseService(string url, int app, string token)
        {
            logger = Serilog.Log.ForContext<DatabaseService>();

            docUrl = url;
            this.app = app;
            this.token = token;

            cancellationTokenSource = new CancellationTokenSource();

        }

        public async Task UpdateMachineModel(MachineModel model)
        {
            try
            {
                var storedModel = await ReadMachineModel(model.Serial);
                if (storedModel == null)
                    await CreateDbEntry(model);
                else
                {
                    // The stored _id and _rev travel in the PUT body, so the update refers to the
                    // existing document.
                    model._id = storedModel._id;
                    model._rev = storedModel._rev;
                    await UpdateDbEntry(model);
                }
                // Raised only when no exception occurred; OnlineService uses it to mark the
                // machine as identified.
                Succeeded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            { 
                logger.Error(ex, "Exception in UpdateMachineModel");
            }

        }



        /// <summary>
        /// Returns the first document whose Table is MachineModel and whose Serial equals serial,
        /// or null when the reply is null or has no match. JsonConvert.ToString quotes and escapes
        /// serial, so a serial that contains a quote still yields valid JSON in the selector.
        /// </summary>
        private async Task<MachineModel> ReadMachineModel(string serial)
        {
            // Find Machines with Selector API
            // https://pouchdb.com/guides/mango-queries.html
            var query =
            "\r\n{\r\n   \"selector\": {\r\n      \"$and\": [\r\n         {\r\n            \"Table\": {\r\n               \"$eq\": \"MachineModel\"\r\n            }\r\n         },\r\n         {\r\n            \"Serial\": {\r\n               \"$eq\": " + JsonConvert.ToString(serial) + "\r\n            }\r\n         }\r\n      ]\r\n   }\r\n}\r\n";
            // The selector travels as a query parameter, and passing false lets Flurl URL-encode
            // it. Because of AllowAnyHttpStatus an error body is returned as text too; if it is
            // not a JSON array, the deserialize below throws to the caller's catch.
            var result = await docUrl.AppendPathSegments("doc", "MachineModel", "query")
                                     .SetQueryParam("app", app)
                                     .SetQueryParam("query", query, false)
                                     .WithHeader("Content-Type", "application/json")
                                     .AllowAnyHttpStatus()
                                     .WithOAuthBearerToken(token).GetStringAsync();
            if (result != null)
            {
                var machine = JsonConvert.DeserializeObject<MachineModel[]>(result);
                if (machine != null && machine.Length > 0)
                {
                    logger.Information("Machine information read successfully");
                    return machine[0];
                }

            }
            logger.Information("Machine not found");
            return null;
        }

        /// <summary>
        /// Example: if data and the newest stored backup differ only in Created, both copies match
        /// after the removals and nothing is posted; if any other field differs, data is posted as
        /// a new document, so the store keeps one entry per changed version.
        /// </summary>
        public async Task UpdateBackupData(Core.Data.ModelBase data)
        {
            try
            {
                // A found document comes back as a JObject, since object[] elements deserialize as
                // JObject. When none is found, an empty JObject is used, which differs from any
                // data that still has fields after the removals.
                var storedModel = await ReadBackupData(data.Serial, data.Table) as JObject;
                if (storedModel == null)
                {
                    storedModel = new JObject();
                }
                storedModel.Remove("Created");
                storedModel.Remove("_id");
                storedModel.Remove("_rev");

                // FromObject builds a separate JSON tree, so these removals change only the
                // comparison copy, and CreateDbEntry still serializes data with all its fields.
                JObject json = JObject.FromObject(data);
                json.Remove("Created");
                json.Remove("_id");
                json.Remove("_rev");

                if (!JToken.DeepEquals(json, storedModel))
                {
                    await CreateDbEntry(data);
                }
                Succeeded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in UpdateBackupData");
            }

        }

        /// <summary>
        /// Uses the same query as ReadMachineModel but for any table. Sorting by Created descending
        /// with limit 1 returns only the newest document. The path still names MachineModel; the
        /// table is chosen inside the selector.
        /// </summary>
        private async Task<Object> ReadBackupData(string serial, string table)
        {
            // Find Machines with Selector API
            // https://pouchdb.com/guides/mango-queries.html
            var query =
            "\r\n{\r\n   \"selector\": {\r\n      \"$and\": [\r\n         {\r\n            \"Table\": {\r\n               \"$eq\": " + JsonConvert.ToString(table) + "\r\n            }\r\n         },\r\n         {\r\n            \"Serial\": {\r\n               \"$eq\": " + JsonConvert.ToString(serial) + "\r\n            }\r\n         }\r\n      ]\r\n   },\r\n   \"sort\": [\r\n      {\r\n         \"Created\": \"desc\"\r\n      }\r\n   ],\r\n   \"limit\": 1\r\n}\r\n";
            var result = await docUrl.AppendPathSegments("doc", "MachineModel", "query")
                                    .SetQueryParam("app", app)
                                    .SetQueryParam("query", query, false)
                                    .WithHeader("Content-Type", "application/json")
                                    .AllowAnyHttpStatus()
                                    .WithOAuthBearerToken(token).GetStringAsync();
            if (result != null)
            {
                var machine = JsonConvert.DeserializeObject<object[]>(result);
                if (machine != null && machine.Length > 0)
                {
                    logger.Information("Backup information read successfully");
                    return machine[0];
                }

            }
            logger.Information("Backup not found");
            return null;
        }

        /// <summary>
        /// Posts model as a new document under doc/{Table}. Nothing from the reply is copied back,
        /// so model keeps the _id and _rev it had.
        /// </summary>
        private async Task CreateDbEntry(Core.Data.ModelBase model)
        {
            // Add Documentation
            // https://docs.couchdb.org/en/stable/api/document/common.html#put--db-docid

            string json = JsonConvert.SerializeObject(model);

            var result = await docUrl.AppendPathSegments("doc", model.Table)
                                      .SetQueryParam("app", app)
                                      .WithHeader("Content-Type", "application/json")
                                      .AllowAnyHttpStatus()
                                      .WithOAuthBearerToken(token)
                                      .PostStringAsync(json)
                                      .ReceiveJson<AddDocResponse>();

        }

        /// <summary>
        /// Puts model with its stored _id and _rev, then copies the returned _rev onto it so that a
        /// later update of the same object sends the current revision.
        /// </summary>
        private async Task UpdateDbEntry(Core.Data.ModelBase model)
        {
            // Add Documentation
            // https://docs.couchdb.org/en/stable/api/document/common.html#put--db-docid
            string json = JsonConvert.SerializeObject(model);

            var result = await docUrl.AppendPathSegments("doc", model.Table)
                                      .SetQueryParam("app", app)
                                      .WithHeader("Content-Type", "application/json")
                                      .AllowAnyHttpStatus()
                                      .WithOAuthBearerToken(token)
                                      .PutStringAsync(json)
                                      .ReceiveJson<ModelBase>();
            if (result != null)
            {
                model._rev = result._rev;
            }
        }

        /// <summary>
        /// Posts model as a new document without looking for existing ones; unlike the update
        /// methods it never raises Succeeded, and failures are only logged.
        /// </summary>
        public async Task AddDocument(ModelBase model)
        {
            try
            {
                string json = JsonConvert.SerializeObject(model);

                var result = await docUrl.AppendPathSegments("doc", model.Table)
                                      .SetQueryParam("app", app)
                                      .WithHeader("Content-Type", "application/json")
                                      .AllowAnyHttpStatus()
                                      .WithOAuthBearerToken(token)
                                      .PostStringAsync(json)
                                      .ReceiveJson<AddDocResponse>();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in AddDocument");
            }

        }
        public void CancelRequest()
        {
            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();
        }
    }
}
