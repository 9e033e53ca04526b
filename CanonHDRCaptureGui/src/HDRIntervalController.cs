using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Timer = System.Threading.Timer;

namespace CanonHDRCaptureGui {
    /// <summary>
    /// Runs HDR sequences between Setting.StartTime and Setting.EndTime, either once (Single), back
    /// to back (Continuous), or every Setting.Interval.
    /// </summary>
    public class HDRIntervalController {
        private Timer timer;
        private Timer endTimer;
        private HDRSequenceController sequenceController;
        private HDRIntervalSettings setting;
        private bool running = false;
        private bool startNext = false;
        private DateTime currentStart;
        private DateTime currentEnd;


        public HDRIntervalController(Control context) {
            // Both timers share one callback; the end timer firing after EndTime makes the
            // callback take its stop branch.
            timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            endTimer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool Start() {
            if (Running) {
                return false;
            }
            if (SequenceController == null || Setting == null || Setting.SequenceSetting == null) {
                return false;
            }
            Console.Out.WriteLine("starting timer...");
            TimeSpan start;
            TimeSpan end;
            lock (this) {
                currentStart = Setting.StartTime;
                currentEnd = Setting.EndTime;
                start = currentStart - DateTime.Now;
                end = currentEnd - DateTime.Now;
                // Example: a start 5 minutes ago and an end in 10 minutes fires the first sequence
                // immediately; an end already past returns false without starting.
                if (end > TimeSpan.Zero) { // only start if interval's duration has not elapsed
                    if (start < TimeSpan.Zero) {
                        start = TimeSpan.Zero; // if interval's start was in the past, it's now
                    }
                    // A zero period makes the timer one-shot; repeats are rearmed explicitly in
                    // the callback.
                    timer.Change(start, TimeSpan.Zero);
                    if (!Setting.Single) { // start the end timer only if the interval is non-single
                        endTimer.Change(end, TimeSpan.Zero);
                    }
                    running = true;
                }
                else {
                    return false;
                }
            }
            Console.Out.WriteLine("finished starting");
            return true;
        }

        public void Stop() {
            lock (this) {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                endTimer.Change(Timeout.Infinite, Timeout.Infinite);
                running = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so Finished is raised off the UI thread.
        /// </summary>
        private void TimerCallback(object o) {
            if (currentEnd - DateTime.Now > TimeSpan.Zero) {
                // Only interval mode rearms the timer; continuous mode chains sequences from the
                // finished handler, and single mode runs once.
                if (!Setting.Continuous && !Setting.Single) { // only restart the timer if the interval is non-continous
                    timer.Change(Setting.Interval, TimeSpan.Zero);
                }
                if (SequenceController.SequenceRunning) { // if the sequence is still running, set a flag to restart
                                                          // it when the sequence finishes and restart the timer if necessary
                    startNext = true;
                } else { // if the sequence is finished, restart it and restart the timer if necessary
                    SequenceController.startHDRSequence(Setting.SequenceSetting);
                }
            } else { // if interval's end elapsed -- stop
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                endTimer.Change(Timeout.Infinite, Timeout.Infinite);
                running = false;
                OnFinished(new EventArgs());
            }
        }

        /// <summary>
        /// Handles the finish on another thread via BeginInvoke, so starting the next sequence does
        /// not happen inside the controller's own finished event.
        /// </summary>
        void sequenceController_HDRSequenceFinished(object sender, EventArgs e) {
            SimpleDelegate d = new SimpleDelegate(sequenceController_HDRSequenceFinished);
            d.BeginInvoke(null, null);
        }

        void sequenceController_HDRSequenceFinished() {
            if (!running) { // if the interval is not running, do nothing
                return;
            }
            if (currentEnd - DateTime.Now > TimeSpan.Zero) { // if interval's end has not elapsed...
                // In continuous mode the next sequence starts right away; a deferred interval
                // start is also served here.
                if (startNext || Setting.Continuous) { // and the flag is set, start the sequence
                    startNext = false;
                    SequenceController.startHDRSequence(Setting.SequenceSetting);
                } else if (Setting.Single) { // if the interval is single, break out of the timer and stop
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    endTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    running = false;
                    OnFinished(new EventArgs());
                } // else if the flag is not set, the next sequence will be started by the timer at the interval start
            } else { // if interval's end elapsed -- stop
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                endTimer.Change(Timeout.Infinite, Timeout.Infinite);
                running = false;
                OnFinished(new EventArgs());
            }
        }


        public HDRSequenceController SequenceController {
            get {
                return sequenceController;
            }
            set {
                // Unhooks the old controller first so its finished events no longer drive this
                // interval.
                if (sequenceController != null) {
                    sequenceController.HDRSequenceFinished -= sequenceController_HDRSequenceFinished;
                }
                sequenceController = value;
                if (sequenceController != null) {
                    sequenceController.HDRSequenceFinished += sequenceController_HDRSequenceFinished;
                }
            }
        }

        public HDRIntervalSettings Setting {
            get {
                return setting;
            }
            set {
                setting = value;
            }
        }

        public bool Running {
            get {
                return running;
            }
        }

        public event EventHandler Finished;

        private void OnFinished(EventArgs e) {
            if (Finished != null) {
                Finished(this, e);
            }
        }
    }
}
