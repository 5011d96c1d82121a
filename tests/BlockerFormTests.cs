using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SyraTix.Tests
{
    public class BlockerFormTests
    {
        [Fact]
        public void ClosesOnlyOnTheConfiguredPassword()
        {
            BlockerForm blocker = new("secret");
            blocker.Show();

            Assert.False(LockScreen.TryUnlock(blocker, "wrong"));
            Assert.Equal("", blocker.Controls.OfType<TextBox>().Single().Text);
            Assert.False(LockScreen.TryUnlock(blocker, ""));
            blocker.Close();
            Assert.False(blocker.IsDisposed);

            Assert.True(LockScreen.TryUnlock(blocker, "secret"));
        }
    }
}
