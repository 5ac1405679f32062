namespace ImmerseLib.Util
{
    /// <summary>
    /// Severity of a log message, from the finest tracing to a fatal error.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }
}
