using System;
using System.Globalization;

namespace GWatch.IO.Serial.GPS
{
    /// <summary>
    /// Keeps the latest fix from NMEA 0183 sentences: GGA (position, altitude, satellites in use,
    /// HDOP), RMC (position, fix status) and GSA (PDOP, HDOP, VDOP). Sentences with a wrong or
    /// missing checksum are ignored. A lost fix (GGA quality 0, RMC status V) clears position and
    /// satellites to 0.
    /// </summary>
    public class NmeaParser
    {
        public decimal Latitude = 0;
        public decimal Longitude = 0;
        public decimal Altitude = 0;
        public int Satellites = 0;
        public double HDOP = 0;
        public double VDOP = 0;
        public double PDOP = 0;

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Parses one sentence such as "$GPGGA,...*47". Returns true when it was a checked GGA,
        /// RMC or GSA sentence.
        /// </summary>
        public bool Parse(string sentence)
        {
            sentence = sentence.Trim();
            int star = sentence.LastIndexOf('*');
            if (!sentence.StartsWith("$") || star < 0 || star + 3 != sentence.Length)
            {
                return false;
            }

            byte sum = 0;
            for (int i = 1; i < star; i++)
            {
                sum ^= (byte)sentence[i];
            }
            int given;
            if (!int.TryParse(sentence.Substring(star + 1), NumberStyles.HexNumber, Invariant, out given) || given != sum)
            {
                return false;
            }

            string[] f = sentence.Substring(1, star - 1).Split(',');
            if (f[0].Length < 3)
            {
                return false;
            }
            // The talker (GP, GN, ...) does not matter, only the sentence type.
            try
            {
                switch (f[0].Substring(f[0].Length - 3))
                {
                    case "GGA":
                        return this.ParseGGA(f);
                    case "RMC":
                        return this.ParseRMC(f);
                    case "GSA":
                        return this.ParseGSA(f);
                }
            }
            catch (FormatException)
            {
            }
            return false;
        }

        // GGA,time,lat,N/S,lon,E/W,quality,satellites,HDOP,altitude,M,geoid,M,age,station
        private bool ParseGGA(string[] f)
        {
            if (f.Length < 10)
            {
                return false;
            }
            if (f[6] == "" || f[6] == "0")
            {
                this.NoFix();
                this.HDOP = ToDouble(f[8]);
                return true;
            }
            this.Latitude = Coordinate(f[2], f[3]);
            this.Longitude = Coordinate(f[4], f[5]);
            this.Satellites = f[7] == "" ? 0 : int.Parse(f[7], Invariant);
            this.HDOP = ToDouble(f[8]);
            this.Altitude = f[9] == "" ? 0 : decimal.Parse(f[9], NumberStyles.Float, Invariant);
            return true;
        }

        // RMC,time,status,lat,N/S,lon,E/W,speed,course,date,variation,E/W
        private bool ParseRMC(string[] f)
        {
            if (f.Length < 7)
            {
                return false;
            }
            if (f[2] != "A")
            {
                this.NoFix();
                return true;
            }
            this.Latitude = Coordinate(f[3], f[4]);
            this.Longitude = Coordinate(f[5], f[6]);
            return true;
        }

        // GSA,mode,fix type,12 satellite PRNs,PDOP,HDOP,VDOP
        private bool ParseGSA(string[] f)
        {
            if (f.Length < 18)
            {
                return false;
            }
            this.PDOP = ToDouble(f[15]);
            this.HDOP = ToDouble(f[16]);
            this.VDOP = ToDouble(f[17]);
            return true;
        }

        private void NoFix()
        {
            this.Latitude = 0;
            this.Longitude = 0;
            this.Altitude = 0;
            this.Satellites = 0;
        }

        private static double ToDouble(string s)
        {
            return s == "" ? 0 : double.Parse(s, NumberStyles.Float, Invariant);
        }

        /// <summary>
        /// "ddmm.mmmm" or "dddmm.mmmm" with its hemisphere to signed decimal degrees.
        /// </summary>
        private static decimal Coordinate(string value, string hemisphere)
        {
            if (value == "")
            {
                return 0;
            }
            decimal v = decimal.Parse(value, NumberStyles.Float, Invariant);
            decimal degrees = Math.Floor(v / 100);
            decimal result = degrees + (v - degrees * 100) / 60;
            if (hemisphere == "S" || hemisphere == "W")
            {
                result = -result;
            }
            return result;
        }
    }
}
