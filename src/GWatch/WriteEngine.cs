using System;
using System.IO;
using System.Globalization;

namespace GWatch
{
    /// <summary>
    /// Writes one session log, sessions\yyyyMMdd_HHmmss.txt under the startup path. Every
    /// record is one line, the 3DES-encrypted text "id;action;a;b;c;d;e;" that the GPX and CSV
    /// exports read back.
    /// </summary>
    public class WriteEngine
    {
        private StreamWriter Writer;
        private string m_FileName;

        /// <summary>
        /// Full path of the session file, built the same way Directory.GetFiles returns the
        /// entries of Functions.StartupPath + "\\sessions\\", so the session list can leave the
        /// file being recorded out by comparing the two strings.
        /// </summary>
        public string FileName
        {
            get { return m_FileName; }
        }

        public WriteEngine()
        {
            if (!Directory.Exists(Functions.StartupPath + "\\sessions"))
            {
                Directory.CreateDirectory(Functions.StartupPath + "\\sessions");
            }
            string name = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt";
            m_FileName = Functions.StartupPath + "\\sessions\\" + name;
            // A second session started within the same second goes on in the same file.
            Writer = new StreamWriter(m_FileName, true, System.Text.Encoding.Default);
            // How GetFiles joins folder and name depends on the platform (Mono puts a '/' after
            // the backslash), so the name is taken from its own listing.
            foreach (string file in Directory.GetFiles(Functions.StartupPath + "\\sessions\\"))
            {
                if (Path.GetFileName(file) == name)
                {
                    m_FileName = file;
                }
            }
        }

        /// <summary>
        /// Appends one record. Numbers are written with a '.' decimal point whatever the device
        /// culture, as the exports read the coordinates with en-US rules.
        /// </summary>
        public void WriteData(int id, string action, decimal a, decimal b, decimal c, double d, string e)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4};{5};{6};", id, action, a, b, c, d, e);
            Writer.WriteLine(Crypto.encrypt3des(line, Variables.KeySeed));
            Writer.Flush();
        }

        public void Close()
        {
            Writer.Close();
        }
    }
}
