// Stand-in for Unity's Debug: messages go to the console (errors to standard error).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// When false, plain Log messages are not printed (warnings and errors still are).
        /// </summary>
        public static bool Verbose = true;

        public static void Log(object message)
        {
            if (Verbose)
            {
                Console.WriteLine(message);
            }
        }

        public static void LogWarning(object message)
        {
            if (Verbose)
            {
                Console.WriteLine("Warning: " + message);
            }
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }
}
