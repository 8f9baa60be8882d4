using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using SimPlates.Utilities;
using SimPlatesUltra.Core.Model;


namespace SimPlatesUltra.Core
{
    /// <summary>
    /// Downloads FilesToDownload one after another; each completion starts the next file until the
    /// list is exhausted, then clears it.
    /// </summary>
    public class Downloader
    {
        private WebClient webClient;
        private string pathToDownloadingFile;
        private string urlToDownloadingFile;
        private bool isCancel;
        private int downloadIndex;
        private int currentProgressPercentage;

        public CommonDelegateDefinitions.MethodWithoutParametersDelegate DownloadFinishedHandler = () => { };
        public CommonDelegateDefinitions.MethodWithoutParametersDelegate DownloadCanceledHandler = () => { };
        public CommonDelegateDefinitions.MethodWithoutParametersDelegate DownloadErrorHandler = () => { };
        public CommonDelegateDefinitions.MethodWithParameterDelegate<int> UpdateProgressPercentageHandler = (p) => { };
        public CommonDelegateDefinitions.MethodWithParameterDelegate<int> UpdateDownloadedFileIndexHandler = (p) => { };

        public Downloader()
        {
            // Set process-wide on construction, so every later request in the process uses TLS
            // 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            webClient = new WebClient();
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadFileCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
            files = new List<UrlAndFile>();
        }

        private List<UrlAndFile> files;

        public bool IsCancel {
            get { return isCancel; }
            private set { isCancel = value; }
        }

        public int DownloadIndex {
            get { return downloadIndex; }
            set { downloadIndex = value; }
        }

        public List<UrlAndFile> FilesToDownload {
            get { return files; }
            set { files = value; }
        }

        public UrlAndFile CurrentFile { get; private set; }

        /// <summary>
        /// Also called from the error callback, so it must tolerate running while a download is
        /// still in flight or after it has ended.
        /// </summary>
        public void Cancel()
        {
            DownloadCanceledHandler();
            // At 100 percent the file is effectively complete, so the download, the cancel flag
            // and the queue are left alone and the completion handler proceeds.
            if (currentProgressPercentage == 100)
            {
                return;
            }
            webClient.CancelAsync();
            // Download checks this flag before starting the next file, so the chain stops even if
            // CancelAsync arrives too late.
            isCancel = true;

            try
            {
                FilesToDownload.Clear();
                DownloadIndex = 0;
            }
            catch
            {
            }
        }

        public void Download()
        {
            // Reset so a Cancel issued before the first progress event is not mistaken for a
            // finished file.
            currentProgressPercentage = 0;
            if (IsCancel)
            {
                // The flag is consumed here, so the next call to Download starts normally.
                IsCancel = false;
                return;
            }
            try
            {
                // Throws if DownloadIndex is past the end, for example after Cancel cleared the
                // list; the catch reports it through DownloadErrorHandler and the chain stops.
                CurrentFile = FilesToDownload[DownloadIndex];
                pathToDownloadingFile = CurrentFile.File;
                urlToDownloadingFile = CurrentFile.Url;

                // Any existing file at the target path is removed before the new download is
                // written there.
                if (File.Exists(CurrentFile.File))
                {
                    File.Delete(CurrentFile.File);
                }
                string directory = Path.GetDirectoryName(CurrentFile.File);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                Uri url = new Uri(CurrentFile.Url);

                SimPlatesHelper.WriteLog(string.Format("starting download {0} {1} ", url, CurrentFile.File), LoggingLevel.Default);

                webClient.DownloadFileAsync(url, CurrentFile.File);
            }
            catch (Exception e)
            {
                SimPlatesHelper.WriteLog(string.Format("Problem starting download: {0}", e.Message), LoggingLevel.Default);
                DownloadErrorHandler();
            }
        }

        /// <summary>
        /// Cancellation requested through the flag is carried out here, on the next progress tick;
        /// the flag stays set for the completion handler.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            SimPlatesHelper.WriteLog("progress = " + e.ProgressPercentage.ToString(), LoggingLevel.Default);
            currentProgressPercentage = e.ProgressPercentage;
            UpdateProgressPercentageHandler(e.ProgressPercentage);
            if (IsCancel)
            {
                webClient.CancelAsync();
            }
        }

        /// <summary>
        /// Zips the pdf, then writes the zip bytes in reverse order to a .piz beside it. Example:
        /// zip bytes 01 02 03 become 03 02 01.
        /// </summary>
        public string MakePiz(string pathToPdfFile)
        {
            // Every call shares one temp path, so two calls must not overlap.
            string tempFile = Path.Combine(ApplicationData.TemporaryRootFolder, "temp.zip");
            string pizFile = Path.GetFileNameWithoutExtension(pathToPdfFile) + ".piz";
            string dstFile = Path.Combine(Path.GetDirectoryName(pathToPdfFile), pizFile);

            ZipHelper.CreateZipFile(new[] { pathToPdfFile }, tempFile);

            FileStream fs = File.OpenRead(tempFile);
            long length = fs.Length;
            // An empty zip produces no .piz, but the path is still returned.
            if (length > 0)
            {
                var bytes = new byte[length];
                // A single Read call is relied on to fill the buffer, and the cast limits this to
                // files under 2 GB.
                fs.Read(bytes, 0, (int)length);
                Array.Reverse(bytes);
                fs.Close();
                // Create truncates, so a longer existing .piz keeps none of its old bytes.
                FileStream f = File.Create(dstFile);
                f.Write(bytes, 0, (int)length);
                f.Close();
            }

            return dstFile;
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled download leaves a partial file, which is deleted.
            if (e.Cancelled)
            {
                if (File.Exists(pathToDownloadingFile))
                {
                    File.Delete(pathToDownloadingFile);
                }
            }
            else if (e.Error != null)
            {
                SimPlatesHelper.WriteLog("error in OnDownloadFileCompleted", LoggingLevel.Default);
                SimPlatesHelper.WriteLog(e.Error);
                DownloadErrorHandler();
                Cancel();
            }
            else if (IsCancel)
            {
                SimPlatesHelper.WriteLog("canceled in OnDownloadFileCompleted: ", LoggingLevel.Default);
            }
            else //successful download
            {
                //if downloaded file extension != piz generate piz file from pdf and remove pdf file
                if (!Path.GetExtension(pathToDownloadingFile).Equals(".piz"))
                {
                    // The .piz is written before the source is deleted, so an exception here
                    // leaves the pdf in place.
                    MakePiz(pathToDownloadingFile);
                    File.Delete(pathToDownloadingFile);
                }

                // Moves on to the next file only after the current one has been packed.
                if (DownloadIndex < FilesToDownload.Count - 1)
                {
                    DownloadIndex++;
                    UpdateDownloadedFileIndexHandler(DownloadIndex);
                    Download();
                }
                else
                {
                    DownloadFinishedHandler();
                    DownloadIndex = 0;
                    FilesToDownload.Clear();
                    // The queue is done: a Cancel before the next Download must not be taken for
                    // a finished file.
                    currentProgressPercentage = 0;
                }
            }

            // Clears the flag so that later downloads are not treated as cancelled.
            if (IsCancel)
            {
                IsCancel = false;
            }
        }

       
    }
}
