using System;
using System.Reflection;

namespace SimPlatesUltra.Core.Utilities.Unlock
{
    /// <summary>
    /// Program and data versions, the latest ones the update server names, and the registered
    /// user. The server's version string is "program version;data version", e.g.
    /// "1.0.0.0;2026.12". Without an answer, the installed versions count as the latest.
    /// </summary>
    public class AppInfo
    {
        private volatile string versionString;

        public string ProgramVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version.ToString(); }
        }

        /// <summary>
        /// Read from the connected database each time, so it follows a data update.
        /// </summary>
        public string ProgramDataVersion
        {
            get { return DataManager.GetSettingValue("DataVersion"); }
        }

        public bool WasVersionStringDownloaded
        {
            get { return !string.IsNullOrEmpty(versionString); }
        }

        public void ResetVersionStringFromServer()
        {
            versionString = UrlContentGrabber.GetContentOfUrl(SimPlatesHelper.AppGetVersionUrl).Trim();
        }

        public string LatestProgramVersion
        {
            get { return ServerVersion(0) ?? ProgramVersion; }
        }

        public bool IsLatestProgram
        {
            get { return !IsNewer(LatestProgramVersion, ProgramVersion); }
        }

        public bool IsLatestData
        {
            get
            {
                string installed = ProgramDataVersion;
                return !IsNewer(ServerVersion(1) ?? installed, installed);
            }
        }

        public bool IsDemo
        {
            get { return !UnlockManager.ApplicationIsUnlocked; }
        }

        public bool IsAnonymousUser
        {
            get { return string.IsNullOrEmpty(UserFullName); }
        }

        // The registered user's details come with an accepted registration code. The check in
        // this build accepts none, so they stay empty and nobody is due a discount.
        public bool IsElligibleForDiscount
        {
            get { return false; }
        }

        public string UserFullName
        {
            get { return string.Empty; }
        }

        public string UserEmail
        {
            get { return string.Empty; }
        }

        public string UserPhone
        {
            get { return string.Empty; }
        }

        public string UserCompany
        {
            get { return string.Empty; }
        }

        public string UserAdreess
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The part of the server's version string, asking the server first if it was not asked
        /// yet; null when it did not answer in the expected form.
        /// </summary>
        private string ServerVersion(int index)
        {
            if (versionString == null)
            {
                ResetVersionStringFromServer();
            }
            string[] parts = versionString.Split(';');
            return parts.Length == 2 && parts[index].Trim().Length > 0 ? parts[index].Trim() : null;
        }

        private static bool IsNewer(string candidate, string installed)
        {
            Version candidateVersion, installedVersion;
            if (Version.TryParse(candidate, out candidateVersion) && Version.TryParse(installed, out installedVersion))
            {
                return candidateVersion > installedVersion;
            }
            return string.CompareOrdinal(candidate, installed) > 0;
        }
    }
}
