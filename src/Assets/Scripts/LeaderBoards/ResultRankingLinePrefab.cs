/*
 * Fills one leaderboard result row from a ResultRankingLine and a mode ID. SetRankingLine stores
 * both and calls Refresh, which writes the rank, flag, name and score. Refresh then hides the
 * mode-specific widgets and re-enables only those the mode needs: the league icon for EFC and the
 * match count for TOURNEY and COLISEUM. OnPlayerProfile opens the own-profile popup when the row's
 * player ID matches the local player, otherwise another player's profile. SetScoreDiff reveals an
 * optional difference label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ResultRankingLinePrefab : MonoBehaviour
{	

	[SerializeField]
	TextMeshProUGUI rankText;	
	[SerializeField]
	Image playerFlagImg;
	[SerializeField]
	TextMeshProUGUI playerNameText;
	[SerializeField]
	TextMeshProUGUI scoreText;
	[SerializeField]
	TextMeshProUGUI fightsLabel;
	[SerializeField]
	TextMeshProUGUI fightsText;

    [SerializeField]
    Image leagueImg;
    [SerializeField]
    Sprite[] efcSprites;

    [SerializeField]
    TextMeshProUGUI scoreDiff;

    ResultRankingLine ranking;
	long modeID;

	public void SetRankingLine(ResultRankingLine r, long mID)
	{
		ranking = r;
		modeID = mID;
		Refresh();
	}

	void Refresh()
	{
		rankText.text = TextUtils.GetCleanNumber(ranking.Rank) + "<size=18>" + TextUtils.GetRankText(ranking.Rank) + "</size>";

		if (ranking.Player.Country != null)
		{
			// Flags load from Resources/Flags by upper-cased country code. An unknown code or a
			// null country makes the image fully transparent rather than hiding it.
			playerFlagImg.sprite = UnityEngine.Resources.Load<Sprite>("Flags/" + ranking.Player.Country.ToUpper());
			if (playerFlagImg.sprite == null)
			{
				Debug.Log("Flag not supported : " + ranking.Player.Country);
				playerFlagImg.color = new Color(1, 1, 1, 0);
			}
		}
		else
		{
			playerFlagImg.color = new Color(1, 1, 1, 0);
		}

		playerNameText.text = ranking.Player.Name;
		scoreText.text = TextUtils.GetCleanNumber(ranking.Score) + " " + T._("pts");

		// Hiding every mode widget first means a row that is refreshed again keeps none from a
		// previous mode.
		fightsLabel.gameObject.SetActive(false);
		fightsText.gameObject.SetActive(false);
        leagueImg.gameObject.SetActive(false);

		if (modeID == ModesConfig.EFC)
        {

            leagueImg.gameObject.SetActive(true);
            // League indexes efcSprites directly, so it must lie within the array's range.
            leagueImg.sprite = efcSprites[ranking.League];
        } else if (modeID == ModesConfig.TOURNEY || modeID == ModesConfig.COLISEUM)
        {
			fightsLabel.gameObject.SetActive(true);
			fightsText.gameObject.SetActive(true);
			fightsText.text = TextUtils.GetCleanNumber(ranking.NbMatches);
        }
	}

	public void OnPlayerProfile()
	{
		if (ranking.Player.ID == PlayerMng.Instance.Player.ID)
			PopupsMng.Instance.ShowProfile(ranking.Player);
		else
			OtherProfileView.Instance.ShowPlayerProfile(ranking.Player, false);
	}

	public void SetScoreDiff(string diff)
	{
		scoreDiff.gameObject.SetActive(true);
		scoreDiff.text = diff;
	}
}
