/*
 * Mirrors the native position record so the marshaler can copy it to and from unmanaged memory. It
 * is a class with sequential layout, so the fields must keep the native order and the satellite
 * arrays their fixed length of GPS_MAX_SATELLITES. The constructor records the marshaled size in
 * dwSize before the record goes to the driver. Read-only properties expose the values; for
 * example, a dwValidFields of 0x6 makes both LatitudeValid and LongitudeValid true.
 */
using System;
using System.Runtime.InteropServices;

namespace GWatch.GPSIntermediate
{
    /// <summary>
    /// The GPS_POSITION structure the GPS Intermediate Driver fills. Each value is only
    /// meaningful when its flag is set in dwValidFields; the *Valid properties tell.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class GpsPosition
    {
        /// <summary>
        /// Each constant is a single bit of dwValidFields, and several can be set at once.
        /// </summary>
        private const int GPS_VALID_LATITUDE = 0x00000002;
        private const int GPS_VALID_LONGITUDE = 0x00000004;
        private const int GPS_VALID_ALTITUDE_WRT_SEA_LEVEL = 0x00000040;
        private const int GPS_VALID_POSITION_DILUTION_OF_PRECISION = 0x00000100;
        private const int GPS_VALID_HORIZONTAL_DILUTION_OF_PRECISION = 0x00000200;
        private const int GPS_VALID_VERTICAL_DILUTION_OF_PRECISION = 0x00000400;
        private const int GPS_VALID_SATELLITE_COUNT = 0x00000800;
        private const int GPS_MAX_SATELLITES = 12;

        /// <summary>
        /// Version 1 goes to the driver with every request; dwSize is filled in by the constructor.
        /// </summary>
        internal int dwVersion = 1;
        internal int dwSize = 0;
        internal int dwValidFields = 0;
        internal int dwFlags = 0;
        /// <summary>
        /// The eight shorts hold the fix time laid out like a SYSTEMTIME; no property exposes them.
        /// </summary>
        internal short stYear;
        internal short stMonth;
        internal short stDayOfWeek;
        internal short stDay;
        internal short stHour;
        internal short stMinute;
        internal short stSecond;
        internal short stMilliseconds;
        internal double dblLatitude = 0;
        internal double dblLongitude = 0;
        internal float flSpeed = 0;
        internal float flHeading = 0;
        internal double dblMagneticVariation = 0;
        internal float flAltitudeWRTSeaLevel = 0;
        internal float flAltitudeWRTEllipsoid = 0;
        internal int FixQuality = 0;
        internal int FixType = 0;
        internal int SelectionType = 0;
        internal float flPositionDilutionOfPrecision = 0;
        internal float flHorizontalDilutionOfPrecision = 0;
        internal float flVerticalDilutionOfPrecision = 0;
        internal int dwSatelliteCount = 0;
        /// <summary>
        /// ByValArray stores the array inline as exactly GPS_MAX_SATELLITES ints, keeping the
        /// native layout fixed; the managed arrays are created at that length to match.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GPS_MAX_SATELLITES)]
        internal int[] rgdwSatellitesUsedPRNs = new int[GPS_MAX_SATELLITES];
        internal int dwSatellitesInView = 0;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GPS_MAX_SATELLITES)]
        internal int[] rgdwSatellitesInViewPRNs = new int[GPS_MAX_SATELLITES];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GPS_MAX_SATELLITES)]
        internal int[] rgdwSatellitesInViewElevation = new int[GPS_MAX_SATELLITES];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GPS_MAX_SATELLITES)]
        internal int[] rgdwSatellitesInViewAzimuth = new int[GPS_MAX_SATELLITES];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GPS_MAX_SATELLITES)]
        internal int[] rgdwSatellitesInViewSignalToNoiseRatio = new int[GPS_MAX_SATELLITES];

        public GpsPosition()
        {
            // Marshal.SizeOf gives the unmanaged size including the inline arrays, not the size of
            // the managed object.
            this.dwSize = Marshal.SizeOf(typeof(GpsPosition));
        }

        public bool LatitudeValid
        {
            // The bit test ignores every other flag, so the matching value is meaningful only when
            // this returns true.
            get { return (this.dwValidFields & GPS_VALID_LATITUDE) != 0; }
        }

        public bool LongitudeValid
        {
            get { return (this.dwValidFields & GPS_VALID_LONGITUDE) != 0; }
        }

        public bool SeaLevelAltitudeValid
        {
            get { return (this.dwValidFields & GPS_VALID_ALTITUDE_WRT_SEA_LEVEL) != 0; }
        }

        public bool PositionDilutionOfPrecisionValid
        {
            get { return (this.dwValidFields & GPS_VALID_POSITION_DILUTION_OF_PRECISION) != 0; }
        }

        public bool HorizontalDilutionOfPrecisionValid
        {
            get { return (this.dwValidFields & GPS_VALID_HORIZONTAL_DILUTION_OF_PRECISION) != 0; }
        }

        public bool VerticalDilutionOfPrecisionValid
        {
            get { return (this.dwValidFields & GPS_VALID_VERTICAL_DILUTION_OF_PRECISION) != 0; }
        }

        public bool SatelliteCountValid
        {
            get { return (this.dwValidFields & GPS_VALID_SATELLITE_COUNT) != 0; }
        }

        /// <summary>
        /// Degrees, north positive.
        /// </summary>
        public double Latitude
        {
            // Returned unchecked; callers test LatitudeValid first, as MyGPS does.
            get { return this.dblLatitude; }
        }

        /// <summary>
        /// Degrees, east positive.
        /// </summary>
        public double Longitude
        {
            get { return this.dblLongitude; }
        }

        /// <summary>
        /// Metres above sea level.
        /// </summary>
        public float SeaLevelAltitude
        {
            // Also unchecked; MyGPS substitutes 0 when SeaLevelAltitudeValid is false.
            get { return this.flAltitudeWRTSeaLevel; }
        }

        public float PositionDilutionOfPrecision
        {
            get { return this.flPositionDilutionOfPrecision; }
        }

        public float HorizontalDilutionOfPrecision
        {
            // The three dilution values are raw; MyGPS reads each one only when its own valid bit
            // is set.
            get { return this.flHorizontalDilutionOfPrecision; }
        }

        public float VerticalDilutionOfPrecision
        {
            get { return this.flVerticalDilutionOfPrecision; }
        }

        /// <summary>
        /// Satellites used for the fix.
        /// </summary>
        public int SatelliteCount
        {
            // This counts the satellites used in the fix, not dwSatellitesInView.
            get { return this.dwSatelliteCount; }
        }
    }
}
