/*
 * A small working replacement for the logging plugin (org.zenratec.plugins.logging) that this
 * plugin depends on; that plugin is not fetched. It keeps one diagnostic level and writes each
 * message to the console only where that level lets it through.
 */
using System;
using BepInEx;

namespace ZenraTec
{
    [BepInPlugin("org.zenratec.plugins.logging", "Logging Plugin", "1.0.0.0")]
    public class LoggingPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// From the fewest messages to the most: each level lets through its own and those above.
        /// </summary>
        public enum DiagnosticLevel
        {
            error,
            warning,
            info,
            debug,
            trace
        }

        private static DiagnosticLevel level = DiagnosticLevel.warning;

        public static void SetLogLevel(DiagnosticLevel newLevel) => level = newLevel;

        public static DiagnosticLevel GetLogLevel() => level;

        public static void LogError(string message) => Log(DiagnosticLevel.error, message);

        public static void LogInfo(string message) => Log(DiagnosticLevel.info, message);

        public static void LogDebug(string message) => Log(DiagnosticLevel.debug, message);

        public static void LogTrace(string message) => Log(DiagnosticLevel.trace, message);

        private static void Log(DiagnosticLevel messageLevel, string message)
        {
            if (messageLevel <= level)
            {
                Console.WriteLine($"[{messageLevel}] {message}");
            }
        }
    }
}
