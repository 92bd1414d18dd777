namespace FrimwareTools.Server
{
    /// <summary>
    /// Members above the comment for received errors come from this side; the rest are errors the
    /// server sent.
    /// </summary>
    public enum TypeServerError
    {
        //Ошибки сервера и клиентские ошибки
        EXCEPTION,
        INVALID_SIZE,
        INVALID_CRC,

        //Пришедшие ошибки 
        RESPONSE_UNKNOWN_TYPE,
        RESPONSE_UNKNOWN_ERROR,
        RESPONSE_NO_NEW_VERSION,
        RESPONSE_VERSION_OUT_OF_DATE,
        RESPONSE_DEVICE_NO_SUPPORT,
    }
}
