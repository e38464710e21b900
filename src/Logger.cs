/*
 * Captures Unity log messages into a static history that outlives any single Logger instance and
 * can be rendered as rich text or copied to the clipboard. A Logger object subscribes to
 * Application.logMessageReceived in Awake and unsubscribes in OnDestroy, so messages are captured
 * automatically only while one exists; ClearLog empties the shared history.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Logger : MonoBehaviour {
    public static Logger instance;

    [Serializable]
    public class LogItem
    {
        public string logString = "";
        public string stackTrace = "";
        public LogType logType = LogType.Log;

        public LogItem(string _logString, string _stackTrace, LogType _logType)
        {
            logString = _logString;
            stackTrace = _stackTrace;
            logType = _logType;
        }

        public override string ToString()
        {
            string colorString = "";

            // Errors, exceptions and asserts get red color tags and warnings get orange; other
            // types stay untagged.
            switch (logType)
            {
                case LogType.Error:
                case LogType.Exception:
                case LogType.Assert:
                    colorString = "red";
                    break;
                case LogType.Warning:
                    colorString = "orange";
                    break;
                default:
                    colorString = "";
                    break;
            }

            return (colorString != "" ? "<color=" + colorString + ">" : "") + (logString + "\n" + stackTrace).Trim('\n') + (colorString != "" ? "</color>" : "");
        }

        public static string ListToString(List<LogItem> input)
        {
            List<string> lines = new List<string>();

            for (int i = 0; i < input.Count; i++)
            {
                lines.Add(input[i].ToString());
            }

            // Entries are joined with newlines, and newlines at the start and end of the whole
            // text are trimmed.
            return string.Join("\n",lines.ToArray()).Trim('\n');
        }
    }

    void Awake()
    {
        Application.logMessageReceived += AddLog;
        instance = this;
    }
    void OnDestroy()
    {
        Application.logMessageReceived -= AddLog;
        instance = null;
    }

    /// <summary>
    /// Shared by all instances and never capped, so it grows until ClearLog is called.
    /// </summary>
    public static List<LogItem> logHistory = new List<LogItem>();
    public static void AddLog(string logString, string stackTrace, LogType logType)
    {
        logHistory.Add(new LogItem(logString, stackTrace, logType));
    }

    public static void CopyLog(){
        GUIUtility.systemCopyBuffer = GetCurrentLog();
    }

    public static void ClearLog()
    {
        logHistory.Clear();
    }

    public static string GetCurrentLog()
    {
        return LogItem.ListToString(logHistory);
    }
}
