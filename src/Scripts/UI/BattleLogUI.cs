/*
 * Keeps a battle log with the newest entry first, copies it into a second text for the result
 * screen, and opens or closes two panels with a 0.2 second scale tween.
 */
using TMPro;
using UnityEngine;

public class BattleLogUI : MonoBehaviour
{
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed instance.
    /// </summary>
    public static BattleLogUI Instance;

    [SerializeField]
    TextMeshProUGUI log;
    [SerializeField]
    GameObject battleLogPanel;
    [SerializeField]
    TextMeshProUGUI resultLog;
    [SerializeField]
    GameObject battleLogResultPanel;

    public BattleLogUI()
    {
        Instance = this;
    }

   
    public void ClearLogs()
    {
        log.text = "";
        resultLog.text = "";
    }
    public void AddToLog(string l)
    {
        string prevLog = log.text;
        // Prepends the entry, so the newest shows first; with "A" already logged, AddToLog("B")
        // gives "B\n\nA".
        log.text = l + "\n\n" + prevLog;
        resultLog.text = log.text;
    }

    public void OnBattleLog()
    {
        // Cancelling first stops a running shrink's completion callback from deactivating the
        // panel after it has been reopened.
        LeanTween.cancel(battleLogPanel.gameObject);
        if (battleLogPanel.activeSelf)
        {
            LeanTween.scale(battleLogPanel.gameObject, Vector3.zero, 0.2f).setOnComplete(() =>
            {
                battleLogPanel.SetActive(false);
            });
        }
        else
        {
            battleLogPanel.SetActive(true);
            LeanTween.scale(battleLogPanel.gameObject, Vector3.one, 0.2f);
        }
    }

    public void OnBattleLogInResult()
    {
        // Same toggle as OnBattleLog, applied to the result-screen panel.
        LeanTween.cancel(battleLogResultPanel.gameObject);
        if (battleLogResultPanel.activeSelf)
        {
            LeanTween.scale(battleLogResultPanel.gameObject, Vector3.zero, 0.2f).setOnComplete(() =>
            {
                battleLogResultPanel.SetActive(false);
            });
        }
        else
        {
            battleLogResultPanel.SetActive(true);
            LeanTween.scale(battleLogResultPanel.gameObject, Vector3.one, 0.2f);
        }
    }
}
