using Newtonsoft.Json;

namespace DataCollection.Agent.Core.Contracts
{
    /// <summary>
    /// Generic class for the datacollection service result to return
    /// </summary>
    /// <typeparam name="T">The type of the returned data</typeparam>
    public class ServiceResult<T>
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

        /// <summary>
        /// The given result
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public T Data { get; set; }
        #endregion

        /// <summary>
        /// CTOR
        /// </summary>
        public ServiceResult()
        {
            // Leaves ErrorCode at 0 and both messages null until SetError is called.
            Data = default(T);            
        }

        /// <summary>
        /// Sets the instance to indicate is an error has occured during processing
        /// </summary>
        /// <param name="errorCode">The error code</param>
        /// <param name="errorMessage">The user message</param>
        /// <param name="errorMessageExplain">The dev message</param>
        public void SetError(int errorCode, string errorMessage, string errorMessageExplain = "")
        {
            // Overwrites all three fields, so an earlier error's explanation is replaced by ""
            // when none is passed; Data is left as it was.
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ErrorMessageExplain = errorMessageExplain;
        }
    }
}
