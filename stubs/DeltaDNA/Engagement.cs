// Stand-in for the deltaDNA SDK (DeltaDNA.Engagement): a decision-point request and, once answered, its response.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Engagement
    {
        private readonly Params parameters = new Params();

        public Engagement(string decisionPoint)
        {
            DecisionPoint = decisionPoint;
        }

        public string DecisionPoint { get; private set; }

        public Engagement AddParam(string key, object value)
        {
            parameters.AddParam(key, value);
            return this;
        }

        /// <summary>The response body as text; null until answered.</summary>
        public string Raw { get; private set; }

        /// <summary>The response body parsed (MiniJSON shapes); null until answered or when the body is not a JSON object.</summary>
        public Dictionary<string, object> JSON { get; private set; }

        public int StatusCode { get; private set; }

        public string Error { get; private set; }

        internal void SetResponse(string raw, int statusCode, string error)
        {
            Raw = raw;
            StatusCode = statusCode;
            Error = error;
            JSON = MiniJSON.Json.Deserialize(raw) as Dictionary<string, object>;
        }
    }
}
