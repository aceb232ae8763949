/*
 * Fills one row of a team result screen from a Player. SetPlayer stores the player and immediately
 * refreshes the avatar, picture, name, grade, club, level and country flag. IsPlayer compares the
 * stored player's ID with the logged-in player's ID, so it needs SetPlayer to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerInTeamResultUI : MonoBehaviour
{
    [Header("Elements")]
    [SerializeField] private AvatarPrefab avatarPrefab = default;
    [SerializeField] private TextMeshProUGUI nameText = default;
    [SerializeField] private TextMeshProUGUI rankText = default;
    [SerializeField] private TextMeshProUGUI clubText = default;
    [SerializeField] private TextMeshProUGUI levelText = default;
    [SerializeField] private Image flagImg = default;

    private Player player;

    public void SetPlayer(Player p)
    {
        player = p;
        Refresh();
    }

    private void Refresh()
    {
        avatarPrefab.SetPlayer(player);

        ImageAPI.LoadImage(this.gameObject, player.PictureURL, avatarPrefab.AvatarImg);

        nameText.text = player.Name;

        rankText.text = player.Grade;

        if(player.Club != null)
        {
            clubText.text = player.Club.Name;
        }
        else
        {
            clubText.text = T._("No club");
        }

        levelText.text = "Lvl " + player.DisplayedLevel;

        if(player.Country != null)
        {
            // Flag sprites are looked up by the upper-cased country code under Flags. A missing
            // sprite is logged and hidden by setting zero alpha.
            flagImg.sprite = Resources.Load<Sprite>("Flags/" + player.Country.ToUpper());

            if(flagImg.sprite == null)
            {
                Debug.Log("Flag not supported : " + player.Country);
                flagImg.color = new Color(1,1,1,0);
            }
        }
        else
        {
            // With no country, the flag is hidden through zero alpha instead of being deactivated.
            flagImg.color = new Color(1, 1, 1, 0);
        }
    }

    public bool IsPlayer()
    {
        return player.ID == PlayerMng.Instance.Player.ID;
    }
}
