/*
 * Holds the result of a licensing call: a public status, an internal number and a message.
 */
namespace LicenseArchitectureNet
{
    public class ErrorCode
    {
        public ErrorCode()
        {
            PublicError = KnownPublicErrorCode.Ok;
            InternalError = 0;
            What = string.Empty;
        }

        public ErrorCode(KnownPublicErrorCode publicError, int internalError, string internalErrorMessage)
        {
            PublicError = publicError;
            InternalError = internalError;
            What = internalErrorMessage;
        }
        public KnownPublicErrorCode PublicError { get; set; }

        public int InternalError { get; set; }

        public string What { get; set; }

        /// <summary>
        /// Only PublicError decides success, so a nonzero InternalError with status Ok still counts
        /// as success.
        /// </summary>
        public bool IsSuccess()
        {
            return PublicError == KnownPublicErrorCode.Ok;
        }
    }
}
