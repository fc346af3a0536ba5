namespace GWatch.IO.Serial.GPS
{
    /// <summary>
    /// Distance units MyGPS.CalculateDistance can answer in.
    /// </summary>
    public enum Units
    {
        Kilometers,
        Miles
    }
}
