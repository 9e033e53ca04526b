/*
 * Describes one scheduled HDR capture: a start and end time, a repeat interval or the single or
 * continuous flags, and the HDR sequence to shoot. Each property setter raises DataChanged only
 * when its value really changes. A mode change in the attached sequence setting is also forwarded
 * as DataChanged, so one event reports any edit. ToString builds a one-line summary of the entry.
 */
using System;
using CanonHDRCaptureShared;

namespace CanonHDRCaptureGui {
    [Serializable]
    public class HDRIntervalSettings {
        private DateTime startTime;
        private DateTime endTime;
        private TimeSpan interval;
        private bool single;
        private bool continuous;
        private HDRSequenceSetting sequenceSetting;

        /// <summary>
        /// Defaults are read at construction: start and end each take the current time, read
        /// separately, and the interval comes from the DefaultRepeatIntervalTicks setting.
        /// </summary>
        public HDRIntervalSettings() {
            sequenceSetting = new HDRSequenceSetting();
            sequenceSetting.ModeChanged += sequenceSetting_ModeChanged;
            startTime = DefaultStartTime;
            endTime = DefaultEndTime;
            interval = DefaultInterval;
            continuous = DefaultContinuous;
            single = DefaultSingle;
        }

        void sequenceSetting_ModeChanged(object sender, EventArgs e) {
            OnDataChanged(new EventArgs());
        }

        public event EventHandler DataChanged;
        protected void OnDataChanged(EventArgs e) {
            if (DataChanged != null)
                DataChanged(this, e);
        }

        #region Properties
        public DateTime StartTime {
            get { return startTime; }
            set { 
                if (startTime != value) {
                    startTime = value;
                    OnDataChanged(new EventArgs());
                }
            }
        }
        public DateTime EndTime {
            get { return endTime; }
            set {
                if (endTime != value) {
                    endTime = value;
                    OnDataChanged(new EventArgs());
                }
            }
        }
        public TimeSpan Interval {
            get { return interval; }
            set {
                if (interval != value) {
                    interval = value;
                    OnDataChanged(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Exposes Interval as a count of 100 ns ticks. The setter goes through Interval, so
        /// DataChanged fires only on a real change; for example, 3000000000 ticks is 300 seconds.
        /// </summary>
        public long IntervalTicks {
            get { return Interval.Ticks; }
            set { Interval = new TimeSpan(value); }
        }
        public bool Single { 
            get { return single; }
            set {
                // Single and Continuous are mutually exclusive. The other flag is cleared through
                // its field before the one DataChanged is raised, so handlers see both flags as
                // they end up.
                if (single != value) {
                    single = value;
                    if (single)
                        continuous = false;
                    OnDataChanged(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Mirror of Single: setting true clears single, but setting false leaves single as it was.
        /// Both flags false is the case where ToString shows the interval.
        /// </summary>
        public bool Continuous {
            get { return continuous; }
            set {
                if (continuous != value) {
                    continuous = value;
                    if (continuous)
                        single = false;
                    OnDataChanged(new EventArgs());
                }
            }
        }
        public HDRSequenceSetting SequenceSetting { 
            get { return sequenceSetting; }
            // Moves the ModeChanged subscription from the old sequence to the new one, so only the
            // current sequence feeds DataChanged. Null is accepted, and replacing the sequence
            // does not itself raise DataChanged.
            set {
                if (sequenceSetting != null)
                    sequenceSetting.ModeChanged -= sequenceSetting_ModeChanged;
                sequenceSetting = value;
                if (sequenceSetting != null)
                    sequenceSetting.ModeChanged += sequenceSetting_ModeChanged;
            }
        }
        #endregion
        #region loading and saving
        public override string ToString() {
            if (SequenceSetting == null)
                return base.ToString();
            string retval = "";
            // The date comes from the startTime field and the clock times from the properties;
            // Continuous is checked before Single.
            retval += "[" + startTime.ToShortDateString() + "] ";
            retval += SequenceSetting.Mode + " ";
            retval += StartTime.ToLongTimeString() + " - ";
            retval += EndTime.ToLongTimeString() + " ";
            if (Continuous)
                retval += "cont.";
            else if (Single)
                retval += "single";
            else
                retval += Interval.Hours + Interval.Days*24 + "h" + Interval.Minutes + "m" + Interval.Seconds + "s";
            return retval;
        }


        #endregion

        #region defaults
        /// <summary>
        /// Each read returns a new DateTime.Now, so two reads a moment apart can differ.
        /// </summary>
        public static DateTime DefaultStartTime {
            get { return DateTime.Now; }
        }
        public static DateTime DefaultEndTime {
            get { return DateTime.Now; }
        }
        public static TimeSpan DefaultInterval {
            get { return new TimeSpan((long)Properties.Settings.Default.DefaultRepeatIntervalTicks); }
        }
        public static bool DefaultSingle {
            get { return false; }
        }
        public static bool DefaultContinuous {
            get { return false; }
        }
        #endregion
    }

}
