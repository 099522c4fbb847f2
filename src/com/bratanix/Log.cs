/*
 * Writes messages to the Windows event log under one fixed source name, at Information or Error
 * level. Any failure while writing, such as a source that cannot be registered, is swallowed, so
 * logging never throws to the caller.
 */
using System.Diagnostics;

namespace com.bratanix
{
    /// <summary>
    /// Καταγραφή στο event log των Windows, κάτω από ένα όνομα πηγής
    /// </summary>
    public static class Log
    {
        private const string SOURCE = "TaxSpooler";

        public static void WriteEntry(string message) => WriteEntry(message, EventLogEntryType.Information);

        public static void WriteEntry(string message, EventLogEntryType type)
        {
            try
            {
                EventLog.WriteEntry(SOURCE, message, type);
            }
            catch { }
        }

        public static void InfMsg(string message) => WriteEntry(message, EventLogEntryType.Information);

        public static void ErrMsg(string message) => WriteEntry(message, EventLogEntryType.Error);
    }
}
