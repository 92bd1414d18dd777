using System;

namespace DrameTo.Classes
{
    /// <summary>
    /// A sensor put into configuration mode over NFC, by the name it advertises over Bluetooth.
    /// </summary>
    public class ConfigureNfcArgs : EventArgs
    {
        public string NameLLS { get; }

        public ConfigureNfcArgs(string nameLLS)
        {
            NameLLS = nameLLS;
        }
    }
}
