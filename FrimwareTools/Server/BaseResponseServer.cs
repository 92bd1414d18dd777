namespace FrimwareTools.Server
{
    public class BaseResponseServer
    {
        /// <summary>
        /// The parameterless constructor describes success: no error flags and an empty message.
        /// </summary>
        internal BaseResponseServer()
        {
            Message = string.Empty;
            IsError = false;
            IsErrorServer = false;
        }

        /// <summary>
        /// Every error result sets IsError; isErrorServer tells that no answer came from the server
        /// (unreachable, or the exchange broke off); an error the server answered with leaves it false.
        /// </summary>
        internal BaseResponseServer(string message, TypeServerError typeError, bool isErrorServer)
        {
            Message = message;
            IsError = true;
            TypeError = typeError;
            IsErrorServer = isErrorServer;
        }

        public bool IsErrorServer { get; private set; }
        public TypeServerError TypeError { get; private set; }

        public bool IsError { get; private set; }

        public string Message { get; private set; }
    }
}
