using System;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

namespace Banco {
    /// <summary>
    /// The splash screen runs on its own thread with its own message loop while Main waits.
    /// </summary>
    static class Program {
        private const int kSplashUpdateInterval_ms = 200;
        private const int kMinAmountOfSplashTime_ms = 2500;

        private static volatile SplashForm splash = null;

        public static void StartSplash() {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-CL", false);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-CL", false);
            splash = new SplashForm(kSplashUpdateInterval_ms);
            Application.Run(splash);
        }

        public static void CloseSplash() {
            if (splash == null) return;
            // The splash form belongs to the splash thread, so KillMe must be marshaled there
            // through Invoke.
            splash.Invoke(new EventHandler(splash.KillMe));
            splash.Dispose();
            splash = null;
        }

        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        [STAThread]
        static void Main() {
            // Both cultures are set before any form is created, so parsing and display follow
            // es-CL; the splash thread sets its own in StartSplash. Passing false ignores the
            // user's own regional overrides.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-CL", false);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-CL", false);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try {
                Thread splashThread = new Thread(new ThreadStart(StartSplash));
                splashThread.Start();
                // This gives the splash thread time to assign splash, and waits on while it has
                // not, before it is polled.
                Thread.Sleep(1250);
                while (splash == null && splashThread.IsAlive) Thread.Sleep(50);

                // The splash stays up for at least 2500 ms in total.
                while (splash.GetUpMilliseconds() < kMinAmountOfSplashTime_ms) {
                    Thread.Sleep(50);
                }
            } catch { }
            
            Application.Run(new G_Principal());
        }
    }
}
