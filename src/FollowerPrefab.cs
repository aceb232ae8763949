/*
 * Shows one player in a follower list, with avatar, level, rank, flag and club, and a follow or
 * unfollow toggle. SetPlayer stores the player, the follow state and an optional callback, then
 * redraws. OnFollow gives the callback priority; without one it calls the follow or unfollow
 * request and flips the icons only when that request succeeds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FollowerPrefab : MonoBehaviour {

	[Header("Elements")]
	[SerializeField] private TextMeshProUGUI playerName = null;
	[SerializeField] private TextMeshProUGUI playerRank = null;
	[SerializeField] private TextMeshProUGUI playerLevel = null;
	[SerializeField] private TextMeshProUGUI playerClub = null;

	[SerializeField] private Image playerFlagImg = null;

	[SerializeField] private AvatarPrefab avatarPrefab = null;

	[SerializeField] private GameObject followIcon = null;
	[SerializeField] private GameObject unfollowIcon = null;

	private Player player;
	private bool isFollowing;

	private System.Action onFollow;


	public Player Player {  get { return player; } }


	public void SetPlayer(Player p, bool following, System.Action followCb = null)
	{
		player = p;

		isFollowing = following;
		onFollow = followCb;

		Refresh();
	}

	private void Refresh()
	{
		avatarPrefab.SetPlayer(player);
		ImageAPI.LoadImage(this.gameObject, player.PictureURL, avatarPrefab.AvatarImg);
		
		playerName.text = player.Name;

		// Levels of 1000 and above get the glow effect on the level text.
		playerLevel.text = player.LevelNumber >= 1000 ? TextUtils.ApplyHauserGlow("Lvl " + player.DisplayedLevel) : "Lvl " + player.DisplayedLevel;
		playerRank.text = player.Grade;

		// Flag sprites are looked up by upper-cased country code, so "fr" loads "Flags/FR".
		playerFlagImg.sprite = Resources.Load<Sprite>("Flags/" + player.Country.ToUpper());

		// A missing flag is made fully transparent instead of showing an empty sprite.
		if (playerFlagImg.sprite == null)
		{
			Debug.Log("Flag not supported : " + player.Country);
			playerFlagImg.color = new Color(1, 1, 1, 0);
		}

		// NPCs get an empty club line; players without a club get the translated "No club".
		if (player.IsNPC)
		{
			playerClub.GetComponent<Translatable>().X_Start("").Translate();		//if NPC unset club
		}
		else if (player.Club != null)
		{
			playerClub.GetComponent<Translatable>().X_Start(player.Club.Name).Translate();
		}
		else
		{
			playerClub.GetComponent<Translatable>().T_Start("No club").Translate();
		}

		followIcon.SetActive(!isFollowing);
		unfollowIcon.SetActive(isFollowing);
	}

	public void OnFollow()
	{
		// With a callback set, the caller handles following and this row changes neither its state
		// nor its icons.
		if (onFollow != null)
		{
			onFollow();
			return;
		}

		if (isFollowing)
		{
			// The state and icons change only inside the success callback, so a failed request
			// leaves the row as it was.
			CommunityHandler.UnfollowPlayer(player,
			delegate
			{
				isFollowing = false;

				followIcon.SetActive(!isFollowing);
				unfollowIcon.SetActive(isFollowing);
			});
		}
		else
		{
			CommunityHandler.FollowPlayer(player,
			delegate
			{
				isFollowing = true;

				followIcon.SetActive(!isFollowing);
				unfollowIcon.SetActive(isFollowing);
			});
		}
	}

	public void OpenProfile()
	{
		OtherProfileView.Instance.ShowPlayerProfile(player, false);
	}


}
