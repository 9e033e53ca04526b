using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CameraInterface;
using CanonHDRCaptureGui;
using CanonHDRCaptureShared;
using Xunit;

namespace CanonHDRCaptureTests
{
    /// <summary>
    /// "Fire Single Sequence" in the HDRSequence window, run by HDRSequenceController with the
    /// stand-in, for the selected entry of the timer list.
    /// </summary>
    public class SequenceTests
    {
        /// <summary>
        /// Connects, adds an entry, selects it and fires its sequence in the given mode; returns
        /// the saved files by their suffix (00, +01, -01, ...).
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> Fire(Program program, string modeButton, Action<HDRSequenceSetting> adjust)
        {
            program.AddAndSelect();
            Gui.Find<RadioButton>(program.SequenceWindow, modeButton).Checked = true;
            adjust(program.SequenceWindow.Settings.SequenceSetting);
            HDRSequenceController controller = program.SequenceController;
            program.Click(program.SequenceWindow, "fireButton");
            Gui.Pump(() => !controller.SequenceRunning);
            return Saved(program);
        }

        /// <summary>
        /// The files saved so far, by their suffix.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> Saved(Program program)
        {
            return Directory.GetFiles(program.ImageFolder).ToDictionary(
                file => Path.GetFileNameWithoutExtension(file).Split('_').Last(), file => file);
        }

        /// <summary>
        /// The 12-bit values of a saved RAW, the stand-in's TIFF: 16-bit samples after its header.
        /// </summary>
        static ushort[] Pixels(string file)
        {
            byte[] tiff = File.ReadAllBytes(file);
            const int count = 160 * 100;
            return Enumerable.Range(0, count).Select(i => BitConverter.ToUInt16(tiff, tiff.Length - 2 * count + 2 * i)).ToArray();
        }

        [Fact]
        public void ManualSequenceShootsShotCountRawsAroundTheStart()
        {
            using (Program program = new Program())
            {
                SettingValue startTv = SettingValue.Invalid;
                var files = Fire(program, "manualRadioButton", setting => startTv = setting.StartSetting.TvSetting);

                Assert.Equal(new[] { "+01", "+02", "-01", "-02", "00" }, files.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray());
                Assert.All(files.Values, file => Assert.EndsWith(".CR2", file));
                Assert.Matches(@"^SEQ_\d{8}_\d{6}_00\.CR2$", Path.GetFileName(files["00"]));
                double[] brightness = new[] { "+02", "+01", "00", "-01", "-02" }.Select(k => Pixels(files[k]).Average(p => (double)p)).ToArray();
                for (int i = 1; i < brightness.Length; i++)
                    Assert.True(brightness[i] < brightness[i - 1], "each step darker than the one before");
                Assert.Equal(startTv, CamInterface.GetInstance().GetTvValue());
                // An Abort that comes after the sequence has ended changes nothing.
                program.SequenceController.Abort();
                Assert.False(program.SequenceController.SequenceRunning);
            }
        }

        [Fact]
        public void ManualSequenceSpillsIntoApertureAtTheEndOfTheShutterList()
        {
            using (Program program = new Program())
            {
                CameraControl control = program.CamControl;
                SettingValue startAv = SettingValue.Invalid;
                var files = Fire(program, "manualRadioButton", setting =>
                {
                    setting.StartSetting.TvSetting = control.TvList.Values[50];
                    startAv = setting.StartSetting.AvSetting;
                });

                Assert.Equal(5, files.Count);
                // -01 and -02 go past the last Tv (index 54 and 58 of 52): the aperture closes by
                // 3 and 7 steps instead.
                double minus1 = Pixels(files["-01"]).Average(p => (double)p);
                double minus2 = Pixels(files["-02"]).Average(p => (double)p);
                Assert.True(minus2 < minus1 && minus1 < Pixels(files["00"]).Average(p => (double)p));
                Assert.Equal(startAv, CamInterface.GetInstance().GetAvValue());
            }
        }

        [Fact]
        public void AutomaticSequenceWalksUntilTheExposureCheckEndsEachRange()
        {
            using (Program program = new Program())
            {
                HDRSequenceSetting used = null;
                var files = Fire(program, "autoRadioButton", setting => used = setting);

                int brighter = files.Keys.Count(k => k.StartsWith("+"));
                int darker = files.Keys.Count(k => k.StartsWith("-"));
                Assert.True(brighter >= 2 && darker >= 1, string.Join(" ", files.Keys));
                Assert.Equal(1 + brighter + darker, files.Count);
                for (int i = 1; i <= brighter; i++)
                    Assert.Contains("+" + i.ToString("D2"), files.Keys);
                // The brighter range ends at the first frame with no pixel below the minimum, the
                // darker range at the first frame with no pixel above the maximum.
                Assert.True(Pixels(files["+" + brighter.ToString("D2")]).Min() >= 127);
                Assert.True(Pixels(files["+" + (brighter - 1).ToString("D2")]).Min() < 127);
                Assert.True(Pixels(files["-" + darker.ToString("D2")]).Max() <= 3680);
                Assert.True(Pixels(files["00"]).Max() > 3680);
                Assert.Equal(used.StartSetting.TvSetting, CamInterface.GetInstance().GetTvValue());
                Assert.Equal(used.StartSetting.AvSetting, CamInterface.GetInstance().GetAvValue());

                // A run that starts at its minimum turns at its first shot, whatever turn the run
                // before it recorded.
                foreach (string file in files.Values)
                    File.Delete(file);
                used.MinTvSetting = used.StartSetting.TvSetting;
                program.Click(program.SequenceWindow, "fireButton");
                Gui.Pump(() => !program.SequenceController.SequenceRunning);
                var second = Saved(program);
                Assert.Contains("00", second.Keys);
                Assert.Contains("-01", second.Keys);
                Assert.All(second.Keys, suffix => Assert.Matches(@"^(00|-\d\d)$", suffix));
            }
        }
    }
}
