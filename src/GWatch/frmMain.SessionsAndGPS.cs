/*
 * Builds and drives the sessions page and the GPS status page of the main form, and exports a
 * recorded session to GPX or CSV. Each export reads sessions\<name>.txt one line at a time,
 * decrypts every line with Crypto.decrypt3des and Variables.KeySeed, splits it on ';', and writes
 * the result to exports\<name>.gpx or exports\<name>.csv. InitSessions creates the cmbYear,
 * cmbMonth and cmbSessions fields and then calls cmbMonth_SelectedIndexChanged to fill the session
 * list. The export handlers rebuild the file path from the bare name that this list holds, so
 * InitSessions has to run before either export button can be used. The OK, Cancel, Back and
 * Options buttons only set PageAfterFade and SubPageAfterFade and then start DoFadeOut.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using ACtrls;
using GWatch.IO.Serial.GPS;

#endregion

namespace GWatch
{
    /// <summary>
    /// Main form.
    /// </summary>
    public partial class frmMain : Form
    {
        #region Define

        /// <summary>
        /// Writes a GPX track for the selected session, overwriting any earlier export of the same
        /// name. Start, StopTime and Resume records only update the timing state. Each Pos record
        /// becomes one trkpt with latitude, longitude, elevation, time and speed.
        /// </summary>
        private void btnGPX_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The export runs only when the list has entries, the selected name is not empty and
            // sessions\<name>.txt exists. Otherwise only the cursor is toggled. The placeholder
            // entry added when a month has no sessions normally fails the existence check.
            if (cmbSessions.Items.Count > 0 &&
                (string) cmbSessions.Items[cmbSessions.SelectedIndex] != "" &&
                (System.IO.File.Exists(Functions.StartupPath + "\\sessions\\" + (string) cmbSessions.Items[cmbSessions.SelectedIndex] + ".txt")))
            {
                // Both streams are declared outside the try so the catch block can close whichever
                // of them was already opened.
                System.IO.StreamReader sessionReader = null;
                System.IO.StreamWriter exportWriter = null;
                // Kept outside the try so the error message can show the record that was being
                // read when the failure happened.
                string line = "";

                try
                {
                    string filename = Functions.StartupPath + "\\sessions\\" + (string) cmbSessions.Items[cmbSessions.SelectedIndex] + ".txt";
                    sessionReader = new System.IO.StreamReader(filename, System.Text.Encoding.Default);
                    // The exports folder is created on the first export.
                    if (!System.IO.Directory.Exists(Functions.StartupPath + @"\exports"))
                    {
                        System.IO.Directory.CreateDirectory(Functions.StartupPath + @"\exports");
                    }
                    // The output path swaps the sessions folder for exports and ".txt" for ".gpx".
                    // For example, sessions\Morning.txt becomes exports\Morning.gpx. The false
                    // argument truncates any existing file.
                    exportWriter = new System.IO.StreamWriter(
                        filename.Replace(Functions.StartupPath + "\\sessions", Functions.StartupPath + "\\exports").Replace(".txt",
                                                                                                                            ".gpx"), false,
                        System.Text.Encoding.Default);

                    exportWriter.WriteLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                    exportWriter.WriteLine(
                        @"<gpx version=""1.1"" creator=""G-Watch"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" schemaLocation=""http://www.topografix.com/GPX/1/1/gpx.xsd"" xmlns=""http://www.topografix.com/GPX/1/1"">");
                    exportWriter.WriteLine(@"  <metadata>");
                    // The session name, with its folder and extension stripped, serves as both the
                    // metadata name and the track name.
                    exportWriter.WriteLine(@"    <name>" + filename.Replace(Functions.StartupPath + "\\sessions\\", "").Replace(".txt", "") +
                                    @"</name>");
                    exportWriter.WriteLine(@"    <desc></desc>");
                    exportWriter.WriteLine(@"    <link href=""http://www.syvarel.example"">");
                    exportWriter.WriteLine(@"      <text>G-Watch by syvarel</text>");
                    exportWriter.WriteLine(@"    </link>");
                    exportWriter.WriteLine(@"  </metadata>");
                    exportWriter.WriteLine(@"  <trk>");
                    exportWriter.WriteLine(@"    <name>" + filename.Replace(Functions.StartupPath + "\\sessions\\", "").Replace(".txt", "") +
                                    @"</name>");
                    // All points go into one trkseg, so a pause in the session does not split the
                    // track.
                    exportWriter.WriteLine(@"    <trkseg>");

                    line = "";
                    string decrypted = "";
                    // en-US is used so that a converted speed is written with a point as the
                    // decimal separator.
                    System.Globalization.CultureInfo culture =
                        new System.Globalization.CultureInfo("en-US");
                    // These hold DateTime.MinValue until a Start record is read. A Pos record that
                    // comes before any Start is therefore timed from that minimum value.
                    System.DateTime timestart = new System.DateTime();
                    System.DateTime timestop = new System.DateTime();
                    int suminterval = 0;
                    // Every non-empty line is one encrypted record. Empty lines are skipped.
                    while ((line = sessionReader.ReadLine()) != null)
                    {
                        if (line.Length > 0)
                        {
                            // After decryption a record holds the action, latitude, longitude,
                            // altitude, speed and a time field, in that order, separated by ';'.
                            decrypted = Crypto.decrypt3des(line, Variables.KeySeed);
                            string[] values = decrypted.Split(';');
                            int index = 0;
                            // A record with eight fields carries a leading stopwatch number, so
                            // every other field is read one position later.
                            if (values.Length == 8)
                            {
                                int number = Convert.ToInt32(values[0]);

                                index = 1;
                            }
                            if (values[index] == "Start")
                            {
                                // The time field is a 15-character stamp. Characters 0-3 are the
                                // year, 4-5 the month, 6-7 the day, 8 is skipped, 9-10 the hour,
                                // 11-12 the minute and 13-14 the second. A shorter field makes
                                // Remove throw, which lands in the catch below.
                                timestart = new System.DateTime(Convert.ToInt32(values[5 + index].Remove(4, 11)),
                                                                Convert.ToInt32(values[5 + index].Remove(6, 9).Remove(0, 4)),
                                                                Convert.ToInt32(values[5 + index].Remove(8, 7).Remove(0, 6)),
                                                                Convert.ToInt32(values[5 + index].Remove(11, 4).Remove(0, 9)),
                                                                Convert.ToInt32(values[5 + index].Remove(13, 2).Remove(0, 11)),
                                                                Convert.ToInt32(values[5 + index].Remove(0, 13)));
                                values[5 + index] = timestart.ToShortDateString() + " " + timestart.ToLongTimeString();
                            }
                            else if (values[index] == "StopTime")
                            {
                                timestop = new System.DateTime(Convert.ToInt32(values[5 + index].Remove(4, 11)),
                                                               Convert.ToInt32(values[5 + index].Remove(6, 9).Remove(0, 4)),
                                                               Convert.ToInt32(values[5 + index].Remove(8, 7).Remove(0, 6)),
                                                               Convert.ToInt32(values[5 + index].Remove(11, 4).Remove(0, 9)),
                                                               Convert.ToInt32(values[5 + index].Remove(13, 2).Remove(0, 11)),
                                                               Convert.ToInt32(values[5 + index].Remove(0, 13)));
                                values[5 + index] = timestop.ToShortDateString() + " " + timestop.ToLongTimeString();
                            }
                            else if (values[index] == "Resume")
                            {
                                System.DateTime dt = new System.DateTime(Convert.ToInt32(values[5 + index].Remove(4, 11)),
                                                                         Convert.ToInt32(
                                                                             values[5 + index].Remove(6, 9).Remove(0, 4)),
                                                                         Convert.ToInt32(
                                                                             values[5 + index].Remove(8, 7).Remove(0, 6)),
                                                                         Convert.ToInt32(
                                                                             values[5 + index].Remove(11, 4).Remove(0, 9)),
                                                                         Convert.ToInt32(
                                                                             values[5 + index].Remove(13, 2).Remove(0, 11)),
                                                                         Convert.ToInt32(values[5 + index].Remove(0, 13)));
                                suminterval += dt.Millisecond - timestart.Millisecond;
                                values[5 + index] = dt.ToShortDateString() + " " + dt.ToLongTimeString();
                            }
                            else if (values[index] == "Pos")
                            {
                                // A point's time is the Start stamp plus the accumulated interval
                                // plus the record's own millisecond offset. For example, with no
                                // interval, an offset of 90000 gives a point 90 seconds after
                                // Start.
                                System.DateTime ts = timestart.AddMilliseconds(suminterval);
                                ts = ts.AddMilliseconds(Convert.ToDouble(values[5 + index]));

                                // Speed is converted only when the field is a number and imperial
                                // units are chosen. 0.621371192 is the kilometre-to-mile factor,
                                // so 10 becomes 6.21371192.
                                if (values[4 + index].Length > 0 && Functions.IsDouble(values[4 + index]) && !Variables.MetricUnits)
                                {
                                    double convspeed = Convert.ToDouble(values[4 + index]);
                                    convspeed = convspeed * 0.621371192;
                                    values[4 + index] = convspeed.ToString("G", culture);
                                }

                                if (exportWriter != null)
                                {
                                    // Latitude and longitude are written as stored, with a comma
                                    // separator turned into a point as the CSV export reads them.
                                    exportWriter.WriteLine(@"      <trkpt lat=""" + values[1 + index].Replace(",", ".") + @""" lon=""" + values[2 + index].Replace(",", ".") + @""">");
                                    exportWriter.WriteLine(@"        <ele>" + values[3 + index] + @"</ele>");
                                    // The timestamp is built field by field in
                                    // yyyy-MM-ddTHH:mm:ss.fffZ form, so the current culture cannot
                                    // change its layout.
                                    exportWriter.WriteLine((@"        <time>" + ts.Year.ToString("D4") + @"-" + ts.Month.ToString("D2") + @"-" +
                                                     ts.Day.ToString("D2") + @"T" + ts.Hour.ToString("D2") + @":" +
                                                     ts.Minute.ToString("D2") + @":" + ts.Second.ToString("D2") + @"." +
                                                     ts.Millisecond.ToString("D3") + @"Z</time>"));
                                    exportWriter.WriteLine(@"        <speed>" + values[4 + index] + @"</speed>");
                                    exportWriter.WriteLine(@"      </trkpt>");
                                }
                            }
                        }
                    }

                    // The closing tags are written only when every record was read without an
                    // exception.
                    exportWriter.WriteLine(@"    </trkseg>");
                    exportWriter.WriteLine(@"  </trk>");
                    exportWriter.WriteLine(@"</gpx>");

                    sessionReader.Close();
                    exportWriter.Close();
                    // On success, message 62 is shown with the full path of the written .gpx file.
                    System.Windows.Forms.MessageBox.Show(
                        Variables.Languages[62] + @":" + "\r\n\r\n" +
                        filename.Replace(Functions.StartupPath + "\\sessions", Functions.StartupPath + "\\exports").Replace(".txt",
                                                                                                                             ".gpx"), "G-Watch",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Asterisk,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1);
                }
                catch (Exception ex)
                {
                    // Closing the writer keeps whatever was already written, so a partial .gpx
                    // file stays in exports after a failure.
                    if (sessionReader != null)
                    {
                        sessionReader.Close();
                    }
                    if (exportWriter != null)
                    {
                        exportWriter.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    // The message shows the exception text and the last line read. That line is
                    // still the encrypted form, not the decrypted fields.
                    System.Windows.Forms.MessageBox.Show(Variables.Languages[63] + @":" + "\r\n" + ex.Message + "\r\n\r\nline: " + line,
                                                         "G-Watch");
                }
            }
            // Reached on every path, including an invalid selection and a failed export, so the
            // wait cursor always ends.
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Writes one CSV row for every non-empty record of the selected session, after a header
        /// row. The rows carry the stopwatch number, action, coordinates, altitude, speed, the
        /// running distance, a readable timestamp and the raw millisecond offset.
        /// </summary>
        private void btnCSV_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Same guard as the GPX export. Nothing happens for the placeholder entry or a missing
            // file.
            if (cmbSessions.Items.Count > 0 &&
                (string) cmbSessions.Items[cmbSessions.SelectedIndex] != "" &&
                (System.IO.File.Exists(Functions.StartupPath + "\\sessions\\" + (string) cmbSessions.Items[cmbSessions.SelectedIndex] +
                                       ".txt")))
            {
                System.IO.StreamReader sessionReader = null;
                System.IO.StreamWriter exportWriter = null;
                // pos1 holds the coordinates of the previous Pos record, and sumdistance holds the
                // distance added up between consecutive Pos records so far.
                MyGPSPosition pos1 = null;
                decimal sumdistance = 0;

                string filename = Functions.StartupPath + "\\sessions\\" + (string) cmbSessions.Items[cmbSessions.SelectedIndex] + ".txt";
                sessionReader = new System.IO.StreamReader(filename, System.Text.Encoding.Default);
                if (!System.IO.Directory.Exists(Functions.StartupPath + @"\exports"))
                {
                    System.IO.Directory.CreateDirectory(Functions.StartupPath + @"\exports");
                }
                // Same path mapping as the GPX export, ending in ".csv". An existing file is
                // overwritten.
                exportWriter = new System.IO.StreamWriter(
                    filename.Replace(Functions.StartupPath + "\\sessions", Functions.StartupPath + "\\exports").Replace(".txt", ".csv"),
                    false, System.Text.Encoding.Default);
                // The header names nine columns and ends with ';', matching the trailing ';' of
                // every row written below.
                exportWriter.WriteLine(@"Stopwatch ID;Action;Longitude;Latitude;Altitude;Speed;Distance;Timestamp;Milliseconds;");
                string line = "";
                string decrypted = "";
                System.DateTime timestart = new System.DateTime();
                System.DateTime timestop = new System.DateTime();
                int suminterval = 0;
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                while ((line = sessionReader.ReadLine()) != null)
                {
                    if (line.Length > 0)
                    {
                        decrypted = Crypto.decrypt3des(line, Variables.KeySeed);
                        string[] values = decrypted.Split(';');
                        int index = 0;
                        // These stay empty unless a branch below fills them, so most rows leave
                        // the distance or millisecond columns blank.
                        string insertmillis = "";
                        string sumdistancestring = "";
                        int number = 0;

                        // For seven-field records, number stays 0, so the Stopwatch ID column
                        // reads 0.
                        if (values.Length == 8)
                        {
                            number = Convert.ToInt32(values[0]);

                            index = 1;
                        }
                        // Only Pos rows keep their coordinates, altitude and speed. Every other
                        // action has those four columns blanked.
                        if (values[index] != "Pos")
                        {
                            values[1 + index] = "";
                            values[2 + index] = "";
                            values[3 + index] = "";
                            values[4 + index] = "";
                        }
                        if (values[index] == "Pos")
                        {
                            try
                            {
                                // The first Pos record has no previous point, so its distance
                                // column stays empty.
                                if (pos1 != null) // distance
                                {
                                    MyGPSPosition pos2 = new MyGPSPosition();
                                    // A comma separator is turned into a point before parsing with
                                    // en-US. This way "48,1" and "48.1" both read as 48.1.
                                    pos2.Longitude = Convert.ToDecimal(values[2 + index].Replace(",", "."), culture);
                                    pos2.Latitude = Convert.ToDecimal(values[1 + index].Replace(",", "."), culture);
                                    Units unit = Units.Kilometers;
                                    if (!Variables.MetricUnits)
                                    {
                                        unit = Units.Miles;
                                    }
                                    // The unit follows the same MetricUnits setting as the speed
                                    // conversion, so distance and speed stay consistent.
                                    decimal distancetemp = MyGPS.CalculateDistance(pos1, pos2, unit);
                                    sumdistance += distancetemp;
                                    // The total is formatted with three decimals and a point. For
                                    // example, legs of 0.4 and 0.25 give "0.650".
                                    sumdistancestring = sumdistance.ToString("0.000").Replace(",", ".");
                                }
                            }
                            catch
                            {
                                // If either position cannot be parsed, this row's distance is left
                                // blank and the total is unchanged.
                                sumdistancestring = "";
                            }
                            try
                            {
                                // The current point becomes the start of the next leg. If it
                                // cannot be parsed, pos1 becomes null. The next valid Pos then
                                // adds no leg and shows no distance, and later legs keep adding to
                                // the earlier total.
                                pos1 = new MyGPSPosition();
                                pos1.Longitude = Convert.ToDecimal(values[2 + index].Replace(",", "."), culture);
                                pos1.Latitude = Convert.ToDecimal(values[1 + index].Replace(",", "."), culture);
                            }
                            catch
                            {
                                pos1 = null;
                            }
                        }
                        // Start sets the base time for every later offset. Its row shows the
                        // parsed date and time, with the millisecond column empty.
                        if (values[index] == "Start")
                        {
                            timestart = new System.DateTime(Convert.ToInt32(values[5 + index].Remove(4, 11)),
                                                            Convert.ToInt32(values[5 + index].Remove(6, 9).Remove(0, 4)),
                                                            Convert.ToInt32(values[5 + index].Remove(8, 7).Remove(0, 6)),
                                                            Convert.ToInt32(values[5 + index].Remove(11, 4).Remove(0, 9)),
                                                            Convert.ToInt32(values[5 + index].Remove(13, 2).Remove(0, 11)),
                                                            Convert.ToInt32(values[5 + index].Remove(0, 13)));
                            values[5 + index] = timestart.ToShortDateString() + " " + timestart.ToLongTimeString();
                        }
                        else if (values[index] == "StopTime")
                        {
                            // StopTime is stored so the next Resume can measure how long the pause
                            // lasted.
                            timestop = new System.DateTime(Convert.ToInt32(values[5 + index].Remove(4, 11)),
                                                           Convert.ToInt32(values[5 + index].Remove(6, 9).Remove(0, 4)),
                                                           Convert.ToInt32(values[5 + index].Remove(8, 7).Remove(0, 6)),
                                                           Convert.ToInt32(values[5 + index].Remove(11, 4).Remove(0, 9)),
                                                           Convert.ToInt32(values[5 + index].Remove(13, 2).Remove(0, 11)),
                                                           Convert.ToInt32(values[5 + index].Remove(0, 13)));
                            values[5 + index] = timestop.ToShortDateString() + " " + timestop.ToLongTimeString();
                        }
                        else if (values[index] == "Resume")
                        {
                            System.DateTime dt = new System.DateTime(Convert.ToInt32(values[5 + index].Remove(4, 11)),
                                                                     Convert.ToInt32(values[5 + index].Remove(6, 9).Remove(0, 4)),
                                                                     Convert.ToInt32(values[5 + index].Remove(8, 7).Remove(0, 6)),
                                                                     Convert.ToInt32(values[5 + index].Remove(11, 4).Remove(0, 9)),
                                                                     Convert.ToInt32(values[5 + index].Remove(13, 2).Remove(0, 11)),
                                                                     Convert.ToInt32(values[5 + index].Remove(0, 13)));
                            // The pause runs from the last StopTime stamp to this Resume.
                            suminterval += (int)(dt - timestop).TotalMilliseconds;
                            values[5 + index] = dt.ToShortDateString() + " " + dt.ToLongTimeString();
                        }
                        else if (values[index] == "Reset")
                        {
                            // Reset only reformats its stamp for display. It changes neither
                            // timestart nor the accumulated pause time.
                            System.DateTime dt = new System.DateTime(Convert.ToInt32(values[5 + index].Remove(4, 11)),
                                                                     Convert.ToInt32(values[5 + index].Remove(6, 9).Remove(0, 4)),
                                                                     Convert.ToInt32(values[5 + index].Remove(8, 7).Remove(0, 6)),
                                                                     Convert.ToInt32(values[5 + index].Remove(11, 4).Remove(0, 9)),
                                                                     Convert.ToInt32(values[5 + index].Remove(13, 2).Remove(0, 11)),
                                                                     Convert.ToInt32(values[5 + index].Remove(0, 13)));

                            values[5 + index] = dt.ToShortDateString() + " " + dt.ToLongTimeString();
                        }
                        else
                        {
                            // Any other action, including Pos, stores milliseconds since Start;
                            // the raw value is kept in its own column and the timestamp is shown
                            // as Start plus that offset. Only Stop stores the running time with
                            // the pauses left out, so the pauses so far are added back to it.
                            System.DateTime dt = timestart;
                            // For example, Start at 0 s, StopTime at 10 s and Resume at 25 s make
                            // suminterval 15000. A Stop record storing 20000 is then shown at
                            // Start + 35 s, while a Pos storing 20000 is shown at Start + 20 s.
                            dt = dt.AddMilliseconds(Convert.ToDouble(values[5 + index]) + (values[index] == "Stop" ? suminterval : 0));
                            insertmillis = values[5 + index];
                            values[5 + index] = dt.ToShortDateString() + " " + dt.ToLongTimeString();
                        }

                        // This is the same imperial speed conversion as in the GPX export. For
                        // non-Pos rows the speed was blanked, so the length check skips them.
                        if (values[4 + index].Length > 0 && Functions.IsDouble(values[4 + index]) && !Variables.MetricUnits)
                        {
                            double convspeed = Convert.ToDouble(values[4 + index]);
                            convspeed = convspeed * 0.621371192;
                            values[4 + index] = convspeed.ToString("G", culture);
                        }

                        // Longitude is written before latitude to match the header. This is the
                        // reverse of the field order in the stored record.
                        string row = number + ";" + values[index] + ";" + values[2 + index] + ";" + values[1 + index] + ";" +
                                      values[3 + index] + ";" + values[4 + index] + ";" +
                                      sumdistancestring + ";" + values[5 + index] + ";" +
                                      insertmillis + ";";

                        if (exportWriter != null) // if csv
                        {
                            exportWriter.WriteLine(row);
                        }
                    }
                }
                // The streams are closed only after the last record, and then the path of the
                // written .csv is shown with message 62.
                sessionReader.Close();
                exportWriter.Close();
                System.Windows.Forms.MessageBox.Show(
                    Variables.Languages[62] + @":" + "\r\n\r\n" +
                    filename.Replace(Functions.StartupPath + "\\sessions", Functions.StartupPath + "\\exports").Replace(".txt", ".csv"),
                    "G-Watch",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Serves as the handler for both the year and the month combo boxes. It rebuilds the
        /// session list from the files in the sessions folder whose creation time falls in the
        /// selected year and month.
        /// </summary>
        private void cmbMonth_SelectedIndexChanged(object sender)
        {
            // Returns early while cmbSessions does not exist yet, so the handler cannot touch the
            // list before InitSessions has created it.
            if (cmbSessions == null)
            {
                return;
            }
            cmbSessions.Items.Clear();
            if (System.IO.Directory.Exists(Functions.StartupPath + @"\sessions"))
            {
                // GetFiles returns full file paths, not subfolders, and they are filtered one by
                // one below.
                string[] subDirectories = System.IO.Directory.GetFiles(Functions.StartupPath + @"\sessions\");
                foreach (string subDirectory in subDirectories)
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(subDirectory);
                    System.DateTime dt = fileInfo.CreationTime;
                    // Month item i stands for month i + 1, and the year item text is parsed as a
                    // number. The file's creation time is used, not its name.
                    if (dt.Year == Convert.ToInt32((string) cmbYear.Items[cmbYear.SelectedIndex]) &&
                        dt.Month == cmbMonth.SelectedIndex + 1)
                    {
                        // The file that Writer currently has open is left out of the list,
                        // presumably the session still being recorded.
                        if ((Writer == null) || (Writer.FileName != subDirectory))
                        {
                            // The ".txt" and the sessions folder prefix (with the '/' Mono puts after it)
                            // are stripped, leaving the bare session name that the export handlers
                            // rebuild the path from.
                            cmbSessions.Items.Add(subDirectory.Replace(".txt", "").Replace(Functions.StartupPath + "\\sessions\\", "").TrimStart('/'));
                        }
                    }
                }
            }

            // Names are sorted and the last one is selected.
            if (cmbSessions.Items.Count > 0)
            {
                cmbSessions.Items.Sort();
                cmbSessions.SelectedIndex = cmbSessions.Items.Count - 1;
            }
            else
            {
                // With no matching files, a single text entry (message 57) is shown. The export
                // handlers find no file for it.
                cmbSessions.Items.Add(Variables.Languages[57]);
                cmbSessions.SelectedIndex = 0;
            }
            try
            {
                // Any exception from the repaint request is swallowed. The list has already been
                // rebuilt by this point.
                Invalidate(frmM.CurrentSubpage.MovableRect);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns to the page named "pMenu", on its first subpage. If no such page exists,
        /// PageAfterFade keeps its previous value.
        /// </summary>
        private void btnSessionOK_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            SubPageAfterFade = 0;
            int pos = 0;
            // PageAfterFade takes the index of "pMenu" in frmM.Pages, counted while walking the
            // collection.
            foreach (APage page in frmM.Pages)
            {
                if (page.Name == "pMenu")
                {
                    PageAfterFade = pos;
                    break;
                }
                pos++;
            }
            DoFadeOut(AFadeDirection.BottomToTop);
        }

        /// <summary>
        /// Does exactly the same as the OK button: both go back to the first subpage of "pMenu"
        /// without any further action.
        /// </summary>
        private void btnSessionCancel_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            SubPageAfterFade = 0;
            int pos = 0;
            foreach (APage page in frmM.Pages)
            {
                if (page.Name == "pMenu")
                {
                    PageAfterFade = pos;
                    break;
                }
                pos++;
            }
            DoFadeOut(AFadeDirection.BottomToTop);
        }

        /// <summary>
        /// Builds the sessions page once: year, month and session pickers, the GPX and CSV export
        /// buttons, and OK and Cancel in the bottom bar.
        /// </summary>
        private void InitSessions()
        {
            // The page is built only once. Later calls return at once because SessionsLoaded stays
            // true.
            if (SessionsLoaded)
            {
                return;
            }

            APage pSessions = new APage();
            pSessions.Name = "pSessions";

            ASubPage sSessions = new ASubPage();
            sSessions.Name = "sSessions";
            // The movable area stops 40 pixels above the bottom, leaving room for the OK and
            // Cancel bar.
            sSessions.MovableRect = new Rectangle(0, 0, AScale.FullWidth(), AScale.FullHeight() - 40);

            ALabel lblSessions = new ALabel();
            lblSessions.Owner = this;
            lblSessions.Rectangle = new Rectangle(7, 7, AScale.FullWidth() - 14, 30);
            lblSessions.Text = Variables.Languages[45];
            lblSessions.LangID = 45;
            sSessions.Movable.Add(lblSessions);

            // The years run from the oldest session file to now. The file's creation time is used,
            // as cmbMonth_SelectedIndexChanged lists the sessions by it.
            int firstYear = DateTime.Now.Year;
            // firstYear starts at the current year, so the year list always has at least one entry
            // even when the folder is missing or empty.
            if (System.IO.Directory.Exists(Functions.StartupPath + @"\sessions"))
            {
                foreach (string file in System.IO.Directory.GetFiles(Functions.StartupPath + @"\sessions\"))
                {
                    int year = new System.IO.FileInfo(file).CreationTime.Year;
                    if (year < firstYear)
                    {
                        firstYear = year;
                    }
                }
            }

            cmbYear = new ACmbBox();
            cmbYear.Name = "cmbYear";
            cmbYear.Owner = this;
            cmbYear.Top = sSessions.GetNextMovableY() / AScale.Ratio;
            // Year items run in ascending order from firstYear to the current year inclusive. For
            // example, a first year two years back gives three items.
            for (int y = firstYear; y <= DateTime.Now.Year; y++)
            {
                cmbYear.Items.Add(y.ToString());
            }
            // The current year is selected. The handler is attached only after this selection is
            // made.
            cmbYear.SelectedIndex = cmbYear.Items.Count - 1;
            cmbYear.SelectedIndexChanged += new ACmbBox.SelectedIndexChangedHandler(cmbMonth_SelectedIndexChanged);
            sSessions.Movable.Add(cmbYear);

            cmbMonth = new ACmbBox();
            cmbMonth.Name = "cmbMonth";
            cmbMonth.Owner = this;
            // Each control's top comes from sSessions.GetNextMovableY() divided by AScale.Ratio,
            // so the controls stack in the order they are added.
            cmbMonth.Top = sSessions.GetNextMovableY() / AScale.Ratio;
            // Item i is month i + 1, which is how cmbMonth_SelectedIndexChanged reads it.
            string[] monthNames = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthNames;
            // MonthNames holds 13 entries, the last one empty in the Gregorian calendar, so only
            // the first 12 are added.
            for (int m = 0; m < 12; m++)
            {
                cmbMonth.Items.Add(monthNames[m]);
            }
            // The current month is preselected, so the initial list shows this month's sessions.
            cmbMonth.SelectedIndex = DateTime.Now.Month - 1;
            cmbMonth.SelectedIndexChanged += new ACmbBox.SelectedIndexChangedHandler(cmbMonth_SelectedIndexChanged);
            sSessions.Movable.Add(cmbMonth);

            // cmbSessions is created empty. Its items come only from
            // cmbMonth_SelectedIndexChanged.
            cmbSessions = new ACmbBox();
            cmbSessions.Name = "cmbSessions";
            cmbSessions.Owner = this;
            cmbSessions.Top = sSessions.GetNextMovableY() / AScale.Ratio;
            sSessions.Movable.Add(cmbSessions);

            lblExport = new ALabel();
            lblExport.Name = "lblExport";
            lblExport.Owner = this;
            lblExport.Rectangle = new Rectangle(7, sSessions.GetNextMovableY() / AScale.Ratio + 7, AScale.FullWidth() - 14, 30);
            lblExport.Text = Variables.Languages[56];
            lblExport.LangID = 56;
            sSessions.Movable.Add(lblExport);

            btnGPX = new AButton();
            btnGPX.Name = "btnGPX";
            btnGPX.Owner = this;
            // The GPX button takes the left half of a 40-pixel row below the export label.
            btnGPX.Rectangle = new Rectangle(0, sSessions.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() / 2, 40);
            btnGPX.Image = ASkin.PNGFromFile(@"sessions\gpx");
            btnGPX.Image_p = ASkin.PNGFromFile(@"sessions\gpx_p");
            btnGPX.MouseUp += new AControl.MouseUpHandler(btnGPX_MouseUp);
            btnGPX.Cache(Wallpaper);
            sSessions.Movable.Add(btnGPX);

            btnCSV = new AButton();
            btnCSV.Name = "btnCSV";
            btnCSV.Owner = this;
            // Same row as the GPX button, in the right half.
            btnCSV.Rectangle = new Rectangle(AScale.FullWidth() / 2, btnGPX.Top / AScale.Ratio, AScale.FullWidth() / 2, 40);
            btnCSV.Image = ASkin.PNGFromFile(@"sessions\csv");
            btnCSV.Image_p = ASkin.PNGFromFile(@"sessions\csv_p");
            btnCSV.MouseUp += new AControl.MouseUpHandler(btnCSV_MouseUp);
            btnCSV.Cache(Wallpaper);
            sSessions.Movable.Add(btnCSV);

            btnSessionCancel = new AButton();
            btnSessionCancel.Name = "btnSessionCancel";
            btnSessionCancel.Owner = this;
            // The Cancel and OK buttons are added as sticky controls in the 40-pixel bottom bar,
            // below the movable area.
            btnSessionCancel.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            btnSessionCancel.Image = ASkin.PNGFromFile(@"browser\cancel");
            btnSessionCancel.Image_p = ASkin.PNGFromFile(@"browser\cancel_p");
            btnSessionCancel.MouseUp += new AControl.MouseUpHandler(btnSessionCancel_MouseUp);
            btnSessionCancel.Cache(Wallpaper);
            sSessions.Sticky.Add(btnSessionCancel);

            btnSessionOK = new AButton();
            btnSessionOK.Name = "btnSessionOK";
            btnSessionOK.Owner = this;
            btnSessionOK.Rectangle = new Rectangle(AScale.FullWidth() / 2, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            btnSessionOK.Image = ASkin.PNGFromFile(@"browser\ok");
            btnSessionOK.Image_p = ASkin.PNGFromFile(@"browser\ok_p");
            btnSessionOK.MouseUp += new AControl.MouseUpHandler(btnSessionOK_MouseUp);
            btnSessionOK.Cache(Wallpaper);
            sSessions.Sticky.Add(btnSessionOK);

            // The session list is filled only now that cmbSessions exists.
            cmbMonth_SelectedIndexChanged(cmbMonth);

            // The page is registered with frmM and marked as loaded only after all of its controls
            // exist.
            pSessions.SubPages.Add(sSessions);
            frmM.Pages.Add(pSessions);
            SessionsLoaded = true;
        }

        /// <summary>
        /// Builds the GPS status page once, guarded by GPSLoaded. It has a fixed title, Options and
        /// Back buttons at the bottom, and a stack of labels for status, position and precision
        /// values in between.
        /// </summary>
        private void InitGPS()
        {
            if (GPSLoaded)
            {
                return;
            }

            APage pGPS = new APage();
            pGPS.Name = "pGPS";

            ASubPage sGPS = new ASubPage();
            sGPS.Name = "sGPS";
            // The movable area starts 40 pixels down and is 80 pixels shorter than the screen,
            // leaving room for the title row and the bottom buttons.
            sGPS.MovableRect = new Rectangle(0, 40, AScale.FullWidth(),
                                             AScale.FullHeight() - 80);

            ALabel LTitle = new ALabel();
            LTitle.Owner = this;
            LTitle.Rectangle = new Rectangle(7, 7, AScale.FullWidth() - 14, 30);
            LTitle.Text = Variables.Languages[33];
            LTitle.LangID = 33;
            // The title is sticky, so it stays in place above the movable labels.
            sGPS.Sticky.Add(LTitle);

            AButton btnOptions = new AButton();
            btnOptions.Rectangle = new Rectangle(0, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            btnOptions.Image = ASkin.PNGFromFile(@"gps\options");
            btnOptions.Image_p = ASkin.PNGFromFile(@"gps\options_p");
            btnOptions.MouseUp += btnGPSOptions_MouseUp;
            sGPS.Sticky.Add(btnOptions);

            AButton btnBack = new AButton();
            btnBack.Rectangle = new Rectangle(AScale.FullWidth() / 2, AScale.FullHeight() - 40, AScale.FullWidth() / 2, 40);
            btnBack.Image = ASkin.PNGFromFile(@"gps\back");
            btnBack.Image_p = ASkin.PNGFromFile(@"gps\back_p");
            btnBack.MouseUp += btnGPSBack_MouseUp;
            sGPS.Sticky.Add(btnBack);

            // The status label starts with message 33 and message 34 joined by ": ". The other
            // labels are created without text here.
            lblGPSstatus = new ALabel();
            lblGPSstatus.Name = "lblGPSstatus";
            lblGPSstatus.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14,
                                                   15);
            lblGPSstatus.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            lblGPSstatus.Text = string.Format("{0}: {1}", Variables.Languages[33], Variables.Languages[34]);
            sGPS.Movable.Add(lblGPSstatus);

            // Each label sits 15 pixels high, stacked below the previous one through
            // GetNextMovableY.
            lblLongitude = new ALabel();
            lblLongitude.Name = "lblLongitude";
            lblLongitude.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 15);
            lblLongitude.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGPS.Movable.Add(lblLongitude);

            lblLatitude = new ALabel();
            lblLatitude.Name = "lblLatitude";
            lblLatitude.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 15);
            lblLatitude.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGPS.Movable.Add(lblLatitude);

            lblAltitude = new ALabel();
            lblAltitude.Name = "lblAltitude";
            lblAltitude.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 15);
            lblAltitude.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGPS.Movable.Add(lblAltitude);

            lblValidSats = new ALabel();
            lblValidSats.Name = "lblValidSats";
            lblValidSats.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14,
                                                   15);
            lblValidSats.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGPS.Movable.Add(lblValidSats);

            lblHDOP = new ALabel();
            lblHDOP.Name = "lblHDOP";
            lblHDOP.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 15);
            lblHDOP.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGPS.Movable.Add(lblHDOP);

            lblVDOP = new ALabel();
            lblVDOP.Name = "lblVDOP";
            lblVDOP.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 15);
            lblVDOP.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGPS.Movable.Add(lblVDOP);
            lblPDOP = new ALabel();
            lblPDOP.Name = "lblPDOP";
            lblPDOP.Rectangle = new Rectangle(7, sGPS.GetNextMovableY() / AScale.Ratio, AScale.FullWidth() - 14, 15);
            lblPDOP.fnt = new Font("Tahoma", 9, FontStyle.Regular);
            sGPS.Movable.Add(lblPDOP);
            // The subpage is added to the page, and the page to frmM.Pages, only once all labels
            // exist.
            pGPS.SubPages.Add(sGPS);
            frmM.Pages.Add(pGPS);
            GPSLoaded = true;
        }

        /// <summary>
        /// Goes back to whatever page PageAfterGPS names, on its first subpage.
        /// </summary>
        private void btnGPSBack_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            this.PageAfterFade = PageAfterGPS;
            this.SubPageAfterFade = 0;
            this.DoFadeOut(AFadeDirection.BottomToTop);
        }

        /// <summary>
        /// Opens the GPS section of the options page. The options page is built on first use, with
        /// a wait cursor while InitOptions runs.
        /// </summary>
        private void btnGPSOptions_MouseUp(object sender, MouseEventArgs e, bool Movable)
        {
            if (!OptionsLoaded)
            {
                Cursor.Current = Cursors.WaitCursor;
                InitOptions();
                Cursor.Current = Cursors.Default;
            }
            // The pOptions page is looked up by name only after InitOptions, because the page may
            // not exist before that call.
            PageAfterFade = frmM.PageID("pOptions");
            int pos = 0;
            // SubPageAfterFade takes the index of "subGPSOptions". If no subpage has that name, it
            // keeps its previous value.
            foreach (ASubPage subpage in ((APage) frmM.Pages[PageAfterFade]).SubPages)
            {
                if (subpage.Name == "subGPSOptions")
                {
                    SubPageAfterFade = pos;
                    break;
                }
                pos++;
            }
            // The cmbGPSOptions combo's change handler is called directly, so the subpage reflects
            // its current selection before it is shown.
            APage page = (APage) frmM.Pages[PageAfterFade];
            foreach (ASubPage subpage in page.SubPages)
            {
                if (subpage.Name == "subGPSOptions")
                {
                    foreach (AControl control in subpage.Movable)
                    {
                        if (control.Name == "cmbGPSOptions")
                        {
                            cmbGPSOptions_SelectedIndexChanged(control);
                            break;
                        }
                    }
                }
            }
            // The fade starts only after both the target page and subpage are set.
            DoFadeOut(AFadeDirection.BottomToTop);
        }
        #endregion
    }
}
