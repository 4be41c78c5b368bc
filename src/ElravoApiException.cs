/*
 * Adds an ErrorCode to the usual message and inner exception, and every public constructor passes
 * through the private one that stores the code. Without a message, the code's name becomes the
 * message. With an inner exception, the message is the code's name, a colon and the inner message,
 * for example "InvalidValue: " followed by that text, so the inner exception must not be null.
 */
using System;

namespace Elravo.Api
{
    /// <summary>
    /// The one exception type the API hands to scripts; ErrorCode says what went wrong.
    /// </summary>
    public class ElravoApiException : Exception
    {
        public ErrorCode ErrorCode { get; private set; }

        public ElravoApiException(ErrorCode aErrorCode)
            : this(aErrorCode, aErrorCode.ToString(), null)
        {
        }

        public ElravoApiException(ErrorCode aErrorCode, string aMessage)
            : this(aErrorCode, aMessage, null)
        {
        }

        public ElravoApiException(ErrorCode aErrorCode, Exception aInnerException)
            : this(aErrorCode, aErrorCode + ": " + aInnerException.Message, aInnerException)
        {
        }

        private ElravoApiException(ErrorCode aErrorCode, string aMessage, Exception aInnerException)
            : base(aMessage, aInnerException)
        {
            ErrorCode = aErrorCode;
        }
    }
}
