/*
 * Captures each message Unity reports through Application.logMessageReceived into a bounded Buffer
 * of LogEntry items. Listeners are not called per message: LogTextEntry only raises a flag. The
 * OnLateUpdate handler, hooked to Core's late update, then fires OnLogEntriesAdded once per frame
 * when new entries arrived. Readers pull entries by index or by a time window. Dispose unhooks
 * both events and drops the buffer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Reptile
{
    public class LogEntry
    {
        private string text = string.Empty;

        public string Text
        {
            get { return text; }
        }

        private string stackTrace = string.Empty;

        public string StackTrace
        {
            get { return stackTrace; }
        }

        private LogType logType = LogType.Log;

        public LogType LogType
        {
            get { return logType; }
        }

        private TimeSpan timeStamp = TimeSpan.Zero;

        public TimeSpan TimeStamp
        {
            get { return timeStamp; }
        }

        public LogEntry(string text, string stackTrace, LogType logType)
        {
            // Time.time is game time at the start of the current frame, so all entries logged in
            // one frame share a timestamp.
            timeStamp = TimeSpan.FromSeconds(Time.time);
            
            this.text = text;
            this.stackTrace = stackTrace;
            this.logType = logType;
        }
    }

    public class Logger
	{
    	public delegate void OnLogEntriesAddedDelegate();
    	/// <summary>
    	/// Being static, one subscription hears from every Logger instance.
    	/// </summary>
    	public static event OnLogEntriesAddedDelegate OnLogEntriesAdded;

        private Buffer<LogEntry> textBuffer;
        public int CurrentLogSize { get { return textBuffer.BufferSize; } }

        bool hasNewLogMessages = false;

        public Logger(int maxBufferSize)
		{
			textBuffer = new Buffer<LogEntry>(maxBufferSize);

			Application.logMessageReceived += OnLogMessageReceived;

            Reptile.Core.OnLateUpdate += OnLateUpdate;
		}

        public void OnLateUpdate()
        {
            // Batching here means many log calls in one frame raise the event only once.
            if(hasNewLogMessages) SendBufferCacheToListeners();
        }

        void SendBufferCacheToListeners()
        {
            if(OnLogEntriesAdded != null) OnLogEntriesAdded();

            hasNewLogMessages = false;
        }


		private void OnLogMessageReceived(string logString, string stackTrace, LogType type)
		{
			HandleNewLogReceived(logString, stackTrace, type);
		}

		private void HandleNewLogReceived(string logString, string stackTrace, LogType type)
		{
			LogEntry logEntry = new LogEntry(logString, stackTrace, type);

            LogTextEntry(logEntry);
        }
        
		public void Dispose()
		{
			textBuffer.Dispose();
			textBuffer = null;

            Reptile.Core.OnLateUpdate -= OnLateUpdate;

            Application.logMessageReceived -= OnLogMessageReceived;
        }

        public void LogTextEntry(LogEntry logEntry)
        {
            textBuffer.AddElement(logEntry);
            hasNewLogMessages = true;
        }

        public bool GetFromTextBuffer(int index, out LogEntry logEntry)
        {
            logEntry = null;

            // Returns false with a null entry when the index is at or past the end; index 0 is the
            // oldest entry.
            if(index < textBuffer.BufferSize)
            {
                logEntry = textBuffer.GetElementFromTextBuffer(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks backward from the newest entry and stops at the first one older than the limit, so
        /// the result is newest first. With the newest entry at 50 s and secondsFromLastEntry 10,
        /// entries stamped 40 s or later are kept.
        /// </summary>
        public LogEntry[] GetLastEntriesFromBuffer(int secondsFromLastEntry)
        {
            List<LogEntry> entries = new List<LogEntry>();

            double timeLimit = DetermineTimeLimit(secondsFromLastEntry);

            for (int i = textBuffer.BufferSize-1; i >= 0 ; i--)
            {
                LogEntry element = textBuffer.GetElementFromTextBuffer(i);

                if (element.TimeStamp.TotalSeconds >= timeLimit)
                {
                    entries.Add(element);
                }
                else
                {
                    break;
                }
            }
            return entries.ToArray();
        }

        private double DetermineTimeLimit(int secondsFromLastEntry)
        {
            // An empty buffer gives 0. A negative limit, as with the newest entry at 5 s and 10
            // seconds requested, is clamped to 0, so every entry qualifies.
            if (textBuffer.BufferSize <= 0)
            {
                return 0f;
            }

            LogEntry lastLogEntry = textBuffer.GetElementFromTextBuffer(textBuffer.BufferSize - 1);
            double timeLimit = lastLogEntry.TimeStamp.TotalSeconds - secondsFromLastEntry;

            return timeLimit < 0 ? 0 : timeLimit;
        }
    }
}
