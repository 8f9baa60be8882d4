/*
 * Holds app-wide static state and helpers: a logger, cached folder paths and settings, the demo
 * country lock and a shared plate filter. WriteLog checks the enabled flag, the level and the
 * length, then LogToFile encrypts each message and appends it under the app data folder, trimming
 * the file once it grows past about 200 KB. Folder paths and the two settings flags are read once,
 * cached in static fields and reused; the setters write the flag through to the settings store.
 * The folder getters log their result, and logging itself reads AppDataFolder, so each getter sets
 * its field before it logs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using SimPlatesUltra.Core.Model;
using SimPlatesUltra.Core.Utilities;
using SimPlatesUltra.Core.Utilities.Unlock;

namespace SimPlatesUltra.Core
{
    public static class SimPlatesHelper
    {
        #region Constants and Properties
        /// <summary>
        /// WriteLog drops any message whose level is below this one; exception reports are written
        /// at ExceptionsOnly.
        /// </summary>
        public static LoggingLevel CurrentLoggingLevel;
        public static Model.ViewNames SelectedMenuItem;

        public static CountryListOptions CountryList;
        /// <summary>
        /// Null means the setting has not been read yet; the getter fills it on first use and the
        /// setter overwrites it.
        /// </summary>
        public static bool? isLoggingEnabled = null;
        public static bool? isExternalPdfViewer = null;
        private static string mTemporaryRootFolder = null;
        /// <summary>
        /// True only for country IDs 10090 and 32.
        /// </summary>
        public static bool IsHawaiiOrIcelandCountry( int pCountryID ) => (pCountryID == 10090) || (pCountryID == 32);
        /// <summary>
        /// Outside demo mode no country is locked; in demo mode every country except the two IDs
        /// above is locked.
        /// </summary>
        public static bool IsLockedCountry( int pCountryID )
            => UnlockManager.AppInfo.IsDemo && !IsHawaiiOrIcelandCountry( pCountryID );

        /// <summary>
        /// Read once from the system temp path and reused after that.
        /// </summary>
        public static string TemporaryRootFolder
        {
            get {
                if (mTemporaryRootFolder == null)
                {
                    mTemporaryRootFolder = Path.GetTempPath();
                }
                return mTemporaryRootFolder;
            }
        }

        public const string AppStatusAndUpdatesUrl = "http://updates.example/updates/simplates_update/SimplatesUltraStatusAndUpdates.aspx";
        public const string AppGetVersionUrl = AppStatusAndUpdatesUrl + "?action=getversion";
        public const string AppGetDataUpdatesUrl = AppStatusAndUpdatesUrl + "?action=getdataupdate";
        #endregion

        #region Management methods

        /// <summary>
        /// An existing destination is deleted first, because File.Move throws when the target file
        /// already exists.
        /// </summary>
        public static void MoveFile( string sourceFileName, string destFileName )
        {
            if (File.Exists( destFileName ))
                File.Delete( destFileName );
            File.Move( sourceFileName, destFileName );
        }

        public static void TestEncryptionWithSavingToDB()
        {
            EncryptorDecryptor.Reset();
        }
        #endregion

        #region Logging

        /// <summary>
        /// A message is written only when logging is on, its level is at least CurrentLoggingLevel
        /// and it is shorter than 20,480 characters; longer messages are dropped, not cut. The
        /// conditions short-circuit, so the setting is checked first and a null message only throws
        /// once the first two conditions pass.
        /// </summary>
        public static void WriteLog( string message, LoggingLevel loggingLevel = LoggingLevel.Default )
        {
            if (IsLoggingEnabled
                && loggingLevel >= CurrentLoggingLevel
                && message.Length < 20 * 1024)
            {
                LogToFile( message );
            }
        }

        /// <summary>
        /// Builds one text block from the outer exception and its chain of inner exceptions, then
        /// logs it at ExceptionsOnly.
        /// </summary>
        public static void WriteLog( Exception exception )
        {
            string exceptionText = "************exception start***************" + Environment.NewLine +
                                          GetExceptionDescription( exception );

            // Inner exceptions are added only while the text is under 100,000 characters, so a
            // deep chain stops early; the check runs before each append, so the text can end
            // somewhat above that limit.
            while (exception.InnerException != null && exceptionText.Length < 100 * 1000)
            {
                exceptionText += GetExceptionDescription( exception.InnerException );
                exception = exception.InnerException;
            }

            exceptionText += Environment.NewLine + "************exception end***************" + Environment.NewLine;
            WriteLog( exceptionText, LoggingLevel.ExceptionsOnly );
        }

        /// <summary>
        /// Every error while logging is swallowed, so a failed write never reaches the caller.
        /// </summary>
        private static void LogToFile( string message )
        {
            try
            {
                // Path.Combine gets a single argument here, so the folder is simply AppDataFolder
                // with "Log/" appended.
                string logDirectory  = Path.Combine( AppDataFolder + "Log/" );
                string logFileName   = logDirectory + "simplates.log";

                if (!Directory.Exists( logDirectory ))
                {
                    Directory.CreateDirectory( logDirectory );
                }
                // Only the message is encrypted; the timestamp added below stays plain text.
                message = EncryptorDecryptor.Encrypt( message );

                if (File.Exists( logFileName ))
                {
                    // Once the file exceeds 204,800 bytes it keeps only the text from character
                    // 102,400 on; a 210,000-byte file is cut to its last 107,600 characters,
                    // dropping the oldest part.
                    if (new FileInfo( logFileName ).Length > 200 * 1024)
                    {
                        string logFileText = File.ReadAllText( logFileName, Encoding.ASCII );
                        File.WriteAllText( logFileName, string.Empty );
                        File.WriteAllText( logFileName, logFileText.Substring( 100 * 1024 ), Encoding.ASCII );
                    }
                }

                // Each line starts with the local time in day-month-year and 24-hour form,
                // followed by the encrypted message.
                File.AppendAllText( logFileName, string.Format( "{0:dd-MM-yy HH:mm:ss} {1}{2}", DateTime.Now,
                                                                  message, Environment.NewLine ), Encoding.ASCII );
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replacing " at " puts each stack frame on its own indented line; a null stack trace or
        /// source adds just an empty line.
        /// </summary>
        private static string GetExceptionDescription( Exception exception )
        {
            var builder = new StringBuilder();
            string newLineWithIndentation = Environment.NewLine + "\t at ";
            builder.AppendLine( "**************************************************************************************" );
            builder.AppendLine( "Message: " );
            builder.AppendLine( exception.Message );
            builder.AppendLine( "**************************************************************************************" );
            builder.AppendLine( "Stack trace: " );
            builder.AppendLine( exception.StackTrace?.Replace( " at ", newLineWithIndentation ) );
            builder.AppendLine( "**************************************************************************************" );
            builder.AppendLine( "Source: " );
            builder.AppendLine( exception.Source?.Replace( " at ", newLineWithIndentation ) );
            builder.AppendLine( "**************************************************************************************\n" );
            return builder.ToString();
        }


        public static bool IsLoggingEnabled
        {
            get {
                if(isLoggingEnabled == null)
                {
                    // Off while the setting is read: a failed read logs, and that reads this again.
                    isLoggingEnabled = false;
                    string value = DataManager.GetSettingValue( "IsLoggingEnabled" );
                    isLoggingEnabled = value == bool.TrueString;
                }
                return isLoggingEnabled.Value;
            }
            // Updates the cache and saves "True" or "False" to settings, so later reads skip the
            // store.
            set {
                isLoggingEnabled        = value;
                string strValue = value ? bool.TrueString : bool.FalseString;
                DataManager.SaveSetting( "IsLoggingEnabled", strValue );
            }
        }

        /// <summary>
        /// Cached the same way as IsLoggingEnabled. Only an exact "False" in settings turns it off,
        /// so without a saved choice the external viewer is used.
        /// </summary>
        public static bool IsExternalPdfViewer
        {
            get {
                if (isExternalPdfViewer == null)
                {
                    string value = DataManager.GetSettingValue("IsExternalPdfViewer");
                    isExternalPdfViewer = value != bool.FalseString;
                }
                return isExternalPdfViewer.Value;
            }
            set {
                isExternalPdfViewer = value;
                string strValue = value ? bool.TrueString : bool.FalseString;
                DataManager.SaveSetting("IsExternalPdfViewer", strValue);
            }
        }
        #endregion


        #region Custom PlatesFilter

        /// <summary>
        /// Resources folder inside AppDataFolder, built and logged once.
        /// </summary>
        public static string ResourcesFolder
        {
            get {
                if (mResourcesFolder == null)
                {
                    mResourcesFolder = Path.Combine( AppDataFolder, "Resources" );
                    WriteLog( string.Format( "DataFolder: {0}", mResourcesFolder ), LoggingLevel.Default );
                }
                return mResourcesFolder;
            }
        }

        public static string RootFolder
        {
            get {
                if (mRootFolder == null)
                {
                    // Combining with an empty string leaves the personal folder path as it is;
                    // DoNotVerify returns the path even if that folder does not exist.
                    mRootFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify ), string.Empty );
                    WriteLog( string.Format( "RootFolder: {0}", mRootFolder ), LoggingLevel.Default );
                }
                return mRootFolder;
            }
        }

        private static string AppDataFolder
        {
            get {
                if (mAppDataFolder == null)
                {
                    // The field is set before WriteLog because logging reads AppDataFolder again;
                    // with the field already filled, that nested read returns at once instead of
                    // recursing.
                    mAppDataFolder = Path.Combine( RootFolder, "Northwind Apps/SimPlatesUltra/" );
                    WriteLog( string.Format( "mAppDataFolder: {0}", mAppDataFolder ), LoggingLevel.Default );
                }
                return mAppDataFolder;
            }
        }

        private static string mResourcesFolder;
        private static string mRootFolder;
        private static string mAppDataFolder;

        /// <summary>
        /// Returns the same Plate on every read. An unset filter gets the low 21 flag bits set, which
        /// selects every category.
        /// </summary>
        public static Plate PlatesFilter
        {
            get {
                mPlatesFilter = mPlatesFilter ?? new Plate();

                // Flags of 0 are replaced on every read, so a caller that clears all flags gets
                // the full filter back the next time it reads this property.
                if (mPlatesFilter.Flags == 0)
                {
                    mPlatesFilter.Flags = 0x01F_FFFF;
                }

                return mPlatesFilter;
            }
        }
        private static Plate mPlatesFilter;
        #endregion

    }
}
