/*
 * Reports game events to the GameAnalytics REST API over BestHTTP. Init stores the user and a new
 * session id, then posts initAnnotations to the init URL. OnInitRequestFinished either marks the
 * client as initialised and records a clock offset from the server timestamp, or resends init
 * while retries remain. SendBatchEvents turns a queue of GameEvent into "design" records and posts
 * them as one JSON array. Each record is a copy of sharedAnnotations plus the session fields from
 * AddClientData. Every request goes through CreateRequest, which signs the body and puts the
 * signature in the Authorization header.
 */
namespace GameClient.Analytics
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using BestHTTP;
    using Common.Debug;
    using DeltaDNA.MiniJSON;

    internal class GameAnalytics : IClientAnalyticsImpl
    {
        #region REST API

        private string apiBaseURL = "http://api.gameanalytics.com/v2/";
        private string apiInitPostfix = "/init";
        private string apiEventPostfix = "/events";
        private string apiGameKey = "YOUR_GAME_KEY";
        private string apiSecretKey = "YOUR_SECRET_KEY";

        /// <summary>
        /// Init endpoint: the base URL, then the game key as a path segment, then "/init";
        /// apiEventURL has the same shape ending in "/events".
        /// </summary>
        private string apiInitURL
        {
            get
            {
                return this.apiBaseURL + this.apiGameKey + this.apiInitPostfix;
            }
        }

        private string apiEventURL
        {
            get
            {
                return this.apiBaseURL + this.apiGameKey + this.apiEventPostfix;
            }
        }

        /// <summary>
        /// JSON body of every init request, sent unchanged on the first try and on each retry.
        /// </summary>
        private Dictionary<string, string> initAnnotations = new Dictionary<string, string>
        {
            { "sdk_version", "rest api v2" },
            { "os_version", "webplayer 5.3.4" },
            { "platform", "webplayer" }
        };

        /// <summary>
        /// Template for every event record. Per-record fields are only ever written into copies of
        /// it, so this dictionary itself never changes.
        /// </summary>
        private Dictionary<string, object> sharedAnnotations = new Dictionary<string, object>
        {
            { "device", "Unity Webplayer" },
            { "v", 2 },
            { "sdk_version", "rest api v2" },
            { "os_version", "webplayer 5.3.4" },
            { "engine_version", "unity 5.3.4" },
            { "manufacturer", "Unity" },
            { "platform", "webplayer" },
            { "build", "alpha 0.0.1" }
        };

        #endregion

        public GameAnalytics(ILogger log)
        {
            Log = log;
        }

        public void SendBatchEvents(Queue<GameEvent> events)
        {
            // Events are dropped only when init has not succeeded and no init retries remain;
            // while retries are left, the batch is posted even before init succeeds.
            if (!this.inited && this.retryCount <= 0)
            {
                return;
            }

            // The whole queue goes out as one JSON array in a single request; the queue is only
            // enumerated, not emptied.
            var jsonList = new List<Dictionary<string, object>>();
            foreach (GameEvent ev in events)
            {
                var clientAnnotations = new Dictionary<string, object>(sharedAnnotations);
                AddClientData(clientAnnotations);

                clientAnnotations["category"] = "design";
                // An event with parameters yields one record per parameter. For an event "level"
                // with a parameter "stage" = 3, event_id is "level:stage : 3". Each record gets
                // its own copy, so the event_id values don't overwrite each other.
                if (ev.Params.Count > 0)
                {
                    foreach (var eventParam in ev.Params)
                    {
                        var paramAnnotations = new Dictionary<string, object>(clientAnnotations);
                        paramAnnotations["event_id"] = ev.Name + ":" + eventParam.Key + " : " + eventParam.Value;
                        jsonList.Add(paramAnnotations);
                    }
                }
                else
                {
                    clientAnnotations["event_id"] = ev.Name;
                    jsonList.Add(clientAnnotations);
                }
            }

            var req = this.CreateRequest(
                this.apiEventURL,
                Json.Serialize(jsonList),
                this.OnRequestFinished);

            req.Send();
        }

        public ILogger Log { get; protected set; }

        private bool inited = false;
        private int retryCount = 10;
        private int tsOffset = 0;

        private string userId;
        private string sessionUUID;
        private int sessionNum;

        /// <summary>
        /// Each call resets the session number to 1 and posts a fresh init request, whose result
        /// arrives in OnInitRequestFinished.
        /// </summary>
        public void Init(string userId)
        {
            this.userId = userId;
            this.sessionUUID = Guid.NewGuid().ToString("D"); // 8-4-4-4-12 hyphen-separated format
            this.sessionNum = 1;

            var req = this.CreateRequest(
                this.apiInitURL,
                Json.Serialize(this.initAnnotations),
                this.OnInitRequestFinished);

            req.Send();
        }

        public void SessionStart()
        {
            var clientAnnotations = new Dictionary<string, object>(sharedAnnotations);
            AddClientData(clientAnnotations);

            clientAnnotations["category"] = "user";
        }

        public void SessionEnd(int sessionLength)
        {
            var clientAnnotations = new Dictionary<string, object>(sharedAnnotations);
            AddClientData(clientAnnotations);

            clientAnnotations["category"] = "session_end";
            clientAnnotations["length"] = sessionLength;
        }

        /// <summary>
        /// client_ts is the milliseconds elapsed since DateTime.MinValue, cast to uint, plus
        /// tsOffset, which stays 0 until an init response sets it.
        /// </summary>
        private void AddClientData(Dictionary<string, object> json)
        {
            var currentSystemTimespan = DateTime.Now - DateTime.MinValue;
            var currentSystemTimeInMS = (uint)currentSystemTimespan.TotalMilliseconds;

            json["client_ts"] = currentSystemTimeInMS + (uint)tsOffset;
            json["session_id"] = sessionUUID;
            json["session_num"] = sessionNum;
            json["user_id"] = userId;
        }

        private HTTPRequest CreateRequest(string url, string json, OnRequestFinishedDelegate callback)
        {
            string authorInfo = "";

            var bytes = Encoding.UTF8.GetBytes(json);
            // The Authorization value is the Base64 of an HMAC-SHA256 over the exact UTF-8 body
            // bytes, keyed by apiSecretKey; the same byte array is both signed and sent as
            // RawData.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(this.apiSecretKey)))
            {
                authorInfo = Convert.ToBase64String(hmac.ComputeHash(bytes));
            }

            var request = new HTTPRequest(new Uri(url), HTTPMethods.Post, callback) { RawData = bytes };

            request.AddHeader("Content-Type", "application/json");
            // The length is the count of the UTF-8 body bytes, not of UTF-16 chars.
            request.AddHeader("Content-Length", bytes.Length.ToString());

            request.AddHeader("Authorization", authorInfo);

            return request;
        }

        private void OnInitRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            // Success needs status 200 and a body that starts with exactly the text in prefix; any
            // other reply falls through to the retry below.
            if (response != null && response.StatusCode == 200)
            {
                string text = response.DataAsText;

                string prefix = "{\"enabled\":true,\"server_ts\":";
                if (text.StartsWith(prefix))
                {
                    this.inited = true;

                    // The ten characters right after the prefix are read as the server timestamp;
                    // Convert.ToUInt32 throws if they are not all digits.
                    uint servTime = Convert.ToUInt32(text.Substring(prefix.Length, 10));

                    var currentSystemTimespan = DateTime.Now - DateTime.MinValue;
                    var currentSystemTimeInMS = (uint)currentSystemTimespan.TotalMilliseconds;

                    // The gap to the local clock becomes tsOffset, which AddClientData adds to
                    // every later client_ts.
                    tsOffset = (Int32)(servTime - currentSystemTimeInMS);

                    Log.Log(LogTag.GameAnalytics, "GameAnalyticsSDK init success!");
                    return;
                }
            }

            Log.Error(LogTag.GameAnalytics, "GameAnalyticsSDK init fail!" + (response != null ? " Response: " + response.DataAsText : " No response."));
            // Each failure resends the same body and spends one retry, so with retryCount starting
            // at 10 there are at most eleven init attempts. Once it reaches 0, SendBatchEvents
            // stops sending too.
            if (this.retryCount > 0)
            {
                this.retryCount--;

                var req = this.CreateRequest(
                    this.apiInitURL,
                    Json.Serialize(this.initAnnotations),
                    this.OnInitRequestFinished);

                req.Send();
            }
        }

        /// <summary>
        /// Failed event posts are only logged, not requeued or resent.
        /// </summary>
        private void OnRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response == null || response.StatusCode != 200)
            {
                Log.Error(LogTag.GameAnalytics, "GameAnalyticsSDK response fail! Retry count = " + originalRequest.Tag + (response != null ? " Response: " + response.DataAsText : " No response."));
            }
        }
    }
}
