/*
 * Collects Unity error and exception messages and lets the player send them with a description.
 * The constructor subscribes to Application.logMessageReceived, and AddLog keeps at most 20
 * distinct messages. Show lists them, and SendLog checks the input, builds a report with player
 * and device headers, sends it and clears the list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
///     Bug report popup view
/// </summary>
public class BugReportView : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField] private TMP_InputField logDescription;
    [SerializeField] private TextMeshProUGUI logText;
    
    /// <summary>
    ///     The instance
    /// </summary>
    public static BugReportView Instance;

    private List<string> logList;
    
    /// <summary>
    ///     Constructor
    /// </summary>
    public BugReportView()
    {
        Instance = this;
        logList = new List<string>();
        // Only the message text is stored, not the stack trace, and only for Error and Exception
        // entries.
        Application.logMessageReceived += (condition, stackTrace, type) => { if (type == LogType.Error || type == LogType.Exception) AddLog(condition); };
    }
    
    /// <summary>
    ///     Show the Popup Screen
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);

        // The placeholder appears only when the list is empty; otherwise each message ends with a
        // newline.
        var text = logList.Count > 0 ? "" : T._("No errors to send");

        foreach (var log in logList)
            text += log + "\n";
        
        logText.text = text;
    }
    
    /// <summary>
    ///     Hide the Popup Screen
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void AddLog(string log)
    {
        // Duplicates are skipped; adding a 21st message removes the oldest, so the newest 20
        // distinct messages are kept.
        if (!logList.Contains(log))
            logList.Add(log);

        if (logList.Count > 20)
            logList.RemoveAt(0);
    }

    public void SendLog()
    {
        if (logList.Count < 1)
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("There is no bug report to send"));
            return;
        }

        if (logDescription.text.Length < 1)
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Please describe the bug before sending the report"));
            return;
        }
        
        // Truncation also writes back to the input field, so the player sees the shortened text.
        if (logDescription.text.Length > 1000)
            logDescription.text = logDescription.text.Substring(0, 1000);

        var finalLog = "[PLAYER ID]: " + (PlayerMng.Instance.Player != null
            ? PlayerMng.Instance.Player.ID.ToString()
            : "Player is null (probably not logged in yet)") + "\n";
        finalLog += "[VERSION]: " + GameConfig.GAME_VERSION + "\n";
        finalLog += "[OS]: " + SystemInfo.operatingSystem + "\n";
        finalLog += "[DEVICE]: " + SystemInfo.deviceModel + "\n";
        finalLog += "[STEAM]: No\n";
        finalLog += "[BUG DESCRIPTION]: " + logDescription.text + "\n";
        
        foreach (var log in logList)
            finalLog += log + "\n";
        
        // The list is cleared and the label reset before sending, so the same messages are not
        // reported twice.
        logList.Clear();
        logText.text = T._("No errors to send");
        BugReportHandler.SendBugReport(finalLog);
        GenericPopupView.Instance.Show(T._("Thank you!"), T._("Bug report sent. Thank you!"));
    }
}
