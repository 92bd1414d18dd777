namespace TklsConsts
{
    /// <summary>
    /// Bootloader reply codes; 0x80 means success, 0x81 to 0x89 and 0x90 are failures.
    /// </summary>
    public enum ELoaderCmd
    {
        lcOk = 0x80,
        /// <summary>
        /// Вернул ошибку -  Frame>80
        /// </summary>
        lcLenErr = 0x81,
        /// <summary>
        /// Вернул ошибку - CMD
        /// </summary>
        lcCmdErr = 0x82,
        /// <summary>
        /// Вернул ошибку - Sector
        /// </summary>
        lcSectorErr = 0x83,
        /// <summary>
        /// Вернул ошибку - Addr>FEFF
        /// </summary>
        lcAddrErr = 0x84,
        /// <summary>
        /// Вернул ошибку - CRC
        /// </summary> 
        lcCrcErr = 0x85,
        /// <summary>
        /// Decimal 134 to 137 continue the hex run, as 0x86 to 0x89.
        /// </summary>
        lcEraseErr = 134,
        lcWriteErr = 135,
        lcVerifyErr = 136,
        lcAddrSkip = 137,
        lcDevLocked = 0x90,
    }
}
