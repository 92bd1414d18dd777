using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace XamarinLibraryTkls
{
   /// <summary>
   /// One row of a tare table: the litres in the tank and the sensor's level ADC and output frequency there.
   /// CurrentLevel and Value are the row's cells as text (Value is the reading typeValueTableTare names): what
   /// was typed is kept as typed (a number in it is stored), and each change is told.
   /// </summary>
   public class TarePoint : INotifyPropertyChanged
   {
      /// <summary>The row's index, from 0.</summary>
      public byte number;
      public float litrs;
      public ushort freq;
      public ushort parrets;
      public TypeValueTableTare typeValueTableTare;
      /// <summary>The litres are still to be typed: the litres cell shows empty.</summary>
      public bool IsEmptyLevel;

      string _currentLevel, _value;

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>The row's number as shown, from 1.</summary>
      [JsonIgnore]
      public int Number => number + 1;

      /// <summary>The litres as text; the fields, not the cells' text, are what a saved table keeps.</summary>
      [JsonIgnore]
      public string CurrentLevel
      {
         get
         {
            if (IsEmptyLevel)
            {
               return string.Empty;
            }
            return _currentLevel != null && (!float.TryParse(_currentLevel, out float typed) || typed == litrs) ? _currentLevel : litrs.ToString();
         }
         set
         {
            _currentLevel = value;
            if (float.TryParse(value, out float typed))
            {
               litrs = typed;
               IsEmptyLevel = false;
            }
            OnPropertyChanged();
         }
      }

      [JsonIgnore]
      public string Value
      {
         get
         {
            ushort current = typeValueTableTare == TypeValueTableTare.ADC ? parrets : freq;
            return _value != null && (!ushort.TryParse(_value, out ushort typed) || typed == current) ? _value : current.ToString();
         }
         set
         {
            _value = value;
            if (ushort.TryParse(value, out ushort typed))
            {
               if (typeValueTableTare == TypeValueTableTare.ADC)
               {
                  parrets = typed;
               }
               else
               {
                  freq = typed;
               }
            }
            OnPropertyChanged();
         }
      }

      /// <summary>The litres, a tab, then the value: a line of a calibration file.</summary>
      public override string ToString()
      {
         return litrs + "\t" + (typeValueTableTare == TypeValueTableTare.ADC ? parrets : freq);
      }

      void OnPropertyChanged([CallerMemberName] string name = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
      }
   }
}
