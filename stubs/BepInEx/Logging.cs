// Stand-in for BepInEx.Logging: log sources that print to the console and keep the lines for tests (BepInEx is not available here).
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public enum LogLevel { Fatal, Error, Warning, Message, Info, Debug }

    public static class LogCapture
    {
        public static readonly List<string> Lines = new List<string>();
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console and LogCapture.Lines; BepInEx's version only raises an
        /// event for attached log listeners.
        /// </summary>
        public void Log(LogLevel level, object data)
        {
            var line = "[" + level + ":" + SourceName + "] " + data;
            lock (LogCapture.Lines) LogCapture.Lines.Add(line);
            Console.Out.WriteLine(line);
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
