namespace TklsConsts
{
    /// <summary>
    /// Firmware type prefixes; numeric values are fixed explicitly from 0 to 3.
    /// </summary>
    public enum TypePrefixFw
    {
        /// <summary>
        /// TKLS
        /// </summary>
        TKLS = 0,
        /// <summary>
        /// LSWL
        /// </summary>
        LSWL = 1,
        /// <summary>
        /// AGLS
        /// </summary>
        AGLS = 2,
        /// <summary>
        /// AMWL
        /// </summary>
        AMWL = 3        
    }
}
