/*
 * An immutable pair of a download URL and the local file path for it.
 */
namespace SimPlates.Utilities
{
    public class UrlAndFile
    {
        public readonly string Url;
        public readonly string File;

        public UrlAndFile(string pUrl, string pFile)
        {
            Url = pUrl;
            File = pFile;
        }
    }
}
