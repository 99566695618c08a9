using System;

namespace UETK7
{
    /// <summary>
    /// The toolkit's console log. The program that uses it sets its name and author first.
    /// </summary>
    public static class TKContext
    {
        public static string APPLICATION_NAME { get; set; }
        public static string APPLICATION_AUTHOR { get; set; }
        public static bool DebugLogging { get; set; }

        public static void Initialize()
        {
            LogInner("INFO", $"{APPLICATION_NAME} by {APPLICATION_AUTHOR}", ConsoleColor.Cyan);
        }

        /// <summary>
        /// Written only while full logging is on.
        /// </summary>
        public static void DebugLog(string prefix, string topic, string msg, ConsoleColor color)
        {
            if (DebugLogging)
                LogInner(prefix, $"{topic}: {msg}", color);
        }

        public static void LogInner(string prefix, string msg, ConsoleColor color = ConsoleColor.White)
        {
            Console.ForegroundColor = color;
            Console.WriteLine($"[{prefix}] {msg}");
            Console.ResetColor();
        }

        public static void LogError(string msg)
        {
            LogInner("ERROR", msg, ConsoleColor.Red);
        }

        public static void LogException(string msg)
        {
            LogInner("EXCEPTION", msg, ConsoleColor.Red);
        }
    }
}
