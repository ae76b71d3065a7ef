using System;
using System.Windows.Forms;

namespace ico_zonga
{
    /// <summary>
    /// Shown once after a normal game ends; a click or a key closes it.
    /// </summary>
    public class EndForm : Form
    {
        public EndForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Icon = Properties.Resources.ico_zonga;
            BackgroundImage = Properties.Resources.simplyty;
            ClientSize = BackgroundImage.Size;
        }

        protected override void OnClick(EventArgs e)
        {
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Close();
        }
    }
}
