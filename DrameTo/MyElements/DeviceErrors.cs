namespace DrameTo.MyElements
{
    /// <summary>
    /// The error code a sensor reports with its readings; 0 is no error.
    /// </summary>
    public enum DeviceErrors : sbyte
    {
        NoErrorIsFound = 0,
        ShortCircuitOfTubes = 1,
        DisconnectionOfTubes = 2,
        FrequencyIsOutOfTheRange = 3,
        AccelerometerFailure = 4
    }
}
