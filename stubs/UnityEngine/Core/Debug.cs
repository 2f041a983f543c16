// Stand-in for UnityEngine (engine core): Debug (log to the console or EngineHost.Logged), LogType and UnityException.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            EngineHost.WriteLog(LogType.Log, message);
        }

        /// <summary>
        /// The context object is ignored in this stub; Unity uses it to link the message to that
        /// object in the Editor console, so that selecting the entry highlights it.
        /// </summary>
        public static void Log(object message, Object context)
        {
            EngineHost.WriteLog(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            EngineHost.WriteLog(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            EngineHost.WriteLog(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            EngineHost.WriteLog(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            EngineHost.WriteLog(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            EngineHost.WriteLog(LogType.Exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            EngineHost.WriteLog(LogType.Exception, exception);
        }

        // Nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }

        public UnityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
