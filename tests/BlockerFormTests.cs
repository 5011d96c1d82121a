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

            LockScreen.Type(blocker, "wrong");
            Assert.True(blocker.Visible);
            Assert.Equal("", blocker.Controls.OfType<TextBox>().Single().Text);
            LockScreen.Type(blocker, "");
            Assert.True(blocker.Visible);
            blocker.Close();
            Assert.True(blocker.Visible);

            LockScreen.Type(blocker, "secret");
            Assert.True(LockScreen.WaitClosed(blocker));
        }
    }
}
