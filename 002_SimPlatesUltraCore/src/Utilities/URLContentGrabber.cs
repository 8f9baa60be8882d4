/*
 * Downloads a URL's body as UTF-8 text with a blocking GET, returning an empty string on any
 * error, and checks whether a string parses as a URI.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SimPlatesUltra.Core.Utilities
{
    public sealed class UrlContentGrabber
    {
        public static string GetContentOfUrl(string url)
        {
            StringBuilder sb = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                using (var response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // ContentLength is -1 when the server sends none, which keeps the 8,192-byte
                    // buffer; a known length sizes the buffer up to 65,536 bytes.
                    int readSize = Convert.ToInt32(response.ContentLength);
                    int bufferSize = 8192;
                    if (readSize > bufferSize)
                    {
                        bufferSize = readSize > 65536 ? 65536 : readSize;
                    }
                    var buffer = new Byte[bufferSize];
                    sb = new StringBuilder(bufferSize);
                    var decoder = Encoding.UTF8.GetDecoder();
                    var chars = new char[Encoding.UTF8.GetMaxCharCount(bufferSize)];
                    while (((readSize = stream.Read(buffer, 0, buffer.Length)) != 0))
                    {
                        // The decoder keeps a multi-byte UTF-8 character split across two reads
                        // until its last byte arrives.
                        sb.Append(chars, 0, decoder.GetChars(buffer, 0, readSize, chars, 0));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                // A failed request and an empty body both give an empty string, so callers cannot
                // tell them apart.
                return string.Empty;
            }
        }

        /// <summary>
        /// RelativeOrAbsolute also accepts relative strings, so this passes far more than absolute
        /// web addresses.
        /// </summary>
        public static bool IsValidUri(string pUrl)
        {
            Uri result = null;
            return Uri.TryCreate(pUrl, UriKind.RelativeOrAbsolute, out result);
        }
    }
}
