/*
 * Diagnostic trace of the kit, written through System.Diagnostics.Trace. It never throws, since it
 * is called from the report and network-status threads too. Trace-level lines, one for each value
 * CustomBinaryReader reads, are left out.
 */
using System;

namespace ZalnoRen.Common
{
    internal static class Debugger
    {
        public enum LogLevel
        {
            Trace,
            Info,
            Error
        }

        public static void Log(string msg)
        {
            Log(LogLevel.Info, msg);
        }

        public static void Log(LogLevel level, string msg)
        {
            if (level == LogLevel.Trace)
                return;
            try
            {
                System.Diagnostics.Trace.WriteLine("ZalnoRen " + level + ": " + msg);
            }
            catch (Exception)
            {
            }
        }
    }
}
