/*
 * Holds Event Hub connection settings built from a string dictionary. Five keys are required,
 * while trackException and endpoint are optional. IsValidValues reports whether the four
 * credential fields are filled. SessionTime supplies a default when it is empty.
 */
using System;
using System.Collections.Generic;

namespace NorvaNex
{
    public class EventHubConf
    {
        public EventHubConf() { }

        public EventHubConf(Dictionary<string, string> json)
        {
            // The dictionary indexer throws KeyNotFoundException if namespace, hubPath, sasName,
            // sasKey or sessionTime is absent.
            Namespace = json["namespace"];
            HubPath = json["hubPath"];
            SASName = json["sasName"];
            SASKey = json["sasKey"];
            SessionTime = json["sessionTime"];
            // Convert.ToBoolean accepts "true" or "false" in any letter case; any other string
            // throws FormatException.
            if (json.ContainsKey("trackException"))
                TrackException = Convert.ToBoolean(json["trackException"]);
            // The namespace's address; "endpoint" may give another (placeholders such as
            // :IXVELIOLibraryDomain are filled in from the settings when posting).
            Endpoint = json.ContainsKey("endpoint") ? json["endpoint"] : $"https://{Namespace}.servicebus.windows.net";
            TrackerVersion = "1.2.1";
        }

        /// <summary>
        /// Only the four credential fields are checked; SessionTime, Endpoint and TrackException do
        /// not affect the result.
        /// </summary>
        public bool IsValidValues()
        {
            if (string.IsNullOrEmpty(Namespace)) { return false; }
            if (string.IsNullOrEmpty(HubPath)) { return false; }
            if (string.IsNullOrEmpty(SASName)) { return false; }
            if (string.IsNullOrEmpty(SASKey)) { return false; }
            return true;
        }

        public string Namespace { get; set; }
        public string HubPath { get; set; }
        public string SASName { get; set; }
        public string SASKey { get; set; }
        public bool TrackException { get; set; }
        public string Endpoint { get; set; }

        private string sessionTime;
        /// <summary>
        /// A null or empty value reads as "30", and that value is stored.
        /// UserSessionInteraction.GetSession turns the value into minutes, so non-numeric text
        /// makes its conversion throw.
        /// </summary>
        public string SessionTime
        {
            get
            {
                if (string.IsNullOrEmpty(sessionTime))
                {
                    sessionTime = "30";
                }
                return sessionTime;
            }
            set { sessionTime = value; }
        }
        public string TrackerVersion { get; set; }
    }
}
