namespace Garranix.Classes
{
    /// <summary>
    /// Writes entries to the log that <see cref="TORLADORLog.InitLog"/> opened; nothing is written
    /// while no log is open.
    /// </summary>
    public static class TheLog
    {
        internal static TORLADORLog Current;

        public static void WriteLine()
        {
            WriteLine(string.Empty);
        }

        public static void WriteLine(string sMessage)
        {
            Current?.Write(LogType.Info, sMessage);
        }

        public static void WriteLine(LogType type, string sFormat, params object[] args)
        {
            Current?.Write(type, string.Format(sFormat, args));
        }
    }
}
