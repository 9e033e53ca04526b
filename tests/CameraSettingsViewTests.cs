/*
 * Checks that CameraSettingsView shows the description of each SettingValue passed to its Av, Tv
 * and ISO setters in the matching text box, and that the ISO box is read-only. The view is created
 * and disposed on its own, with no main window or camera.
 */
using System.Windows.Forms;
using CanonHDRCaptureGui;
using CanonHDRCaptureShared;
using Xunit;

namespace CanonHDRCaptureTests
{
    public class CameraSettingsViewTests
    {
        [Fact]
        public void TheViewShowsTheThreeValuesReadOnly()
        {
            using (CameraSettingsView view = new CameraSettingsView())
            {
                // Only the description string is asserted; the numeric second argument is passed
                // in but never checked here.
                view.SetAvValue(new SettingValue("5.6", 0x30));
                view.SetTvValue(new SettingValue("125", 0x70));
                view.SetIsoValue(new SettingValue("400", 0x58));
                Assert.Equal("5.6", Gui.Find<TextBox>(view, "avTextBox").Text);
                Assert.Equal("125", Gui.Find<TextBox>(view, "tvTextBox").Text);
                Assert.Equal("400", Gui.Find<TextBox>(view, "isoTextBox").Text);
                Assert.True(Gui.Find<TextBox>(view, "isoTextBox").ReadOnly);
            }
        }
    }
}
