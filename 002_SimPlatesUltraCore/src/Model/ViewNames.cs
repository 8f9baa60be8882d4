namespace SimPlatesUltra.Core.Model
{
    /// <summary>
    /// The page the web view shows; set by MainForm when it navigates.
    /// </summary>
    public enum ViewNames
    {
        WELCOME,
        MAIN,
        PLATES,
        AIRPORTINFO,
        NAVAIDINFO,
        UPDATE,
        ABOUT
    }
}
