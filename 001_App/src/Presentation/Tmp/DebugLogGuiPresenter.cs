/*
 * Mirrors Unity log messages into an on-screen label that a GUI toggle shows or hides, and unloads
 * unused assets when U is pressed. While enabled it listens to logMessageReceived. Each message is
 * queued, the queue is trimmed to its newest 50 entries, and the whole queue is joined into the
 * text that OnGUI draws.
 */
using UnityEngine;
using System.Collections;

namespace App.Presentation.Tmp
{
    public class DebugLogGuiPresenter : MonoBehaviour
    {
        bool IsDebugLogEnabled;

        string myLog;
        private Queue myLogQueue = new Queue();

        void HandleLog(string logString, string stackTrace, LogType type)
        {
            myLog = logString;
            string newString = "\n [" + type + "] : " + myLog;
            myLogQueue.Enqueue(newString);
            // An exception adds its stack trace as a separate entry, so the trace counts toward
            // the 50-entry limit too.
            if (type == LogType.Exception)
            {
                newString = "\n" + stackTrace;
                myLogQueue.Enqueue(newString);
            }

            myLog = string.Empty;
            // Oldest entries drop first; the text is rebuilt from the whole queue on every
            // message.
            while (myLogQueue.Count > 50)
            {
                myLogQueue.Dequeue();
            }

            foreach (string entry in myLogQueue)
            {
                myLog += entry;
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.U))
            {
                StartCoroutine(Unload());
            }
        }

        void OnGUI()
        {
            IsDebugLogEnabled = GUI.Toggle(new Rect(Screen.width - 100, 0, 100, 100), IsDebugLogEnabled, "DebugLog");
            if (IsDebugLogEnabled)
            {
                GUI.Label(new Rect(Screen.width - 800, 0, 800, Screen.height), myLog);
            }
        }

        void OnEnable()
        {
            Application.logMessageReceived += HandleLog;
        }

        void OnDisable()
        {
            Application.logMessageReceived -= HandleLog;
        }

        IEnumerator Unload()
        {
            // Logs before and after the unload and polls the operation once per frame until it is
            // done.
            var task = Resources.UnloadUnusedAssets();
            Debug.Log("Unloading");
            while (!task.isDone)
            {
                yield return null;
            }

            Debug.Log("Unloaded");
        }
    }
}
