using System.Collections.ObjectModel;

namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// One row of a settings or parameter list. A row is never changed in place for display: a
    /// new value makes a new item that takes the old one's place in the list, so the list redraws
    /// the row. Items compare by reference, as rows with the same text are different rows.
    /// </summary>
    public class ConfigurationCellItem
    {
        public string NameCell { get; set; }

        public string ValueCell { get; }

        public ConfigurationCellType configurationCellType { get; }

        /// <summary>
        /// The parameter tag the sensor is told to update when this row is edited.
        /// </summary>
        public byte bUpdate { get; set; }

        /// <summary>
        /// False marks a value the user entered but that may not be written; the row shows it
        /// highlighted.
        /// </summary>
        public bool IsValid { get; private set; } = true;

        /// <summary>
        /// A section title.
        /// </summary>
        public ConfigurationCellItem(string nameCell)
            : this(nameCell, string.Empty, 0, ConfigurationCellType.Header)
        {
        }

        /// <summary>
        /// A row without an editor, drawn as a spacer.
        /// </summary>
        public ConfigurationCellItem(string nameCell, string valueCell)
            : this(nameCell, valueCell, 0, ConfigurationCellType.Space)
        {
        }

        public ConfigurationCellItem(string nameCell, string valueCell, byte bUpdate, ConfigurationCellType configurationCellType)
        {
            NameCell = nameCell;
            ValueCell = valueCell;
            this.bUpdate = bUpdate;
            this.configurationCellType = configurationCellType;
        }

        /// <summary>
        /// A row of the same kind and tag as source, with new texts.
        /// </summary>
        public ConfigurationCellItem(ConfigurationCellItem source, string nameCell, string valueCell)
            : this(nameCell, valueCell, source.bUpdate, source.configurationCellType)
        {
            IsValid = source.IsValid;
        }

        /// <summary>
        /// Puts a copy of cell holding value where cell stands in list, keeping its validity, and
        /// returns the copy. A cell no longer in the list is not added.
        /// </summary>
        public static ConfigurationCellItem UpdateValueCell(ObservableCollection<ConfigurationCellItem> list, ConfigurationCellItem cell, string value)
        {
            return UpdateValueCell(list, cell, value, cell.IsValid);
        }

        /// <summary>
        /// As UpdateValueCell, and marks the new row valid or invalid.
        /// </summary>
        public static ConfigurationCellItem UpdateValueCell(ObservableCollection<ConfigurationCellItem> list, ConfigurationCellItem cell, string value, bool isValid)
        {
            var newCell = new ConfigurationCellItem(cell, cell.NameCell, value) { IsValid = isValid };
            int index = list.IndexOf(cell);
            if (index >= 0)
            {
                list[index] = newCell;
            }
            return newCell;
        }
    }
}
