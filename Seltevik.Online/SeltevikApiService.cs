/*
 * Keeps a machine record on a REST API under MachineData in step with the local machine model.
 * UpdateMachineModel looks the record up by serial, posts a new one when the lookup returns null,
 * and otherwise copies the stored ID and puts the update. Every request carries the app number as
 * a query parameter and the token as a bearer header, and all requests share one cancellation
 * source. The lookup rethrows every error except a 404, and UpdateMachineModel catches and logs
 * it; the post and the put log their errors and return null.
 */
using Seltevik.Online.SelteVik.API;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;



namespace Seltevik.Online
{
    internal class SeltevikApiService
    {
        private CancellationTokenSource cancellationTokenSource;
        private string api_url;
        private int app;
        private string token;

        ILogger logger;

        public SeltevikApiService(string url, int app, string token)
        {
            logger = Log.ForContext<SeltevikApiService>();

            this.api_url = url;
            this.app = app;
            this.token = token;

            cancellationTokenSource = new CancellationTokenSource();

        }

        /// <summary>
        /// Replacing the source after cancelling lets requests started later run normally; requests
        /// already running keep the old, cancelled token.
        /// </summary>
        public void CancelRequest()
        {
            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
        }

        public async Task UpdateMachineModel(MachineModelAPI model)
        {
            try
            {

                // A failed lookup other than a 404 throws here, so neither POST nor PUT runs and
                // the error is logged below.
                var storedModel = await GetMachineModel(model.Serial);
                if (storedModel == null)
                    await PostMachineModel(model);
                else
                {
                    // PutMachineModel sends to MachineData with no key in the path; this copied ID
                    // travels in the body.
                    model.ID = storedModel.ID;
                    await PutMachineModel(model);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in UpdateMachineModel");
            }
        }

        private async Task<MachineModelAPI> PostMachineModel(MachineModelAPI model)
        {
            var url = api_url
                .AppendPathSegments("MachineData")
                .SetQueryParam("app", app);

            try
            {
                string json = JsonConvert.SerializeObject(model);

                var modelWithId = await url
                            .WithHeader("Content-Type", "application/json")
                            .WithOAuthBearerToken(token)
                            .PostStringAsync(json, cancellationTokenSource.Token)
                            .ReceiveJson<MachineModelAPI>();


                return modelWithId;
            }
            catch (FlurlHttpException ex)
            {
                // Status is null when no response arrived, and the body is read only when a call
                // exists to read it from.
                var status = ex.Call?.Response?.StatusCode;
                var body = ex.Call is null ? null : await ex.GetResponseStringAsync();
                logger.Error($"POST {url} failed. Status: {status}. Error: {ex.Message}. Body: {body}");
                return null;
            }
        }

        public async Task<MachineModelAPI> GetMachineModel(string serial)
        {

            // A blank serial counts as not found, which makes UpdateMachineModel post a new
            // record.
            if (string.IsNullOrWhiteSpace(serial))
                return null;

            // The serial is lowercased for the path; for example, AB12 becomes MachineData/ab12.
            var url = api_url
              .AppendPathSegments("MachineData", serial.ToLowerInvariant())
              .SetQueryParam("app", app);

            try
            {
                var model = await url
                                   .WithOAuthBearerToken(token)
                                   .GetJsonAsync<MachineModelAPI>(cancellationTokenSource.Token);

                return model;
            }
            catch (OperationCanceledException)
            {
                // canceled doesn't mean broken
                throw;
            }
            catch (FlurlHttpException ex)
            {
                var status = ex.Call?.Response?.StatusCode;
                var body = ex.Call is null ? null : await ex.GetResponseStringAsync();
                logger.Error($"GET {url} failed. Status: {status}. Error: {ex.Message}. Body: {body}");
                // Only a 404 means no record, and it returns null so the caller posts; other
                // statuses, and a missing status, are rethrown.
                if ((int?)status != 404)
                    throw;
                return null;
            }

        }


        private async Task<MachineModelAPI> PutMachineModel(MachineModelAPI model)
        {
            string json = JsonConvert.SerializeObject(model);

            var url = api_url
                 .AppendPathSegments("MachineData")
                 .SetQueryParam("app", app);

            try
            {
                var modelWithId = await url
                    .WithHeader("Content-Type", "application/json")
                                .WithOAuthBearerToken(token)
                                .PutStringAsync(json, cancellationTokenSource.Token)
                                .ReceiveJson<MachineModelAPI>();

                return modelWithId;
            }
            catch (FlurlHttpException ex)
            {
                var status = ex.Call?.Response?.StatusCode;
                var body = ex.Call is null ? null : await ex.GetResponseStringAsync();
                logger.Error($"PUT {url} failed. Status: {status}. Error: {ex.Message}. Body: {body}");
                return null;
            }
        }

    }
}
