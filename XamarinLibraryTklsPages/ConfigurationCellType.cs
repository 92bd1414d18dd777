namespace XamarinLibraryTklsPages
{
    /// <summary>
    /// The kind of a settings row: picks the editor a tap opens and how the row is drawn.
    /// </summary>
    public enum ConfigurationCellType
    {
        /// <summary>A section title: no value and no editor.</summary>
        Header,

        // Parameter summary of a sensor (read only).
        Entry, Entry1_64, Entry178_213, EntryIntervalAveraging, EntryFormatModbus, EntryFullTank, EntryEmptyTank,
        EntryFormatIndications, EntryTypeOutputSignal, EntryFrequencyFullTank, EntryFrequencyEmptyTank, ReadonlyId,
        EntryModeAutoIssue, EntryAutoTransferInterval, ReadonlySpace, Entry0_4095, EntryMaxLevel, ReadonlyEmpty,
        CellEntryBleReadTransparent, CellEntryBleReadTransparentBtId, CellEntryFreqLim, CellEntryFreqMax,
        CellEntryTimePeriod, CellEntryDifferenceFreq, CellEntryDifferenceFreqPf, CellEntryLen,
        CELL_STRING_DATA, CELL_STRING_DATA_DEVICE, CELL_LIST_OUTPUT_MODE_1, CELL_LIST_OUTPUT_MODE_2, CELL_LABEL_EMPTY,
        VersionFw, NetworkAddress, BaudRate, IntervalAveraging, Protocol, FullTank, EmptyTank, FormatIndications,
        TypeOutputSignal, FrequencyFullTank, FrequencyEmptyTank, Btid, AutomaticDataTransfer, AutoTransferInterval,
        AutoTransferSpace, MinLevel, MaxLevel,
        /// <summary>A spacer row; also the kind of a row made from a name and a value only.</summary>
        Space,

        // TKLS configuration.
        SpinnerCalibrC0, SpinnerCalibrC1, SpinnerNetAddr, SpinnerBaudRate, SpinnerProtocol, SpinnerTypeAveraging,
        SpinnerAveragingTime, SpinnerFormat, SpinnerDiapasonOut, SpinnerOutFreqMode, SpinnerFullTankFreq,
        SpinnerEmptyTankFreq, SpinnerPassword, SpinnerArrayBtId, SpinnerModeAutoIssue, SpinnerIntervalIssue,
        SpinnerRangeOutEmpty, SpinnerRangeOutFull, SpinnerPinEnabled, SpinnerOldAdvertising, SpinnerArrayPin,
        SpinnerSpinArrPeakThr, SpinnerSpinArrFtAver, SpinnerArrNetTimeOut,

        // LSWL configuration.
        CellWagLlsFullTank, CellWagLlsEmptyTank, CellWLlsBtId, CellWLlsIntervalAveraging, CellWLlsFormatIndications,
        CellLlsMinLevel, CellLlsMaxLevel, CellWLlsPinEnabled, CellWLlsPin, CellAccActivate, CellWLlsPass,

        // AGLS configuration.
        LsFull, LsEmpty, Numeric, ProtocolModbus, TypeAveraging, LsAveragingTime, LsOutFormat, LsRange, LsOutSignal,
        LsOutLevelFull, LsOutLevelEmpty, Password, IdOrPin, LsAutomaticDataTransfer, Level, Level2, PINActivation,
        AdFormat, Pin,

        // AMWL configuration and its output sub-page.
        EditEntryItemBtId, EditEntryItemPassword, EditEntryItemPinEnabled, EditEntryItemPin,
        EditCheckListItemOutput1Mode, EditCheckListItemOutput2Mode, SettingsOutput1Mode, SettingsOutput2Mode,
        EditCheckListItemActiveStateOutput, EditEntryItemOutRangeLevelUp, EditEntryItemOutRangeLevelDown,
        EditEntryItemDelayBegin, EditEntryItemDelayEnd,

        // Calibration settings.
        cellEntryVolumeTareTank, cellEntryNumberCalibrationPoints, cellEntryAdmissibleDeviationAdc,
        cellEntryCollectionCyclesAveragingAdc, cellEntryVolumeTankPumping, cellEntryVZOPulsesPerLitre,
        CellEntryValuesForAutoSubstitution, CheckList, EditListPage, EntryNumeric, Stepper, StepperDeviation,

        // App settings and the asset card.
        editCheckList, editCheckList2, editCheckList3, vehicleModel, vehicleNumber, tank, comments,
    }
}
