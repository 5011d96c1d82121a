using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SyraTix.Tests
{
    static class LockScreen
    {
        // Types the password into the lock screen and presses its button, on the form's own thread.
        public static void Type(BlockerForm blocker, string password)
        {
            blocker.Invoke((MethodInvoker)(() =>
            {
                blocker.Controls.OfType<TextBox>().Single().Text = password;
                blocker.Controls.OfType<Button>().Single().PerformClick();
            }));
        }

        public static bool WaitClosed(BlockerForm blocker)
        {
            return Poll.Until(() => blocker.IsDisposed || !blocker.Visible, closed => closed);
        }

        // Waits until a lock screen is open and returns the open ones.
        public static List<BlockerForm> WaitForOpen()
        {
            return Poll.Until(() => Application.OpenForms.OfType<BlockerForm>().Where(f => f.Visible).ToList(), forms => forms.Count > 0);
        }
    }
}
