/*
 * Carries a downloaded firmware image with its command type and CRC, or an error from the base
 * class; the byte array is kept as passed, not copied.
 */
namespace FrimwareTools.Server
{
    public class ResultLoadFw : BaseResponseServer
    {
        internal ResultLoadFw(TypeComand type, byte[] arrayFw, uint crcFw)
        {
            Type = type;
            ArrayFw = arrayFw;
            CrcFw = crcFw;
        }

        internal ResultLoadFw(string message, TypeServerError typeError, bool isErrorServer)
            : base(message, typeError, isErrorServer)
        {
        }

        public TypeComand Type { get; private set; }
        public byte[] ArrayFw { get; private set; }
        public uint CrcFw { get; private set; }
    }
}
