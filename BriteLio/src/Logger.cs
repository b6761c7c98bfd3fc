namespace BriteLio
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The host's logger: one line per message on standard output, with its level, whether it
    /// comes from the host or an add-on, and the calling type and method.
    /// </summary>
    internal static class Logger
    {
        private static readonly object sync = new object();

        /// <summary>
        /// Gets whether the start has set the logger up.
        /// </summary>
        public static bool IsInited { get; private set; }

        /// <summary>
        /// Gets whether Debug lines are written; set by starting the host with --debug.
        /// </summary>
        public static bool EnableDebug { get; private set; }

        /// <summary>
        /// Sets the logger up.
        /// </summary>
        public static void Init(bool enableDebug)
        {
            EnableDebug = enableDebug;
            IsInited = true;
        }

        public static void Info(string s, MethodBase method, bool host)
        {
            Write("INFO", s, method, host);
        }

        public static void Debug(string s, MethodBase method, bool host)
        {
            if (EnableDebug)
                Write("DEBUG", s, method, host);
        }

        public static void Warn(string s, MethodBase method, bool host)
        {
            Write("WARN", s, method, host);
        }

        public static void Error(string s, MethodBase method)
        {
            Write("ERROR", s, method, IsHost(method));
        }

        public static void Error(Exception e, MethodBase method)
        {
            Write("ERROR", e.ToString(), method, IsHost(method));
        }

        /// <summary>
        /// Error calls carry no flag: a line comes from the host when its caller is the host's.
        /// </summary>
        private static bool IsHost(MethodBase method)
        {
            return method != null && method.DeclaringType != null && method.DeclaringType.Assembly == typeof(Logger).Assembly;
        }

        private static void Write(string level, string s, MethodBase method, bool host)
        {
            string caller = method == null ? "?" : (method.DeclaringType != null ? method.DeclaringType.FullName + "." : "") + method.Name;

            lock (sync)
                Console.WriteLine("{0:HH:mm:ss} [{1}] [{2}] {3}: {4}", DateTime.Now, level, host ? "Host" : "Add-on", caller, s);
        }
    }
}
