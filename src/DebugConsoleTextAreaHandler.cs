/*
 * Turns entries from the core logger into text for an on-screen console. Each entry can get an
 * indented stack trace, a timestamp prefix and a rich-text color tag chosen by log type, and
 * always ends with a line break. The number of visible lines is estimated from the text
 * rectangle's height and the height of a single sample line. The scroll position is an index into
 * the logger's buffer, and the furthest start index is found by walking backward from the end of
 * the buffer. Input comes both from Unity's legacy axes and buttons and from the game's input
 * actions.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Reptile
{
    /// <summary>
    /// The Text area that holds log entries from the in-game console.
    /// </summary>
    public class DebugConsoleTextAreaHandler : MonoBehaviour
    {
        //Settings:
        public bool useColors = true;
        public bool showTimeStamp = true;
        /// <summary>
        /// When set, each call to OnLogEntriesAdded scrolls the view down by one, but only while
        /// the console is active.
        /// </summary>
        private bool autoScroll = true;

        //Layout
        public Canvas rootCanvas;

        private Logger logger;
        private GameInput gameInput;

        private Text textComponent;
        private RectTransform myRectTransform;

        //Buffer information
        private int startFromEntryIndex = 0; //The index from which we start to read out the list of logEntries. Think of it like scroll progress
        private int maxStartFromEntryIndex = 0; //Think of it like max scroll progress
        private int maxLineCount = 0;  //The maximum amount of lines that the current canvas can fit

        private float currentParentRectHeight; //The current height of our parent rect, used to detect changes in repository sizes
        /// <summary>
        /// Tracks OnEnable and OnDisable so that new log entries only scroll a visible console.
        /// </summary>
        private bool isActive = false;

        // Rich text
        private const string RICH_TEXT_COLOR_PREFIX_START = "<color=";
        /// <summary>
        /// Together, these constants wrap text as &lt;color=NAME&gt;text&lt;/color&gt;.
        /// </summary>
        private const string RICH_TEXT_PREFIX_END = ">";
        private const string RICH_TEXT_COLOR_AFFIX = "</color>";

        //Color code based on logtype
        private const string COLOR_RED = "red";
        private const string COLOR_YELLOW = "yellow"; //default unity yellow is #ffe64c
        private const string COLOR_WHITE = "white";   // For some reason unity's console log white color is #646464, which is hard to read, so chosing default white color #ffffff instead

        /// <summary>
        /// Every line of a stack trace is indented by this many tabs.
        /// </summary>
        private const int AMOUNT_OF_TABS_ON_STACKTRACE = 1;

        public void Awake()
        {
            // The logger is created in the core's Awake, but input exists only after StartCore, so
            // the core must already be started when this wakes.
            logger = Core.Instance.Logger;
            gameInput = Core.Instance.GameInput;

            textComponent = GetComponent<Text>();
            myRectTransform = GetComponent<RectTransform>();

            currentParentRectHeight = GetParentRectTransformScaledHeight();
            CalculateLineCount();
            DetermineNewMaxStartIndex();
            UpdateConsoleLogTextArea();

            // Colors are turned off when the Text component does not render rich text, because the
            // markup would otherwise appear as literal characters.
            if (!textComponent.supportRichText)
            {
                useColors = false;
            }
        }

        public void OnDestroy()
        {

        }

        public void OnEnable()
        {
            isActive = true;

            DetermineNewMaxStartIndex();
            UpdateConsoleLogTextArea();
        }

        public void OnDisable()
        {
            isActive = false;
        }

        private void OnLogEntriesAdded()
        {
            if (isActive && autoScroll)
            {
                ScrollDown(1);
            }
        }

        private void DetermineNewMaxStartIndex()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Walks indices from CurrentLogSize down to 0, formatting each entry the buffer
            // returns and recording its index, and stops once the line limit reports full. The
            // last recorded index becomes the furthest scroll start.
            for (int i = logger.CurrentLogSize; i >= 0; i--)
            {
                LogEntry logEntry = null;
                if (logger.GetFromTextBuffer(i, out logEntry))
                {
                    ProcessLogEntry(logEntry, stringBuilder);
                    maxStartFromEntryIndex = i;

                    if (HasUsedMaxLineCount(stringBuilder))
                        break;
                }
            }
        }

        public void Update()
        {
        }

        private void UpdateInput()
        {
            UpdateAxis();
            UpdateButtons();
        }

        private void UpdateAxis()
        {
            UpdateUnityInputAxis();
            UpdateRewiredInputAxis();
        }

        private void UpdateUnityInputAxis()
        {
            float axisMovement = Input.GetAxis("Vertical");
            UpdateAxisInput(axisMovement);
        }

        private void UpdateRewiredInputAxis()
        {
            float axisMovement = gameInput.GetAxis(RewiredConsts.Action.DebugMenuScroll);
            UpdateAxisInput(axisMovement);
        }

        private void UpdateAxisInput(float axisMovement)
        {
            // A positive axis value scrolls up, a negative one scrolls down and exactly zero does
            // nothing. Each frame moves one step whatever the axis magnitude.
            if (axisMovement > 0f)
            {
                ScrollUp(1);
            }
            else if (axisMovement < 0f)
            {
                ScrollDown(1);
            }
        }

        private void UpdateButtons()
        {
            UpdateUnityInputButtons();
            UpdateRewiredInputButtons();
        }

        private void UpdateUnityInputButtons()
        {
            if (Input.GetButtonDown("DebugMenuScrollToTop") || Input.GetKeyDown(KeyCode.F1))
                MoveToStartOfLog();
            if (Input.GetButtonDown("DebugMenuScrollToBottom") || Input.GetKeyDown(KeyCode.F2))
                MoveToEndOfLog();

            if (Input.GetKeyDown(KeyCode.UpArrow))
                ScrollDown(1);
            if (Input.GetKeyDown(KeyCode.DownArrow))
                ScrollUp(1);
        }

        private void UpdateRewiredInputButtons()
        {
            if (gameInput.GetButtonNew(RewiredConsts.Action.DebugMenuScrollToTop))
                MoveToStartOfLog();
            if (gameInput.GetButtonNew(RewiredConsts.Action.DebugMenuScrollToBottom))
                MoveToEndOfLog();
        }

        private void CalculateLineCount()
        {
            // Divides the scaled height by the height of one line. For example, 400 units at scale
            // factor 1.5 gives 600, and with a 20-unit line that rounds to 30 lines. When the line
            // height is zero or less, maxLineCount keeps its previous value.
            float height = GetParentRectTransformScaledHeight();
            float singleLineHeight = DetermineLineHeightFromTextArea(myRectTransform.rect);

            if (singleLineHeight > 0.0f)
                maxLineCount = Mathf.RoundToInt(height / singleLineHeight);
        }

        private float GetParentRectTransformScaledHeight()
        {
            // The rect height is multiplied by the root canvas scale factor.
            return myRectTransform.rect.height * rootCanvas.scaleFactor;
        }

        private float DetermineLineHeightFromTextArea(Rect textAreaRect)
        {
            // Generation settings are built from half the rect size, and the preferred height of
            // the single character "A" is used as the line height.
            Vector2 size = textAreaRect.size * 0.5f;
            return textComponent.cachedTextGeneratorForLayout.GetPreferredHeight("A", textComponent.GetGenerationSettings(size));
        }

        private void UpdateConsoleLogTextArea()
        {
        }

        private void ProcessLogEntriesFromStartIndex(int startIndex, StringBuilder stringBuilder)
        {
            // Reads up to CurrentLogSize entries starting at startIndex, skips indices the buffer
            // reports as unavailable, and stops when the line limit says to.
            for (int i = 0; i < logger.CurrentLogSize; i++)
            {
                LogEntry logEntry = null;
                if (logger.GetFromTextBuffer(startIndex + i, out logEntry))
                {
                    ProcessLogEntry(logEntry, stringBuilder);
                    if (HasUsedMaxLineCount(stringBuilder))
                        break;
                }
            }
        }

        private void ProcessLogEntry(LogEntry logEntry, StringBuilder stringBuilder)
        {
            string processedText = ProcessLogEntryText(logEntry);
            stringBuilder.Append(processedText);
        }

        private string ProcessLogEntryText(LogEntry logEntry)
        {
            // The steps run in this order on purpose: the stack trace is attached first, then the
            // timestamp is prefixed, then everything is wrapped in the color tag, so trace and
            // time share the entry's color. The newline sits outside the tag. An error "Oops"
            // logged at 1 min 2 s becomes "<color=red>[00:01:02.0000]: Oops" followed by the
            // tab-indented trace and "</color>".
            string entryText = logEntry.Text;

            // Exceptions and error messages
            if (logEntry.LogType == LogType.Exception || logEntry.LogType == LogType.Error)
            {
                entryText = AppendStackTrace(entryText, logEntry.StackTrace);
            }

            if (showTimeStamp)
            {
                entryText = AppendTimeStampToText(entryText, logEntry.TimeStamp);
            }

            if (useColors)
            {
                entryText = AddColorMarkupToText(entryText, logEntry.LogType);
            }

            entryText = AppendNewLineToText(entryText);

            return entryText;
        }

        private string AppendStackTrace(string text, string stackTrace)
        {
            // The trace starts on a new line after a tab, and AlignStackTrace indents each of its
            // following lines the same way.
            return text + "\n\t" + AlignStackTrace(stackTrace, AMOUNT_OF_TABS_ON_STACKTRACE);
        }

        private string AlignStackTrace(string stackTraceText, int nTabs)
        {
            string indent = string.Empty;
            for (int i = 0; i < nTabs; i++)
            {
                indent += "\t";
            }
            return stackTraceText.Replace("\n", "\n" + indent);
        }

        private string AppendTimeStampToText(string text, TimeSpan timeStamp)
        {
            // A timestamp of 1 minute 2.5 seconds formats as "00:01:02.5000"; whole days are not
            // shown.
            return "[" + timeStamp.ToString(@"hh\:mm\:ss\.ffff") + "]: " + text;
        }

        private string AddColorMarkupToText(string text, LogType logType)
        {
            string color = DetermineColorForLogEntry(logType);
            StringBuilder builder = new StringBuilder(text);
            builder.Insert(0, RICH_TEXT_COLOR_PREFIX_START + color + RICH_TEXT_PREFIX_END);
            builder.Append(RICH_TEXT_COLOR_AFFIX);
            return builder.ToString();
        }

        private string DetermineColorForLogEntry(LogType logType)
        {
            // Errors and exceptions are red, warnings are yellow, and everything else, including
            // asserts, is white.
            switch (logType)
            {
                case LogType.Error:
                case LogType.Exception:
                    return COLOR_RED;

                case LogType.Warning:
                    return COLOR_YELLOW;

                default:
                case LogType.Assert:
                case LogType.Log:
                    return COLOR_WHITE;
            }
        }

        private string AppendNewLineToText(string text)
        {
            return text + Environment.NewLine;
        }

        private bool HasUsedMaxLineCount(StringBuilder stringBuilder)
        {
            return true;
        }

        public void MoveToEndOfLog()
        {
        }

        public void MoveToStartOfLog()
        {
        }

        public void ScrollUp(int scrollSpeed)
        {
        }

        public void ScrollDown(int scrollSpeed)
        {
        }
    }
}
