/*
 * Displays a leader card. The full layout shows the background, logo and name, plus bonus text
 * built from RiftMng's leader bonus for the card; the small layout only updates the logo material.
 * Any card with a non-empty State gets the prismatic material and the larger power-up figure.
 * ShowInfos stores the card and refreshes. DisplayBonus and ShowLockedBonus can overwrite the
 * bonus text afterwards, but DisplayBonus reads card.State, so ShowInfos must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RiftLeaderInfosPrefab : MonoBehaviour
{
    [Header("Small version")]
    [SerializeField] private bool isSmall;

    [Header("Infos")]
    [SerializeField] private Image bgImg;

    [SerializeField] private Image logoImg;

    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI bonusText;
    [SerializeField] private TextMeshProUGUI powerUpText;

    [SerializeField] private Material prismaticMat;

    /// <summary>
    /// Set only by ShowInfos. DisplayBonus and Refresh dereference it.
    /// </summary>
    private RiftCard card;

    public void ShowInfos(RiftCard c)
    {
        card = c;

        Refresh();
    }

    private void Refresh()
    {
        if (isSmall == false)
        {
            // The same State test drives every prismatic choice in this class: null or empty means
            // plain, and any other string means prismatic.
            bgImg.material = string.IsNullOrEmpty(card.State) == true ? null : prismaticMat;
            logoImg.material = string.IsNullOrEmpty(card.State) == true ? null : prismaticMat;
            nameText.text = card.Name;

            RiftBonus leaderBonus = RiftMng.Instance.GetLeaderBonus(card.CharacterID);
            DisplayBonus(leaderBonus);
        }
        else
        {
            logoImg.material = string.IsNullOrEmpty(card.State) == true ? null : prismaticMat;
        }

        // powerUpText is optional; when it is unassigned, the whole power-up block is skipped.
        if(powerUpText != null)
        {
            if(RiftMng.Instance.IsLeaderPowerIncreaseUnlocked() == true)
            {
                powerUpText.gameObject.SetActive(true);

                // A plain leader shows +1 per fight; a leader with any non-empty State shows +10.
                if(string.IsNullOrEmpty(card.State) == true)
                {
                    powerUpText.GetComponent<Translatable>()
                        .X_Start("+1 <sprite name=\"pillz\"> ")
                        .T_Add("per fight")
                        .Translate();
                }
                else
                {
                    powerUpText.GetComponent<Translatable>()
                        .X_Start("+10 <sprite name=\"pillz\"> ")
                        .T_Add("per fight")
                        .Translate();
                }
            }
            else
            {
                powerUpText.gameObject.SetActive(false);
            }
        }
    }

    public void DisplayBonus(RiftBonus bonus)
    {
        if(isSmall == false)
        {
            // The final flag is true for a non-empty State, matching the material test in Refresh.
            // The small layout leaves bonusText untouched.
            RiftConfig.GetLeaderSkillDescriptionInTranslatable(bonus, bonusText.GetComponent<Translatable>(), string.IsNullOrEmpty(card.State) == false);
        }
    }

    /// <summary>
    /// Replaces whatever DisplayBonus wrote with a red "Blocked" label. It does nothing in the
    /// small layout.
    /// </summary>
    public void ShowLockedBonus()
    {
        if (isSmall == false)
        {
            bonusText.GetComponent<Translatable>()
            .X_Start("<color=red>")
                .T_Add("Blocked")
                .X_Add("</color>")
            .Translate();
        }
    }

    public void OnClick()
    {
        GenericToolTipView.Instance.Show(T._("Leaders"),
            T._("Similar to the classic gameplay, Leaders are unique: each Leader available in this mode has a specific effect. Note that some Leaders must be unlocked in the skill tree before they can be used during a run."));
    }
}
