// Stand-in for the Unity engine (UnityEngine.Debug): logs to the console and raises
// Application.logMessageReceived with the LogType and a stack trace, as Unity does.
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();
        internal static int s_MainThreadId;

        static string Format(object message)
        {
            if (message == null) return "Null";
            if (message is Object o && ReferenceEquals(o, null) == false && o.m_Destroyed) return "null";
            return message.ToString();
        }

        internal static void WriteConsole(LogType type, string condition, string stackTrace)
        {
            if (!EngineHost.EchoLogToConsole) return;
            lock (s_Lock)
            {
                switch (type)
                {
                    case LogType.Log:
                        Console.Out.WriteLine(condition);
                        break;
                    case LogType.Warning:
                        Console.Error.WriteLine("[Warning] " + condition);
                        break;
                    case LogType.Exception:
                        Console.Error.WriteLine("[Exception] " + condition);
                        if (!string.IsNullOrEmpty(stackTrace)) Console.Error.WriteLine(stackTrace);
                        break;
                    case LogType.Assert:
                        Console.Error.WriteLine("[Assert] " + condition);
                        break;
                    default:
                        Console.Error.WriteLine("[Error] " + condition);
                        break;
                }
            }
        }

        static string CallerStack()
        {
            if (Application.stackTraceLogType == StackTraceLogType.None) return "";
            return new StackTrace(2, false).ToString();
        }

        internal static void Emit(LogType type, string condition, string stackTrace)
        {
            WriteConsole(type, condition, stackTrace);
            int id = Thread.CurrentThread.ManagedThreadId;
            if (s_MainThreadId != 0 && id != s_MainThreadId)
            {
                MainThread.Post(() => Application.RaiseLog(condition, stackTrace, type));
                return;
            }
            Application.RaiseLog(condition, stackTrace, type);
        }

        public static void Log(object message) => Emit(LogType.Log, Format(message), CallerStack());

        public static void LogWarning(object message) => Emit(LogType.Warning, Format(message), CallerStack());
        public static void LogWarning(object message, Object context) => Emit(LogType.Warning, Format(message), CallerStack());

        public static void LogError(object message) => Emit(LogType.Error, Format(message), CallerStack());
        public static void LogError(object message, Object context) => Emit(LogType.Error, Format(message), CallerStack());

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) { Emit(LogType.Exception, "NullReferenceException: Object reference not set to an instance of an object", CallerStack()); return; }
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }

        public static void Assert(bool condition) { if (!condition) Emit(LogType.Assert, "Assertion failed", CallerStack()); }

        public static void DebugBreak() { }
    }
}
