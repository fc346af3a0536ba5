using System;

namespace GWatch
{
    /// <summary>
    /// One countdown. Time is the number of milliseconds left; tmrCountdown calls Update once a
    /// second while Running, and Update takes off the time that really passed since the last
    /// Update or Start.
    /// </summary>
    public class CountDown
    {
        public delegate void TimeOverHandler(object sender);
        public event TimeOverHandler TimeOver;

        public int ID;
        public bool Running;
        public bool Deleted;
        public long Time;

        // Environment.TickCount of the last Start or Update
        private int LastTick;

        public CountDown()
        {
            ID = 0;
            Time = 0;
            Running = false;
            Deleted = false;
        }

        public void Start()
        {
            LastTick = Environment.TickCount;
            Running = true;
        }

        /// <summary>
        /// Takes off the time since the last Update, so a later Start carries on from the
        /// moment of the stop. Stopping never raises TimeOver.
        /// </summary>
        public void Stop()
        {
            if (Running)
            {
                Time -= Environment.TickCount - LastTick;
                if (Time < 0)
                {
                    Time = 0;
                }
            }
            Running = false;
        }

        /// <summary>
        /// On reaching zero the countdown stops with Time 0 and TimeOver is raised; as it is no
        /// longer running, later timer ticks do not raise it again.
        /// </summary>
        public void Update()
        {
            if (!Running)
            {
                return;
            }
            int Now = Environment.TickCount;
            // int subtraction stays right across the wrap of TickCount
            Time -= Now - LastTick;
            LastTick = Now;
            if (Time <= 0)
            {
                Time = 0;
                Running = false;
                if (TimeOver != null)
                {
                    TimeOver(this);
                }
            }
        }

        public void AddSecond(long s)
        {
            Time += s * 1000;
            if (Time < 0)
            {
                Time = 0;
            }
        }

        public void AddMinute(int m)
        {
            AddSecond(m * 60L);
        }

        public void AddHour(int h)
        {
            AddSecond(h * 3600L);
        }
    }
}
