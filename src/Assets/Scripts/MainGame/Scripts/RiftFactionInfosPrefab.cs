/*
 * Displays one rift faction's card count and logo and, in the full layout, its name and two-tier
 * bonus text, using the prismatic material when asked. SetFaction stores the faction, count and
 * prismatic flag, then calls Refresh at once. Refresh writes only the widgets the chosen layout
 * uses: the small layout updates just the count and the logo. OnClick opens a generic tooltip
 * about factions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RiftFactionInfosPrefab : MonoBehaviour
{
    [Header("Small version")]
    [SerializeField] private bool isSmall;

    [SerializeField] private TextMeshProUGUI factionCount;

    [SerializeField] private Image bgImg;
    [SerializeField] private Image factionLogo;

    [SerializeField] private TextMeshProUGUI factionName;
    [SerializeField] private TextMeshProUGUI factionBonus;

    [SerializeField] private Material prismaticMat;

    [Header("Resources")]
    [SerializeField] private Sprite[] factionLogos;

    private RiftFaction faction;
    private int count;
    private bool prismatic;

    /// <summary>
    /// Each call replaces all three stored values and redraws immediately. Nothing else triggers
    /// Refresh.
    /// </summary>
    public void SetFaction(RiftFaction f, int c, bool p)
    {
        faction = f;
        count = c;
        prismatic = p;

        Refresh();
    }

    private void Refresh()
    {
        if (isSmall == true)
        {
            factionCount.text = count.ToString();
            factionLogo.sprite = factionLogos[faction.ID];
            // Assigning null hands the Image back its default material, so a later non-prismatic
            // call undoes an earlier prismatic one.
            factionLogo.material = prismatic == true ? prismaticMat : null;
        }
        else
        {
            bgImg.material = prismatic == true ? prismaticMat : null;
            // For example, a count of 3 renders as "3" followed by a smaller "/7". The 7 is fixed
            // text, not computed.
            factionCount.text = count.ToString() + "<size=16>/7</size>";
            factionLogo.sprite = factionLogos[faction.ID];
            factionLogo.material = prismatic == true ? prismaticMat : null;
            factionName.text = RiftConfig.GetFactionName((RiftConfig.FACTION)faction.ID);

            // Builds two lines, one for each of Bonuses[0] and Bonuses[1], so the faction must
            // have at least two bonus entries. A line is white once count reaches that tier's
            // Count and grey otherwise; with tiers of 2 and 4 and a count of 3, the first line is
            // white and the second grey. The number shown is PrismaticIntensity when prismatic and
            // Intensity otherwise. Only "cards" goes through T_Add; every other piece goes through
            // X_Add.
            factionBonus.GetComponent<Translatable>()
                .X_Start(count >= faction.Bonuses[0].Count ? "<color=white>" : "<color=grey>")
                .X_Add("<b>")
                .X_Add(faction.Bonuses[0].Count.ToString())
                .X_Add(" ")
                .T_Add("cards")
                .X_Add(" : ")
                .X_Add("</b>")
                .X_Add(RiftConfig.GetBonusPlusMinusSymbol(faction.Bonuses[0].Bonus.Affects))
                .X_Add(prismatic == true ? faction.Bonuses[0].Bonus.PrismaticIntensity.ToString() : faction.Bonuses[0].Bonus.Intensity.ToString())
                .X_Add(RiftConfig.GetBonusSeparator(faction.Bonuses[0].Bonus.Affects))
                .X_Add(RiftConfig.GetBonusAffectDescription(faction.Bonuses[0].Bonus.Affects))
                .X_Add(" ")
                .X_Add(RiftConfig.GetBonusAffectsPositionsDescription(faction.Bonuses[0].Bonus.AffectsPositions))
                .X_Add("</color>")
                .X_Add("<br>")
                .X_Add(count >= faction.Bonuses[1].Count ? "<color=white>" : "<color=grey>")
                .X_Add("<b>")
                .X_Add(faction.Bonuses[1].Count.ToString())
                .X_Add(" ")
                .T_Add("cards")
                .X_Add(" : ")
                .X_Add("</b>")
                .X_Add(RiftConfig.GetBonusPlusMinusSymbol(faction.Bonuses[1].Bonus.Affects))
                .X_Add(prismatic == true ? faction.Bonuses[1].Bonus.PrismaticIntensity.ToString() : faction.Bonuses[1].Bonus.Intensity.ToString())
                .X_Add(RiftConfig.GetBonusSeparator(faction.Bonuses[1].Bonus.Affects))
                .X_Add(RiftConfig.GetBonusAffectDescription(faction.Bonuses[1].Bonus.Affects))
                .X_Add(" ")
                .X_Add(RiftConfig.GetBonusAffectsPositionsDescription(faction.Bonuses[1].Bonus.AffectsPositions))
                .X_Add("</color>")
                .Translate();
        }
    }

    public void OnClick()
    {
        GenericToolTipView.Instance.Show(T._("Factions"),
            T._("In The Rift, clans are grouped into 7 distinct factions. Each of these factions will provide you with special bonuses if you have enough characters from that faction in hand."));
    }
}
