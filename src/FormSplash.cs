/*
 * Opens a borderless, always-on-top window centred on screen and kept out of the taskbar. Its
 * client area equals the splash image, so the background fills it once with nothing stretched.
 */
using System.Windows.Forms;

namespace ico_zonga
{
    /// <summary>
    /// Splash screen shown while the game loads.
    /// </summary>
    public class FormSplash : Form
    {
        public FormSplash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ShowInTaskbar = false;
            BackgroundImage = Properties.Resources.splash;
            ClientSize = BackgroundImage.Size;
        }
    }
}
