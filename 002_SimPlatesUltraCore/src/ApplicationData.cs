/*
 * Central paths and plate-file handling for the app. A lazily created singleton exposes file URLs
 * for the bundled HTML views, temporary-file locations and the database path, while static members
 * locate the plate folders. FindDownloads looks on disk for a plate's .piz or .pdf and records on
 * the Plate whether it was found and which kind it is. GetPlatePath and OpenPlatePdf call
 * FindDownloads first; for a .piz they then use ExtractPlatePdf, which reverses its bytes into a
 * zip and unpacks the PDF. GetUrlAndFileForPlate gives the download URL and the place where that
 * file should be saved.
 */
using System;
using System.IO;

using System.Text.RegularExpressions;

using SimPlates;
using SimPlates.Utilities;
using SimPlatesUltra.Core.Model;
using SimPlatesUltra.Core.Utilities.Unlock;


namespace SimPlatesUltra.Core
{
    /// <summary>
    /// The single instance is reached through Instance; the private constructor blocks any other
    /// instance.
    /// </summary>
    public sealed class ApplicationData
    {
        #region Singleton

        ApplicationData()
        {
        }

        /// <summary>
        /// Holding the instance in a nested class defers its creation until Instance is first read,
        /// and the static initializer runs once under the runtime's type-initialization lock.
        /// </summary>
        private class Nested
        {
            internal static readonly ApplicationData instance = new ApplicationData();
        }

        public static ApplicationData Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        #endregion Singleton



        #region Public fields.


        static public string TemporaryRootFolder
        {
            get { return SimPlatesHelper.TemporaryRootFolder; }
        }

        static public string ResourcesFolder
        {
            get { return SimPlatesHelper.ResourcesFolder; }
        }

        static public string RootFolder
        {
            get { return SimPlatesHelper.RootFolder; }
        }

        // From: http://stackoverflow.com/questions/180870/c-how-do-i-convert-a-local-path-to-url-address
        public static string UrlFromPath(string pathToFile)
        {
            Uri uri = new Uri(pathToFile, UriKind.Absolute);

            return uri.AbsoluteUri;
        }




        private static string mResourceRootFolder = null;
        public static string ResourceRootFolder
        {
            get
            {
                // Cached on first read, so a later change of the current directory does not move
                // the HTML views.
                if (mResourceRootFolder == null)
                {
                    mResourceRootFolder = Environment.CurrentDirectory;
                }
                return mResourceRootFolder;
            }
        }

