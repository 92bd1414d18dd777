namespace FrimwareTools.Server
{
    /// <summary>
    /// Replies of a sensor's bootloader while it takes a firmware image piece by piece; the byte
    /// values are those of the bootloader codes in TklsConsts.ELoaderCmd, so a reply byte casts
    /// straight to this type. Every member but RspSuccess stops the transfer and is shown by name.
    /// </summary>
    public enum ELoaderCmd : byte
    {
        RspSuccess = 0x80,
        RspLenErr = 0x81,
        RspCmdErr = 0x82,
        RspSectorErr = 0x83,
        RspAddrErr = 0x84,
        RspCrcErr = 0x85,
        RspEraseErr = 0x86,
        RspWriteErr = 0x87,
        RspVerifyErr = 0x88,
        RspAddrSkip = 0x89,
        RspDevLocked = 0x90,
    }
}
