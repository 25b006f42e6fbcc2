/*
 * Checks that a new DocuWorksControl hosts its Viewer as one of its own child controls, with the
 * viewer's context menu off.
 */
using System.Linq;
using JalraRia;
using Xunit;

namespace SecureBrowser.Tests.JalraRia
{
    public class DocuWorksControlTests
    {
        [Fact]
        public void CreatedControlHostsTheViewerWithItsContextMenuOff()
        {
            using (var control = new DocuWorksControl())
            {
                Assert.NotNull(control.Viewer);
                Assert.Contains(control.Viewer, control.Controls.Cast<System.Windows.Forms.Control>());
                Assert.False(control.Viewer.ContextMenuShown);
            }
        }
    }
}
