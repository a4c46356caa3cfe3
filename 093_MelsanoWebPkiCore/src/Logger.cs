/*
 * Appends leveled, timestamped lines to the file at Config.LogFilePath and routes the PKI
 * library's logging into the same file. Every public method funnels into log, which writes one
 * line per call and swallows any write failure.
 */
using Melsano.Pki;
using Melsano.WebPkiCore.Api;
using Melsano.WebPkiCore.Gui;
using System;
using System.IO;

namespace Melsano.WebPkiCore
{
    public static class Logger
    {
        internal static readonly string ClassId = "QbSvV/el3p25Q+HEzrtXOQ==";
        /// <summary>
        /// Six hex characters from a fresh GUID, fixed for the process, so lines from separate
        /// processes sharing one log file can be told apart.
        /// </summary>
        private static readonly string instance = $"{Guid.NewGuid():N}".Substring(0, 6);

        public static void SetPkiLogger()
        {
            PkiConfig.Logger = new PkiLogger();
        }

        public static void Trace(string message)
        {
            if (Config.Trace == false) return;
            log("T", message);
        }

        public static void Info(string message)
        {            
            log("I", message);
        }

        public static void Error(string message)
        {
            log("E", message + "\nDomain: " + CurrentRequest.Domain);
        }

        private static void log(string level, string message)
        {
            try
            {
                File.AppendAllText(Config.LogFilePath, $"{DateTime.Now:o}[{level}] [{instance}]: {message}\n");
            }
            catch
            {
                // ignored
            }
        }

        private class PkiLogger : ILogger
        {
            public void Flush() { }

            public void Log(LogLevels level, string message, string source)
            {
                // Library messages pass only when tracing is on, except errors; the tag is pki-
                // plus the level name's first letter, so Error gives pki-E.
                if (Config.Trace == false && level != LogLevels.Error) return;
                Logger.log($"pki-{level.ToString()[0]}", source + " - " + message);
            }
        }
    }
}
