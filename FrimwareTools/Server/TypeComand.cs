/*
 * Byte command codes numbered from zero in order: release/beta requests, responses, step variants
 * and an error response.
 */
namespace FrimwareTools.Server
{
    public enum TypeComand : byte
    {
        REQUEST_FW_RELEASE = 0x00,
        REQUEST_FW_BETA,
        RESPONSE_FW_RELEASE,
        RESPONSE_FW_BETA,
        REQUEST_STEP_FW_RELEASE,
        REQUEST_STEP_FW_BETA,
        RESPONSE_STEP_FW_RELEASE,
        RESPONSE_STEP_FW_BETA,
        RESPONSE_ERROR
    }
}
