/*
 * Exercises the main window against the camera reached through CamInterface: connecting and
 * disconnecting, sending combo-box choices to the camera, reacting to the mode dial and to
 * unplugging, and taking a preview shot. Each test builds a Program, which shows MainForm, and
 * calls Connect first. Connect clicks connectButton and pumps messages until the status bar reads
 * "camera connected". Camera events reach the window asynchronously, so the tests wait on a
 * visible effect with Gui.Pump instead of asserting straight after an action. Disposing the
 * Program closes every open form at the end of each using block.
 */
using System.Drawing;
using System.Windows.Forms;
using CameraInterface;
using CanonHDRCaptureGui;
using CanonHDRCaptureShared;
using Xunit;

namespace CanonHDRCaptureTests
{
    /// <summary>
    /// The main window's camera jobs with the stand-in.
    /// </summary>
    public class CameraTests
    {
        /// <summary>
        /// Searches all of the main window's descendants by control name; Gui.Find takes element 0
        /// of the matches, so a missing name throws instead of returning null.
        /// </summary>
        static ComboBox Box(Program program, string name)
        {
            return Gui.Find<ComboBox>(program.Main, name);
        }

        [Fact]
        public void ConnectFillsTheListsAndDisconnectEmptiesThem()
        {
            using (Program program = new Program())
            {
                program.Connect();
                Assert.Equal("Disconnect", Gui.Find<Button>(program.Main, "connectButton").Text);
                // 52 is the length of the Tv list read after connecting;
                // TurningTheModeDialReadsTheListsAgain expects the same count after the list is
                // read again.
                Assert.Equal(52, Box(program, "tvValueComboBox").Items.Count);
                Assert.Equal("30 sec.", Box(program, "tvValueComboBox").Items[0].ToString());
                Assert.Equal("2.8", Box(program, "avValueComboBox").Items[0].ToString());
                Assert.Equal("100", Box(program, "isoValueComboBox").Items[0].ToString());
                // The box shows the camera's current Tv, not item 0, so Text checks that the
                // selection follows the camera.
                Assert.Equal("60", Box(program, "tvValueComboBox").Text);

                program.Click(program.Main, "connectButton");
                // The same button toggles, so this click disconnects; the disconnect is not
                // complete when PerformClick returns, so the test pumps until the status text
                // changes before checking the label.
                Gui.Pump(() => program.Status == "camera disconnected");
                Assert.Equal("Connect", Gui.Find<Button>(program.Main, "connectButton").Text);
                Assert.False(Box(program, "tvValueComboBox").Enabled);
            }
        }

        [Fact]
        public void ChosenValuesReachTheCamera()
        {
            using (Program program = new Program())
            {
                program.Connect();
                CameraSettingsAdjuster adjuster = Gui.Find<CameraSettingsAdjuster>(program.Main, "cameraSettingsAdjuster");
                foreach (string box in new[] { "tvValueComboBox", "avValueComboBox", "isoValueComboBox" })
                {
                    // Index 2 is the third entry of each list, which the camera reports back below
                    // as 20 sec., 3.5 and 160.
                    Box(program, box).SelectedIndex = 2;
                    // SelectionChangeCommitted is not raised when SelectedIndex is set from code,
                    // so each private handler is called by reflection. Its name is built from the
                    // box name, e.g. tvValueComboBox becomes
                    // tvValueComboBox_SelectionChangeCommitted.
                    Gui.Call(adjuster, box.Replace("ComboBox", "ComboBox_SelectionChangeCommitted"), adjuster, System.EventArgs.Empty);
                }
                // The values are read back from CamInterface and not from the boxes, so the
                // assertions check what reached the camera.
                CamInterface camera = CamInterface.GetInstance();
                Assert.Equal("20 sec.", camera.GetTvValue().Description);
                Assert.Equal("3.5", camera.GetAvValue().Description);
                Assert.Equal("160", camera.GetIsoValue().Description);
            }
        }

        [Fact]
        public void TurningTheModeDialReadsTheListsAgain()
        {
            using (Program program = new Program())
            {
                program.Connect();
                Gui.CameraStandInTurnModeDial(3); // Av
                // In Av mode the Tv box is disabled and the Av box enabled; the pump waits for the
                // first change before the rest is asserted.
                Gui.Pump(() => !Box(program, "tvValueComboBox").Enabled);
                Assert.True(Box(program, "avValueComboBox").Enabled);
                CameraControl control = program.CamControl;
                Assert.Equal(ShootingMode.AV, control.ModeDial);

                Gui.CameraStandInTurnModeDial(2); // Tv
                Gui.Pump(() => Box(program, "tvValueComboBox").Enabled);
                Assert.False(Box(program, "avValueComboBox").Enabled);
                Assert.Equal(52, Box(program, "tvValueComboBox").Items.Count);
                Gui.CameraStandInTurnModeDial(4);
            }
        }

        [Fact]
        public void UnpluggingTheCameraIsShown()
        {
            using (Program program = new Program())
            {
                program.Connect();
                Gui.CameraStandInUnplug();
                // Unplugging produces a different status text from a user disconnect, which tells
                // the two paths apart; both leave the button reading Connect and the boxes
                // disabled.
                Gui.Pump(() => program.Status == "camera was disconnected!!");
                Assert.Equal("Connect", Gui.Find<Button>(program.Main, "connectButton").Text);
                Assert.False(Box(program, "avValueComboBox").Enabled);
            }
        }

        [Fact]
        public void PreviewShowsTheShotAndAClickHidesIt()
        {
            using (Program program = new Program())
            {
                program.Connect();
                // previewWindow is a private MainForm field read by reflection, so the test can
                // wait on the window that the shutter click fills.
                PictureWindow window = (PictureWindow)Gui.Field(program.Main, "previewWindow");
                program.Click(program.Main, "shutterButton");
                Gui.Pump(() => window.Visible);
                // The picture size matches the 160 by 100 frames that the camera delivers.
                Assert.Equal(new Size(160, 100), window.Picture.Size);
                // A preview shot is not saved: the image folder is still missing or empty.
                Assert.Empty(Directory(program));

                // Raises the picture box's private Click handler directly; the window then hides
                // and releases its Picture.
                Gui.Call(window, "previewPictureBox_Click", window, System.EventArgs.Empty);
                Assert.False(window.Visible);
                Assert.Null(window.Picture);
            }
        }

        static string[] Directory(Program program)
        {
            // Program only names ImageFolder and never creates it, and GetFiles throws for a
            // missing folder, so a folder that does not exist counts as empty.
            return System.IO.Directory.Exists(program.ImageFolder) ? System.IO.Directory.GetFiles(program.ImageFolder) : new string[0];
        }
    }
}
