/*
 * Drives the main window's timer list through the Program harness by clicking its buttons by name
 * and reading the timerListBox. Add appends an entry through addButton and names it; AddRun also
 * selects the entry, sets a manual three-shot sequence and an end time. CountSequences hooks
 * HDRSequenceStarted and counts starts under the name of the entry the interval controller holds,
 * so run tests can tell which entry produced each sequence. SerializeEntries, DeserializeEntries
 * and intervalController are reached by name through Gui.Call and Gui.Field, so renaming them
 * breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CanonHDRCaptureGui;
using Xunit;

namespace CanonHDRCaptureTests
{
    /// <summary>
    /// The timer list of the main window: editing, saving and loading it, and running it.
    /// </summary>
    public class TimerListTests
    {
        static ListBox List(Program program)
        {
            // The list box is looked up by control name on every call, so callers always see its
            // current items.
            return Gui.Find<ListBox>(program.Main, "timerListBox");
        }

        static HDRIntervalSettings Add(Program program, string name)
        {
            program.Click(program.Main, "addButton");
            // The new entry is read back as the last item, which relies on addButton appending
            // rather than inserting at the selection.
            HDRIntervalSettings entry = (HDRIntervalSettings)List(program).Items[List(program).Items.Count - 1];
            entry.SequenceSetting.SequenceName = name;
            return entry;
        }

        [Fact]
        public void EntriesAreAddedMovedAndRemoved()
        {
            using (Program program = new Program())
            {
                HDRIntervalSettings first = Add(program, "A");
                Add(program, "B");
                HDRIntervalSettings third = Add(program, "C");
                List(program).SelectedIndex = 2;
                // Selecting an entry makes the sequence window show that same settings object, not
                // a copy.
                Assert.Same(third, program.SequenceWindow.Settings);

                // Order goes from A, B, C to A, C, B, and the moved entry stays selected.
                program.Click(program.Main, "upButton");
                Assert.Same(third, List(program).Items[1]);
                program.Click(program.Main, "upButton");
                // C is already at index 0 after the second click, so this click shows that moving
                // up from the top changes nothing.
                program.Click(program.Main, "upButton");
                Assert.Same(third, List(program).Items[0]);
                // Down moves C back below A, giving A, C, B, and the selection follows C to index
                // 1.
                program.Click(program.Main, "downButton");
                Assert.Same(first, List(program).Items[0]);
                Assert.Equal(1, List(program).SelectedIndex);

                // Removing the selected entry also clears the sequence window's settings.
                program.Click(program.Main, "removeButton");
                Assert.Equal(2, List(program).Items.Count);
                Assert.DoesNotContain(third, List(program).Items.Cast<object>());
                Assert.Null(program.SequenceWindow.Settings);
            }
        }

        [Fact]
        public void TheListIsSavedAndLoadedAsXml()
        {
            string file = Path.GetTempFileName();
            using (Program program = new Program())
            {
                program.Connect();
                Add(program, "DAY");
                HDRIntervalSettings saved = Add(program, "NIGHT");
                List(program).SelectedIndex = 1;
                saved.Continuous = true;
                saved.IntervalTicks = TimeSpan.FromSeconds(90).Ticks;
                saved.SequenceSetting.Mode = HDRType.Auto;
                saved.SequenceSetting.ShotCount = 7;
                // The file keeps the order shown, NIGHT moved up before DAY.
                program.Click(program.Main, "upButton");
                Gui.Call(program.Main, "SerializeEntries", file);
                // After this remove only DAY is left; the load then yields two items, so
                // DeserializeEntries replaces the list instead of appending, which would give
                // three.
                program.Click(program.Main, "removeButton");

                Gui.Call(program.Main, "DeserializeEntries", file);
                Assert.Equal(2, List(program).Items.Count);
                HDRIntervalSettings loaded = (HDRIntervalSettings)List(program).Items[0];
                // The loaded entry is a new object, so it is compared by its values.
                Assert.NotSame(saved, loaded);
                Assert.Equal(saved.ToString(), loaded.ToString());
                Assert.Equal(saved.StartTime, loaded.StartTime);
                // Interval reads back the 90 seconds that were set through IntervalTicks.
                Assert.Equal(TimeSpan.FromSeconds(90), loaded.Interval);
                Assert.Equal("NIGHT", loaded.SequenceSetting.SequenceName);
                Assert.Equal(7, loaded.SequenceSetting.ShotCount);
                Assert.Equal(saved.SequenceSetting.StartSetting.TvSetting, loaded.SequenceSetting.StartSetting.TvSetting);
                Assert.Equal(saved.SequenceSetting.MaxAvSetting, loaded.SequenceSetting.MaxAvSetting);
                Assert.Equal("DAY", ((HDRIntervalSettings)List(program).Items[1]).SequenceSetting.SequenceName);

                string missing = file + ".missing";
                // The error dialog is closed as soon as it appears and its text is returned; the
                // list still holds two items afterwards, so a failed load leaves the list
                // unchanged.
                string message = Gui.AnswerDialog(() => Gui.Call(program.Main, "DeserializeEntries", missing), dialog => dialog.Close());
                Assert.Contains("ERROR: Cannot Read from " + missing + "\nfile not found", message);
                Assert.Equal(2, List(program).Items.Count);
            }
            File.Delete(file);
        }

        /// <summary>
        /// Counts the sequences started for each entry, by the name of the entry running.
        /// </summary>
        static Dictionary<string, int> CountSequences(Program program)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            HDRIntervalController intervals = (HDRIntervalController)Gui.Field(program.Main, "intervalController");
            program.SequenceController.HDRSequenceStarted += delegate
            {
                lock (counts)
                {
                    // The name comes from the setting the interval controller holds when the event
                    // fires, so each start is counted for the entry running at that moment.
                    string name = intervals.Setting.SequenceSetting.SequenceName;
                    counts[name] = (counts.ContainsKey(name) ? counts[name] : 0) + 1;
                }
            };
            return counts;
        }

        static HDRIntervalSettings AddRun(Program program, string name, double seconds)
        {
            HDRIntervalSettings entry = Add(program, name);
            // The new entry is selected before its sequence settings and end time are changed.
            List(program).SelectedIndex = List(program).Items.Count - 1;
            entry.SequenceSetting.Mode = HDRType.Manual;
            entry.SequenceSetting.ShotCount = 3;
            entry.EndTime = DateTime.Now.AddSeconds(seconds);
            return entry;
        }

        [Fact]
        public void StartRunsEachEntryInListOrder()
        {
            using (Program program = new Program())
            {
                program.Connect();
                Dictionary<string, int> counts = CountSequences(program);
                AddRun(program, "SINGLE", 60).Single = true;
                AddRun(program, "CONTINUOUS", 2.5).Continuous = true;
                HDRIntervalSettings interval = AddRun(program, "INTERVAL", 5.5);
                interval.StartTime = DateTime.Now.AddSeconds(3);
                interval.Interval = TimeSpan.FromSeconds(1.2);
                int dialogs = 0;
                // A Windows Forms timer ticks only while messages are pumped, and the button click
                // returns only after the run ends, so the watch counts dialogs shown during the
                // run.
                System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer();
                watch.Interval = 20;
                watch.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                        if (form is RunningDialog && form.Tag == null)
                        {
                            // The Tag marks a dialog as already counted, so each RunningDialog
                            // adds one to the count however many ticks see it.
                            form.Tag = ++dialogs;
                        }
                };
                watch.Start();
                program.Click(program.Main, "startButton");
                watch.Stop();

                // One running dialog per entry gives three.
                Assert.Equal(3, dialogs);
                Assert.Equal(1, counts["SINGLE"]);
                // With 2.5 seconds of continuous shooting, at least two sequences are expected.
                Assert.True(counts["CONTINUOUS"] >= 2, "continuous: " + counts["CONTINUOUS"]);
                // One sequence every 1.2 s from 3 s to 5.5 s; its files are named by the second.
                Assert.InRange(Directory.GetFiles(program.ImageFolder, "INTERVAL_*_00.jpg").Length, 2, 3);
                Assert.Contains(Directory.GetFiles(program.ImageFolder), f => f.Contains("SINGLE_") && f.EndsWith("_+01.jpg"));
            }
        }

        [Fact]
        public void AbortStopsTheRunAndTheRestOfTheList()
        {
            using (Program program = new Program())
            {
                program.Connect();
                Dictionary<string, int> counts = CountSequences(program);
                // An hour-long interval within a 60 second window keeps FIRST running after its
                // first sequence, so the abort comes in the middle of the run.
                AddRun(program, "FIRST", 60).Interval = TimeSpan.FromHours(1);
                AddRun(program, "SECOND", 60).Single = true;
                HDRIntervalController intervals = (HDRIntervalController)Gui.Field(program.Main, "intervalController");
                Gui.AnswerDialog(() => program.Click(program.Main, "startButton"), dialog =>
                {
                    // Abort is clicked only once FIRST has started a sequence, so the test covers
                    // stopping a run that is under way.
                    Gui.Pump(() => counts.ContainsKey("FIRST"));
                    Gui.Find<Button>(dialog, "abortButton").PerformClick();
                });
                Assert.False(intervals.Running);
                // SECOND never starts, so aborting ends the whole list and not only the current
                // entry.
                Assert.False(counts.ContainsKey("SECOND"));

                Gui.CameraStandInTurnModeDial(3);
                // The test waits until the camera control reports AV before starting, because the
                // dial change reaches it asynchronously.
                Gui.Pump(() => program.CamControl.ModeDial == CanonHDRCaptureShared.ShootingMode.AV);
                // With the dial off Manual, Start shows an error dialog, which is closed, and no
                // run begins.
                string message = Gui.AnswerDialog(() => program.Click(program.Main, "startButton"), dialog => dialog.Close());
                Assert.Contains("Camera is not in Manual mode.", message);
                // Sets the dial to 4 before the program is disposed.
                Gui.CameraStandInTurnModeDial(4);
            }
        }
    }
}
