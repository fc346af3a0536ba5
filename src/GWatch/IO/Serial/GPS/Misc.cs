namespace GWatch.IO.Serial.GPS
{
    /// <summary>
    /// Unit conversions for the imperial display (international mile and foot).
    /// </summary>
    public static class Misc
    {
        public static decimal MetersToMiles(decimal meters)
        {
            return meters / 1609.344M;
        }

        public static decimal MetersToFeet(decimal meters)
        {
            return meters / 0.3048M;
        }
    }
}
