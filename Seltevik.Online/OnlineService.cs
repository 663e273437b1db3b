/*
 * Runs a background loop that logs in and then sends queued machine, backup and time-series data
 * to two remote services. Callers add to the two queues under the shared lock _lo. The worker
 * thread started by Initialize wakes once a second and acts on currentState: Offline starts a
 * login, Connected sends from the queues, and Disconnected counts down before retrying. The
 * authentication handlers change the state and, on success, create both services with the new
 * token. Identify must run before optional data is sent, because each such message takes its
 * serial from the identified machine.
 */
using Seltevik.Core.Data;
using Seltevik.Online.SelteVik.API;
using Seltevik.Online.Models;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Seltevik.Online
{
    /// <summary>
    /// Connection settings; each is read from an environment variable when that variable is set,
    /// and otherwise falls back to a built-in default.
    /// </summary>
    internal class OnlineServiceConfig
    {
        public string AuthUrl1 { get; set; } = Environment.GetEnvironmentVariable("SELTEVIK_AUTH_URL") ?? "https://auth.example/";
        public string AuthUrl2 { get; set; } = "https://auth2.example/";

        public string DocUrl { get; set; } = Environment.GetEnvironmentVariable("SELTEVIK_DOC_URL") ?? "https://doc2.example/";

        public string AppUrl { get; set; } = Environment.GetEnvironmentVariable("SELTEVIK_APP_URL") ?? "https://machines.example/";

        public string UserName { get; set; } = Environment.GetEnvironmentVariable("SELTEVIK_USERNAME") ?? "<USERNAME>";
        public string Password { get; set; } = Environment.GetEnvironmentVariable("SELTEVIK_PASSWORD") ?? "<PASSWORD>";
        public string AppID { get; set; } = Environment.GetEnvironmentVariable("SELTEVIK_APP_ID") ?? "<APP_ID>";
    }

    public class OnlineService
    {
        AuthenticationService authenticationService;
        OnlineServiceConfig serviceConfig;
        DatabaseService databaseService;
        SeltevikApiService seltevikApiService;

        private object _lo = new object();
        private Queue<ModelBase> _requiredSendQueue;
        private Queue<ModelBase> _optionialSendQueue;

        public string SystemID { get; set; }

        private int max_queue_size = 100;
        private int reConnectCounter = 0;
        private bool isIdentified = false;

        ILogger _logger;
        private Thread _thread;
        private CancellationTokenSource cancelToken;

        OnlineServiceState currentState;

        private MachineModel localMachineModel;
        private MachineModel storedMachineModel;
        private Dictionary<string, string> lastObjectValue;

        /// <summary>
        /// Private, so Default holds the only instance. The authentication service is built from
        /// the configured credentials, and AppID is passed as the app name.
        /// </summary>
        private OnlineService()
        {
            _logger = Log.ForContext<OnlineService>();
            _logger.Information("OnlineService created ...");

            _requiredSendQueue = new Queue<ModelBase>();
            _optionialSendQueue = new Queue<ModelBase>();
            lastObjectValue = new Dictionary<string, string>();

            serviceConfig = new OnlineServiceConfig();

            authenticationService = new AuthenticationService(serviceConfig.AuthUrl1, serviceConfig.UserName, serviceConfig.Password, serviceConfig.AppID);
            authenticationService.AuthenticationSucceeded += AuthenticationService_AuthenticationSucceeded;
            authenticationService.AuthenticationFailed += AuthenticationService_AuthenticationFailed;

        }

        /// <summary>
        /// Runs on the worker thread inside Authenticate; the counter of 600 one-second loop passes
        /// gives about ten minutes before the state returns to Offline.
        /// </summary>
        private void AuthenticationService_AuthenticationFailed(object sender, EventArgs e)
        {
            _logger.Error("Authentication failed");
            currentState = OnlineServiceState.Disconnected;
            reConnectCounter = 10 * 60; // 10min
        }

        /// <summary>
        /// Each successful login replaces both services, so later requests use the new token and
        /// AppID; the Connected state lets the loop start sending.
        /// </summary>
        private void AuthenticationService_AuthenticationSucceeded(object sender, EventArgs e)
        {
            _logger.Information("Authentication succeeded");
            databaseService = new DatabaseService(serviceConfig.DocUrl, authenticationService.AppID, authenticationService.Token);
            databaseService.Succeeded += DatabaseService_Succeeded;
            currentState = OnlineServiceState.Connected;
            seltevikApiService = new SeltevikApiService(serviceConfig.AppUrl, authenticationService.AppID, authenticationService.Token);
        }

        /// <summary>
        /// This flag lets optional messages through in DoWork; nothing in this class ever sets it
        /// back to false.
        /// </summary>
        private void DatabaseService_Succeeded(object sender, EventArgs e)
        {
            isIdentified = true;
        }

        public static OnlineService Default { get; set; } = new OnlineService();

        /// <summary>
        /// Starts the worker thread with a fresh cancellation source and the Offline state, so the
        /// first pass begins a login.
        /// </summary>
        public void Initialize()
        {
            cancelToken = new CancellationTokenSource();
            currentState = OnlineServiceState.Offline;

            Thread thread = new Thread(
                new ThreadStart(() =>
                {
                    try
                    {
                        DoWork(cancelToken.Token);
                    }
                    catch (OperationCanceledException)
                    {

                    }
                }));
            thread.Start();

        }

        /// <summary>
        /// Stores the machine for later data messages and queues it as a required message; no size
        /// limit is applied here.
        /// </summary>
        public void Identify(MachineModel machineModel)
        {
            _logger.Information("Identify machine {0}", machineModel.Serial);
            localMachineModel = machineModel;
            lock (_lo)
            {
                _requiredSendQueue.Enqueue(machineModel);
            }
        }


        /// <summary>
        /// Only requests the stop. The loop notices it at the start of its next pass, within about
        /// a second, and then cancels the services' pending work.
        /// </summary>
        public void Shutdown()
        {
            if (cancelToken != null)
            {
                cancelToken.Cancel();
            }

        }

        //--------------------------------------------------
        // The work thread function
        //------------
        private void DoWork(CancellationToken cancelToken)
        {
            // True when the last message sent was a required one, which lets optional messages go
            // ahead of the required queue.
            bool isRequired = true;

            while (true)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    databaseService?.CancelRequest();
                    seltevikApiService?.CancelRequest();
                    authenticationService?.CancelAuthentication();
                    break;
                }

                switch (currentState)
                {
                    case OnlineServiceState.Offline:
                        currentState = OnlineServiceState.Connecting;
                        // Authenticate contains no await, so it finishes here on this thread, and
                        // its handlers have already set Connected or Disconnected by the time it
                        // returns.
                        authenticationService.Authenticate();
                        break;
                    case OnlineServiceState.Connecting:
                        break;
                    case OnlineServiceState.Connected:
                        // Example with both queues filled and the machine identified: the first
                        // pass skips this because isRequired starts true and sends an optional
                        // message, and after that each pass sends one required and one optional
                        // message. Before identification, only required messages go out.
                        if (_requiredSendQueue.Count > 0 && (!isRequired || _optionialSendQueue.Count == 0 || isIdentified == false))
                        {
                            PostRequiredMessage();
                            isRequired = true;
                        }

                        if (_optionialSendQueue.Count > 0 && isIdentified == true)
                        {
                            PostDataMessage();
                            isRequired = false;
                        }

                        break;
                    case OnlineServiceState.Disconnected:
                        // Counts down from the value set by the failure handler; starting at 600
                        // the counter reaches 0 after 600 passes, and pass 601 switches to
                        // Offline.
                        if (reConnectCounter <= 0)
                            currentState = OnlineServiceState.Offline;
                        reConnectCounter--;
                        break;
                }
                Thread.Sleep(1 * 1000);
            }
        }

        /// <summary>
        /// Drops the oldest entry once 100 are queued, so the optional queue never holds more than
        /// 100.
        /// </summary>
        public void SendData(ModelBase model)
        {
            lock (_lo)
            {
                if (_optionialSendQueue.Count >= max_queue_size)
                    _optionialSendQueue.Dequeue();
                _optionialSendQueue.Enqueue(model);

            }
        }

        public void SendTimeSeriesObject(string table, object o)
        {
            _logger.Information("SendTimeSeriesObject {0}", table);
            try
            {
                TimeSeriesModel model = new TimeSeriesModel(o);
                model.Table = table;
                SendData(model);
            }
            catch (Exception ex) 
            {
                _logger.Error(ex,"Exception in SendTimeSeriesObject");
            }

        }

        /// <summary>
        /// Keeps the last JSON for each table and sends only when the new serialization differs;
        /// for example, two calls with equal objects for one table send once. The lock is taken
        /// again inside SendData, which works because C# locks are reentrant on the same thread.
        /// </summary>
        public void SendTimeSeriesObjectIfChanged( string table, object o)
        {
            lock (_lo)
            {
                try
                { 
                string jsonValue = JsonConvert.SerializeObject(o);
                string lastObjectJson = "";

                if (lastObjectValue.ContainsKey(table))
                {
                    lastObjectJson = lastObjectValue[table];
                    lastObjectValue[table] = jsonValue;
                }
                else
                {
                    lastObjectValue.Add(table, jsonValue);
                }

                if (jsonValue != lastObjectJson)
                {
                    SendTimeSeriesObject(table, o);
                }
                }
                catch (System.Exception ex)
                {
                    _logger.Error(ex, "Exception in SendTimeSeriesObjectIfChanged");
                }
            }

        }

        /// <summary>
        /// Trims only when more than 100 are queued, so when filled only through this method the
        /// queue levels off at 101 entries.
        /// </summary>
        public void SendRequiredMessage(ModelBase model)
        {
            lock (_lo)
            {
                if (_requiredSendQueue.Count > max_queue_size)
                    _requiredSendQueue.Dequeue();
                _requiredSendQueue.Enqueue(model);
            }
        }

        /// <summary>
        /// Called by DoWork when the required queue is non-empty. The update calls are not awaited,
        /// so their requests finish after the lock is released, and failures show up only in those
        /// services' logs.
        /// </summary>
        private void PostRequiredMessage()
        {
            lock (_lo)
            {

                ModelBase data = _requiredSendQueue.Dequeue();
                if (data != null)
                {
                    if (data is MachineModel)
                    {
                        MachineModelAPI model = new MachineModelAPI(data as MachineModel);
                        model.SystemID = SystemID;
                        seltevikApiService?.UpdateMachineModel(model);
                    }
                    else
                    {
                        // Non-machine entries are forwarded only when their full runtime type name
                        // matches one of these two; any other type is dequeued and not sent.
                        if( data.GetType().ToString() == "Seltevik.PLC.DataService.PlcBackupData" ||
                            data.GetType().ToString() == "Seltevik.App.Core.HmiBackupData" )
                        {
                            databaseService?.UpdateBackupData(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stamps each optional entry with the identified machine's serial before posting;
        /// localMachineModel is set by Identify. The AddDocument task is not awaited.
        /// </summary>
        private void PostDataMessage()
        {
            lock (_lo)
            {
                ModelBase data = _optionialSendQueue.Dequeue();
                if (data != null)
                {
                    data.Serial = localMachineModel.Serial;
                    databaseService?.AddDocument(data);
                }

            }
        }

    }
}
