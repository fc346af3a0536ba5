/*
 * Measures elapsed time and distance travelled, and records split times and split distances.
 * Start, Stop, Resume and Split log a tick from the shared HighPerformance timer and the owner
 * form's AllDistance. Time and distance that pass while stopped are added to pause offsets, which
 * are then subtracted from the open split. The getters treat the index one past the last stored
 * split as the split still in progress.
 */
using System;

using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;


namespace GWatch
{
    class StopWatch
    {
        /// <summary>
        /// This timer is shared by every instance and is never assigned in this class, so it must
        /// be set before any tick-taking or Resume or Split call.
        /// </summary>
        public static HiPerfTimer HighPerformance;
        public long StartTime;
        private long StopTime;
        private long ResumeTime;
        /// <summary>
        /// Paused duration since the last split; Split subtracts it and resets it to zero.
        /// </summary>
        private long SplitResumeTime;

        private long LastSplitTick;
        public decimal StartDistance;
        public decimal StopDistance;
        public decimal ResumeDistance;
        /// <summary>
        /// Distance covered while paused since the last split, subtracted in the same way as
        /// SplitResumeTime.
        /// </summary>
        public decimal SplitResumeDistance;
        public decimal LastSplitDistance;

        public bool Running;
        public bool Started;

        /// <summary>
        /// Zero means no tick is cached yet, so GetTick reads a fresh one.
        /// </summary>
        public long LastTickValue = 0;
        public int LastTick = System.Environment.TickCount;

        public System.Collections.ArrayList SplitTimes = new System.Collections.ArrayList();
        public System.Collections.ArrayList SplitDistances = new System.Collections.ArrayList();

        public bool Deleted;
        public frmMain Owner;
        public int ID;

        public MyGPSPosition FirstPosition;
        public bool FirstPositionLeft;

        public StopWatch(frmMain gwatch)
        {
            Owner = gwatch;
            StartTime = 0;
            StopTime = 0;
            ResumeTime = 0;
            SplitResumeTime = 0;
            ResumeDistance = 0;
            SplitResumeDistance = 0;
            LastSplitDistance = 0;
            StartDistance = 0;
            StopDistance = 0;
            Running = false;
            Started = false;
            SplitTimes.Clear();
            SplitDistances.Clear();
        }

        #region Funktions
        public void Start()
        {
            Start(HighPerformance.GetTick());
        }
        public void Start(long Time)
        {
            StartTime = Time;
            StartDistance = Owner.AllDistance;
            Running = true;
            Started = true;
        }
        public void Stop()
        {
            Stop(HighPerformance.GetTick());
        }
        public void Stop(long Time)
        {
            StopTime = Time;
            StopDistance = Owner.AllDistance;
            Running = false;
        }
        public void Resume()
        {
            Resume(HighPerformance.GetTick());
        }
        /// <summary>
        /// Adds the length of the pause, Duration(StopTime, Time), to both offsets. Example: if the
        /// pause lasts 500 units and AllDistance grew from 12 to 13 while stopped, 500 and 1 are
        /// added.
        /// </summary>
        public void Resume(long Time)
        {
            ResumeTime += HighPerformance.Duration(StopTime, Time);
            SplitResumeTime += HighPerformance.Duration(StopTime, Time);
            ResumeDistance += Owner.AllDistance - StopDistance;
            SplitResumeDistance += Owner.AllDistance - StopDistance;
            StopTime = 0;
            StopDistance = 0;
            Running = true;
        }
        public void Split()
        {
            Split(HighPerformance.GetTick());
        }
        /// <summary>
        /// The first split is measured from StartTime and later splits from LastSplitTick, minus
        /// any pause inside it. Example: with Duration(StartTime, Time) of 2500 and 500 paused,
        /// 2000 is stored. With start distance 10, 1 covered while paused and AllDistance at 15,
        /// the stored distance is 15 - 10 - 1 = 4.
        /// </summary>
        public void Split(long Time)
        {
            if (SplitTimes.Count < 1)
            {
                SplitTimes.Add(HighPerformance.Duration(StartTime, Time) - SplitResumeTime);
                SplitDistances.Add(Owner.AllDistance - StartDistance - SplitResumeDistance);
            }
            else
            {
                SplitTimes.Add(HighPerformance.Duration(LastSplitTick, Time) - SplitResumeTime);
                SplitDistances.Add(Owner.AllDistance - LastSplitDistance - SplitResumeDistance);
            }
            // The pause offsets belong only to the split just closed, so they restart at zero.
            SplitResumeDistance = 0;
            SplitResumeTime = 0;

            LastSplitTick = Time;
            LastSplitDistance = Owner.AllDistance;
        }

