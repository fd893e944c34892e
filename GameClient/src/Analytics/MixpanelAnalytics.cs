/*
 * Sends game events to Mixpanel's track endpoint. Init sets the distinct id. SendBatchEvents wraps
 * each GameEvent as an "event" name plus "properties" and posts the whole array in one request.
 * The properties are a copy of the event's params plus token and distinct_id. CreateRequest
 * form-encodes the body, and OnRequestFinished logs any reply other than a 200 whose body is "1".
 */
namespace GameClient.Analytics
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using BestHTTP;
    using Common.Debug;
    using DeltaDNA.MiniJSON;

    internal class MixpanelAnalytics : IClientAnalyticsImpl
    {
        #region https://mixpanel.com/help/reference/http

        internal const string apiURL = "http://api.mixpanel.com/track/";

        #endregion

        private readonly string apiToken = Launcher.ConfigStorage.MixpanelToken;

        public MixpanelAnalytics(ILogger log)
        {
            Log = log;
        }

        public void SendBatchEvents(Queue<GameEvent> events)
        {
            var jsonList = new List<Dictionary<string, object>>();
            foreach (GameEvent ev in events)
            {
                var clientAnnotations = new Dictionary<string, object>();
                clientAnnotations["event"] = ev.Name;

                // Copying the params keeps the event's own dictionary unchanged; a param named
                // "token" or "distinct_id" is overwritten by AddClientData.
                var props = new Dictionary<string, object>(ev.Params);
                AddClientData(props);

                clientAnnotations["properties"] = props;
                jsonList.Add(clientAnnotations);
            }

            var req = this.CreateRequest(
                Launcher.ConfigStorage.MixpanelUrl,
                Json.Serialize(jsonList),
                this.OnRequestFinished);

            req.Send();
        }

        public ILogger Log { get; protected set; }

        private int sessionNum = 0;
        /// <summary>
        /// Stays "unknown" until Init is called, so events sent earlier carry that id.
        /// </summary>
        private string distinctID = "unknown";

        public void Init(string distinctID)
        {
            this.distinctID = distinctID;
        }

        private void AddClientData(Dictionary<string, object> json)
        {
            json["token"] = this.apiToken;
            json["distinct_id"] = this.distinctID;
        }

        private HTTPRequest CreateRequest(string url, string json, OnRequestFinishedDelegate callback)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            // The body is "data=" followed by the Base64 of the UTF-8 JSON. Both parts are ASCII,
            // so base64Data.Length equals the byte count of base64Bytes and serves as
            // Content-Length.
            var base64Data = "data=" + Convert.ToBase64String(bytes);
            var base64Bytes = Encoding.UTF8.GetBytes(base64Data);
            var request = new HTTPRequest(new Uri(url), HTTPMethods.Post, this.OnRequestFinished) { RawData = base64Bytes };

            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Content-Length", base64Data.Length.ToString());

            return request;
        }

        private void OnRequestFinished(HTTPRequest originalRequest, HTTPResponse response)
        {
            if (response == null || response.StatusCode != 200 || response.DataAsText != "1")
            {
                this.Log.Error(LogTag.GameAnalytics, "Mixpanel response fail!" + (response != null ? " Response: " + response.DataAsText : " No response."));
            }
        }
    }
}
