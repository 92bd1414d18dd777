using System;

namespace XamarinLibraryTkls.Droid
{
    /// <summary>
    /// Where DroidDevice reads whether to ask the user about battery optimisation, and where it hands the
    /// user's answer (true: ask again next time).
    /// </summary>
    public class ParamAlertDialogLocation
    {
        public Func<bool> getCheckBatteryOptimization;
        public Action<bool> setCheckBatteryOptimization;
    }
}
