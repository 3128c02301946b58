using System;

namespace CertificateManager
{
    /// <summary>
    /// Holds the certificate window of the program. A closed window can't be shown again, so the
    /// next use after a close gets a new one.
    /// </summary>
    public static class CertificateManager
    {
        private static MainWindow mainControl;

        public static MainWindow MainControl
        {
            get
            {
                if (mainControl == null)
                {
                    mainControl = new MainWindow();
                    mainControl.Closed += (s, e) => mainControl = null;
                }
                return mainControl;
            }
        }
    }
}
