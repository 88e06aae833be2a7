/*
 * A borderless, centered splash window sized to its background picture. Its timer starts at
 * construction and adds the interval to upMilliseconds on each tick, so GetUpMilliseconds gives
 * the approximate time since then. KillMe has an event-handler signature, so it can be attached to
 * any event to close the window.
 */
using System;
using System.Windows.Forms;

namespace Banco
{
    /// <summary>
    /// The start-up picture; its timer counts how long it has been up.
    /// </summary>
    public class SplashForm : Form
    {
        private int upMilliseconds = 0;

        public SplashForm(int updateInterval)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackgroundImage = Properties.Resources.Splash;
            ClientSize = BackgroundImage.Size;
            Timer timer = new Timer { Interval = updateInterval, Enabled = true };
            timer.Tick += (s, e) => upMilliseconds += updateInterval;
        }

        public int GetUpMilliseconds()
        {
            return upMilliseconds;
        }

        public void KillMe(object o, EventArgs e)
        {
            Close();
        }
    }
}
