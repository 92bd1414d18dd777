namespace DrameTo.Resource {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AGResourcesTkam {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AGResourcesTkam() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DrameTo.Resource.AGResourcesTkam", typeof(AGResourcesTkam).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string StringActiveStateOutput {
            get {
                return ResourceManager.GetString("StringActiveStateOutput", resourceCulture);
            }
        }
        
        public static string StringBladeDelayBeginDesc {
            get {
                return ResourceManager.GetString("StringBladeDelayBeginDesc", resourceCulture);
            }
        }
        
        public static string StringDelay {
            get {
                return ResourceManager.GetString("StringDelay", resourceCulture);
            }
        }
        
        public static string StringDelayBeginDesc {
            get {
                return ResourceManager.GetString("StringDelayBeginDesc", resourceCulture);
            }
        }
        
        public static string StringDelayEndDesc {
            get {
                return ResourceManager.GetString("StringDelayEndDesc", resourceCulture);
            }
        }
        
        public static string StringHysteresisLowerThresholdDesc {
            get {
                return ResourceManager.GetString("StringHysteresisLowerThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringHysteresisUpperThresholdDesc {
            get {
                return ResourceManager.GetString("StringHysteresisUpperThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringLowerTemperatureThreshold {
            get {
                return ResourceManager.GetString("StringLowerTemperatureThreshold", resourceCulture);
            }
        }
        
        public static string StringLowerThreshold {
            get {
                return ResourceManager.GetString("StringLowerThreshold", resourceCulture);
            }
        }
        
        public static string StringOperationMode {
            get {
                return ResourceManager.GetString("StringOperationMode", resourceCulture);
            }
        }
        
        public static string StringOperationModeSettings {
            get {
                return ResourceManager.GetString("StringOperationModeSettings", resourceCulture);
            }
        }
        
        public static string StringOutput1 {
            get {
                return ResourceManager.GetString("StringOutput1", resourceCulture);
            }
        }
        
        public static string StringOutput1Settings {
            get {
                return ResourceManager.GetString("StringOutput1Settings", resourceCulture);
            }
        }
        
        public static string StringOutput2 {
            get {
                return ResourceManager.GetString("StringOutput2", resourceCulture);
            }
        }
        
        public static string StringOutput2Settings {
            get {
                return ResourceManager.GetString("StringOutput2Settings", resourceCulture);
            }
        }
        
        public static string StringOutputInfoAngle {
            get {
                return ResourceManager.GetString("StringOutputInfoAngle", resourceCulture);
            }
        }
        
        public static string StringOutputMode1 {
            get {
                return ResourceManager.GetString("StringOutputMode1", resourceCulture);
            }
        }
        
        public static string StringOutputMode2 {
            get {
                return ResourceManager.GetString("StringOutputMode2", resourceCulture);
            }
        }
        
        public static string StringOutRangeLowerThresholdDesc {
            get {
                return ResourceManager.GetString("StringOutRangeLowerThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringOutRangeUpperThresholdDesc {
            get {
                return ResourceManager.GetString("StringOutRangeUpperThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringPeakValue {
            get {
                return ResourceManager.GetString("StringPeakValue", resourceCulture);
            }
        }
        
        public static string StringPowerOffDelay {
            get {
                return ResourceManager.GetString("StringPowerOffDelay", resourceCulture);
            }
        }
        
        public static string StringPowerOnDelay {
            get {
                return ResourceManager.GetString("StringPowerOnDelay", resourceCulture);
            }
        }
        
        public static string StringRollThresholdDesc {
            get {
                return ResourceManager.GetString("StringRollThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringSetZeroLevel {
            get {
                return ResourceManager.GetString("StringSetZeroLevel", resourceCulture);
            }
        }
        
        public static string StringTangageThresholdDesc {
            get {
                return ResourceManager.GetString("StringTangageThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringThreshold {
            get {
                return ResourceManager.GetString("StringThreshold", resourceCulture);
            }
        }
        
        public static string StringThresholdDesc {
            get {
                return ResourceManager.GetString("StringThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringThresholdLongitudinal {
            get {
                return ResourceManager.GetString("StringThresholdLongitudinal", resourceCulture);
            }
        }
        
        public static string StringThresholdTransverse {
            get {
                return ResourceManager.GetString("StringThresholdTransverse", resourceCulture);
            }
        }
        
        public static string StringUpperTemperatureThreshold {
            get {
                return ResourceManager.GetString("StringUpperTemperatureThreshold", resourceCulture);
            }
        }
        
        public static string StringUpperThreshold {
            get {
                return ResourceManager.GetString("StringUpperThreshold", resourceCulture);
            }
        }
        
        public static string StringVibration {
            get {
                return ResourceManager.GetString("StringVibration", resourceCulture);
            }
        }
        
        public static string StringVibrationThresholdDesc {
            get {
                return ResourceManager.GetString("StringVibrationThresholdDesc", resourceCulture);
            }
        }
        
        public static string StringZeroLevel {
            get {
                return ResourceManager.GetString("StringZeroLevel", resourceCulture);
            }
        }
        
        public static string StringZeroLevelDesc {
            get {
                return ResourceManager.GetString("StringZeroLevelDesc", resourceCulture);
            }
        }
    }
}
