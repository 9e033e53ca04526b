/*
 * Tests the HDRSequence window, which edits whichever timer-list entry is selected in the main
 * window. Its controls write into that HDRIntervalSettings entry, and its reset buttons restore
 * it. AddAndSelect connects, adds one entry and selects it, so the window's Settings is that
 * entry. Validating and SelectionChangeCommitted handlers do not fire when a value is set from
 * code, so the tests call them by reflection. The other controls update the entry as soon as their
 * value is set.
 */
using System;
using System.Windows.Forms;
using CanonHDRCaptureGui;
using CanonHDRCaptureShared;
using Xunit;

namespace CanonHDRCaptureTests
{
    /// <summary>
    /// The HDRSequence window edits the entry selected in the timer list.
    /// </summary>
    public class SequenceWindowTests
    {
        [Fact]
        public void TheWindowEditsTheSelectedEntryAndResetsIt()
        {
            using (Program program = new Program())
            {
                HDRIntervalSettings entry = program.AddAndSelect();
                HDRSequenceForm window = program.SequenceWindow;
                CameraControl control = program.CamControl;
                Assert.Equal(control.CurrentTvSetting, entry.SequenceSetting.StartSetting.TvSetting);
                // A new entry starts at the camera's current Tv and takes the first Tv list entry
                // as its minimum.
                Assert.Equal(control.TvList.Values[0], entry.SequenceSetting.MinTvSetting);

                // DataChanged's handlers see the other flag already cleared.
                string flags = null;
                entry.DataChanged += delegate { flags = entry.Single + " " + entry.Continuous; };
                // Single and Continuous exclude each other: checking one clears the other, both in
                // the entry and on the other check box.
                Gui.Find<CheckBox>(window, "singleCheckBox").Checked = true;
                Gui.Find<CheckBox>(window, "continuousCheckBox").Checked = true;
                Assert.Equal("False True", flags);
                Gui.Find<CheckBox>(window, "singleCheckBox").Checked = true;
                Assert.Equal("True False", flags);
                Assert.True(entry.Single && !entry.Continuous);
                Assert.False(Gui.Find<CheckBox>(window, "continuousCheckBox").Checked);
                // The list item's text follows the entry and ends in "single" once Single is set.
                Assert.EndsWith("single", Gui.Find<ListBox>(program.Main, "timerListBox").Items[0].ToString());
                TextBox interval = Gui.Find<TextBox>(window, "intervalTextBox");
                interval.Text = "00:00:42";
                // Setting Text alone leaves Interval unchanged; the private Validating handler
                // parses 00:00:42 into 42 seconds.
                Gui.Call(Gui.Find<HDRIntervalSettingsAdjuster>(window, "intervalSettingsAdjuster"), "intervalTextBox_Validating", interval, new System.ComponentModel.CancelEventArgs());
                Assert.Equal(TimeSpan.FromSeconds(42), entry.Interval);
                DateTime end = DateTime.Now.AddHours(2);
                // The date picker writes EndTime as soon as its Value changes, with no handler
                // call needed.
                Gui.Find<DateTimePicker>(window, "endDateTimePicker").Value = end;
                Assert.Equal(end, entry.EndTime);

                Gui.Find<TextBox>(window, "sequenceNameTextBox").Text = "NIGHT";
                Gui.Find<RadioButton>(window, "autoRadioButton").Checked = true;
                HDRSettingsAdjuster adjuster = Gui.Find<HDRSettingsAdjuster>(window, "hdrSettingsAdjuster");
                ComboBox stepSize = Gui.Find<ComboBox>(window, "stepSizeComboBox");
                stepSize.SelectedItem = "2";
                // Setting SelectedItem does not raise SelectionChangeCommitted, so the handler is
                // called by hand to store step size 2.
                Gui.Call(adjuster, "stepSizeComboBox_SelectionChangeCommitted", stepSize, EventArgs.Empty);
                // The name and the mode need no handler call; both reach the entry when the text
                // and the radio button change.
                Assert.Equal("NIGHT", entry.SequenceSetting.SequenceName);
                Assert.Equal(HDRType.Auto, entry.SequenceSetting.Mode);
                Assert.Equal(2, entry.SequenceSetting.StepSize);

                // Moving the control's current Tv to list index 10 shows resetButton copying the
                // camera's current value into the start setting.
                control.CurrentTvSetting = control.TvList.Values[10];
                program.Click(window, "resetButton");
                Assert.Equal(control.TvList.Values[10], entry.SequenceSetting.StartSetting.TvSetting);
                // resetAllButton also restores the timer values: Single off, a five-minute
                // interval, and an end time earlier than the two hours set above.
                program.Click(window, "resetAllButton");
                Assert.False(entry.Single);
                Assert.True(entry.EndTime < end);
                Assert.Equal(TimeSpan.FromMinutes(5), entry.Interval);
            }
        }

        [Fact]
        public void AnEntrySelectedBeforeConnectingGetsTheCameraValuesOnConnect()
        {
            using (Program program = new Program())
            {
                // The entry is added and selected before connecting, so its start values can only
                // come from the camera once Connect finishes.
                program.Click(program.Main, "addButton");
                Gui.Find<ListBox>(program.Main, "timerListBox").SelectedIndex = 0;
                program.Connect();
                CameraControl control = program.CamControl;
                HDRSequenceSetting sequence = program.SequenceWindow.Settings.SequenceSetting;
                Assert.Equal(control.CurrentAvSetting, sequence.StartSetting.AvSetting);
                Assert.Equal(control.CurrentTvSetting, sequence.StartSetting.TvSetting);
                Assert.Equal(control.CurrentIsoSetting, sequence.StartSetting.IsoSetting);
            }
        }

        [Fact]
        public void ALimitOnTheWrongSideOfTheStartIsRejected()
        {
            using (Program program = new Program())
            {
                HDRIntervalSettings entry = program.AddAndSelect();
                SettingValue maxTv = entry.SequenceSetting.MaxTvSetting;
                ComboBox box = Gui.Find<ComboBox>(program.SequenceWindow, "maxTvComboBox");
                // Index 0 as maximum Tv puts the start setting outside the limits. The window then
                // shows a message box, which AnswerDialog closes, and both the entry and the box
                // keep the previous maximum.
                string message = Gui.AnswerDialog(() => box.SelectedIndex = 0, dialog => dialog.Close());
                Assert.Contains("Start Settings not within min-max boundaries", message);
                Assert.Equal(maxTv, entry.SequenceSetting.MaxTvSetting);
                Assert.Equal(maxTv, box.SelectedItem);

                // Index 40 is accepted, so the entry takes the box's item directly.
                box.SelectedIndex = 40;
                Assert.Equal(box.Items[40], entry.SequenceSetting.MaxTvSetting);
            }
        }
    }
}
