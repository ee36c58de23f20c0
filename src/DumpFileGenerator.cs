/*
 * Writes a plain-text crash report for an exception to a fixed file name in the given directory.
 * Generate deletes any earlier report and then writes, in order: the generation time, game
 * version, platform, the exception's full text, and the logger entries from a recent time window.
 * Blank lines and hash dividers separate the sections. Each call replaces the previous report, so
 * only the latest crash is kept.
 */
using System;
using System.IO;
using UnityEngine;

namespace Reptile
{
    public class DumpFileGenerator
    {
        private const string fileName = "BRCCrashReport.txt";
        private string filePath = string.Empty;
        private int lastLogEntriesTimeInSeconds;

        /// <summary>
        /// Nothing here creates the directory; if it does not exist, FileStream throws
        /// DirectoryNotFoundException when the report is written.
        /// </summary>
        public DumpFileGenerator(string directory, int lastLogEntriesTimeInSeconds)
        {
            this.filePath = Path.Combine(directory, fileName);
            this.lastLogEntriesTimeInSeconds = lastLogEntriesTimeInSeconds;
        }

        public void Generate(Exception exception)
        {
            RemoveOldDumpFile();
            CreateDumpFile(exception);
        }

        private void RemoveOldDumpFile()
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        private void CreateDumpFile(Exception exception)
        {
            // FileMode.Create creates or truncates the file. Disposing the StreamWriter at the end
            // of the using block flushes it and closes the FileStream.
            using (StreamWriter streamWriter = new StreamWriter(new FileStream(filePath, FileMode.Create)))
            {
                WriteDate(streamWriter);
                WriteGameVersionToStream(streamWriter);
                WritePlatformToStream(streamWriter);
                WriteEmptyLine(streamWriter);
                WriteDivider(streamWriter);
                WriteEmptyLine(streamWriter);
                WriteExceptionToStream(streamWriter, exception);
                WriteEmptyLine(streamWriter);
                WriteDivider(streamWriter);
                WriteEmptyLine(streamWriter);
                WriteLogToStream(streamWriter);
                WriteEmptyLine(streamWriter);
                WriteDivider(streamWriter);
                WriteEmptyLine(streamWriter);
            }
        }

        private void WriteDate(StreamWriter streamWriter)
        {
            // The "G" format gives the current culture's short date and long time, in local time.
            streamWriter.WriteLine("Generated at: " + DateTime.Now.ToString("G"));
        }

        private void WriteEmptyLine(StreamWriter streamWriter)
        {
            streamWriter.WriteLine(string.Empty);
        }

        private void WriteDivider(StreamWriter streamWriter)
        {
            streamWriter.WriteLine("##################################################");
        }

        private void WriteGameVersionToStream(StreamWriter streamWriter)
        {
            var version = Core.Instance.GameVersion;
            streamWriter.WriteLine("Game version: " + version.ToString());
        }

        private void WritePlatformToStream(StreamWriter streamWriter)
        {
            streamWriter.WriteLine("Platform: " + Application.platform.ToString());
        }

        private void WriteExceptionToStream(StreamWriter streamWriter, Exception exception)
        {
            streamWriter.WriteLine(exception.ToString());
        }

        private void WriteLogToStream(StreamWriter streamWriter)
        {
            // The same seconds value chooses which buffered entries come back and is printed in
            // the heading above them.
            LogEntry[] logEntries = Core.Instance.Logger.GetLastEntriesFromBuffer(lastLogEntriesTimeInSeconds);
            streamWriter.WriteLine("Latest log entries for the last " + lastLogEntriesTimeInSeconds.ToString() + " seconds: ");
            WriteEmptyLine(streamWriter);
            WriteLogEntriesToStream(streamWriter, logEntries);
        }

        private void WriteLogEntriesToStream(StreamWriter streamWriter, LogEntry[] logEntries)
        {
            for (int i = 0; i < logEntries.Length; i++)
            {
                streamWriter.WriteLine(CreateReadableTimeStamp(logEntries[i].TimeStamp) + logEntries[i].Text);
            }
        }

        private string CreateReadableTimeStamp(TimeSpan timeStamp)
        {
            // Formats as hours, minutes, seconds and four fractional digits, so 1 h 2 min 3.5 s
            // becomes "[01:02:03.5000]: ". The hh field covers hours within a day only, so whole
            // days are not shown.
            return "[" + timeStamp.ToString(@"hh\:mm\:ss\.ffff") + "]: ";
        }
    }
}
