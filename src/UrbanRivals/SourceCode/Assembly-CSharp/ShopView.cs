/*
 * Drives the shop screen: on entry it shows the shop background, starts the home music, decides
 * whether the new-characters button and its notification appear, and writes the three currency
 * balances. After the intro tweens finish, LoadPacks clears the item row and refills it through a
 * chain of server callbacks: cards packs, then legendary offers, then market offers. Each batch
 * goes after a separator and pops in through a staggered scale sequence. Whether a promo gauge
 * came back decides which of two scroll views and layouts is used. Category buttons tween the
 * scroll position to a category's first item, and OnScroll marks the current category with an
 * arrow. Clicking a pack opens a buy popup that tracks selectedPack, packsCount and selectedClans,
 * which OnBuyPacks sends to the shop manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Overrides three coroutine hooks of View. The item row is filled from
/// PostInitializeWithAnimationsDone, so items are spawned only after the intro tweens have run.
/// </summary>
public class ShopView : View
{
    [Header("Top group")]
    [SerializeField]
    private RectTransform titleBackgroundRT;
    [SerializeField] 
    private RectTransform   titleRT;
    
    [Header("New bloods")]
    [SerializeField]
    private GameObject      newBloodsBtn;
    [SerializeField]
    private GameObject      nbNotifGroup;
    
    [Header("Scroll views")]
    [SerializeField] 
    private ScrollRect packsScrollRect;
    [SerializeField] 
    private ScrollRect packsWithPromoScrollRect;

    [Header("Layouts")]           
    [SerializeField] 
    private Transform packsLayout;
    [SerializeField] 
    private Transform packsWithPromoLayout;

    [Header("Bottom")]
    [SerializeField] 
    private RectTransform bottomBarRT;

    [Header("Arrows")]
    [SerializeField] 
    private GameObject immortalLotteryArrow;
    [SerializeField] 
    private GameObject bundlesArrow;
    [SerializeField] 
    private GameObject packsArrow;
    [SerializeField] 
    private GameObject legendaryArrow;
    [SerializeField] 
    private GameObject cardsArrow;
    [SerializeField] 
    private GameObject creditsArrow;

    [Header("Prefabs")] 
    [SerializeField] 
    private GameObject shopBundlePrefab;
    [SerializeField] 
    private GameObject cardsPackPrefab;
    [SerializeField] 
    private GameObject legendaryOfferPrefab;
    [SerializeField] 
    private GameObject marketOfferInShopPrefab;
    [SerializeField] 
    private GameObject creditsOfferPrefab;

    [Header("Currency")]
    [SerializeField] 
    private TextMeshProUGUI creditsText;
    [SerializeField] 
    private TextMeshProUGUI vallenoText;
    [SerializeField] 
    private TextMeshProUGUI xpText;

    [Header("Buttons")] 
    [SerializeField] 
    private GameObject immortalLotteryBtn;
    [SerializeField] 
    private GameObject bundlesBtn;
    [SerializeField] 
    private GameObject legendaryOffersBtn;
    [SerializeField] 
    private GameObject cardsOffersBtn;
    [SerializeField] 
    private GameObject creditsOffersBtn;

    [Header("Shop Separator")] 
    [SerializeField] 
    private GameObject shopSeparatorPrefab;
    
    [Header("Chromaflux")]
    [SerializeField] 
    private GameObject chromafluxZone;
    [SerializeField] 
    private Image chromafluxIcon;
    [SerializeField] 
    private TextMeshProUGUI chromafluxProgressText;
    [SerializeField] 
    private Sprite chromafluxOFF;
    [SerializeField] 
    private Sprite chromafluxON;

    [Header("Promo zone")] 
    [SerializeField] 
    private GameObject promoGroup;
    [SerializeField] 
    private TextMeshProUGUI promoGaugeText;
    [SerializeField] 
    private Image promoGaugePackImg;
    [SerializeField] 
    private Image promoGaugeImg;
    [SerializeField] 
    private TextMeshProUGUI promoGaugeProgressionText;
    [SerializeField] 
    private Image promoGaugeLockedImg;
    [SerializeField] 
    private Image promoGaugeUnlockedImg;
    
    [Header("Buy Popup")]
    [SerializeField] 
    private MotionPopup         buyMotionPopup;
    [SerializeField]
    private Image[]             packImgs;
    [SerializeField]
    private GameObject          packStormFX;
    [SerializeField]
    private TextMeshProUGUI     packName;
    [SerializeField]
    private TextMeshProUGUI     charactersCountText;
    [SerializeField]
    private TextMeshProUGUI     yearsCountText;
    [SerializeField]
    private TextMeshProUGUI     rareCountText;
    [SerializeField]
    private TextMeshProUGUI     packsCountText;
    [SerializeField]
    private GameObject          packsMinusBtn;
    [SerializeField]
    private GameObject          packsPlusBtn;
    [SerializeField]
    private TextMeshProUGUI     priceText;
    [SerializeField]
    private GameObject          bgSidePanel;
    [SerializeField]
    private GameObject          potentialCharactersGroup;
    [SerializeField]
    private Transform           potentialCharactersLayout;
    [SerializeField]
    private GameObject          potentialCharacterPrefab;
    [SerializeField]
    private GameObject          excludedCharactersGroup;
    [SerializeField]
    private Transform           excludedCharactersLayout;
    [SerializeField]
    private GameObject          excludedCharacterButton;
    [SerializeField]
    private GameObject          backFromExcludedCharacterButton;
    [SerializeField]
    private GameObject          selectClansGroup;
    [SerializeField]
    private TextMeshProUGUI     selectedClansCountText;
    [SerializeField]
    private Transform           selectClansLayout;
    [SerializeField]
    private GameObject          clanSelectorPrefab;
    [SerializeField]
    private GameObject          descriptionGroup;
    [SerializeField]
    private TextMeshProUGUI     descriptionText;
    
    [SerializeField]
    private GameObject          dropRatesGroup;
    [SerializeField]
    private TextMeshProUGUI     commonDropRateText;
    [SerializeField]
    private TextMeshProUGUI     uncommonDropRateText;
    [SerializeField]
    private TextMeshProUGUI     rareDropRateText;
    [SerializeField]
    private TextMeshProUGUI     prismaticDropRateText;
    [SerializeField]
    private TextMeshProUGUI     savageDropRateText;
    [SerializeField]
    private TextMeshProUGUI     leaderDropRateText;
    [SerializeField]
    private TextMeshProUGUI     oculusDropRateText;
    [SerializeField]
    private TextMeshProUGUI     ldDropRateText;
    [SerializeField]
    private TextMeshProUGUI     collectorDropRateText;
    [SerializeField]
    private TextMeshProUGUI     goldenSavageDropRateText;
    [SerializeField]
    private TextMeshProUGUI     coldDropRateText;
    [SerializeField]
    private TextMeshProUGUI     andromedaDropRateText;
    [SerializeField]
    private TextMeshProUGUI     glamDropRateText;
    [SerializeField]
    private TextMeshProUGUI     knightBlazeDropRateText;
    [SerializeField]
    private TextMeshProUGUI     voidDropRateText;
    
    [SerializeField]
    private GameObject          immortalGroup;
    [SerializeField]
    private TextMeshProUGUI     immortalText;
    [SerializeField]
    private GameObject          rampageGroup;
    [SerializeField]
    private TextMeshProUGUI     rampageText;
    [SerializeField]
    private GameObject          exclusiveGroup;
    [SerializeField]
    private TextMeshProUGUI     exclusiveText;

    [SerializeField]
    private GameObject          buyPackBtn;
    [SerializeField]
    private GameObject          disabledWhenILEText;
    
    [Header("Buy Promo Gauge Popup")]
    [SerializeField] 
    private MotionPopup buyPromoGaugeMotionPopup;
    
    [SerializeField]
    private GameObject          buyPromoGaugePotentialCharactersGroup;
    [SerializeField]
    private Transform           buyPromoGaugePotentialCharactersLayout;
    
    [SerializeField]
    private GameObject          buyPromoGaugeDescriptionGroup;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeDescriptionText;
    
    [SerializeField]
    private GameObject          buyPromoGaugeDropRatesGroup;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeCommonDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeUncommonDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeRareDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugePrismaticDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeSavageDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeLeaderDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeOculusDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeLDDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeCollectorDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeGoldenSavageDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeColdDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeAndromedaDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeGlamDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeKnightBlazeDropRateText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeVoidDropRateText;
    
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeILEText;
    [SerializeField]
    private TextMeshProUGUI     buyPromoGaugeExclusiveText;
    
    /// <summary>
    /// Null when the server sent no promo gauge. Besides the promo group, it decides which layout
    /// LoadLegendaryOffers and LoadMarketOffers spawn into.
    /// </summary>
    private PromoGauge          promoGauge;
    /// <summary>
    /// Null hides the chromaflux zone in RefreshSkinGauge and makes OnSkinGauge do nothing.
    /// </summary>
    private SkinGauge           skinGauge;
    /// <summary>
    /// Number of packs chosen in the buy popup, kept between 1 and 8 by OnLessPacks and
    /// OnMorePacks. It is reset to 1 each time the popup opens and multiplies card count,
    /// guaranteed rares and price.
    /// </summary>
    private int                 packsCount = 1;
    /// <summary>
    /// One-shot hook run 0.1 s after the packs are spawned, then cleared, so each assignment fires
    /// at most once.
    /// </summary>
    private Action              onPacksLoaded;
    /// <summary>
    /// One-shot hook run 0.1 s after the buy popup opens, then cleared. OnBack also clears it, so a
    /// pending hook does not run after leaving.
    /// </summary>
    private Action              onBuyPopupOpened;
    
    /// <summary>
    /// Item counts per category. Packs and credits offers set the start delay of the later pop-in
    /// sequences, and the market count gates the cards button and its arrow.
    /// </summary>
    private int                 numberOfBundles;
    private int                 numberOfPacks;
    private int                 numberOfLegendaries;
    private int                 numberOfCardsOffers;
    private int                 numberOfCreditsOffers;
    
    /// <summary>
    /// First spawned item of each category, used by the GetFirst…ScrollPosition chain. A null entry
    /// means that category is empty, and the lookup falls through to the next category.
    /// </summary>
    private ShopBundlePrefab            firstShopBundle;
    private CardsPackPrefab             firstCardPack;
    private LegendaryOfferInShopPrefab  firstLegendaryOffer;
    private CreditsOfferInShopPrefab    firstCreditOffer;
    private MarketOfferInShopPrefab     firstMarketOffer;

    [Header("Loader Group")]
    [SerializeField]
    private GameObject              buyLoaderGroup;

    [Header("Safe Area")]
    [SerializeField]
    private RectTransform safeArea;

    [Header("Currency sprite")]
    
    [SerializeField]
    private Sprite                  creditsSprite;
    [SerializeField]
    private GameObject              creditsIcon;

    [Header("Immortal Lottery Prefab")]
    
    [SerializeField]
    private ImmortalLotteryPrefab   immortalLotteryPrefab;

    /// <summary>
    /// Pack shown in the buy popup, set in ShowBuyPackPopup before any panel method reads it.
    /// </summary>
    private CardsPack               selectedPack;
    
    /// <summary>
    /// Selector components for the current clan-choosing pack. ClearClanSelectors replaces the list
    /// before it is filled.
    /// </summary>
    private List<ClanSelectorPrefab>    clanSelectors;
    /// <summary>
    /// Clans picked in the buy popup. It is reset on every popup open, capped at
    /// selectedPack.NbClans by OnSelectClan, and checked against that cap in OnBuyPacks.
    /// </summary>
    private List<Clan>                  selectedClans;

    /// <summary>
    /// Picks whichever scroll view LoadPacks activated. If neither is active it falls back to the
    /// promo one.
    /// </summary>
    public ScrollRect   CurrentScrollRect { get { if (packsScrollRect.gameObject.activeSelf) return packsScrollRect; else return packsWithPromoScrollRect; } }
    
    /// <summary>
    /// Tests whether packsLayout's grandparent (the scroll object holding it) is active, and
    /// otherwise returns the promo layout.
    /// </summary>
    public Transform    CurrentPackLayout { get { if (packsLayout.transform.parent.parent.gameObject.activeSelf) return packsLayout; else return packsWithPromoLayout; } }

    public TextMeshProUGUI CreditsText { get { return creditsText; } }
    public TextMeshProUGUI VallenoText { get { return vallenoText; } }
    public TextMeshProUGUI XpText { get { return xpText; } }

    public GameObject CreditsOffersBtn { get { return creditsOffersBtn; } }

    public GameObject BuyPopupGroup { get { return buyMotionPopup.gameObject; } }
    public GameObject BuyPackBtn { get { return buyPackBtn; } }
    public GameObject BuyPromoGaugeGroup { get { return buyPromoGaugeMotionPopup.gameObject; } }

    public Action OnPacksLoaded { set { onPacksLoaded = value; } }
    public Action OnBuyPopupOpened { set { onBuyPopupOpened = value; } }

    /// <summary>
    /// The setter also toggles the cards-offers button. LoadMarketOffers writes the backing field
    /// directly and toggles the button itself.
    /// </summary>
    public int NumberOfCardsOffers
    {
        get
        {
            return numberOfCardsOffers;
        }
        set
        {
            numberOfCardsOffers = value;
            cardsOffersBtn.SetActive(numberOfCardsOffers > 0);
        }
    }

    /// <summary>
    /// The new-characters button appears only when the season list exists and is non-empty. Its
    /// notification also needs the button visible and the ShowNewBloods flag set.
    /// </summary>
    protected override IEnumerator PreInitialize()
    {
        HomeScene.Instance.ShowShopBackground();
        
        SoundMng.Instance.PlayMusic("music_home_loop");

        newBloodsBtn.gameObject.SetActive(GameMng.Instance.ClientParameters.SeasonNewCharactersIDs != null && GameMng.Instance.ClientParameters.SeasonNewCharactersIDs.Count > 0);
        nbNotifGroup.SetActive(newBloodsBtn.activeSelf && GameMng.Instance.ClientParameters.ShowNewBloods);
        
        RefreshMoney();

        yield return null;
    }

    /// <summary>
    /// The three slide tweens are joined, so they run in parallel. The coroutine resumes only when
    /// the whole sequence has completed.
    /// </summary>
    protected override IEnumerator PlayOnEnableAnimations()
    {
        var anchorY1 = TweenUtils.MoveAnchorYByHeight(titleBackgroundRT, animationSpeed, true); 
        var anchorX1 = TweenUtils.MoveAnchorXByWidth(titleRT, animationSpeed, true); 
        var anchorY5 = TweenUtils.MoveAnchorYByHeight(bottomBarRT, animationSpeed, false);
        var seq = DOTween.Sequence();
        
        seq.Append(anchorY1).Join(anchorX1).Join(anchorY5);
        
        seq.Play();
        
        yield return seq.WaitForCompletion();
    }

    protected override IEnumerator PostInitializeWithAnimationsDone()
    {
        // Runs after the intro tweens, so the item row starts filling once the screen is in place.
        LoadPacks();
        
        yield return null;
    }

    /// <summary>
    /// Destroys spawned items so the next LoadPacks starts from an empty row. The immortal lottery
    /// object is kept because ClearLayout skips it.
    /// </summary>
    protected void OnDisable()
    {
        ClearLayout();
    }

    /// <summary>
    /// Spawns ten flying credit sprites 0.05 s apart (from 0 to 0.45 s), each from a random point
    /// within 0.5 of the origin to a point near the credits icon. For i = 0, 3, 6 and 9, the icon
    /// and text bounce with particles at 0.70, 0.85, 1.00 and 1.15 s. At 0.75 s the label counts
    /// from oldCredits to newCredits over 0.5 s.
    /// </summary>
    public void ShowCreditsIncreaseAnimation(long oldCredits, long newCredits)
    {
        for (int i = 0; i < 10; i++)
        {
            LeanTween.delayedCall(i * 0.05f, 
                
                () =>
                {
                    GenericFXsUI.Instance.SpawnImageFromUICameraPosition(   creditsSprite, 
                                                                            Vector2.zero + UnityEngine.Random.insideUnitCircle * 0.5f, 
                                                                            new Vector2(creditsIcon.transform.position.x, creditsIcon.transform.position.y) + UnityEngine.Random.insideUnitCircle * 0.1f, 
                                                                            0.75f, 
                                                                            1.0f,
                                                                            () => { SoundMng.Instance.PlaySFX("card_sell"); });
                });

            if (i % 3 == 0)
                LeanTween.delayedCall(0.7f + i * 0.05f, 
                
                () =>
                {
                    GenericFXsUI.Instance.BounceGameObject(creditsText.gameObject, Vector3.one, 1.15f, 0.15f);
                    GenericFXsUI.Instance.BounceGameObject(creditsIcon.gameObject, Vector3.one, 1.15f, 0.15f);
                    GenericFXsUI.Instance.SpawnParticlesFromUICameraPosition(creditsIcon.transform.position, 1.0f);
                });
        }
        
        LeanTween.delayedCall(0.75f, 
            () => {TweenUtils.TweenLong(oldCredits, newCredits, 0.5f, (value) => creditsText.text = TextUtils.GetMoneyNumber(value), () => creditsText.text = TextUtils.GetMoneyNumber(newCredits));});
    }
    
    /// <summary>
    /// Reads balances from the player manager rather than from a server reply, so callers refresh
    /// the player data before calling this.
    /// </summary>
    public void RefreshMoney()
    {
        creditsText.text = TextUtils.GetMoneyNumber(PlayerMng.Instance.Player.Credits);
        vallenoText.text = TextUtils.GetMoneyNumber(PlayerMng.Instance.Player.Valleno);
        XpText.text = TextUtils.GetMoneyNumber(PlayerMng.Instance.Player.XPReserve.CurrentXP);
        
        // When the XP reserve is full, the already formatted number is wrapped in a red rich-text
        // colour tag.
        if (PlayerMng.Instance.Player.XPReserve.IsFull)
            XpText.text = "<color=\"red\">" + XpText.text + "</color>";
    }

    /// <summary>
    /// Back closes the innermost thing first: the buy popup, else the promo gauge popup, else the
    /// view returns home.
    /// </summary>
    public void OnBack()
    {
        onBuyPopupOpened = null;

        if (BuyPopupGroup.activeSelf)
            HideBuyPopup();
        else if (BuyPromoGaugeGroup.activeSelf)
            HideBuyPromoGaugePopup();
        else
            HomeScene.Instance.OnHome();
    }

    /// <summary>
    /// Slides all eight pack images out with a reverse stagger: index 7 starts at once and index 0
    /// after 0.14 s. Cancelling the side panel's tweens first stops a slide-in still running. The
    /// excluded-characters group is hidden only once the panel has slid back to -200.
    /// </summary>
    public void HideBuyPopup()
    {
        for (int i = 7; i >= 0; i--)
            HidePackImg(i, 0.02f * (7 - i));
        
        LeanTween.cancel(bgSidePanel);
        LeanTween.moveLocalX(bgSidePanel, -200, 0.25f).setOnComplete(() => excludedCharactersGroup.SetActive(false));
        
        buyMotionPopup.Hide();
    }

    public void HideBuyPromoGaugePopup()
    {
        buyPromoGaugeMotionPopup.Hide();
    }

    /// <summary>
    /// Clears the row and resets the arrows before asking the server, then builds the row in the
    /// callback. Order in the row: immortal lottery and its separator, the bundles separator,
    /// packs, then legendary and market offers from the chained loaders.
    /// </summary>
    public void LoadPacks()
    {       
        ClearLayout();

        packsArrow.SetActive(true);
        creditsArrow.SetActive(false);
        
        ShopMng.Instance.LoadCardsPacks((packs, gauge, sGauge, shopBundles, immortalLottery, offers) =>
        {
            // Exactly one scroll view ends up active, which CurrentScrollRect and
            // CurrentPackLayout rely on.
            packsScrollRect.gameObject.SetActive(gauge == null);
            packsWithPromoScrollRect.gameObject.SetActive(gauge != null);

            immortalLotteryBtn.SetActive(immortalLottery != null);
            if (immortalLottery != null)
            {
                immortalLotteryPrefab.gameObject.SetActive(true);
                // The persistent lottery object is moved into whichever layout is in use, and a
                // separator is spawned after it.
                immortalLotteryPrefab.transform.parent = gauge != null ? packsWithPromoLayout : packsLayout;
                immortalLotteryPrefab.SetImmortalLottery(immortalLottery);
                Instantiate(shopSeparatorPrefab, gauge != null ? packsWithPromoLayout : packsLayout, false);
            }
            else immortalLotteryPrefab.gameObject.SetActive(false);
            
            promoGroup.SetActive(gauge != null);
            promoGauge = gauge;
            // RefreshPromoGauge dereferences promoGauge, so it is only called when a gauge
            // arrived.
            if (promoGauge != null)
                RefreshPromoGauge();

            skinGauge = sGauge;
            // Called even with a null gauge, because RefreshSkinGauge hides the chromaflux zone in
            // that case.
            RefreshSkinGauge();

            Sequence packSeq = DOTween.Sequence();

            bundlesBtn.SetActive(numberOfBundles > 0);
            if (numberOfBundles > 0)
                Instantiate(shopSeparatorPrefab, promoGauge != null ? packsWithPromoLayout : packsLayout, false);
            
            numberOfPacks = packs.Count;
            firstCardPack = null;
            foreach (var p in packs)
            {
                GameObject go = Instantiate(cardsPackPrefab, gauge != null ? packsWithPromoLayout : packsLayout, false);
                go.GetComponent<CardsPackPrefab>().SetPack(p);
                go.GetComponent<CardsPackPrefab>().OnClickCb = ShowBuyPackPopup;

                if (firstCardPack == null)
                    firstCardPack = go.GetComponent<CardsPackPrefab>();

                // Each pack adds a 0.01 s gap, then an OutBack scale from zero over
                // animationSpeed/2. With animationSpeed 0.4, each step takes 0.21 s, so three
                // packs finish popping at 0.63 s.
                if (enableAnimations)
                {
                    packSeq.AppendInterval(0.01f);
                    packSeq.Append(TweenUtils.Scale(go.transform, Vector3.zero, Vector3.one, animationSpeed / 2, Ease.OutBack));
                }
            }
            if (enableAnimations)
                packSeq.Play();
            
            // Snaps the row back to its left end after new items were added.
            CurrentScrollRect.horizontalNormalizedPosition = 0.0f;
            
            LeanTween.delayedCall(0.1f, () => 
            {
                if (onPacksLoaded != null)
                    onPacksLoaded();
                onPacksLoaded = null;
            }
            );
            
            // The tutorial check runs 0.25 s later, after the onPacksLoaded hook at 0.1 s.
            LeanTween.delayedCall(0.25f, () => TutorialView.Instance.ShowUITutorial(this));
            
            // Continues the load chain. The offers list received here is handed down to
            // LoadCredits.
            LoadLegendaryOffers(offers);
        });
    }

    /// <summary>
    /// Spawns legendary offers in the layout chosen from promoGauge, after a separator when at
    /// least one offer exists. The button and numberOfLegendaries follow the returned count, and
    /// firstLegendaryOffer is rebuilt from this batch.
    /// </summary>
    private void LoadLegendaryOffers(List<AcuteProduct> offers)
    {
        ShopMng.Instance.LoadLegendaryOffers((legendaryOffers) =>
        {
            numberOfLegendaries = legendaryOffers.Count;
            legendaryOffersBtn.SetActive(legendaryOffers.Count > 0);
            
            firstLegendaryOffer = null;
            
            Sequence legSeq = DOTween.Sequence();
            if (legendaryOffers.Count > 0)
            {
                // Delays the first legendary pop-in by one step per pack and credits offer. With 3
                // packs, 0 credits offers and animationSpeed 0.4, that is 3 × 0.21 = 0.63 s, when
                // the pack pop-ins end.
                legSeq.AppendInterval((numberOfPacks + numberOfCreditsOffers) * (0.01f + animationSpeed / 2));
                Instantiate(shopSeparatorPrefab, promoGauge != null ? packsWithPromoLayout : packsLayout, false);
            }
            foreach (var c in legendaryOffers)
            {
                GameObject go = Instantiate(legendaryOfferPrefab, promoGauge != null ? packsWithPromoLayout : packsLayout, false);
                go.GetComponent<LegendaryOfferInShopPrefab>().SetOffer(c);

                if (firstLegendaryOffer == null)
                    firstLegendaryOffer = go.GetComponent<LegendaryOfferInShopPrefab>();
                
                if (enableAnimations)
                {
                    legSeq.AppendInterval(0.01f);
                    legSeq.Append(TweenUtils.Scale(go.transform, Vector3.zero, Vector3.one, animationSpeed / 2, Ease.OutBack));
                }
            }
            if (enableAnimations)
                legSeq.Play();
            
            CurrentScrollRect.horizontalNormalizedPosition = 0.0f;
            
            // Hands on to the next loader in the chain once the legendary offers are placed.
            LoadCredits(offers);
        });
    }

    /// <summary>
    /// Goes straight on to LoadMarketOffers.
    /// </summary>
    private void LoadCredits(List<AcuteProduct> offers)
    {
        LoadMarketOffers();
    }
    
    /// <summary>
    /// Spawns one credits offer per product after a separator, passing each offer its index (0, 1,
    /// 2…). numberOfCreditsOffers grows by one per offer and is not reset here. firstCreditOffer is
    /// set only if it was still null, and the chain then continues with LoadMarketOffers.
    /// </summary>
    private void DisplayCreditsOffers(List<AcuteProduct> offers)
    {
        Instantiate(shopSeparatorPrefab, promoGauge != null ? packsWithPromoLayout : packsLayout, false);

        int cpt = 0;
        Sequence creditsSeq = DOTween.Sequence();
        if (offers.Count > 0)
            creditsSeq.AppendInterval(numberOfPacks * (0.01f + animationSpeed / 2));
        foreach (var c in offers)
        {
            GameObject go = Instantiate(creditsOfferPrefab, promoGauge != null ? packsWithPromoLayout : packsLayout, false);
            go.GetComponent<CreditsOfferInShopPrefab>().SetProduct(c, cpt);

            if (firstCreditOffer == null)
                firstCreditOffer = go.GetComponent<CreditsOfferInShopPrefab>();
            
            if (enableAnimations)
            {
                creditsSeq.AppendInterval(0.01f);
                creditsSeq.Append(TweenUtils.Scale(go.transform, Vector3.zero, Vector3.one, animationSpeed / 2, Ease.OutBack));
            }

            numberOfCreditsOffers++;
            cpt++;
        }
        if (enableAnimations)
            creditsSeq.Play();
            
        LoadMarketOffers();
    }

    /// <summary>
    /// Spawns market offers after a separator when any exist, and records their count and first
    /// item for scrolling and arrows. The final reset puts the row back at its left end.
    /// </summary>
    private void LoadMarketOffers()
    {
        ShopMng.Instance.LoadMarketOffers((marketOffers) =>
        {
            // Sets the backing field rather than NumberOfCardsOffers, so the button is toggled on
            // the next line instead of by the property setter.
            numberOfCardsOffers = marketOffers.Count;
            cardsOffersBtn.SetActive(marketOffers.Count > 0);
            
            firstMarketOffer = null;
            
            Sequence cardsSeq = DOTween.Sequence();
            if (marketOffers.Count > 0)
            {
                // Initial delay uses the packs and credits-offers counts: 2 packs and 1 credits
                // offer with animationSpeed 0.4 give 3 × 0.21 = 0.63 s.
                cardsSeq.AppendInterval((numberOfPacks + numberOfCreditsOffers) * (0.01f + animationSpeed / 2));
                Instantiate(shopSeparatorPrefab, promoGauge != null ? packsWithPromoLayout : packsLayout, false);
            }
            foreach (var c in marketOffers)
            {
                GameObject go = Instantiate(marketOfferInShopPrefab, promoGauge != null ? packsWithPromoLayout : packsLayout, false);
                go.GetComponent<MarketOfferInShopPrefab>().SetOffer(c);

                if (firstMarketOffer == null)
                    firstMarketOffer = go.GetComponent<MarketOfferInShopPrefab>();
                
                if (enableAnimations)
                {
                    cardsSeq.AppendInterval(0.01f);
                    cardsSeq.Append(TweenUtils.Scale(go.transform, Vector3.zero, Vector3.one, animationSpeed / 2, Ease.OutBack));
                }
            }
            if (enableAnimations)
                cardsSeq.Play();
            
            CurrentScrollRect.horizontalNormalizedPosition = 0.0f;
        });
    }

    /// <summary>
    /// A visible lottery arrow means the row is already at that section, so nothing happens.
    /// Otherwise, any scroll tween on this object is cancelled, and the position eases to 0 over
    /// 0.2 s.
    /// </summary>
    public void OnImmortalLottery()
    {
        if (immortalLotteryArrow.activeSelf)
            return;
        
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (value) => CurrentScrollRect.horizontalNormalizedPosition = value, CurrentScrollRect.horizontalNormalizedPosition, 0.0f, 0.2f);
    }

    /// <summary>
    /// Scrolls to the first bundle. When no bundle is recorded, the position lookup falls through
    /// to the packs, then later categories.
    /// </summary>
    public void OnBundles()
    {
        if (bundlesArrow.activeSelf)
            return;
        
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (value) => CurrentScrollRect.horizontalNormalizedPosition = value, CurrentScrollRect.horizontalNormalizedPosition, GetFirstBundleScrollPosition(), 0.2f);
    }
    /// <summary>
    /// Cancelling tweens on this object first stops an earlier category jump, so two value tweens
    /// never drive the scroll position at once.
    /// </summary>
    public void OnCardsPacks()
    {
        if (packsArrow.activeSelf)
            return;
        
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (value) => CurrentScrollRect.horizontalNormalizedPosition = value, CurrentScrollRect.horizontalNormalizedPosition, GetFirstPackScrollPosition(), 0.2f);
    }

    /// <summary>
    /// Target comes from GetFirstLegendaryOfferScrollPosition, which moves on to later categories
    /// when no legendary offer exists.
    /// </summary>
    public void OnLegendaryOffers()
    {
        if (legendaryArrow.activeSelf)
            return;
        
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (value) => CurrentScrollRect.horizontalNormalizedPosition = value, CurrentScrollRect.horizontalNormalizedPosition, GetFirstLegendaryOfferScrollPosition(), 0.2f);
    }

    /// <summary>
    /// Last category in the lookup chain. With no market offer it scrolls to the far right (1.0).
    /// </summary>
    public void OnCardsOffers()
    {
        if (cardsArrow.activeSelf)
            return;
        
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (value) => CurrentScrollRect.horizontalNormalizedPosition = value, CurrentScrollRect.horizontalNormalizedPosition, GetFirstCardOfferScrollPosition(), 0.2f);
    }
    
    /// <summary>
    /// Maps progress into fill range [0.04, 0.96], so the bar never shows fully empty or fully
    /// full. For 30/120: progression 0.25 and fill 0.04 + 0.25 × 0.92 = 0.27. The lock image swaps
    /// to unlocked once CurrentValue reaches MaxValue.
    /// </summary>
    public void RefreshPromoGauge()
    {
        promoGaugeText.text = promoGauge.Title;
        ImageAPI.LoadImage(gameObject, promoGauge.PictureURL, promoGaugePackImg);
        float progression = (float)promoGauge.CurrentValue / (float)promoGauge.MaxValue;
        promoGaugeImg.fillAmount = 0.04f + progression * (1f - 0.04f - 0.04f);
        promoGaugeProgressionText.text = promoGauge.CurrentValue.ToString() + "/" + promoGauge.MaxValue.ToString();
        
        if (promoGauge.CurrentValue >= promoGauge.MaxValue)
        {
            promoGaugeLockedImg.gameObject.SetActive(false);
            promoGaugeUnlockedImg.gameObject.SetActive(true);
        }
        else
        {
            promoGaugeLockedImg.gameObject.SetActive(true);
            promoGaugeUnlockedImg.gameObject.SetActive(false);
        }
    }
    
    public void OnClickOnPromoGauge()
    {
        ShowPromoGaugePopup();
    }

    /// <summary>
    /// Chest content takes priority: when present, only the description is shown, one line per
    /// entry. Otherwise a potential-characters list, the optional immortal and exclusive texts, and
    /// the drop rates are shown.
    /// </summary>
    private void ShowPromoGaugePopup()
    {
        buyPromoGaugeMotionPopup.Show();

        if (promoGauge.ChestContent != null)
        {
            buyPromoGaugePotentialCharactersGroup.SetActive(false);
            buyPromoGaugeDropRatesGroup.SetActive(false);
            buyPromoGaugeILEText.gameObject.SetActive(false);
            buyPromoGaugeExclusiveText.gameObject.SetActive(false);
            
            buyPromoGaugeDescriptionGroup.SetActive(true);
            
            buyPromoGaugeDescriptionText.text = "";
            foreach (var s in promoGauge.ChestContent)
                buyPromoGaugeDescriptionText.text += s + "\n";
        }
        else if (promoGauge.PotentialsCharacters != null)
        {
            buyPromoGaugeDescriptionGroup.SetActive(false);

            buyPromoGaugePotentialCharactersGroup.SetActive(true);
            buyPromoGaugeDropRatesGroup.SetActive(true);
            
            if (!string.IsNullOrEmpty(promoGauge.ImmortalContent))
            {
                buyPromoGaugeILEText.gameObject.SetActive(true);
                buyPromoGaugeILEText.text = promoGauge.ImmortalContent;
            }
            else buyPromoGaugeILEText.gameObject.SetActive(false);

            if (!string.IsNullOrEmpty(promoGauge.ExclusiveContent))
            {
                buyPromoGaugeExclusiveText.gameObject.SetActive(true);
                buyPromoGaugeExclusiveText.text = promoGauge.ExclusiveContent;
            }
            else buyPromoGaugeExclusiveText.gameObject.SetActive(false);

            // Old character entries are destroyed before new ones are added. Destroy takes effect
            // at the end of the frame, so both sets exist briefly in the same frame.
            foreach (Transform child in buyPromoGaugePotentialCharactersLayout)
                UnityEngine.Object.Destroy(child.gameObject);
        
            foreach (var c in promoGauge.PotentialsCharacters)
                UnityEngine.Object.Instantiate(potentialCharacterPrefab, buyPromoGaugePotentialCharactersLayout, false).GetComponent<PotentialCharacterPrefab>().SetCard(c);

            // Each rate label is shown only when its rate is above zero, but its "N%" text is
            // written in every case.
            if (promoGauge.DropRates != null && promoGauge.DropRates.HasDropRates())
            {
                buyPromoGaugeDropRatesGroup.SetActive(true);
                
                buyPromoGaugeCommonDropRateText.gameObject.SetActive(promoGauge.DropRates.CommonDropRate > 0);
                buyPromoGaugeCommonDropRateText.text = promoGauge.DropRates.CommonDropRate.ToString() + "%";
                
                buyPromoGaugeUncommonDropRateText.gameObject.SetActive(promoGauge.DropRates.UncommonDropRate > 0);
                buyPromoGaugeUncommonDropRateText.text = promoGauge.DropRates.UncommonDropRate.ToString() + "%";
                
                buyPromoGaugeRareDropRateText.gameObject.SetActive(promoGauge.DropRates.RareDropRate > 0);
                buyPromoGaugeRareDropRateText.text = promoGauge.DropRates.RareDropRate.ToString() + "%";
                
                buyPromoGaugePrismaticDropRateText.gameObject.SetActive(promoGauge.DropRates.PrismaticDropRate > 0);
                buyPromoGaugePrismaticDropRateText.text = promoGauge.DropRates.PrismaticDropRate.ToString() + "%";
                
                buyPromoGaugeSavageDropRateText.gameObject.SetActive(promoGauge.DropRates.SavageDropRate > 0);
                buyPromoGaugeSavageDropRateText.text = promoGauge.DropRates.SavageDropRate.ToString() + "%";
                
                buyPromoGaugeLeaderDropRateText.gameObject.SetActive(promoGauge.DropRates.LeaderDropRate > 0);
                buyPromoGaugeLeaderDropRateText.text = promoGauge.DropRates.LeaderDropRate.ToString() + "%";
                
                buyPromoGaugeOculusDropRateText.gameObject.SetActive(promoGauge.DropRates.OculusDropRate > 0);
                buyPromoGaugeOculusDropRateText.text = promoGauge.DropRates.OculusDropRate.ToString() + "%";
                
                buyPromoGaugeLDDropRateText.gameObject.SetActive(promoGauge.DropRates.LDDropRate > 0);
                buyPromoGaugeLDDropRateText.text = promoGauge.DropRates.LDDropRate.ToString() + "%";

                buyPromoGaugeCollectorDropRateText.gameObject.SetActive(promoGauge.DropRates.CollectorDropRate > 0);
                buyPromoGaugeCollectorDropRateText.text = promoGauge.DropRates.CollectorDropRate.ToString() + "%";
                
                buyPromoGaugeGoldenSavageDropRateText.gameObject.SetActive(promoGauge.DropRates.GoldenSavageDropRate > 0);
                buyPromoGaugeGoldenSavageDropRateText.text = promoGauge.DropRates.GoldenSavageDropRate.ToString() + "%";
                
                buyPromoGaugeColdDropRateText.gameObject.SetActive(promoGauge.DropRates.ColdDropRate > 0);
                buyPromoGaugeColdDropRateText.text = promoGauge.DropRates.ColdDropRate.ToString() + "%";
                
                buyPromoGaugeAndromedaDropRateText.gameObject.SetActive(promoGauge.DropRates.AndromedaDropRate > 0);
                buyPromoGaugeAndromedaDropRateText.text = promoGauge.DropRates.AndromedaDropRate.ToString() + "%";
                
                buyPromoGaugeGlamDropRateText.gameObject.SetActive(promoGauge.DropRates.GlamDropRate > 0);
                buyPromoGaugeGlamDropRateText.text = promoGauge.DropRates.GlamDropRate.ToString() + "%";
                
                buyPromoGaugeKnightBlazeDropRateText.gameObject.SetActive(promoGauge.DropRates.KnightBlazeDropRate > 0);
                buyPromoGaugeKnightBlazeDropRateText.text = promoGauge.DropRates.KnightBlazeDropRate.ToString() + "%";
                
                buyPromoGaugeVoidDropRateText.gameObject.SetActive(promoGauge.DropRates.VoidDropRate > 0);
                buyPromoGaugeVoidDropRateText.text = promoGauge.DropRates.VoidDropRate.ToString() + "%";
            }
            else
                buyPromoGaugeDropRatesGroup.SetActive(false);
        }
    }

    /// <summary>
    /// The popup closes first. A full gauge claims its reward from the server and replaces
    /// promoGauge with the returned one. Otherwise a popup states the credits still needed: a
    /// 90/120 gauge asks for 30 more.
    /// </summary>
    public void BuyPromoGaugePack()
    {
        HideBuyPromoGaugePopup();
        
        if (promoGauge.CurrentValue >= promoGauge.MaxValue)
            ShopMng.Instance.OpenPromoGaugeReward((rewards, gauge) =>
            {
                RewardsView.Instance.ShowRewards(rewards);
                promoGauge = gauge;
                if (promoGauge != null)
                    RefreshPromoGauge();
            });
        else
            GenericPopupView.Instance.Show(T._("Wait!"), T._("Spend {0} more credits to unlock this offer", promoGauge.MaxValue - promoGauge.CurrentValue));
    }

    /// <summary>
    /// Opens the web shop page with the player's login parameters appended to the address.
    /// </summary>
    public void OnCreditsOffers()
    {
        LinkURL.OpenURL("https://www.game-portal.example/shop/" + LinkURL.GetWebLoginParams(), false);
    }

    #region BuyPack
    /// <summary>
    /// Destroys every spawned child in both layouts but skips the immortal lottery object, because
    /// LoadPacks and OnBuyPacks reuse that single instance.
    /// </summary>
    public void ClearLayout()
    {
        foreach (Transform child in packsLayout)
            if (child.GetComponent<ImmortalLotteryPrefab>() == null)
                Destroy(child.gameObject);
        
        foreach (Transform child in packsWithPromoLayout)
            if (child.GetComponent<ImmortalLotteryPrefab>() == null)
                Destroy(child.gameObject);
    }

    public void OnFreeCredits()
    {
    }
    
    /// <summary>
    /// Logs a view_pack analytics event with the pack name, resets the pack count and clan choice,
    /// and slides the side panel from -200 to 553 in 0.2 s. selectedPack is set before ShowPackImg
    /// and the panel methods, because all of them read it.
    /// </summary>
    private void ShowBuyPackPopup(CardsPack pack)
    {
        FirebaseMng.Instance.LogEvent("view_pack", "item_name", pack.Name); 

        disabledWhenILEText.SetActive(pack.DisableWhenEmptyILEPool); 
        
        packsCount = 1;
        selectedClans = new List<Clan>();
        

        buyMotionPopup.Show();
        
        // Cancelling first stops a running hide tween, whose completion would otherwise hide the
        // excluded-characters group after the panel reopened.
        LeanTween.cancel(bgSidePanel);
        bgSidePanel.transform.localPosition = new Vector3(-200, bgSidePanel.transform.localPosition.y, bgSidePanel.transform.localPosition.z);
        bgSidePanel.SetActive(true);
        LeanTween.moveLocalX(bgSidePanel, 553, 0.2f);
        
        selectedPack = pack;
        packStormFX.SetActive(false);
        ShowPackImg(0);
        
        packName.text = selectedPack.Name;
        // Starter packs hide the minus and plus buttons, so their count stays at 1.
        packsMinusBtn.SetActive(!pack.IsStarter);
        packsPlusBtn.SetActive(!pack.IsStarter);

        ShowLeftPanelBuyPopup();
        RefreshExcludedCharactersButton();
        RefreshPacksValues();

        LeanTween.delayedCall(0.1f, () => 
                {
                    if (onBuyPopupOpened != null)
                        onBuyPopupOpened();
                    onBuyPopupOpened = null;
                }
            );
    }

    /// <summary>
    /// Image i starts at x = -2000 - 20i with scale 3, then moves to -740 - 20i and scale 1 over
    /// 0.2 s. Image 2 goes from -2040 to -780, so stacked packs sit 20 px apart. Only image 0
    /// triggers the storm effect, shown for 2 s.
    /// </summary>
    private void ShowPackImg(int i)
    {
        packImgs[i].gameObject.SetActive(true);
        
        LeanTween.cancel(packImgs[i].gameObject);
        
        packImgs[i].rectTransform.anchoredPosition = new Vector2(-2000 - 20 * i, -20);
        packImgs[i].transform.localScale = Vector3.one * 3.0f;
        TweenUtils.MoveAnchoredX(packImgs[i].rectTransform, -740 - 20 * i, 0.2f);
        LeanTween.scale(packImgs[i].gameObject, Vector3.one, 0.2f).setOnComplete(() =>
        {
            if (i == 0)
            {
                packStormFX.SetActive(true);
                // The delayed hide is bound to image 0's object, so cancelling that object's
                // tweens in HidePackImg or ShowPackImg also drops it.
                LeanTween.delayedCall(packImgs[i].gameObject, 2.0f, () => packStormFX.SetActive(false));
            }
        });

        // Prefers a bundled sprite named after the pack's code name. When none is found, the image
        // is fetched from the pack's picture URL.
        packImgs[i].sprite = Resources.Load<Sprite>("Packs/" + selectedPack.CodeName);
        if (packImgs[i].sprite == null)
            ImageAPI.LoadImage(gameObject, selectedPack.PictureURL, packImgs[i]);
    }

    /// <summary>
    /// Cancels any running tween on the image, then slides it to x = -2000 and scale 3 over 0.25 s
    /// after the given delay. The image is deactivated once the scale tween ends.
    /// </summary>
    private void HidePackImg(int i, float delay = 0)
    {
        LeanTween.cancel(packImgs[i].gameObject);
        TweenUtils.MoveAnchoredX(packImgs[i].rectTransform, -2000, 0.25f).setDelay(delay);
        LeanTween.scale(packImgs[i].gameObject, Vector3.one * 3.0f, 0.25f).setDelay(delay).setOnComplete(() => packImgs[i].gameObject.SetActive(false));
    }
    
    /// <summary>
    /// Fills the popup's left panel with one of three views, in priority order: potential
    /// characters, clan selection, or the plain description. Drop rates and the immortal, rampage
    /// and exclusive texts are set on their own. All three texts go through GenerateLinksWithTag
    /// before display.
    /// </summary>
    private void ShowLeftPanelBuyPopup()
    {
        foreach (Transform child in potentialCharactersLayout)
            Destroy(child.gameObject);
        
        if (selectedPack.PotentialsCharacters != null && selectedPack.PotentialsCharacters.Count > 0)
        {
            potentialCharactersGroup.SetActive(true);
            selectClansGroup.SetActive(false);
            descriptionGroup.SetActive(false);

            foreach (var c in selectedPack.PotentialsCharacters)
                Instantiate(potentialCharacterPrefab, potentialCharactersLayout, false).GetComponent<PotentialCharacterPrefab>().SetCard(c);
        }
        else if (selectedPack.PotentialsClans != null && selectedPack.PotentialsClans.Count > 0)
        {
            // Selectors from a previous pack are destroyed and the list is recreated before new
            // selectors are added.
            ClearClanSelectors();

            potentialCharactersGroup.SetActive(false);
            selectClansGroup.SetActive(true);
            descriptionGroup.SetActive(false);

            foreach (var c in selectedPack.PotentialsClans)
            {
                GameObject go = Instantiate(clanSelectorPrefab, selectClansLayout, false);
                go.GetComponent<ClanSelectorPrefab>().SetClan(c, OnSelectClan);
                clanSelectors.Add(go.GetComponent<ClanSelectorPrefab>());
            }
            
            // Applies the current (empty, right after opening) selection to the new selectors and
            // writes the count text.
            RefreshSelectedClans();
        }
        else
        {
            potentialCharactersGroup.SetActive(false);
            selectClansGroup.SetActive(false);
            descriptionGroup.SetActive(true);
            
            descriptionText.text = selectedPack.Description;
        }
        
        // As in the promo popup, a rate label shows only when its rate is above zero, and the
        // whole group hides when there are no rates.
        if (selectedPack.DropRates != null && selectedPack.DropRates.HasDropRates())
        {
            dropRatesGroup.SetActive(true);
            
            commonDropRateText.gameObject.SetActive(selectedPack.DropRates.CommonDropRate > 0);
            commonDropRateText.text = selectedPack.DropRates.CommonDropRate.ToString() + "%";
            
            uncommonDropRateText.gameObject.SetActive(selectedPack.DropRates.UncommonDropRate > 0);
            uncommonDropRateText.text = selectedPack.DropRates.UncommonDropRate.ToString() + "%";
            
            rareDropRateText.gameObject.SetActive(selectedPack.DropRates.RareDropRate > 0);
            rareDropRateText.text = selectedPack.DropRates.RareDropRate.ToString() + "%";
            
            prismaticDropRateText.gameObject.SetActive(selectedPack.DropRates.PrismaticDropRate > 0);
            prismaticDropRateText.text = selectedPack.DropRates.PrismaticDropRate.ToString() + "%";
            
            savageDropRateText.gameObject.SetActive(selectedPack.DropRates.SavageDropRate > 0);
            savageDropRateText.text = selectedPack.DropRates.SavageDropRate.ToString() + "%";
            
            leaderDropRateText.gameObject.SetActive(selectedPack.DropRates.LeaderDropRate > 0);
            leaderDropRateText.text = selectedPack.DropRates.LeaderDropRate.ToString() + "%";

            oculusDropRateText.gameObject.SetActive(selectedPack.DropRates.OculusDropRate > 0);
            oculusDropRateText.text = selectedPack.DropRates.OculusDropRate.ToString() + "%";

            ldDropRateText.gameObject.SetActive(selectedPack.DropRates.LDDropRate > 0);
            ldDropRateText.text = selectedPack.DropRates.LDDropRate.ToString() + "%";

            collectorDropRateText.gameObject.SetActive(selectedPack.DropRates.CollectorDropRate > 0);
            collectorDropRateText.text = selectedPack.DropRates.CollectorDropRate.ToString() + "%";

            goldenSavageDropRateText.gameObject.SetActive(selectedPack.DropRates.GoldenSavageDropRate > 0);
            goldenSavageDropRateText.text = selectedPack.DropRates.GoldenSavageDropRate.ToString() + "%";

            coldDropRateText.gameObject.SetActive(selectedPack.DropRates.ColdDropRate > 0);
            coldDropRateText.text = selectedPack.DropRates.ColdDropRate.ToString() + "%";

            andromedaDropRateText.gameObject.SetActive(selectedPack.DropRates.AndromedaDropRate > 0);
            andromedaDropRateText.text = selectedPack.DropRates.AndromedaDropRate.ToString() + "%";

            glamDropRateText.gameObject.SetActive(selectedPack.DropRates.GlamDropRate > 0);
            glamDropRateText.text = selectedPack.DropRates.GlamDropRate.ToString() + "%";

            knightBlazeDropRateText.gameObject.SetActive(selectedPack.DropRates.KnightBlazeDropRate > 0);
            knightBlazeDropRateText.text = selectedPack.DropRates.KnightBlazeDropRate.ToString() + "%";

            voidDropRateText.gameObject.SetActive(selectedPack.DropRates.VoidDropRate > 0);
            voidDropRateText.text = selectedPack.DropRates.VoidDropRate.ToString() + "%";
        }
        else
            dropRatesGroup.SetActive(false);

        if (!string.IsNullOrEmpty(selectedPack.ImmortalContent))
        {
            immortalGroup.SetActive(true);
            immortalText.text = TextUtils.GenerateLinksWithTag(selectedPack.ImmortalContent);
        }
        else immortalGroup.SetActive(false);
        
        if (!string.IsNullOrEmpty(selectedPack.RampageContent))
        {
            rampageGroup.SetActive(true);
            rampageText.text = TextUtils.GenerateLinksWithTag(selectedPack.RampageContent);
        }
        else rampageGroup.SetActive(false);

        if (!string.IsNullOrEmpty(selectedPack.ExclusiveContent))
        {
            exclusiveGroup.SetActive(true);
            exclusiveText.text = TextUtils.GenerateLinksWithTag(selectedPack.ExclusiveContent);
        }
        else exclusiveGroup.SetActive(false);
    }

    /// <summary>
    /// Three states: while the excluded list is open only the back button shows; otherwise the
    /// excluded button shows when the pack has excluded characters; else both are hidden.
    /// </summary>
    public void RefreshExcludedCharactersButton()
    {
        if (excludedCharactersGroup.activeSelf)
        {
            backFromExcludedCharacterButton.SetActive(true);
            excludedCharacterButton.SetActive(false);
        }
        else if (selectedPack.ExcludedCharacters != null && selectedPack.ExcludedCharacters.Count > 0)
        {
            backFromExcludedCharacterButton.SetActive(false);
            excludedCharacterButton.SetActive(true);
        }
        else
        {
            backFromExcludedCharacterButton.SetActive(false);
            excludedCharacterButton.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the three left-panel views and rebuilds the excluded list from
    /// selectedPack.ExcludedCharacters, which must be non-null here. The button refresh then
    /// switches to the back button.
    /// </summary>
    public void OnShowExcludedCharacters()
    {
        potentialCharactersGroup.SetActive(false);
        selectClansGroup.SetActive(false);
        descriptionGroup.SetActive(false);
        excludedCharactersGroup.SetActive(true);

        foreach (Transform child in excludedCharactersLayout)
            Destroy(child.gameObject);
        
        foreach (var c in selectedPack.ExcludedCharacters)
            Instantiate(potentialCharacterPrefab, excludedCharactersLayout, false).GetComponent<PotentialCharacterPrefab>().SetCard(c);

        RefreshExcludedCharactersButton();
    }

    /// <summary>
    /// The group is hidden before the refresh, so RefreshExcludedCharactersButton takes its
    /// non-excluded branch. ShowLeftPanelBuyPopup rebuilds the normal view from selectedPack.
    /// </summary>
    public void OnBackFromExcludedCharacters()
    {
        excludedCharactersGroup.SetActive(false);
        ShowLeftPanelBuyPopup();
        RefreshExcludedCharactersButton();
    }

    /// <summary>
    /// Card count and guaranteed rares scale with packsCount, but the years limit does not. With
    /// NbCards 8, MinRares 1, Cost 100 and 3 packs, the popup shows "24x", 3 rares and price 300.
    /// </summary>
    private void RefreshPacksValues()
    {
        charactersCountText.text = (selectedPack.NbCards * packsCount) + "<size=48>x</size>";
        
        if (selectedPack.MinRares > 0)
        {
            rareCountText.gameObject.SetActive(true);
            rareCountText.text = T._("{0} rare cards guaranteed", "<color=#FFAE02>" + (selectedPack.MinRares * packsCount) + "</color>");
        }
        else
            rareCountText.gameObject.SetActive(false);

        if (selectedPack.NbLastYears > 0)
        {
            yearsCountText.gameObject.SetActive(true);
            yearsCountText.text = T._("Characters from the last {0} years", "<color=#FFAE02>" + selectedPack.NbLastYears + "</color>");
        }
        else
            yearsCountText.gameObject.SetActive(false);

        packsCountText.text = packsCount.ToString();
        priceText.text = (selectedPack.Cost * packsCount).ToString();
    }

    /// <summary>
    /// Decrements first, then hides the image at the new count: going from 3 to 2 hides
    /// packImgs[2], the third image.
    /// </summary>
    public void OnLessPacks()
    {
        if (packsCount > 1)
        {
            packsCount--;
            HidePackImg(packsCount, 0.0f);
            RefreshPacksValues();
        }
    }

    /// <summary>
    /// Cap of 8 matches the eight pack image slots. Going from 2 to 3 shows packImgs[2].
    /// </summary>
    public void OnMorePacks()
    {
        if (packsCount < 8)
        {
            packsCount++;
            ShowPackImg(packsCount - 1);
            SoundMng.Instance.PlaySFX("shop_plus_pack");
            RefreshPacksValues();
        }
    }

    /// <summary>
    /// A clan-choosing pack needs exactly NbClans picks, because OnSelectClan never allows more.
    /// The popup closes and the loader shows before the server call, and both callbacks hide the
    /// loader again. On success the sound depends on the count, and money, lottery and both gauges
    /// are refreshed. A starter pack triggers a full LoadPacks.
    /// </summary>
    public void OnBuyPacks()
    {
        if (selectedPack.NbClans > 0 && selectedClans.Count < selectedPack.NbClans)
        {
            GenericPopupView.Instance.Show(T._("Wait!"), T._("You didn't select enough clans"));
            return;
        }
        
        HideBuyPopup();
        
        buyLoaderGroup.SetActive(true);

        ShopMng.Instance.BuyPack(selectedPack, packsCount, selectedClans,
            (gauge, sGauge, immortalLottery) =>
        {
            if (packsCount > 1)
                SoundMng.Instance.PlaySFX("shop_buy_multiple_packs");
            else
                SoundMng.Instance.PlaySFX("shop_buy_pack");
            
            buyLoaderGroup.SetActive(false);
            RefreshMoney();

            immortalLotteryBtn.SetActive(immortalLottery != null);
            if (immortalLottery != null)
            {
                immortalLotteryPrefab.gameObject.SetActive(true);
                immortalLotteryPrefab.transform.parent = gauge != null ? packsWithPromoLayout : packsLayout;
                immortalLotteryPrefab.SetImmortalLottery(immortalLottery);
            }
            else immortalLotteryPrefab.gameObject.SetActive(false);
            
            promoGauge = gauge;
            if (promoGauge != null)
                RefreshPromoGauge();
            
            skinGauge = sGauge;
            RefreshSkinGauge();
            
            if (selectedPack.IsStarter)
                LoadPacks();
        },
        () =>
        {
            buyLoaderGroup.SetActive(false);
        });
    }
    #endregion

    /// <summary>
    /// Clicking a selected clan removes it. Clicking an unselected one adds it only while below
    /// NbClans, so at the cap extra clicks do nothing. Removal uses List.Contains and Remove
    /// (Clan's Equals), while highlighting uses ID comparison in IsClanSelected.
    /// </summary>
    public void OnSelectClan(Clan c)
    {
        if (selectedClans.Contains(c))
            selectedClans.Remove(c);
        else if (selectedClans.Count < selectedPack.NbClans)
            selectedClans.Add(c);

        RefreshSelectedClans();
    }

    /// <summary>
    /// Updates every selector's highlight, then writes a translated "{0}/{1} selected clans" line,
    /// for example 2/3.
    /// </summary>
    private void RefreshSelectedClans()
    {
        foreach (var c in clanSelectors)
            c.SetSelected(IsClanSelected(c.Clan));
        
        selectedClansCountText.GetComponent<Translatable>().T_Start("{0}/{1} selected clans", new List<object> { selectedClans.Count, selectedPack.NbClans }).Translate();
    }
    
    /// <summary>
    /// Matches by ID rather than by reference, so a clan object from another list still counts as
    /// selected.
    /// </summary>
    private bool IsClanSelected(Clan cS)
    {
        foreach (var c in selectedClans)
            if (cS.ID == c.ID)
                return true;
        
        return false;
    }

    /// <summary>
    /// Must run before selectors are added, because it replaces the list that ShowLeftPanelBuyPopup
    /// appends to.
    /// </summary>
    private void ClearClanSelectors()
    {
        clanSelectors = new List<ClanSelectorPrefab>();

        foreach (Transform child in selectClansLayout)
            Destroy(child.gameObject);
    }
    
    #region Mobile Shop
    /// <summary>
    /// Opens the web rules page with the login parameters and a fixed question parameter appended.
    /// </summary>
    public void OnMoreInfos()
    {
        LinkURL.OpenURL("https://www.game-portal.example/game/rules/" + LinkURL.GetWebLoginParams() + "&question=181");
    }

    #endregion

    /// <summary>
    /// Converts the first bundle's left edge into a horizontal normalized position: (anchoredX -
    /// width/2) / contentWidth × (1 + viewportWidth/contentWidth). With x 1200, width 400, content
    /// 4000 and parent 1000: 1000/4000 × 1.25 = 0.3125. Results are clamped to [0.01, 0.99], and a
    /// missing bundle defers to the packs lookup.
    /// </summary>
    private float GetFirstBundleScrollPosition()
    {
        if (firstShopBundle != null)
        {
            float pos = (firstShopBundle.GetComponent<RectTransform>().anchoredPosition.x - (firstShopBundle.GetComponent<RectTransform>().rect.width / 2)) /
                         firstShopBundle.transform.parent.GetComponent<RectTransform>().rect.width * (1 + (firstShopBundle.transform.parent.parent.GetComponent<RectTransform>().rect.width / firstShopBundle.transform.parent.GetComponent<RectTransform>().rect.width));

            if (pos > 0.99f)
                return 0.99f;
            else if (pos < 0.01f)
                return 0.01f;
            else
                return pos;
        }
        else
            return GetFirstPackScrollPosition();
    }

    /// <summary>
    /// Same formula and clamp as for bundles, applied to the first cards pack. With no pack it
    /// defers to the legendary-offer lookup.
    /// </summary>
    private float GetFirstPackScrollPosition()
    {
        if (firstCardPack != null)
        {
            float pos = (firstCardPack.GetComponent<RectTransform>().anchoredPosition.x - (firstCardPack.GetComponent<RectTransform>().rect.width / 2)) /
                         firstCardPack.transform.parent.GetComponent<RectTransform>().rect.width * (1 + (firstCardPack.transform.parent.parent.GetComponent<RectTransform>().rect.width / firstCardPack.transform.parent.GetComponent<RectTransform>().rect.width));

            if (pos > 0.99f)
                return 0.99f;
            else if (pos < 0.01f)
                return 0.01f;
            else
                return pos;
        }
        else
            return GetFirstLegendaryOfferScrollPosition();
    }

    /// <summary>
    /// Same calculation for the first legendary offer. With none it falls through to credits
    /// offers, then market offers.
    /// </summary>
    private float GetFirstLegendaryOfferScrollPosition()
    {
        if (firstLegendaryOffer != null)
        {
            float pos = (firstLegendaryOffer.GetComponent<RectTransform>().anchoredPosition.x - (firstLegendaryOffer.GetComponent<RectTransform>().rect.width / 2)) /
                         firstLegendaryOffer.transform.parent.GetComponent<RectTransform>().rect.width * (1 + (firstLegendaryOffer.transform.parent.parent.GetComponent<RectTransform>().rect.width / firstLegendaryOffer.transform.parent.GetComponent<RectTransform>().rect.width));

            if (pos > 0.99f)
                return 0.99f;
            else if (pos < 0.01f)
                return 0.01f;
            else
                return pos;
        }
        else
            return GetFirstCreditOfferScrollPosition();
        
    }

    /// <summary>
    /// Same calculation for the first credits offer. Without one it defers to the market-offer
    /// lookup, the last link in the chain.
    /// </summary>
    private float GetFirstCreditOfferScrollPosition()
    {
        if (firstCreditOffer != null)
        {
            float pos = (firstCreditOffer.GetComponent<RectTransform>().anchoredPosition.x - (firstCreditOffer.GetComponent<RectTransform>().rect.width / 2)) /
                         firstCreditOffer.transform.parent.GetComponent<RectTransform>().rect.width * (1 + (firstCreditOffer.transform.parent.parent.GetComponent<RectTransform>().rect.width / firstCreditOffer.transform.parent.GetComponent<RectTransform>().rect.width));

            if (pos > 0.99f)
                return 0.99f;
            else if (pos < 0.01f)
                return 0.01f;
            else
                return pos;
        }
        else
            return GetFirstCardOfferScrollPosition();
        
    }
    
    /// <summary>
    /// End of the fallback chain. With no market offer it returns 1.0, the right end, so earlier
    /// categories stretch to the end of the row.
    /// </summary>
    private float GetFirstCardOfferScrollPosition()
    {
        if (firstMarketOffer != null)
        {
            float pos = (firstMarketOffer.GetComponent<RectTransform>().anchoredPosition.x - (firstMarketOffer.GetComponent<RectTransform>().rect.width / 2)) /
                         firstMarketOffer.transform.parent.GetComponent<RectTransform>().rect.width * (1 + (firstMarketOffer.transform.parent.parent.GetComponent<RectTransform>().rect.width / firstMarketOffer.transform.parent.GetComponent<RectTransform>().rect.width));

            if (pos > 0.99f)
                return 0.99f;
            else if (pos < 0.01f)
                return 0.01f;
            else
                return pos;
        }
        else
            return 1.0f;
    }
    
    /// <summary>
    /// Each arrow lights when the position is more than 0.02 left of the next category's start and
    /// no earlier arrow is lit. With packs starting at 0.1, legendary offers at 0.5 and the view at
    /// 0.3, the packs arrow lights. When offers exist and no other arrow is lit, the cards arrow
    /// lights.
    /// </summary>
    public void OnScroll()
    {
        immortalLotteryArrow.SetActive(immortalLotteryPrefab.isActiveAndEnabled && CurrentScrollRect.horizontalNormalizedPosition < GetFirstBundleScrollPosition() - 0.02f);
        bundlesArrow.SetActive(bundlesBtn.activeSelf && !immortalLotteryArrow.activeSelf && CurrentScrollRect.horizontalNormalizedPosition < GetFirstPackScrollPosition() - 0.02f);
        packsArrow.SetActive(!immortalLotteryArrow.activeSelf && !bundlesArrow.activeSelf && CurrentScrollRect.horizontalNormalizedPosition < GetFirstLegendaryOfferScrollPosition() - 0.02f);
        legendaryArrow.SetActive(!immortalLotteryArrow.activeSelf && !bundlesArrow.activeSelf && !packsArrow.activeSelf && CurrentScrollRect.horizontalNormalizedPosition < GetFirstCreditOfferScrollPosition() - 0.02f);
        creditsArrow.SetActive(!immortalLotteryArrow.activeSelf && !bundlesArrow.activeSelf && !packsArrow.activeSelf && !legendaryArrow.activeSelf && CurrentScrollRect.horizontalNormalizedPosition < GetFirstCardOfferScrollPosition() - 0.02f);
        cardsArrow.SetActive(numberOfCardsOffers > 0 && !immortalLotteryArrow.activeSelf && !bundlesArrow.activeSelf && !packsArrow.activeSelf && !legendaryArrow.activeSelf && !creditsArrow.activeSelf);
    }

    public void OnValleno()
    {
        VallenoToolTipView.Instance.Show();
    }
    
    public void OnCredits()
    {
        CreditsToolTipView.Instance.Show();
    }
    
    public void OnXPCurrency()
    {
        XPToolTipView.Instance.Show();
    }
    
    /// <summary>
    /// With rewards waiting, the chest is claimed from the server and the returned gauge replaces
    /// skinGauge. Otherwise a popup lists the chest content one entry per line, or shows empty text
    /// when there is none.
    /// </summary>
    public void OnSkinGauge()
    {
        if (skinGauge == null)
            return;

        if (skinGauge.NBRewards > 0)
            ShopMng.Instance.OpenChromafluxReward((rewards, sGauge) =>
            {
                RewardsView.Instance.ShowRewards(rewards);
                skinGauge = sGauge;
                RefreshSkinGauge();
            });
        else
        {
            string chest = "";
            if (skinGauge.ChestContent != null)
                foreach (string s in skinGauge.ChestContent)
                    chest += s + "\n";
            GenericPopupView.Instance.Show(T._("Chromaflux : Spend your credits and unlock"), chest);           
        }
    }

    /// <summary>
    /// Null hides the zone and stops there. Otherwise the text reads credits over the maximum with
    /// a smaller "/max" (for example 250/1000), and the icon switches to its ON sprite while
    /// rewards are waiting.
    /// </summary>
    public void RefreshSkinGauge()
    {
        if (skinGauge == null)
        {
            chromafluxZone.SetActive(false);
            return;
        }
            
        chromafluxZone.SetActive(true);
        
        chromafluxProgressText.text = skinGauge.NBCredits + "<size=36>/" + skinGauge.MaxCredits + "</size>";
        chromafluxIcon.sprite = skinGauge.NBRewards > 0 ? chromafluxON : chromafluxOFF;
    }

    public void OnNewBloods()
    {
        NewBloodsView.Instance.Show();
    }
}
