using System;
using System.IO;
using System.Reflection;

namespace Garranix.Classes
{
    /// <summary>
    /// A log that writes each entry to the console and appends it to a file beside the program,
    /// named after it.
    /// </summary>
    public sealed class TORLADORLog : IDisposable
    {
        private readonly bool _bDetail;
        private readonly StreamWriter _writer;

        private TORLADORLog(bool bDetail)
        {
            _bDetail = bDetail;
            string sPath = Path.Combine(AppContext.BaseDirectory, Assembly.GetEntryAssembly().GetName().Name + ".log");
            _writer = new StreamWriter(sPath, true) { AutoFlush = true };
        }

        /// <summary>
        /// Opens the log and makes it the one <see cref="TheLog"/> writes to.
        /// </summary>
        /// <param name="bDetail">Whether <see cref="LogType.Detail"/> entries are written.</param>
        public static TORLADORLog InitLog(bool bDetail)
        {
            TheLog.Current = new TORLADORLog(bDetail);
            return TheLog.Current;
        }

        internal void Write(LogType type, string sMessage)
        {
            if (type == LogType.Detail && !_bDetail)
                return;

            string sLine = type == LogType.Error ? "ERROR: " + sMessage : sMessage;
            Console.WriteLine(sLine);
            _writer.WriteLine(sLine);
        }

        public void Dispose()
        {
            if (TheLog.Current == this)
                TheLog.Current = null;
            _writer.Dispose();
        }
    }
}
