// Stand-in for the maker's logging library: Log writes its lines to the log transport, which keeps
// the newest lines in memory. The network part of the transport is not rebuilt: nothing here asks for it.
using System;
using System.Collections.Generic;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Logging
{
    public static class Log
    {
        public enum Severity
        {
            Debug2,
            DebugInfo,
            Error
        }

        public static void Msg(Severity severity, string message)
        {
            global::DRAVEVIO.Robotics.Paint.Log.Network.Transport.Write(DateTime.Now.ToString("HH:mm:ss.fff") + " " + severity + ": " + message);
        }

        public static void Exception(Exception exception)
        {
            Msg(Severity.Error, "Exception: " + exception);
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.Log.Network
{
    /// <summary>
    /// Keeps the newest log lines once it is activated through Instance.
    /// </summary>
    public class Transport
    {
        #region member-variables
        private const int _MaxLines = 2000;
        private static Transport m_Instance;
        private static readonly object m_Lock = new object();
        private readonly Queue<string> m_Lines = new Queue<string>();
        #endregion

        public static Transport Instance
        {
            get
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new Transport();
                    }
                    return m_Instance;
                }
            }
        }

        internal static void Write(string line)
        {
            lock (m_Lock)
            {
                if (m_Instance == null)
                {
                    return;
                }
                m_Instance.m_Lines.Enqueue(line);
                if (m_Instance.m_Lines.Count > _MaxLines)
                {
                    m_Instance.m_Lines.Dequeue();
                }
            }
        }

        public override string ToString()
        {
            lock (m_Lock)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string line in m_Lines)
                {
                    sb.Append(line).Append("\r\n");
                }
                return sb.ToString();
            }
        }
    }
}
