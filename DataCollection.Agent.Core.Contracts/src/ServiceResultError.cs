using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Container class for an error when calling the service
    /// </summary>
    public class ServiceResultError
    {
        #region Properties

        /// <summary>
        /// The Errorcode if available
        /// </summary>
        [JsonProperty(PropertyName = "error_code")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// The UserMessage if relevant
        /// </summary>
        [JsonProperty(PropertyName = "error_message")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The Dev message (if necessary)
        /// </summary>
        [JsonProperty(PropertyName = "error_message_explain")]
        public string ErrorMessageExplain { get; set; }
        #endregion

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="message">The user message</param>
        public ServiceResultError(string message)
        {
            // Every error built this way carries code 998; set ErrorCode afterwards if another
            // code is needed.
            ErrorCode = 998;
            ErrorMessage = message;
            // Empty rather than null, so the serialized JSON holds "" for this field.
            ErrorMessageExplain = string.Empty;
        }

        public string AsJson()
        {
            // Serialized with the snake_case names from the JsonProperty attributes, e.g.
            // "error_code".
            return JsonConvert.SerializeObject(this);
        }        
    }
}
