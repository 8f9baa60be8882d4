/*
 * Tests a URL by requesting it and treats only a 200 OK status as reachable. GetUrlAndFileForPlate
 * uses it to choose between a .piz and a .pdf.
 */
using System.Net;

/// <summary>
/// blog info https://monotouch.info/docs/api/static/System.Net.NetworkInformation.NetworkInterface.html
/// https://stackoverflow.com/questions/5500969/how-can-i-check-internet-access-status-in-windows-phone-7
/// </summary>
public static class Reachability
{
    #region Public methods.

    /// <summary>
    /// Error statuses arrive as a WebException and return false. Other exceptions, such as
    /// UriFormatException for a malformed address, reach the caller. Redirects are followed by
    /// default, so the final status is the one that counts.
    /// </summary>
    public static bool IsHostReachable(string pHost)
    {
        try
        {
            HttpWebResponse objHttpWebResponse = (HttpWebResponse)WebRequest.Create(pHost).GetResponse();
            if (HttpStatusCode.OK == objHttpWebResponse.StatusCode)
            {
                objHttpWebResponse.Close();
                return true;
            }
            else
            {
                objHttpWebResponse.Close();
                return false;
            }
        }
        catch (System.Net.WebException ex)
        {
            // An error status comes with its response, which holds the connection until closed.
            ex.Response?.Close();
            return false;
        }
    }

    #endregion Public methods.
}
