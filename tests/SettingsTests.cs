/*
 * Tests the main window's image path and its luminance and fisheye settings. Each value is checked
 * both in Properties.Settings and in private fields of the CamInterface instance. Program resets
 * the stored settings and puts a new temporary folder in the path box before each test.
 */
using System.Windows.Forms;
using CameraInterface;
using CanonHDRCaptureGui;
using CanonHDRCaptureShared;
using Xunit;
using Settings = CanonHDRCaptureGui.Properties.Settings;

namespace CanonHDRCaptureTests
{
    /// <summary>
    /// The image path and the image analysis parameters of the main window.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void ImagePathIsUsedAndKeptWhenTheProgramCloses()
        {
            string folder;
            using (Program program = new Program())
            {
                folder = program.ImageFolder;
                // The path box feeds ImagePipe.DefaultSavePath with a trailing backslash added.
                Assert.Equal(folder + "\\", ImagePipe.DefaultSavePath);
                // Closing the main window stores the path. Reload then reads the persisted
                // settings back in place of the in-memory copy.
                program.Main.Close();
            }
            Settings.Default.Reload();
            Assert.Equal(folder, Settings.Default.FilePath);
        }

        [Fact]
        public void AnInvalidLuminanceIsWarnedAndKeepsTheSetting()
        {
            using (Program program = new Program())
            {
                TextBox min = Gui.Find<TextBox>(program.Main, "minLumTextBox");
                TextBox max = Gui.Find<TextBox>(program.Main, "maxLumTextBox");
                min.Text = "200";
                // Calling the private Validating handler commits 200 to MinLuminance.
                Gui.Call(program.Main, "minLumTextBox_Validating", min, new System.ComponentModel.CancelEventArgs());
                Assert.Equal(200, Settings.Default.MinLuminance);

                max.Text = "70000";
                // The rejected maximum opens a warning box, which is closed unanswered;
                // MaxLuminance keeps 3680.
                string warning = Gui.AnswerDialog(
                    () => Gui.Call(program.Main, "maxLumTextBox_Validating", max, new System.ComponentModel.CancelEventArgs()),
                    dialog => dialog.Close());
                Assert.Contains("Invalid value for Max. luminance", warning);
                Assert.Equal(3680, Settings.Default.MaxLuminance);
                max.Text = "3680";
                // CamInterface's private minLuminance holds 200 as a ushort, so the accepted
                // minimum reached the camera interface too.
                Assert.Equal((ushort)200, Gui.Field(CamInterface.GetInstance(), "minLuminance"));
            }
        }

        [Fact]
        public void FisheyeParametersAreStoredOnOkOnly()
        {
            using (Program program = new Program())
            {
                // Checking the box enables the parameters button and sets fishEye in CamInterface
                // at once.
                Gui.Find<CheckBox>(program.Main, "fisheyeCheckBox").Checked = true;
                Assert.True(Gui.Find<Button>(program.Main, "buttonFisheyeParams").Enabled);
                Assert.True((bool)Gui.Field(CamInterface.GetInstance(), "fishEye"));

                // Cancel discards the radius typed in the dialog, so FisheyeRadius keeps 1346, its
                // value after the reset.
                Gui.AnswerDialog(() => program.Click(program.Main, "buttonFisheyeParams"), dialog =>
                {
                    Gui.Find<NumericUpDown>(dialog, "numericUpDownRadius").Value = 11;
                    Gui.Find<Button>(dialog, "buttonCancel").PerformClick();
                });
                Assert.Equal(1346, Settings.Default.FisheyeRadius);

                Gui.AnswerDialog(() => program.Click(program.Main, "buttonFisheyeParams"), dialog =>
                {
                    Gui.Find<NumericUpDown>(dialog, "numericUpDownRadius").Value = 50;
                    Gui.Find<NumericUpDown>(dialog, "numericUpDownXOffset").Value = 7;
                    // OK stores the radius and x offset in the settings and passes both to
                    // CamInterface's private fields.
                    Gui.Find<Button>(dialog, "buttonOK").PerformClick();
                });
                Assert.Equal(50, Settings.Default.FisheyeRadius);
                Assert.Equal(50, Gui.Field(CamInterface.GetInstance(), "fisheyeRadius"));
                Assert.Equal(7, Gui.Field(CamInterface.GetInstance(), "fisheyeCenterOffX"));

            }
        }
    }
}
