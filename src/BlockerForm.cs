using System;
using System.Drawing;
using System.Windows.Forms;

namespace SyraTix
{
    class BlockerForm: Form
    {
        private readonly string _password;
        private readonly TextBox _passwordBox;
        private bool _locked = true;
        public BlockerForm(string password)
        {
            _password = password;
            // Covers the whole screen above other windows until the configured password is typed. The bounds
            // cover it too where no window manager maximizes the form.
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            TopMost = true;

            _passwordBox = new TextBox(){
                UseSystemPasswordChar = true,
                Location = new Point(20, 20),
                Width = 200
            };
            Button unlockButton = new Button(){
                Text = "Unlock",
                Location = new Point(230, 20)
            };
            unlockButton.Click += UnlockButton_Click;
            Controls.Add(_passwordBox);
            Controls.Add(unlockButton);
            AcceptButton = unlockButton;
        }

        private void UnlockButton_Click(object sender, EventArgs e)
        {
            if (_passwordBox.Text == _password)
            {
                _locked = false;
                Close();
            }
            else
            {
                _passwordBox.Clear();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Alt+F4 or any other close is refused while the screen is locked.
            e.Cancel = _locked;
            base.OnFormClosing(e);
        }
    }
}
