/*
 * Fills a clan detail popup from ClansMng, CardsDB and the clan's own data: headquarters and icon
 * sprites, biography, card-collection gauges per rarity, bonus, and a strategy text with clan
 * sprites. ShowClan also rebuilds a name-sorted list of clans, excluding ID 0, and finds the shown
 * clan's index in it. OnPreviousClan and OnNextClan step through that list and call ShowClan
 * again. When opened from the map, it reveals the filter strip and asks ClintCityMapView to scroll
 * to the clan's pin. The extra completion zone slides open and closed through OnMoreCompletion.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanPopupView : MonoBehaviour
{
    [Header( "QG" )]
    [SerializeField] private GameObject stormFX = default;
    [SerializeField] private Image qgImg = default;
    [SerializeField] private Image clanIconImg = default;
    [Header( "Mid infos" )]
    [SerializeField] private TextMeshProUGUI biographyText = default;
    [SerializeField] private TextMeshProUGUI totalOwnedNormalText = default;
    [SerializeField] private Image normalGauge = default;
    [SerializeField] private TextMeshProUGUI totalOwnedPrismaticText = default;
    [SerializeField] private Image prismaticGauge = default;
    [SerializeField] private TextMeshProUGUI totalCommonOwnedText = default;
    [SerializeField] private Image commonGauge = default;
    [SerializeField] private TextMeshProUGUI totalUncommonOwnedText = default;
    [SerializeField] private Image uncommonGauge = default;
    [SerializeField] private TextMeshProUGUI totalRareOwnedText = default;
    [SerializeField] private Image rareGauge = default;
    [SerializeField] private TextMeshProUGUI totalLegendaryOwnedText = default;
    [SerializeField] private Image legendaryGauge = default;
    [SerializeField] private TextMeshProUGUI totalCollectorOwnedText = default;
    [SerializeField] private Image collectorGauge = default;
    [SerializeField] private TextMeshProUGUI totalGoldenOwnedText = default;
    [SerializeField] private Image goldenGauge = default;
    [SerializeField] private TextMeshProUGUI totalSapphireOwnedText = default;
    [SerializeField] private Image sapphireGauge = default;
    [SerializeField] private TextMeshProUGUI totalFrostOwnedText = default;
    [SerializeField] private Image frostGauge = default;
    [SerializeField] private TextMeshProUGUI totalWonderOwnedText = default;
    [SerializeField] private Image wonderGauge = default;
    [SerializeField] private TextMeshProUGUI totalOwnedPercentText = default;
    [Header( "More completion zone" )]
    [SerializeField] private GameObject moreCompletionZone = default;
    [SerializeField] private Image moreCompletionArrow = default;
    [Header( "Right infos" )]
    [SerializeField] private TextMeshProUGUI bonusText = default;
    [SerializeField] private TextMeshProUGUI strategyText = default;
    [Header( "Filter" )]
    [SerializeField] private GameObject filterZone = default;
    [SerializeField] private GameObject previousClanButton = default;
    [SerializeField] private GameObject nextClanButton = default;
    [SerializeField] private TextMeshProUGUI currentClanText = default;

    public static ClanPopupView Instance;
    /// <summary>
    /// The clan currently displayed; each ShowClan replaces it.
    /// </summary>
    private Clan clan;

    // Filter
    private List<Clan> orderedClans;
    /// <summary>
    /// Index of the displayed clan in orderedClans, read by RefreshCurrentClan and the
    /// previous/next handlers.
    /// </summary>
    private int currentDisplayedClan;

    public ClanPopupView()
    {
        Instance = this;
    }

    public void ShowClan( Clan c, bool fromMap = true )
    {
        // For filter refresh
        orderedClans = ClansMng.Instance.Clans.OrderBy( j => j.Name ).Where( k => k.ID != 0 ).ToList();
        // Linear search by ID. If the clan is not in the list (for example ID 0), the index from
        // the previous display is kept.
        for ( int i = 0; i < orderedClans.Count; i++ )
        {
            if ( orderedClans[i].ID == c.ID )
            {
                currentDisplayedClan = i;
                break;
            }
        }

        clan = c;
        gameObject.SetActive( true );

        stormFX.SetActive( true );
        // The storm effect is turned off 2 s later. The delayed call is attached to this
        // gameObject, so Hide's LeanTween.cancel stops it.
        LeanTween.delayedCall( gameObject, 2.0f, () =>
        {
            stormFX.SetActive( false );
        } );
        qgImg.sprite = ClansMng.Instance.GetClanQGSprite( clan );
        clanIconImg.sprite = ClansMng.Instance.GetClanFullSprite( clan, false );

        biographyText.text = clan.Biography;

        // Cards completion
        var stats = CardsDB.Instance.GetAllClanCardsStats( clan.ID );
        totalOwnedNormalText.text = stats["totalOwnedNormal"];
        // stats maps string keys to preformatted strings. The text entries are shown as they are,
        // and the matching Percent entries are parsed into the gauge fillAmount.
        normalGauge.fillAmount = float.Parse( stats["totalOwnedNormalPercent"] );
        totalOwnedPrismaticText.text = stats["totalOwnedPrismatic"];
        prismaticGauge.fillAmount = float.Parse( stats["totalOwnedPrismaticPercent"] );
        totalOwnedPercentText.text = stats["totalOwnedPercent"] + " " + T._( "completed" );

        // Each rarity key is optional. A missing one shows "-/-" with an empty gauge instead of
        // reading an absent key.
        if ( stats.ContainsKey( "totalCommonOwned" ) )
        {
            totalCommonOwnedText.text = stats["totalCommonOwned"];
            commonGauge.fillAmount = float.Parse( stats["totalCommonOwnedPercent"] );
        }
        else
        {
            totalCommonOwnedText.text = "-/-";
            commonGauge.fillAmount = 0.0f;
        }
        if ( stats.ContainsKey( "totalUncommonOwned" ) )
        {
            totalUncommonOwnedText.text = stats["totalUncommonOwned"];
            uncommonGauge.fillAmount = float.Parse( stats["totalUncommonOwnedPercent"] );
        }
        else
        {
            totalUncommonOwnedText.text = "-/-";
            uncommonGauge.fillAmount = 0.0f;
        }
        if ( stats.ContainsKey( "totalRareOwned" ) )
        {
            totalRareOwnedText.text = stats["totalRareOwned"];
            rareGauge.fillAmount = float.Parse( stats["totalRareOwnedPercent"] );
        }
        else
        {
            totalRareOwnedText.text = "-/-";
            rareGauge.fillAmount = 0.0f;
        }
        if ( stats.ContainsKey( "totalLegendaryOwned" ) )
        {
            totalLegendaryOwnedText.text = stats["totalLegendaryOwned"];
            legendaryGauge.fillAmount = float.Parse( stats["totalLegendaryOwnedPercent"] );
        }
        else
        {
            totalLegendaryOwnedText.text = "-/-";
            legendaryGauge.fillAmount = 0.0f;
        }

        // Only the collector key is checked, and its presence is taken to mean the golden,
        // sapphire, frost and wonder entries exist too, so all five groups fill or fall back
        // together.
        if ( stats.ContainsKey( "totalCollectorOwned" ) )
        {
            totalCollectorOwnedText.text = stats["totalCollectorOwned"];
            collectorGauge.fillAmount = float.Parse( stats["totalCollectorOwnedPercent"] );
            totalGoldenOwnedText.text = stats["totalGoldenOwned"];
            goldenGauge.fillAmount = float.Parse( stats["totalGoldenOwnedPercent"] );
            totalSapphireOwnedText.text = stats["totalSapphireOwned"];
            sapphireGauge.fillAmount = float.Parse( stats["totalSapphireOwnedPercent"] );
            totalFrostOwnedText.text = stats["totalFrostOwned"];
            frostGauge.fillAmount = float.Parse( stats["totalFrostOwnedPercent"] );
            totalWonderOwnedText.text = stats["totalWonderOwned"];
            wonderGauge.fillAmount = float.Parse( stats["totalWonderOwnedPercent"] );
        }
        else
        {
            totalCollectorOwnedText.text = "-/-";
            collectorGauge.fillAmount = 0.0f;
            totalGoldenOwnedText.text = "-/-";
            goldenGauge.fillAmount = 0.0f;
            totalSapphireOwnedText.text = "-/-";
            sapphireGauge.fillAmount = 0.0f;
            totalFrostOwnedText.text = "-/-";
            frostGauge.fillAmount = 0.0f;
            totalWonderOwnedText.text = "-/-";
            wonderGauge.fillAmount = 0.0f;
        }

        // Bonus effect
        bonusText.text = clan.Bonus.LongDescription;

        // Game infos
        string tmpText = T._( "Game difficulty :" ) + " " + clan.Strategy.Difficulty;
        // Built as TextMeshPro rich text: each clan ID becomes a sprite tag named after that ID,
        // inside a size 36 span. For example, GoodAgainst {3, 7} yields "Good against : <size=36>
        // <sprite name="3"/> <sprite name="7"/></size>".
        tmpText += "\n\n" + T._( "Good against :" ) + " <size=36>";
        foreach ( int goodClanID in clan.Strategy.GoodAgainst )
            tmpText += " <sprite name=\"" + goodClanID.ToString() + "\"/>";
        tmpText += "</size>";
        tmpText += "\n\n" + T._( "Bad against :" ) + " <size=36>";
        foreach ( int goodClanID in clan.Strategy.BadAgainst )
            tmpText += " <sprite name=\"" + goodClanID.ToString() + "\"/>";
        tmpText += "</size>";
        tmpText += "\n\n" + T._( "Best played with :" ) + " <size=36>";
        foreach ( int goodClanID in clan.Strategy.BestPlayedWith )
            tmpText += " <sprite name=\"" + goodClanID.ToString() + "\"/>";
        tmpText += "</size>";
        tmpText += "\n\n" + clan.Strategy.StrategyDescription;
        strategyText.text = tmpText;
        // Forces the strategy container to resize to the new text in this frame instead of waiting
        // for the next layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate( strategyText.transform.parent.GetComponent<RectTransform>() );

        // Filter reset
        filterZone.SetActive( fromMap );
        // The filter strip is visible only when the popup is opened from the map. In that case the
        // map also scrolls to the clan's pin, if one exists.
        if ( fromMap )
        {
            var clanPin = ClintCityMapView.Instance.GetClanPin( clan );
            if ( clanPin != null )
            {
                ClintCityMapView.Instance.MoveMapToPin( clanPin );
            }
        }
        // Updates the name label and hides the previous or next button at either end of the list.
        RefreshCurrentClan();
    }

    public void Hide()
    {
        // Stops the pending storm-off call and any other tweens on the popup. If the completion
        // zone is open, OnMoreCompletion starts collapsing it before the popup is deactivated.
        LeanTween.cancel( gameObject );
        if ( moreCompletionZone.activeSelf ) OnMoreCompletion();
        gameObject.SetActive( false );
    }

    public void OnPreviousClan()
    {
        // Steps back in the name-sorted list and redraws through ShowClan with fromMap left true,
        // which also recentres the map on that clan's pin.
        if ( currentDisplayedClan > 0 )
        {
            currentDisplayedClan--;
            ShowClan( orderedClans[currentDisplayedClan] );
        }
    }

    public void OnNextClan()
    {
        // At the last index nothing happens, matching the next button being hidden there.
        if ( currentDisplayedClan < orderedClans.Count - 1 )
        {
            currentDisplayedClan++;
            ShowClan( orderedClans[currentDisplayedClan] );
        }
    }

    public void RefreshCurrentClan()
    {
        currentClanText.text = orderedClans[currentDisplayedClan].Name;
        previousClanButton.SetActive( currentDisplayedClan > 0 );
        nextClanButton.SetActive( currentDisplayedClan < orderedClans.Count - 1 );
    }

    public void OnMoreCompletion()
    {
        // Any running slide is cancelled first, so opening and closing never compete over the
        // zone's scale.
        LeanTween.cancel( moreCompletionZone );
        if ( moreCompletionZone.activeSelf )
        {
            // Closing: the zone shrinks horizontally over 0.25 s and is deactivated at the end,
            // and the arrow turns 180 degrees.
            LeanTween.scaleX( moreCompletionZone, 0.0f, 0.25f ).setEase( LeanTweenType.easeInQuad ).setOnComplete( () =>
            {
                moreCompletionZone.SetActive( false );
            } );
            moreCompletionArrow.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 180.0f );
        }
        else
        {
            // Opening: the zone is activated at zero width and grows over 0.5 s with an overshoot,
            // and the arrow returns to 0 degrees.
            moreCompletionZone.SetActive( true );
            moreCompletionZone.transform.localScale = new Vector3( 0.0f, 1.0f, 1.0f );
            LeanTween.scaleX( moreCompletionZone, 1.0f, 0.5f ).setEase( LeanTweenType.easeOutBack );
            moreCompletionArrow.transform.localEulerAngles = Vector3.zero;
        }
    }

}
