/*
 * Decides whether a newer insider build exists by comparing a version string downloaded from a
 * fixed text file with the running GUI version. The download starts in the constructor, and the
 * first call that needs the result blocks until it arrives.
 */
#region Using Directives

using System;
using IxvaBex.Utilities;

#endregion

namespace IxvaBex.SplashScreens
{
    public class InsiderVersionChecker : IActionChecker
    {
        #region Constructors

        /// <summary>
        /// Phase is the first and most significant component, so it outranks major in the
        /// comparison.
        /// </summary>
        public InsiderVersionChecker()
            : this(new Uri("http://www.updates.example/adverts/upgrade/version.txt"),
                    new Version(App.GuiVersionPhase, App.GuiVersionMajor, App.GuiVersionMinor, App.GuiVersionRevision)) 
        {
        }

        public InsiderVersionChecker(Uri checkLink, Version currentVersion)
        {
            _checkLink = checkLink;
            _currentVersion = currentVersion;

            _remoteStringReader = new RemoteStringReader(_checkLink);
            _remoteStringReader.DownloadStringAsync();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Any exception from waiting or parsing yields false, meaning no action is required.
        /// </summary>
        public bool IsActionRequired()
        {
            try
            {
                var latestVersion = GetLatestInsiderVersion();
                return latestVersion > _currentVersion;
            }
            catch
            {
                return false;
            }
        }

        public Version GetLatestInsiderVersion()
        {
            var versionString = _remoteStringReader.WaitForDownload();

            return new Version(versionString);
        }

        #endregion

        #region Fields

        private Uri _checkLink;
        private Version _currentVersion;
        private RemoteStringReader _remoteStringReader;

        #endregion
    }
}
