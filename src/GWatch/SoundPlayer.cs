using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace GWatch
{
    /// <summary>
    /// The alarm player: a list of sound files played one at a time, each looping until
    /// StopPlayback.
    /// </summary>
    public class SoundPlayer : IDisposable
    {
        [DllImport("coredll.dll")]
        private static extern int PlaySound(string pszSound, IntPtr hmod, int fdwSound);

        [DllImport("coredll.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        private const int SND_ASYNC = 0x0001;
        private const int SND_NODEFAULT = 0x0002;
        private const int SND_LOOP = 0x0008;
        private const int SND_FILENAME = 0x00020000;

        private ArrayList Songs = new ArrayList();
        // index of the song last played, -1 before the first
        private int Current = -1;
        private bool m_Playing = false;

        public void AddSong(string file)
        {
            Songs.Add(file);
        }

        /// <summary>
        /// Empties the list; a song already sounding goes on until StopPlayback.
        /// </summary>
        public void ClearList()
        {
            Songs.Clear();
            Current = -1;
        }

        /// <summary>
        /// Sets the wave output volume, percent 0 to 100, the same on both channels.
        /// </summary>
        public void NewVolume(int percent)
        {
            uint vol = (uint)(0xFFFF * percent / 100);
            waveOutSetVolume(IntPtr.Zero, (vol << 16) | vol);
        }

        public bool Playing()
        {
            return m_Playing;
        }

        /// <summary>
        /// Plays the next song of the list, back to the first after the last. The song loops
        /// until StopPlayback. Nothing happens with an empty list.
        /// </summary>
        public void NextSong()
        {
            if (Songs.Count == 0)
            {
                return;
            }
            Current++;
            if (Current >= Songs.Count)
            {
                Current = 0;
            }
            m_Playing = PlaySound((string)Songs[Current], IntPtr.Zero, SND_FILENAME | SND_ASYNC | SND_LOOP | SND_NODEFAULT) != 0;
        }

        public void StopPlayback()
        {
            PlaySound(null, IntPtr.Zero, 0);
            m_Playing = false;
        }

        public void Dispose()
        {
            StopPlayback();
            Songs.Clear();
        }
    }
}
