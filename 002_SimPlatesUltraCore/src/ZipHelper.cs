/*
 * Builds and reads zip archives with SharpZipLib, moving data between files on disk, streams, byte
 * arrays and dictionaries of name to bytes. Every writer holds each input fully in memory, sets
 * the entry's size and CRC-32 before PutNextEntry and stamps the entry with the current time. The
 * readers walk entries with GetNextEntry and copy each entry's data until Read returns 0. The
 * UnZip overloads that write to disk keep only entries whose resolved path stays inside the target
 * folder, as checked by IsInsideFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace SimPlatesUltra.Core
{
    public class ZipHelper
    {
        /// <summary>
        /// Each file is read whole into memory. Entries are named by file name only, so inputs from
        /// different folders with the same name give entries that share one name.
        /// </summary>
        public static void CreateZipFile( string[] pFileNames, string pZipFileName )
        {
            var crc = new Crc32();
            using (FileStream ZipFile = File.Create( pZipFileName ))
            {
                using (ZipOutputStream s = new ZipOutputStream( ZipFile ))
                {
                    foreach (string aFileStr in pFileNames)
                    {
                        byte[] Filebytes = File.ReadAllBytes( aFileStr );
                        ZipEntry ZipEntry = new ZipEntry( Path.GetFileName( aFileStr ) );

                        ZipEntry.DateTime = DateTime.Now;
                        ZipEntry.Size = Filebytes.Length;
                        crc.Reset();
                        crc.Update( Filebytes );
                        ZipEntry.Crc = crc.Value;
                        s.PutNextEntry( ZipEntry );

                        s.Write( Filebytes, 0, Filebytes.Length );
                    }
                    // Finish writes the archive's closing records; Close then closes the file as
                    // well, because the zip stream owns it by default.
                    s.Finish();
                    s.Close();
                }
            }
        }

        /// <summary>
        /// Flattens the archive: folder parts of each name are dropped, so every file lands
        /// directly in pOutputPath and later files overwrite earlier ones with the same name.
        /// </summary>
        public static void ExtractZipFile( String pZipFileName, String pOutputPath )
        {
            using (ZipInputStream s = new ZipInputStream( File.OpenRead( pZipFileName ) ))
            {
                ZipEntry theEntry;

                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string fileName = Path.GetFileName( theEntry.Name );
                    // Directory entries end in a slash, so their file name is empty and they are
                    // skipped.
                    if (fileName != string.Empty)
                    {
                        using (FileStream streamWriter = File.Create( Path.Combine( pOutputPath, fileName ) ))
                        {
                            int size = 2048;
                            byte[] data = new byte[size];
                            // Read returns 0 at the end of the current entry, not at the end of
                            // the archive, which moves the outer loop on to the next entry.
                            while (true)
                            {
                                size = s.Read( data, 0, data.Length );
                                if (size > 0)
                                {
                                    streamWriter.Write( data, 0, size );
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zips pContent into pResult as one entry named by a new GUID in 32-digit hex form.
        /// </summary>
        public static void Zip( Stream pContent, ref Stream pResult )
        {
            Crc32 crc = new Crc32();
            using (ZipOutputStream zipStream = new ZipOutputStream( pResult ))
            {
                // Keeps pResult open after the zip stream closes, so the caller can rewind it and
                // read it.
                zipStream.IsStreamOwner = false;

                // The buffer is sized from Length, so pContent must support it; the data is read
                // from the current position in a single Read call.
                byte[] data = new byte[pContent.Length];
                pContent.Read( data, 0, (int)pContent.Length );

                ZipEntry zipEntry = new ZipEntry( Guid.NewGuid().ToString("N") );

                zipEntry.DateTime = DateTime.Now;
                zipEntry.Size = data.Length;
                crc.Reset();
                crc.Update( data );
                zipEntry.Crc = crc.Value;
                zipStream.PutNextEntry( zipEntry );

                zipStream.Write( data, 0, data.Length );

                zipStream.Finish();
                zipStream.Close();
            }
        }

        /// <summary>
        /// Same single GUID-named entry as the overload above, but returned as a byte array.
        /// </summary>
        public static byte[] Zip( Stream pContent )
        {
            var crc = new Crc32();
            byte[] result = null;

            using (MemoryStream outputMemStream = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ZipOutputStream( outputMemStream ))
                {
                    byte[] data = new byte[pContent.Length];
                    pContent.Read( data, 0, (int)pContent.Length );
                    var zipEntry = new ZipEntry( Guid.NewGuid().ToString("N") );

                    zipEntry.DateTime = DateTime.Now;
                    zipEntry.Size = data.Length;
                    crc.Reset();
                    crc.Update( data );
                    zipEntry.Crc = crc.Value;
                    zipStream.PutNextEntry( zipEntry );

                    zipStream.Write( data, 0, data.Length );
                    zipStream.Finish();
                    zipStream.Close();
                }
                // ToArray runs after the zip stream is disposed and has closed the memory stream;
                // ToArray still works on a closed MemoryStream and now holds the finished archive.
                result = outputMemStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Like the overload above, but the entry takes the caller's file name.
        /// </summary>
        public static byte[] Zip( Stream pContent, string pFilename )
        {
            var crc = new Crc32();
            byte[] result = null;

            using (MemoryStream outputMemStream = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ZipOutputStream( outputMemStream ))
                {
                    byte[] data = new byte[pContent.Length];
                    pContent.Read( data, 0, (int)pContent.Length );
                    var zipEntry = new ZipEntry( pFilename );

                    zipEntry.DateTime = DateTime.Now;
                    zipEntry.Size = data.Length;
                    crc.Reset();
                    crc.Update( data );
                    zipEntry.Crc = crc.Value;
                    zipStream.PutNextEntry( zipEntry );

                    zipStream.Write( data, 0, data.Length );
                    zipStream.Finish();
                    zipStream.Close();
                }
                result = outputMemStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Writes the data of every entry into pResult back to back, with nothing marking where one
        /// ends; pResult stays open, positioned after the last byte written.
        /// </summary>
        public static void UnZip( Stream pContent, ref Stream pResult )
        {
            using (ZipInputStream Zipper = new ZipInputStream( pContent ))
            {
                ZipEntry entry = Zipper.GetNextEntry();

                while (entry != null)
                {
                    int size = 2048;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        size = Zipper.Read( data, 0, data.Length );
                        if (size > 0)
                        {
                            pResult.Write( data, 0, size );
                        }
                        else
                        {
                            break;
                        }
                    }
                    entry = Zipper.GetNextEntry();
                }
            }
        }

        /// <summary>
        /// Searches pDirectoryInfo and all its subfolders for pFilePattern, or "*" when the pattern
        /// is empty. With pFilesList null every match is zipped; otherwise only files whose
        /// FullName is in the list, compared exactly. Each entry is named by the file's full path.
        /// </summary>
        public static byte[] Zip( DirectoryInfo pDirectoryInfo, List<string> pFilesList, string pFilePattern )
        {
            if (string.IsNullOrEmpty( pFilePattern ))
            {
                pFilePattern = "*";
            }
            Crc32 crc = new Crc32();
            byte[] result = null;
            using (MemoryStream outputMemStream = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ZipOutputStream( outputMemStream ))
                {
                    foreach (var fileInfo in pDirectoryInfo.GetFiles( pFilePattern, SearchOption.AllDirectories ))
                    {
                        if (pFilesList == null || pFilesList.Contains( fileInfo.FullName ))
                        {
                            byte[] data = new byte[fileInfo.Length];
                            using (FileStream fileStream = fileInfo.OpenRead())
                            {
                                fileStream.Read( data, 0, (int)fileInfo.Length );
                            }
                            ZipEntry zipEntry = new ZipEntry( fileInfo.FullName );

                            zipEntry.DateTime = DateTime.Now;
                            zipEntry.Size = data.Length;
                            crc.Reset();
                            crc.Update( data );
                            zipEntry.Crc = crc.Value;
                            zipStream.PutNextEntry( zipEntry );
                            zipStream.Write( data, 0, data.Length );
                            result = outputMemStream.GetBuffer();

                        }
                    }
                    // Disposing the zip stream at the end of the using finishes the archive, so
                    // the ToArray below gets the complete file.
                    zipStream.Flush();
                }
                result = outputMemStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Each key becomes an entry name and its bytes the content, in the dictionary's
        /// enumeration order.
        /// </summary>
        public static byte[] Zip( Dictionary<string, byte[]> pFileList )
        {
            var crc = new Crc32();
            byte[] result = null;

            using (MemoryStream outputMemStream = new MemoryStream())
            {
                using (var zipStream = new ZipOutputStream( outputMemStream ))
                {
                    foreach (string fileName in pFileList.Keys)
                    {
                        byte[] data = pFileList[fileName];
                        var zipEntry = new ZipEntry( fileName );

                        zipEntry.DateTime = DateTime.Now;
                        zipEntry.Size = data.Length;
                        crc.Reset();
                        crc.Update( data );
                        zipEntry.Crc = crc.Value;
                        zipStream.PutNextEntry( zipEntry );

                        zipStream.Write( data, 0, data.Length );
                        result = outputMemStream.GetBuffer();
                    }
                    zipStream.Flush();
                }
                result = outputMemStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Extracts into the current working directory using each entry's stored name; entries that
        /// resolve outside that directory are skipped without notice.
        /// </summary>
        public static void UnZip( Stream pContent )
        {
            using (ZipInputStream Zipper = new ZipInputStream( pContent ))
            {
                ZipEntry entry = Zipper.GetNextEntry();

                while (entry != null)
                {
                    if (entry.IsDirectory && IsInsideFolder( string.Empty, entry.Name ) && !Directory.Exists( entry.Name ))
                    {
                        Directory.CreateDirectory( entry.Name );
                    }
                    else if (entry.IsFile && IsInsideFolder( string.Empty, entry.Name ))
                    {
                        // The entry is read to its end, as its Size may be unknown (-1).
                        var data = new MemoryStream();
                        Zipper.CopyTo( data );
                        File.WriteAllBytes( entry.Name, data.ToArray() );
                    }

                    entry = Zipper.GetNextEntry();
                }
            }
        }

        /// <summary>
        /// Returns file entries keyed by their stored names, folder parts included; a name that
        /// occurs twice throws from Dictionary.Add.
        /// </summary>
        public static Dictionary<string, byte[]> UnZipToCollection( Stream pContent )
        {
            Dictionary<string, byte[]> result = new Dictionary<string, byte[]>();
            using (ZipInputStream Zipper = new ZipInputStream( pContent ))
            {
                ZipEntry entry = null;
                try
                {
                    entry = Zipper.GetNextEntry();
                }
                catch
                {
                    // sometimes zipped file contains of only diretories but it throw 'There is no header or EndOfFile'
                }

                while (entry != null)
                {
                    if (entry.IsFile)
                    {
                        var data = new MemoryStream();
                        Zipper.CopyTo( data );
                        result.Add( entry.Name, data.ToArray() );
                    }
                    entry = Zipper.GetNextEntry();
                }
            }
            return result;
        }

        /// <summary>
        /// Convenience form of the overload below that returns the list of written paths.
        /// </summary>
        public static List<string> UnZip( string pZipFilename )
        {
            List<string> extractedFilesname;
            UnZip( pZipFilename, out extractedFilesname );

            return extractedFilesname;
        }

        /// <summary>
        /// Extracts next to the archive, creating folders as needed; a missing archive gives an
        /// empty list. An error while reading the next entry ends extraction and keeps what was
        /// already written.
        /// </summary>
        public static void UnZip( string pZipFilename, out List<string> extractedFilesList )
        {
            extractedFilesList = new List<string>();

            if (File.Exists( pZipFilename ))
            {
                using (ZipInputStream Zipper = new ZipInputStream( File.OpenRead( pZipFilename ) ))
                {
                    ZipEntry entry = Zipper.GetNextEntry();
                    // Full path of the archive's folder; entries are joined to it with "/", which
                    // Path.GetFullPath normalises inside IsInsideFolder.
                    string outputPath = Path.GetDirectoryName( Path.GetFullPath( pZipFilename ) );
                    while (entry != null)
                    {
                        if (entry.IsDirectory && IsInsideFolder( outputPath + "/", outputPath + "/" + entry.Name ) && !Directory.Exists( outputPath + "/" + entry.Name ))
                        {
                            Directory.CreateDirectory( outputPath + "/" + entry.Name );
                        }
                        else if (entry.IsFile && IsInsideFolder( outputPath + "/", outputPath + "/" + entry.Name ))
                        {
                            var data = new MemoryStream();
                            Zipper.CopyTo( data );

                            // Parent folders for nested entries are created here, since an archive
                            // may list a file without a matching folder entry.
                            string directory = Path.GetDirectoryName( outputPath + "/" + entry.Name );
                            if (!Directory.Exists( directory ))
                            {
                                Directory.CreateDirectory( directory );
                            }

                            string outputFile = outputPath + "/" + entry.Name;
                            extractedFilesList.Add( outputFile );

                            File.WriteAllBytes( outputFile, data.ToArray() );
                        }
                        try
                        {
                            entry = Zipper.GetNextEntry();
                        }
                        catch
                        {
                            entry = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves both paths to full form and compares them case-insensitively. The base gets a
        /// trailing separator so a sibling such as /data/outer does not pass for /data/out; an
        /// entry "../x.txt" under /data/out resolves to /data/x.txt and fails.
        /// </summary>
        private static bool IsInsideFolder( string pBaseFolder, string pPath )
        {
            // An empty base means the current directory.
            string baseFolder = Path.GetFullPath( string.IsNullOrEmpty( pBaseFolder ) ? "." : pBaseFolder );
            if (!baseFolder.EndsWith( Path.DirectorySeparatorChar.ToString() ))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath( pPath ).StartsWith( baseFolder, StringComparison.OrdinalIgnoreCase );
        }
    }
}
