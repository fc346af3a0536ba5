/*
 * Runs the watch application: Program keeps the device out of sleep for as long as the main form
 * is open, then may switch the Bluetooth radio off before it releases that request. Variables
 * holds the application's settings and runtime objects as public static fields, so every form and
 * helper reads and writes one shared copy, and the defaults here stay in force until something
 * overwrites them. Images is a similar static holder for bitmaps. Many buttons have a P-suffixed
 * pressed counterpart, and every entry stays null until it is assigned. Crypto turns strings into
 * Base64 Triple DES ciphertext and back, with the key derived from a seed string through an MD5
 * hex digest.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.SharedSource.Bluetooth;

namespace GWatch
{
    /// <summary>
    /// Application.Run blocks until frmMain closes, so the Bluetooth shutdown and the power release
    /// below happen only after the UI has exited. The unattended-mode request is made before the
    /// form exists and is cleared as the very last step.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            //prevent device to sleep
            Functions.PowerPolicyNotify(Functions.PPN_UNATTENDEDMODE, true);

            //start app
            Application.Run(new frmMain());

            //turn off bt if needed
            if (Variables.DisableBTAfterExit == true)
            {
                // A fresh BluetoothRadio instance is used here, so this step does not depend on
                // whether Variables.BT was ever assigned.
                BluetoothRadio br = new BluetoothRadio();
                // The mode is written only when the radio is not already off, so a radio that is
                // already off is left untouched.
                if (br.BluetoothRadioMode != BluetoothRadioMode.Off)
                {
                    br.BluetoothRadioMode = BluetoothRadioMode.Off;
                }
            }

            //allow device to sleep
            Functions.PowerPolicyNotify(Functions.PPN_UNATTENDEDMODE, false);
        }
    }

    /// <summary>
    /// Every field is static and mutable, so a change made by one form is seen by all the others
    /// for the rest of the process.
    /// </summary>
    public class Variables
    {
        /// <summary>
        /// The class holds no instance state, so an object created through this constructor carries
        /// nothing of its own.
        /// </summary>
        public Variables()
        {
        }

        //settings
        public static string Version = "0.6.4";
        /// <summary>
        /// Nothing in this class enforces the range in the comment, so whatever code sets this
        /// value has to keep it inside that range.
        /// </summary>
        public static int RefreshRate = 20; //16-40
        public static bool DisableBTAfterExit = false;

        //gps
        public static int GPSDriver = 0;
        /// <summary>
        /// The gps field starts out null, so any code that uses it has to handle the case where no
        /// GPS object has been created yet.
        /// </summary>
        public static MyGPS gps = null;
        public static SoundPlayer SndPlayer = new SoundPlayer();

        //mainscreen
        public static double ScreenRatioX = 1;
        public static double ScreenRatioY = 1;
        public static Color BGColor = Color.FromArgb(41, 48, 41); //main
        public static Color FGColor = Color.WhiteSmoke; //main

        //crypto
        public static string KeySeed = "KEY_SEED_PLACEHOLDER"; //rememeber for settings

        //advanced gps stuff
        public static int GPSSensitivity = 19;
        /// <summary>
        /// The field is declared Double but initialised from a float literal; 2.0F converts exactly
        /// to 2.0.
        /// </summary>
        public static Double MinSpeed = 2.0F;
        public static decimal MinDist = 20; //meter

        //gui
        public static System.IntPtr PowerManagement = IntPtr.Zero;
        /// <summary>
        /// Both arrays have 30 slots, and each slot stays null until a bitmap is stored in it.
        /// </summary>
        public static Bitmap[] PressedBmp = new Bitmap[30];
        public static Bitmap[] DisabledBmp = new Bitmap[30];
        public static bool IsDisplayOff = false;

        //bt
        public static BluetoothRadio BT = null;
        public static bool GPSOn = false;

        //serial port settings
        public static string COMPort = "COM1:";
        public static int Baudrate = 4800;

        //skins and languages
        public static string Skin = "default";
        public static string Language = "english"; //loaded language file
        /// <summary>
        /// The array is fixed at 255 entries, and any slot that is never filled stays null.
        /// </summary>
        public static string[] Languages = new string[255];
        public static string LangCreator = "";

        //settings
        public static bool MetricUnits = true;
        public static int AutoSplitInt = 0;
        public static int AutoSplitUnit = 0; //0=meter, 1=km, 2=mile
        public static bool CVibrate = true;
        /// <summary>
        /// The escaped backslashes produce the device path \Windows\Alarm4.wma.
        /// </summary>
        public static string CSound = "\\Windows\\Alarm4.wma";
        public static bool CSoundPlay = true;
        public static string LastFolder = "\\";
        public static bool AlwaysOn = false;
        public static bool LapTime = false;
        public static bool HapticFeedback = true;
        public static bool Animations = true;

        //key settings
        public static string ButtonStartStop = "";
        public static string ButtonSplit = "";
        public static string ButtonBacklight = "";
        public static bool BacklightOffAfterKeyPress = true;

        //remember last selected address (for bt gps)
        public static string BTAddress = "";
        public static string BTName = "";

        //logfiles start/stop
        public static bool GCSave = true;
    }

    /// <summary>
    /// None of these fields is initialised here, so each one is null until it is assigned, and code
    /// that draws them depends on that assignment having happened first.
    /// </summary>
    public class Images
    {
        //MAIN
        public static Bitmap CheckFalse;
        public static Bitmap CheckTrue;
        public static Bitmap Start;
        public static Bitmap Stop;
        public static Bitmap Split;
        public static Bitmap Resume;
        public static Bitmap Reset;
        public static Bitmap GPSOn;
        public static Bitmap GPSWait;
        public static Bitmap GPSOff;
        public static Bitmap StartP; //pressed
        public static Bitmap StopP; //pressed
        public static Bitmap SplitP; //pressed
        public static Bitmap ResumeP; //pressed
        public static Bitmap ResetP; //pressed
        public static Bitmap GPSOnP; //pressed
        public static Bitmap GPSWaitP; //pressed
        public static Bitmap GPSOffP; //pressed
        public static Bitmap DisplayOff;

        //OPTIONS
        public static Bitmap Exit;
        public static Bitmap Options;
        public static Bitmap Left;
        public static Bitmap Right;
        public static Bitmap OK;
        public static Bitmap Cancel;

        //batt
        public static Bitmap AC;
        public static Bitmap b0;
        public static Bitmap b25;
        public static Bitmap b50;
        public static Bitmap b75;
        public static Bitmap b100;
        public static Bitmap bUnknown;
        public static Bitmap ACP;
        public static Bitmap b0P;
        public static Bitmap b25P;
        public static Bitmap b50P;
        public static Bitmap b75P;
        public static Bitmap b100P;
        public static Bitmap bUnknownP;

        //slide
        public static Bitmap Up;
        public static Bitmap Down;

        //events
        public static Bitmap EExit;
        public static Bitmap EStopwatch;
        public static Bitmap ECountdown;
        public static Bitmap Lefts;
        public static Bitmap Rights;

        //gpxactivity
        public static Bitmap csv;
        public static Bitmap kml;
        public static Bitmap delete;
        public static Bitmap gpx;

        //gps
        public static Bitmap gps_back;
        public static Bitmap gps_options;

        //other
        public static Bitmap SlideDown;
        public static Bitmap EMap;
        public static Bitmap LeftSkin;
        public static Bitmap RightSkin;
    }

    /// <summary>
    /// Encryption and decryption share the same key derivation and cipher settings, so a string
    /// round-trips only when both sides use the same seed.
    /// </summary>
    public class Crypto //3des crypto (for keyfile&config file)
    {
        public Crypto()
        {
        }

        /// <summary>
        /// Trims the input, encrypts its ASCII bytes and returns Base64. With ECB and a key fixed
        /// by the seed, equal inputs always give equal outputs. ASCIIEncoding replaces any
        /// non-ASCII character with '?', so such characters do not survive a round trip.
        /// </summary>
        public static string encrypt3des(string input, string key_seed)
        {
            // MD5 gives 16 bytes, formatted as 32 lowercase hex characters. The first 24
            // characters, taken as ASCII, become the 24-byte Triple DES key, which is three 8-byte
            // DES keys.
            string keystring = MD5SUM(System.Text.Encoding.ASCII.GetBytes(key_seed)).Substring(0, 24);

            //some filtering
            input = input.Trim();

            //to bytearray
            System.Text.ASCIIEncoding ASCIIEncoding = new System.Text.ASCIIEncoding();

            //init cryptoservice
            System.Security.Cryptography.TripleDES TripleDES = System.Security.Cryptography.TripleDES.Create();
            // Zero padding fills out the last 8-byte block with zeros: a 13-byte input gives 16
            // bytes of ciphertext, while a 16-byte input gets no extra block.
            TripleDES.Padding = System.Security.Cryptography.PaddingMode.Zeros;
            TripleDES.Mode = System.Security.Cryptography.CipherMode.ECB;

            //set key (dont use IV as this creates random output)
            TripleDES.Key = ASCIIEncoding.GetBytes(keystring);
            TripleDES.GenerateIV();

            //mem stream
            MemoryStream ms = new MemoryStream();

            //cryptostream
            System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, TripleDES.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);

            //enCrYpt
            cs.Write(ASCIIEncoding.GetBytes(input), 0, ASCIIEncoding.GetByteCount(input));
            // This call must come before ms.ToArray(), because it encrypts and writes the final
            // padded block; without it, a trailing partial block would be missing from the output.
            cs.FlushFinalBlock();

            //retrieve stream
            byte[] ciphertext = ms.ToArray();

            //disposal
            ms.Close();
            cs.Close();

            //return crypted string
            return Convert.ToBase64String(ciphertext, 0, ciphertext.GetLength(0)).Trim();
        }

        /// <summary>
        /// Reverses encrypt3des using the same key derivation. The input must be valid Base64, or
        /// Convert.FromBase64String throws a FormatException. Every NUL is removed from the result,
        /// which strips the zero padding along with any NUL that was in the plaintext.
        /// </summary>
        public static string decrypt3des(string input, string key_seed)
        {
            //decrypt string
            string keystring = MD5SUM(System.Text.Encoding.ASCII.GetBytes(key_seed)).Substring(0, 24);

            //to bytearray
            System.Text.ASCIIEncoding ASCIIEncoding = new System.Text.ASCIIEncoding();

            //init cryptoservice
            System.Security.Cryptography.TripleDES TripleDES = System.Security.Cryptography.TripleDES.Create();
            // These settings must match encrypt3des exactly, or the bytes that come out will not
            // be the original text.
            TripleDES.Padding = System.Security.Cryptography.PaddingMode.Zeros;
            TripleDES.Mode = System.Security.Cryptography.CipherMode.ECB;

            //set key
            TripleDES.Key = ASCIIEncoding.GetBytes(keystring);

            //from base64 to regular byte arr
            Byte[] b = Convert.FromBase64String(input);

            //to memstream
            System.IO.MemoryStream ms = new MemoryStream(b, 0, b.Length);

            //create decryptor
            System.Security.Cryptography.ICryptoTransform cryptTransform = TripleDES.CreateDecryptor();

            //decrypt in memory over cryptostream
            System.Security.Cryptography.CryptoStream crStr = new System.Security.Cryptography.CryptoStream(ms, cryptTransform, System.Security.Cryptography.CryptoStreamMode.Read);
            // A StreamReader built on a stream alone decodes as UTF-8, which reads ASCII bytes
            // unchanged.
            System.IO.StreamReader srDecrypt = new System.IO.StreamReader(crStr);

            //return decrypted string
            return srDecrypt.ReadToEnd().Replace("\0", "");

        }

        /// <summary>
        /// Hashes the given bytes and returns the digest as lowercase hex with BitConverter's
        /// dashes removed; for example, bytes shown as 0A-1B become "0a1b". Encryption and
        /// decryption both call this, so they always derive the same key from the same seed.
        /// </summary>
        private static string MD5SUM(Byte[] FileOrText)
        {
            //Create .NET md5 crypto class
            System.Security.Cryptography.MD5CryptoServiceProvider md5_crypto = new System.Security.Cryptography.MD5CryptoServiceProvider();
            //Compute MD5 hash of file (Stream) / text (byte array)
            byte[] hash = md5_crypto.ComputeHash(FileOrText);
            //Return formatted MD5 (strip "-" out)
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
