namespace SimPlatesUltra.Core.Model
{
    /// <summary>
    /// WriteLog writes a message whose level is at or above SimPlatesHelper.CurrentLoggingLevel.
    /// </summary>
    public enum LoggingLevel
    {
        DEBUG,
        Default,
        ExceptionsOnly
    }
}
