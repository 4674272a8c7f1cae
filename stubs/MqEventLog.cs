// Stands in for the MqUtilsNET event log: each entry is written to standard error.
using System;

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        public enum EventLogLevel
        {
            logDEBUG_3
        }

        public static void LogInformation(String message, EventLogLevel level)
        {
            Console.Error.WriteLine(level + ": " + message);
        }

        public static void LogError(Exception ex)
        {
            Console.Error.WriteLine(ex.ToString());
        }
    }
}
