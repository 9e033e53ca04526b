/*
 * Checks that a new Program, without calling Connect, shows the main window titled Canon HDR
 * Capture and a visible HDRSequence window, with status "not initialized".
 */
using System.Windows.Forms;
using Xunit;

namespace CanonHDRCaptureTests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowAndSequenceWindowAreShown()
        {
            using (Program program = new Program())
            {
                Assert.Equal("Canon HDR Capture", program.Main.Text);
                Assert.True(program.SequenceWindow.Visible);
                Assert.Equal("HDRSequence", program.SequenceWindow.Text);
                Assert.Equal("not initialized", program.Status);
            }
        }
    }
}
