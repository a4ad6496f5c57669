/*
 * Forwards DorlaNo messages to the shared LogMessager with a tag, and provides a TraceListener
 * that writes trace output to a stream supplied later.
 */
using System.Diagnostics;
using ToolsHelper.SysLog;

namespace GarviVo
{
    /// <summary>
    /// Prefixes every message with "[DorlaNo]:" so these entries can be told apart in the shared
    /// log.
    /// </summary>
    internal class Log
    {
        public static void WriteInfo(string msg)
        {
            LogMessager.WriteInfo("[DorlaNo]:" + msg );
        }

        internal static void WriteWarn(string msg)
        {
            LogMessager.WriteWarn("[DorlaNo]:" + msg);
        }
    }

    /// <summary>
    /// Writes nothing until SetFileStream is called; callers pass in the lock object, so writers
    /// that share one object are serialized.
    /// </summary>
    internal class TraceLogger : TraceListener
    {
        System.IO.StreamWriter _file;

        object _lockObject;

        public TraceLogger(object locker)
        {
            _lockObject = locker;
        }
        
        public void SetFileStream(System.IO.StreamWriter stream)
        {
            _file = stream;
        }
        
        public override void Write(string message)
        {
            if (_file == null)
                return;

            // Flushes after every message so each one reaches the underlying stream immediately.
            lock (_lockObject)
            {
                _file.Write(message);
                _file.Flush();
            }
        }
        
        public override void WriteLine(string message)
        {
            if (_file == null)
                return;

            lock (_lockObject)
            {
                _file.WriteLine(message);
                _file.Flush();
            }
        }
    }
}
