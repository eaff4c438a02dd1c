/*
 * Defines outcome codes for the protocol code, two callback signatures for handing back a message
 * or response data, and a lookup that turns an outcome code into user-facing text.
 */
namespace FENVAVEL
{
    public class Result
    {
        /// <summary>
        /// The private constructor blocks instances, so the class only groups the nested types and
        /// the static method.
        /// </summary>
        private Result() { }
        public delegate void ResultDelegate(ProtocolMessage message);
        public delegate void ResultResponseDataDelegate(ResponseData responseData);

        public enum Values
        {
            OK,
            TIMEOUT,
            NOT_UNIQUE,
            OUT_OF_RANGE,
            FAILED,
            DENIED,
            INSUFFICIENT_RESOURCES,
            // Names the web app's files use for the values above
            Success = OK,
            SUCCESS = OK,
            NoError = OK,
            Failure = FAILED,
            ERROR = FAILED,
        };

        /// <summary>
        /// Aliases share their target's value, so Success, SUCCESS and NoError return "Succeeded",
        /// while Failure and ERROR return "Failed.".
        /// </summary>
        public static string GetResultText(Result.Values result)
        {
            switch (result)
            {
                case Result.Values.OK: 
                    return "Succeeded";
                case Result.Values.TIMEOUT: 
                    return "Failed. No response was received";
                case Result.Values.NOT_UNIQUE:
                    return "Failed. Please specify a unique value";
                case Result.Values.OUT_OF_RANGE:
                    return "Failed. Please specify a value within the allowed range";
                case Result.Values.FAILED:
                    return "Failed.";
                default:
                    return "GetResultText is incomplete !";
            }
        }
    }
}
