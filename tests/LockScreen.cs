using System.Linq;
using System.Windows.Forms;

namespace SyraTix.Tests
{
    static class LockScreen
    {
        // Types the password into the lock screen and presses its button, on the form's own thread.
        public static bool TryUnlock(BlockerForm blocker, string password)
        {
            blocker.Invoke((MethodInvoker)(() =>
            {
                blocker.Controls.OfType<TextBox>().Single().Text = password;
                blocker.Controls.OfType<Button>().Single().PerformClick();
            }));
            return blocker.IsDisposed || !blocker.Visible;
        }
    }
}
