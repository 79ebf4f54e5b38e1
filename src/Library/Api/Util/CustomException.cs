/*
 * An exception carrying a numeric status and a system message alongside the user message. Its JSON
 * names make serialization produce an object with status, systemMessage, message, stackTrace,
 * helpLink and data.
 */
using System;
using System.Collections;
using Newtonsoft.Json;

namespace Library.Api.Util {
    public class CustomException : Exception {
        /// <summary>
        /// The code becomes StatusCode, which can only be set here.
        /// </summary>
        public CustomException(string message, string systemMessage, int code) : base(message) {
            StatusCode = code;
            SystemMessage = systemMessage;
        }

        [JsonProperty("status")]
        public int StatusCode { get; private set; }

        [JsonProperty("systemMessage")]
        public string SystemMessage { get; }

        [JsonProperty("message")]
        public override string Message => base.Message;

        [JsonProperty("stackTrace")]
        public override string StackTrace => base.StackTrace;

        [JsonProperty("helpLink")]
        public override string HelpLink { get; set; }

        [JsonProperty("data")]
        public override IDictionary Data => base.Data;
    }
}
