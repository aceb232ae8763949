/*
 * One leaderboard row. SetRankingLine stores the line and a battle rule ID and then writes rank,
 * level, name, grade, club and score into text fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankingLinePrefab : MonoBehaviour
{
    #region Properties
    [SerializeField] private TextMeshProUGUI rankText;
    [SerializeField] private TextMeshProUGUI levelText;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI gradeText;
    [SerializeField] private TextMeshProUGUI clubText;
    [SerializeField] private TextMeshProUGUI scoreText;

    [SerializeField] private bool isInRoomUI = false;
    private RankingLine rankingLine;
    private long battleRuleID;
    #endregion

    #region Methods
    public void SetRankingLine(RankingLine r, long bRID = 0)
    {
        rankingLine = r;
        battleRuleID = bRID;
        Refresh();
    }

    private void Refresh()
    {
        rankText.text = rankingLine.Rank.ToString();
        // The top three ranks (1–3) are drawn yellow.
        rankText.color = rankingLine.Rank <= 3 ? Color.yellow : Color.white;
        levelText.text = rankingLine.Level.ToString();
        nameText.text = rankingLine.Name;
        gradeText.text = rankingLine.Grade;
        clubText.text = rankingLine.Club;

        scoreText.text = rankingLine.Score.ToString();
        // The same grey "pts" suffix is smaller inside the room UI (size 12) than elsewhere (size
        // 32).
        scoreText.text += isInRoomUI ? " <size=12><color=#999999>pts</size>" : " <size=32><color=#999999>pts</size>";
    }
    #endregion
}
