/*
 * Logs in against an HTTP authentication endpoint and keeps the returned bearer token, its expiry
 * and the app ID. Authenticate posts the credentials given to the constructor as JSON to
 * Users/authenticate and blocks until the reply arrives. On success it copies the first returned
 * token and raises AuthenticationSucceeded; a missing token, an error or a cancellation raises
 * AuthenticationFailed instead. Authenticate contains no await, so it runs to the end on the
 * caller's thread and its events fire before it returns. CancelAuthentication ends the wait
 * started by the latest Authenticate call.
 */
using Seltevik.Online.Models;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Seltevik.Online
{
    internal class AuthenticationService
    {
        public event EventHandler<EventArgs> AuthenticationFailed;
        public event EventHandler<EventArgs> AuthenticationSucceeded;

        /// <summary>
        /// Token, ExpiresIn and AppID are set together, and only by a successful Authenticate.
        /// </summary>
        public string Token { get; private set; }
        public DateTime ExpiresIn { get; private set; }
        public string Database { get; private set; }

        public int AppID { get; private set; }

        public bool IsAuthenticated
        {
            get
            {
                // ExpiresIn is compared with local time, so the server's value is read as local
                // time; a null or empty token counts as not authenticated.
                if (Token != null && Token.Length > 0 && (DateTime.Now < ExpiresIn))
                {
                    return true;
                }
                return false;
            }
        }

        private CancellationTokenSource cancellationTokenSource;

        public string AuthUrl { get; set; } = "";
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public string App { get; set; } = "";

        internal AuthenticationService(string url, string user, string pwd, string app)
        {
            AuthUrl = url;
            UserName = user;
            Password = pwd;
            App = app;

        }

        internal async void Authenticate()
        {
            try
            {
                var am = new AuthenticateModel();
                am.App = App;
                am.Username = UserName;
                am.Password = Password;

                string json = JsonConvert.SerializeObject(am);

                // A new source is made on each call, and CancelAuthentication cancels this one; a
                // cancelled wait throws, which lands in the catch below.
                cancellationTokenSource = new CancellationTokenSource();

                // AllowAnyHttpStatus keeps error statuses from throwing as HTTP errors, so the
                // body is still read as a User and a reply without tokens is reported as a
                // failure; a body that is not JSON makes the wait below throw instead.
                var result = AuthUrl.AppendPathSegments("Users", "authenticate")
                    .WithHeader("Content-Type", "application/json")
                    .AllowAnyHttpStatus().PostStringAsync(json)
                    .ReceiveJson<User>();

                // The token only cancels this wait, not the request itself.
                result.Wait(cancellationTokenSource.Token);

                if (result.IsCompleted)
                {

                    if (result.Result != null && result.Result.Token != null && result.Result.Token.Count > 0)
                    {
                        // Only the first AppToken is used; its ID becomes AppID, which
                        // OnlineService passes to the data services.
                        Token = result.Result.Token[0].Token;
                        ExpiresIn = result.Result.ExpiresIn;
                        AppID = result.Result.Token[0].ID;

                        AuthenticationSucceeded?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        AuthenticationFailed?.Invoke(this, EventArgs.Empty);
                    }

                }
                else
                {
                    AuthenticationFailed?.Invoke(this, EventArgs.Empty); ;
                }

            }
            catch (Exception)
            {
                AuthenticationFailed?.Invoke(this, EventArgs.Empty); ;
            }
        }


        /// <summary>
        /// Reads the dbName member from the JSON that users/app returns for the given app and
        /// token.
        /// </summary>
        private async Task<string> GetDbName(int appId, string token)
        {

            string responseBody = await AuthUrl.AppendPathSegments("users", "app")
                .WithOAuthBearerToken(token)
                .SetQueryParam("app", appId)
                .GetStringAsync();

            dynamic json = JsonConvert.DeserializeObject(responseBody);

            return json.dbName;
        }

        internal void CancelAuthentication()
        {
            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();
        }
    }
}
