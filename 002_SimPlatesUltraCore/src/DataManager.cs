/*
 * Owns the SQLite database behind the CoolStorage CSDatabase calls used across the app. DataFile
 * installs the bundled database on first read. It copies the file to a temp file, connects to that
 * copy to read the data version, and places it under a folder named for that version, clearing the
 * resources folder when that version is not yet installed. ConnectDb then points CoolStorage at
 * the file, and every other static method queries whatever database was connected last. Settings
 * live in a Settings table with a unique SettingKey, which ImportSettings creates when the table
 * is missing.
 */
using System;
using Vici.CoolStorage;
using System.Collections.Generic;

using SimPlates;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SimPlatesUltra.Core.Model;
using SimPlatesUltra.Core.Utilities;
using SimPlatesUltra.Core.Utilities.Unlock;


namespace SimPlatesUltra.Core
{
    public class DataManager
    {
        /// <summary>
        /// Name of the bundled database file, which DataFile looks for in the current directory.
        /// </summary>
        private const string mDbInAssets = @"GridComCtl.ocx";

        #region Public methods.

        /// <summary>
        /// Returns setting value but will return an empty string and log an error if the setting is 
        /// not found.
        /// </summary>
        public static string GetSettingValue(string settingKeyName)
        {
            var query = "Select SettingKey, SettingValue from Settings where SettingKey=@key";

            try
            {
                // Any exception while querying or reading the value is logged and ends in an empty
                // string, the same result as a stored empty value.
                return CSDatabase.RunSingleQuery<Setting>(query, "@key", settingKeyName).SettingValue;
            }
            catch (Exception ex)
            {
                SimPlatesHelper.WriteLog(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces if exists otherwise inserts the setting. Exceptions are logged but not thrown.
        /// </summary>
        public static void SaveSetting(string settingKeyName, string settingValue)
        {
            // Insert using setting key as unique index.
            var query = "INSERT OR REPLACE INTO Settings (SettingKey, SettingValue) VALUES (@key, @value)";

            try
            {
                // REPLACE relies on the UNIQUE constraint on SettingKey that ImportSettings sets
                // up; without it, SQLite would add a second row with the same key.
                CSDatabase.RunSingleQuery<object>(query, "@key", settingKeyName, "@value", settingValue);
            }
            catch (Exception ex)
            {
                SimPlatesHelper.WriteLog(ex);
            }
        }

        /// <summary>
        /// Returns true if the working copy of database exists, otherwise false.
        /// </summary>
        public static bool ExistsWorkingCopyOfDatabase
        {
            get { return DbDoesExist(DataFile); }
        }

        /// <summary>
        /// Checks to see if database file exists.
        /// </summary>
        public static bool DbDoesExist(string databasePath)
        {
            return File.Exists(databasePath);
        }

        public static bool isCorrectDB()
        {
            // Count(*) always returns one row, so [0] exists; a missing Country table makes the
            // query throw instead of returning false.
            int countryCount = CSDatabase.RunQuery<int>("Select Count(*) from Country")[0];
            if (countryCount == 0)
                return false;
            return true;
        }

        public static void FixDb()
        {
            // Both statements give the same result when run again: the deleted rows stay gone and
            // the file name is set to the same value.
            CSDatabase.ExecuteNonQuery("DELETE FROM Country_Flag WHERE CountryId = 10036 OR CountryId = 10048 OR CountryId = 10070 OR "
            + " CountryId = 10183");
            CSDatabase.ExecuteNonQuery("UPDATE Country_Flag SET FileName = 'flag_united_kingdom.png' where CountryId = 10198 ");


        }


        private class DbInfo
        {
            public string dbiValue;
        }

        /// <summary>
        /// Get db creation date.
        /// </summary>
        public static string DbCreatedAt
        {
            get
            {
                var lQuery = "SELECT dbiValue FROM DBInfo WHERE dbiName = 'CreatedAt'";

                var lDbInfoCreatedAt = new List<DbInfo>();

                foreach (var lCreatedAt in CSDatabase.RunQuery<DbInfo>(lQuery))
                {
                    lDbInfoCreatedAt.Add(lCreatedAt);
                }

                // Throws when DBInfo has no CreatedAt row. ConnectDb reads this right after
                // switching databases, so such a file fails only after the switch has been made.
                return lDbInfoCreatedAt[0].dbiValue;
            }
        }


        /// <summary>
        /// Increases the view count of the country.
        /// </summary>
        public static void AddViewCountForCountry( int CountryId )
        {
            // The int id is concatenated, which adds only digits to the SQL; an unknown id updates
            // no rows and raises no error.
            CSDatabase.ExecuteNonQuery( "UPDATE Safelog_Countries SET ViewCount=ViewCount+1 WHERE CountryId =" + CountryId.ToString()  );
        }

        /// <summary>
        /// Increases the view count of the state.
        /// </summary>
        public static void AddViewCountForState( int CountryId )
        {
            // Despite the parameter name, the value is matched against CountryStateID.
            CSDatabase.ExecuteNonQuery( "UPDATE CountryStates SET CountryStateViewCount=CountryStateViewCount+1 WHERE CountryStateID =" + CountryId.ToString() );
        }

        
        class NumberPlates
        {
            public int count;
        }
        public static int GetNumberPlatesForCountry(int pCountryId)
        {
            List<NumberPlates> num = new List<NumberPlates>();
            // A count query returns one row even when nothing matches, so num[0] holds 0 instead
            // of being missing.
            foreach (NumberPlates numberplates in CSDatabase.RunQuery<NumberPlates>("select count(plateid) as count from plates p inner join airports  a on p.airportid=a.airportid inner join safelog_countries sc on sc.countryid=a.countryid  where sc.countryid=" + pCountryId.ToString()))
            {
                num.Add(numberplates);
            }
            return num[0].count;
        }
        public static int GetNumberPlatesForAirport(int pAirId)
        {
            List<NumberPlates> num = new List<NumberPlates>();
            foreach (NumberPlates numberplates in CSDatabase.RunQuery<NumberPlates>("select count(plateid) as count from plates where AIRPORTID=" + pAirId.ToString()))
            {
                num.Add(numberplates);
            }
            return num[0].count;
        }

        /// <summary>
        /// Copies database from assets on first use if the database file does not exist, then connects to it.
        /// </summary>
        public static void ConnectDb()
        {
            // DataFile is read before connecting, and on its first read it connects to a temp copy
            // along the way; this call then moves the connection to the installed file.
            ConnectDb(DataFile);
        }

        public static void ConnectDb(string databasePath)
        {
            if (DbDoesExist(databasePath))
            {
                // Sets the process-wide CoolStorage provider, so all later CSDatabase calls go to
                // this file.
                CSConfig.SetDB(new CSDataProviderSQLite("Data Source=" + databasePath));
                // The options are read again from this file's settings when next asked for.
                SimPlatesHelper.isLoggingEnabled = SimPlatesHelper.isExternalPdfViewer = null;

                SimPlatesHelper.WriteLog(string.Format("Connected to Db: " + databasePath ), LoggingLevel.Default);
                SimPlatesHelper.WriteLog("DB Ver." + DbCreatedAt, LoggingLevel.Default);
            }
            else
            {
                // A missing file leaves the previous connection in place.
                throw new Exception(string.Format("Database file at \"{0}\" doesn't exist.", databasePath));
            }
        }

        #endregion Public methods.

        #region Protected/Private fields and methods.

        public static void EncryptDb()
        {
        }

        /// <summary>
        /// Cached path; once it is set, the install steps below never run again in this process.
        /// </summary>
        static string dataFile;

        public static string DataFile
        {
            get
            {
                if (dataFile == null)
                {


                    string assetFile = Path.Combine(Environment.CurrentDirectory, mDbInAssets);

                    string tempPath = System.IO.Path.Combine(SimPlatesHelper.TemporaryRootFolder, "tempcpy.bin");
                    // The bundled file is read only through this copy, which the install step
                    // later moves into place.
                    System.IO.File.Copy(assetFile, tempPath, true); // Overwrite the dest file.

                    string dataVersion = string.Empty;
                    try
                    {
                        DataManager.ConnectDb(tempPath);
                        // If connecting or reading fails, dataVersion stays empty and nothing is
                        // copied.
                        dataVersion = UnlockManager.AppInfo.ProgramDataVersion;
                    }
                    catch
                    {

                    }
                    // Without a version there is no folder for the copy, and the wipe below would
                    // take the downloaded plates with it.
                    if (dataVersion == string.Empty)
                    {
                        throw new Exception(string.Format("No data version could be read from \"{0}\".", assetFile));
                    }

                    // For example, version "2.1" gives ResourcesFolder/2.1/GridComCtl.ocx.
                    string destPath = System.IO.Path.Combine(System.IO.Path.Combine(SimPlatesHelper.ResourcesFolder, dataVersion),  System.IO.Path.GetFileName(assetFile));

                    // When destPath already exists, this block is skipped and tempcpy.bin stays in
                    // the temporary folder.
                    if (!File.Exists(destPath))
                    {
                        try
                        {
                            // The whole resources folder, plates included, is removed before a new
                            // version is installed; a failure to delete is ignored and the install
                            // goes on.
                            Directory.Delete(SimPlatesHelper.ResourcesFolder, true);
                        }
                        catch
                        {

                        }

                        // Create the folder if it doesn't exist.
                        string folder = Path.GetDirectoryName(destPath);
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        File.Copy(tempPath, destPath);

                        File.Delete(tempPath);
                    }

                    dataFile = destPath;
                    
                }

                return dataFile;
            }
        }

        #endregion Protected/Private fields and methods.





        /// <summary>
        /// Creates the Settings table if needed, then inserts each pair. The CREATE throws when the
        /// table already exists, and that is ignored. A key that is already present breaks the
        /// UNIQUE constraint, so that key is logged and keeps its stored value.
        /// </summary>
        public static void ImportSettings( Dictionary< string, string > settingsToCopy )
        {

            try
            {
                CSDatabase.ExecuteNonQuery(

              "CREATE TABLE \"Settings\" "+
  "(\"ID\"  INTEGER NOT NULL," +
  "\"SettingKey\"  TEXT NOT NULL," +
  "\"SettingValue\"  TEXT NOT NULL," +
  "PRIMARY KEY (\"ID\"),"+
  "CONSTRAINT \"UK_SettingKey\" UNIQUE (\"SettingKey\" ASC));"  );
            } catch
            {

            }

            foreach( string lKey in settingsToCopy.Keys )
            {
                try
                {
                    CSDatabase.ExecuteNonQuery(

                        "INSERT INTO Settings (SettingKey, SettingValue) VALUES (@SettingKey, @SettingValue)",
                       "@SettingKey", lKey, "@SettingValue", settingsToCopy[ lKey ] );
                }
                catch ( Exception ex )
                {
                    SimPlatesHelper.WriteLog( ex.Message, LoggingLevel.Default );
                }
            }
        }

        
        class Setting
        {
            public string SettingKey;
            public string SettingValue;
        }

        /// <summary>
        /// Reads every setting into a dictionary. A repeated key makes Add throw, which is logged,
        /// and the first value is kept.
        /// </summary>
        public static Dictionary< string, string > GetSettings()
        {
            Dictionary< string, string > settings = new Dictionary< string, string >();

            foreach( Setting lSetting in CSDatabase.RunQuery< Setting >( "select SettingKey, SettingValue from Settings" ) )
            {
                try
                {
                    settings.Add( lSetting.SettingKey, lSetting.SettingValue );
                }
                catch ( Exception ex )
                {
                    SimPlatesHelper.WriteLog( ex.Message, LoggingLevel.Default );
                }
            }

            return settings;
        }


    }

}