        /// <summary>
        /// Caches the high-performance tick for 200 ms of Environment.TickCount, so repeated reads
        /// in one refresh share one tick value.
        /// </summary>
        public long GetTick()
        {
            if (LastTickValue == 0 || System.Environment.TickCount - LastTick > 200)
            {
                LastTickValue = HighPerformance.GetTick();
                LastTick = System.Environment.TickCount;
            }
            return LastTickValue;
        }
        public long GetTotalTime()
        {
            long TotalTime = 0;
            // Using <= also adds the split still in progress, which GetSplitTime returns for index
            // SplitTimes.Count.
            for (int i = 0; i <= SplitTimes.Count; i++)
            {
                TotalTime += GetSplitTime(i);
            }
            return TotalTime;
        }
        public decimal GetTotalDistance()
        {
            decimal TotalDistance = 0;
            for (int i = 0; i <= SplitDistances.Count; i++)
            {
                TotalDistance += GetSplitDistance(i);
            }
            return TotalDistance;
        }

        /// <summary>
        /// An index below Count returns a stored split. A larger index returns the open split,
        /// which runs to the cached current tick while running and to StopTime once stopped.
        /// </summary>
        public long GetSplitTime(int ID)
        {
            if (ID >= SplitTimes.Count)
            {
                if (Running)
                {
                    if (SplitTimes.Count > 0)
                    {
                        return HighPerformance.Duration(LastSplitTick, GetTick()) - SplitResumeTime;
                    }
                    else
                    {
                        return HighPerformance.Duration(StartTime, GetTick()) - SplitResumeTime;
                    }
                }
                else
                {
                    if (SplitTimes.Count > 0)
                    {
                        return HighPerformance.Duration(LastSplitTick, StopTime) - SplitResumeTime;
                    }
                    else
                    {
                        return HighPerformance.Duration(StartTime, StopTime) - SplitResumeTime;
                    }
                }
            }
            else
            {
                return (long)SplitTimes[ID];
            }
        }

        /// <summary>
        /// Follows the same scheme as GetSplitTime. When running, it uses the current AllDistance;
        /// when stopped, it uses StopDistance.
        /// </summary>
        public decimal GetSplitDistance(int ID)
        {
            if (ID >= SplitDistances.Count)
            {
                if (Running)
                {
                    if (SplitDistances.Count > 0)
                    {
                        return Owner.AllDistance - LastSplitDistance - SplitResumeDistance;
                    }
                    else
                    {
                        return Owner.AllDistance - StartDistance - SplitResumeDistance;
                    }
                }
                else
                {
                    if (SplitTimes.Count > 0)
                    {
                        return StopDistance - LastSplitDistance - SplitResumeDistance;
                    }
                    else
                    {
                        return StopDistance - StartDistance - SplitResumeDistance;
                    }
                }
            }
            else
            {
                return (decimal)SplitDistances[ID];
            }
        }
        /// <summary>
        /// Returns a five-item list in this order: the split time, the cumulative time through this
        /// split, the one-based lap number, the split distance, and the speed formatted by
        /// Functions.FormatSpeed.
        /// </summary>
        public System.Collections.ArrayList GetLaptime(int ID)
        {
            System.Collections.ArrayList Temp = new System.Collections.ArrayList();
            Temp.Add(GetSplitTime(ID));
            long TotalTime = 0;
            // The cumulative time sums splits 0 through ID, so for ID 2 it adds three splits.
            for (int i = 0; i <= ID; i++)
            {
                TotalTime += GetSplitTime(i);
            }
            Temp.Add(TotalTime);
            Temp.Add(ID + 1);
            Temp.Add(GetSplitDistance(ID));
            Temp.Add(Functions.FormatSpeed(GetSplitDistance(ID), GetSplitTime(ID)));
            return Temp;

        }
        #endregion
    }
}