        public string MainMenuUrlPage
        {
            get {
                // Logs the resolved URL each time the property is read.
                SimPlatesHelper.WriteLog(UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/MainMenu.htm")), LoggingLevel.Default);
                return UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/MainMenu.htm")); }
        }

        public string PlatesUrlPage
        {
            get { return UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/Plates.htm")); }
        }

        public string UpdatesUrlPage
        {
            get { return UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/Update.htm")); }
        }

        public string AboutUrlPage
        {
            get { return UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/About.htm")); }
        }

        public string WelcomeUrlPage
        {
            get { return UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/Welcome.htm")); }
        }

        public string AirportsUrlPage
        {
            get { return UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/Airports.htm")); }
        }

        public string NavaidsUrlPage
        {
            get { return UrlFromPath(Path.Combine(ResourceRootFolder, @"Html/Views/Navaids.htm")); }
        }



        /// <summary>
        /// Computed when the singleton is created, from the temporary folder as it is at that
        /// moment.
        /// </summary>
        private string updatesTempFile = Path.Combine(SimPlatesUltra.Core.ApplicationData.TemporaryRootFolder, "updates.piz");

        public string UpdatesTempFile
        {
            get { return updatesTempFile; }
        }

        /// <summary>
        /// Base of the plate download URLs that GetUrlAndFileForPlate builds, and that it probes
        /// there for a .piz.
        /// </summary>
        public static string PlatesRootUrl = @"http://www.plates.example/SimPlates/iData/";
        private string oldDataTempFile = Path.Combine(SimPlatesUltra.Core.ApplicationData.TemporaryRootFolder, "olddata.tmp");

        public string OldDataTempFile
        {
            get { return oldDataTempFile; }
        }


        public string DataFile
        {
            get { return DataManager.DataFile; }
        }



        private static string mPlatesRootFolder = null;
        public static string PlatesRootFolder
        {
            get
            {
                // Cached on first read. Plates live in a plates folder under the resources folder,
                // which DataManager.DataFile deletes when it installs a new data version.
                if (mPlatesRootFolder == null)
                {
                    mPlatesRootFolder = Path.Combine(SimPlatesHelper.ResourcesFolder, "plates");
                }
                return mPlatesRootFolder;
            }
        }

        /// <summary>
        /// Looks only on disk and always returns an empty Url; File is the usable local plate, or
        /// empty. As side effects it sets aPlate.bDownloaded and, when a file is found,
        /// aPlate.isFilePdf, which GetPlatePath and OpenPlatePdf read right after. PathToFile is
        /// lowercased and its backslashes are turned into slashes before anything else.
        /// </summary>
        public static UrlAndFile FindDownloads(Plate aPlate)
        {
            var lPath = aPlate.PathToFile.Trim().ToLowerInvariant().Replace("\\\\", "/").Replace("\\", "/");

            if (lPath == string.Empty)
            {
                aPlate.bDownloaded = false;
                return new UrlAndFile(string.Empty, string.Empty);
            }

            string httpPattern = "http";
            string httpsPattern = "https";
            string FilePath = "";
            string PlateFolder = "";

            if (Regex.IsMatch(lPath, httpPattern, RegexOptions.IgnoreCase) || Regex.IsMatch(lPath, httpsPattern, RegexOptions.IgnoreCase))
            {
                FilePath = Path.GetFileNameWithoutExtension(lPath.Trim().ToLowerInvariant().Replace("\\\\", "/").Replace("\\", "/")) + ".piz";
                PlateFolder = "PlatesFAA";
                
                string localFile = Path.Combine(PlatesRootFolder, PlateFolder, FilePath);

                if (File.Exists(localFile))
                {
                    aPlate.isFilePdf = false;
                    aPlate.bDownloaded = true;
                    return new UrlAndFile(string.Empty, localFile);                    
                }
            }
            else
            {

                // Relative paths keep their folder under PlatesRootFolder, and the .piz is tried
                // before the .pdf.
                string aFilePath = Path.GetFileNameWithoutExtension(lPath) + ".piz";
                string bFilePath = Path.GetFileNameWithoutExtension(lPath) + ".pdf";
                PlateFolder = Path.GetDirectoryName(lPath);

               
                string aLocalFile = Path.Combine(PlatesRootFolder, PlateFolder, aFilePath);
                string bLocalFile = Path.Combine(PlatesRootFolder, PlateFolder, bFilePath);

                if (File.Exists(aLocalFile))
                {
                    // A file of 1024 bytes or less is deleted and reported as not downloaded, so
                    // the next lookup no longer finds it.
                    if (new System.IO.FileInfo(aLocalFile).Length > 1024)
                    {
                        aPlate.bDownloaded = true;
                        aPlate.isFilePdf = false;
                        return new UrlAndFile(string.Empty, aLocalFile);                        
                    }
                    else
                    {
                        File.Delete(aLocalFile);
                    }
                }
                else if (File.Exists(bLocalFile))
                {
                    // Reached only when no .piz exists. A .piz just deleted for being too small
                    // does not lead on to the .pdf in the same call. The PDF must also pass
                    // StringsHelper.IsPDF, or it is deleted too.
                    if (new System.IO.FileInfo(bLocalFile).Length > 1024 && SimPlatesUltra.Core.Utilities.StringsHelper.IsPDF(bLocalFile))
                    {

                        aPlate.bDownloaded = true;
                        aPlate.isFilePdf = true;
                        return new UrlAndFile(string.Empty, bLocalFile);
                                             
                    }
                    else
                    {
                        File.Delete(bLocalFile);
                    }
                }  
            }

            // Nothing usable was found; isFilePdf keeps whatever value it had before the call.
            aPlate.bDownloaded = false;
            return new UrlAndFile(string.Empty, string.Empty);
        }


        /// <summary>
        /// Turns a .piz into a PDF in the temporary folder and returns the first path that
        /// ZipHelper.UnZip reports. The result is empty if pathToFile is missing, is empty, or
        /// unpacks to nothing.
        /// </summary>
        public string ExtractPlatePdf(string pathToFile)
        {
            var lRes = string.Empty;
            String zipFile = Path.Combine(TemporaryRootFolder, "temp.zip");
            // Deleted first because File.OpenWrite does not truncate: writing a shorter archive
            // over an old temp.zip would leave the old trailing bytes.
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }

            if (!Directory.Exists(TemporaryRootFolder))
            {
                Directory.CreateDirectory(TemporaryRootFolder);
            }


            // Clears PDFs left from earlier extractions; a file that cannot be deleted is left in
            // place. The second loop covers the upper-case extension where the file system tells
            // cases apart.
            foreach (var pdf in Directory.GetFiles(TemporaryRootFolder, "*.pdf"))
            {
                try
                {
                    File.Delete(pdf);
                }
                catch (Exception ex)
                {

                }
            }
            foreach (var pdf in Directory.GetFiles(TemporaryRootFolder, "*.PDF"))
            {
                try
                {
                    File.Delete(pdf);
                }
                catch (Exception ex)
                {

                }
            }


            if (File.Exists(pathToFile))
            {
                System.IO.FileStream file;

                file = System.IO.File.OpenRead(pathToFile);
                long sizeFile = file.Length;

                if (sizeFile > 0)
                {
                    byte[] bytesFile = new byte[sizeFile];

                    file.Read(bytesFile, 0, (int)sizeFile);
                    // A .piz stores the zip bytes in reverse order, so the last byte of the .piz
                    // becomes the first byte of temp.zip.
                    Array.Reverse(bytesFile);

                    System.IO.FileStream fs = System.IO.File.OpenWrite(zipFile);

                    fs.Write(bytesFile, 0, (int)sizeFile);
                    // Closed before UnZip so that the archive is fully written when it is read.
                    fs.Close();

                    bytesFile = null;

                    var output = ZipHelper.UnZip(zipFile);


                    var ex = output.Count > 0 ? output[0] : string.Empty;
                    SimPlatesHelper.WriteLog("extracted:" + ex, LoggingLevel.Default);

                    lRes = ex;
                }
                // Reached only when the .piz exists. An empty file skips straight here and yields
                // an empty result.
                file.Close();
            }

            return lRes;
        }


        /// <summary>
        /// Builds the download source and the local target for a plate, and sets aPlate.isFilePdf
        /// to the format that will be fetched. Each URL gets a ud parameter holding the user's
        /// email passed through DauntlessHelper.EncryptData. The parameter is joined with &amp;
        /// when the URL already has a query and with ? otherwise.
        /// </summary>
        public UrlAndFile GetUrlAndFileForPlate(Plate aPlate)
        {
            var lPath = aPlate.PathToFile;

            string httpPattern = "http";
            string httpsPattern = "https";
            string FilePath = "";
            string PlateFolder = "";
            

            // A web path is used as given and saved as a .pdf under PlatesFAA; Path.Combine with
            // one argument returns that argument unchanged.
            if (Regex.IsMatch(lPath, httpPattern, RegexOptions.IgnoreCase) || Regex.IsMatch(lPath, httpsPattern, RegexOptions.IgnoreCase))
            {
                FilePath = Path.GetFileNameWithoutExtension(lPath.Trim().ToLowerInvariant().Replace("\\\\", "/").Replace("\\", "/")) + ".pdf";
                PlateFolder = "PlatesFAA";                
                aPlate.isFilePdf = true;

                var webUrl = System.IO.Path.Combine(lPath);

                return new UrlAndFile(webUrl + (webUrl.Contains("?") ? "&" : "?") + "ud=" + SimPlatesUltra.Core.Utilities.DauntlessHelper.EncryptData(UnlockManager.AppInfo.UserEmail)
                                         , System.IO.Path.Combine(PlatesRootFolder, PlateFolder, FilePath));
                
            }
            else
            {
                lPath = lPath.Trim().ToLowerInvariant().Replace("\\\\", "/").Replace("\\", "/");

                FilePath = Path.GetFileNameWithoutExtension(lPath) + ".piz";
                PlateFolder = Path.GetDirectoryName(lPath);

                aPlate.isFilePdf = false;

                if (!Reachability.IsHostReachable(System.IO.Path.Combine(PlatesRootUrl, PlateFolder, FilePath)))
                {
                    FilePath = Path.GetFileNameWithoutExtension(lPath) + ".pdf";
                    aPlate.isFilePdf = true;
                }

                var plateUrl = System.IO.Path.Combine(PlatesRootUrl, PlateFolder, FilePath);

                return new UrlAndFile(plateUrl + (plateUrl.Contains("?") ? "&" : "?") + "ud=" + SimPlatesUltra.Core.Utilities.DauntlessHelper.EncryptData(UnlockManager.AppInfo.UserEmail)
                                        , System.IO.Path.Combine(PlatesRootFolder, PlateFolder, FilePath));

            }

           
        }

        /// <summary>
        /// main call to return file plate url for browser to open plate pdf.
        /// </summary>
        public string GetPlatePath(Plate aPlate)
        {
            string pathToFile = string.Empty;
            SimPlatesHelper.WriteLog("Call OpenPdf", LoggingLevel.Default);


            // FindDownloads must run before the isFilePdf test, which reads the value it has just
            // set. For a .piz, the PDF is unpacked into the temporary folder after older PDFs
            // there are removed.
            var output = FindDownloads(aPlate);           

            if (!aPlate.isFilePdf)
            {
                pathToFile = ExtractPlatePdf(output.File);
            }
            else
            {
                pathToFile = output.File;
            }   

            return pathToFile;
        }


        /// <summary>
        /// Same lookup as GetPlatePath, but returns the plate's bytes as a Base64 string instead of
        /// its path.
        /// </summary>
        public string OpenPlatePdf(Plate aPlate)
        {
            string pathToFile = string.Empty;
            SimPlatesHelper.WriteLog("Call OpenPdf", LoggingLevel.Default);


            var output = FindDownloads(aPlate);


            if (!aPlate.isFilePdf)
            {
                pathToFile = ExtractPlatePdf(output.File);
            }
            else
            {
                pathToFile = output.File;
            }

            
            SimPlatesHelper.WriteLog(" path to file to open:" + pathToFile,LoggingLevel.Default);

            // An empty path, when no plate is on disk or unpacking yields nothing, gives an empty
            // result.
            if (pathToFile != string.Empty)
            {
                // Reads the whole file into memory, and the string is about four thirds of the
                // file size: a 3 MB plate yields 4 MB of text.
                pathToFile = Convert.ToBase64String(System.IO.File.ReadAllBytes(pathToFile));
            }

            return pathToFile;
        }
    }




    #endregion Public fields.
}
