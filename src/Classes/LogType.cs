namespace Garranix.Classes
{
    /// <summary>
    /// The kind of a log entry.
    /// </summary>
    public enum LogType
    {
        Info,
        Detail,
        Error
    }
}
