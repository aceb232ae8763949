/*
 * Builds a scrollable, left-to-right tree of rift stages and runs the open and close animations
 * around it. ShowMap activates the object, starts the header and mask animation, shows the legend
 * entries for unlocked rarities, and then rebuilds the map. GeneratePaths walks FirstMapPath
 * recursively, places each stage to the right of its parent with GetPosYToAdd, joins the two with
 * a road, and pads each branch end with fake stages. ChoseStage sends the pick to RiftMng, closes
 * the mask, advances the scene and then hides the object, which runs OnDisable cleanup.
 * hasClickedOnStage and scrollTweenID are shared by Update, the click handlers and the scroll
 * tween to decide when the recenter button may appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static RiftPathPrefab;
using static T;

public class RiftMapUI : MonoBehaviour
{
    [SerializeField] private ScrollRect riftScroll;
    [SerializeField] private Transform riftMapLayout;
    [SerializeField] private GameObject riftPathPrefab;
    [SerializeField] private GameObject riftPathRoadPrefab;
    [SerializeField] private GameObject riftFakePathPrefab;
    [SerializeField] private GameObject riftFakePathRoadPrefab;
    [SerializeField] private GameObject goToCenterButton;
    [SerializeField] private SoftMasking.SoftMask mapMask;
    [SerializeField] private RectTransform maskTransform;
    [SerializeField] private RectTransform topZoneGroup;
    [SerializeField] private TextMeshProUGUI visibilityText;
    [SerializeField] private Image vignetteEffectImg;
    [SerializeField] private GameObject starParticles;
    [SerializeField] private Button exitBtn;

    [Header("Legend zone")]
    [SerializeField] private Button legendBtn;
    [SerializeField] private Transform legendTransform;
    [SerializeField] private GameObject commonPathLegend;
    [SerializeField] private GameObject uncommonPathLegend;
    [SerializeField] private GameObject rarePathLegend;
    [SerializeField] private GameObject legendaryPathLegend;
    [SerializeField] private GameObject collectorPathLegend;
    [SerializeField] private GameObject prismaticPathLegend;

    [Header("XP Zone")]
    [SerializeField] private TextMeshProUGUI levelUpText;
    [SerializeField] private Image levelBarImg;
    [SerializeField] private GameObject skillzNotif;
    [SerializeField] private TextMeshProUGUI skillzNotifCount;
    [SerializeField] private Button skillsBtn;

    [Header("Objectives zone")]
    [SerializeField] private Button objectivesBtn;
    [SerializeField] private GameObject objectivesNotif;
    [SerializeField] private TextMeshProUGUI objectivesNotifCount;

    [Header("Nodes making")]
    [SerializeField] private Sprite nodeMapSprite;
    [SerializeField] private Material horizontalFlipMat;

    [Header("FX")]
    [SerializeField] private GameObject lightningFX;


    /// <summary>
    /// Horizontal gap between a parent stage and its children, in the layout's local units.
    /// </summary>
    private const float distance = 500f;

    /// <summary>
    /// Base vertical spread used by GetPosYToAdd before it is divided by the distance factor.
    /// </summary>
    private const float height = 600f;

    /// <summary>
    /// Added to the stage difference in GetPosYToAdd and then divided back out, so the first stages
    /// after the current one are spread close to the full offsets and later ones are spread less.
    /// </summary>
    private const float flattenMagnitude = 5f;

    /// <summary>
    /// Filled 0.1s after generation with every road under the layout; the lightning loop picks from
    /// it, and OnDisable empties it.
    /// </summary>
    private List<RiftPathRoadPrefab> pathsLinksList = new List<RiftPathRoadPrefab>();

    /// <summary>
    /// Set by the first accepted stage click and cleared 2s later; it blocks repeated picks and
    /// keeps Update from showing the recenter button during the exit.
    /// </summary>
    bool hasClickedOnStage;

    /// <summary>
    /// The single floating "+XP" text that is alive at a time; it is destroyed before a new one
    /// spawns and when the map closes.
    /// </summary>
    GameObject currentXpText;

    /// <summary>
    /// LeanTween unique id of the running recenter tween, or -1 when none runs.
    /// </summary>
    int scrollTweenID = -1;


    #region Setup
    /// <summary>
    /// Shows the recenter button once the view drifts from its default (0, 0.5), whose coordinates
    /// sum to 0.5. Example: horizontal 0.1 plus vertical 0.5 gives 0.6, which is above 0.51, so the
    /// button appears. The check is skipped while a recenter tween runs or a stage has been picked.
    /// </summary>
    protected void Update ()
    {
        if (!goToCenterButton.activeInHierarchy && scrollTweenID == -1 && !hasClickedOnStage)
        {
            if (riftScroll.verticalNormalizedPosition + riftScroll.horizontalNormalizedPosition > 0.51f
                || riftScroll.verticalNormalizedPosition + riftScroll.horizontalNormalizedPosition < 0.49f)
            {
                goToCenterButton.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Cancelling the tweens on lightningFX also cancels the delayed calls bound to it, which stops
    /// the ShowLightningAtPath loop.
    /// </summary>
    protected void OnDisable()
    {
        pathsLinksList.Clear();
        LeanTween.cancel(lightningFX);

        if(currentXpText != null)
        {
            LeanTween.cancel(currentXpText);
            Destroy(currentXpText);
            currentXpText = null;
        }
    }

    /// <summary>
    /// Sets the object active before the tweens start. The flag reset lets a new stage be picked
    /// even if a previous exit was cut short.
    /// </summary>
    public void ShowMap()
    {
        gameObject.SetActive(true);

        hasClickedOnStage = false;

        AnimateOpenMask();
        RefreshLegend();
        GenerateMap();
    }

    /// <summary>
    /// Accepts only the first click, and only when the tutorial allows the station action. The rest
    /// happens in PickStage's callback.
    /// </summary>
    public void ChoseStage(RiftPath path)
    {
		if (!RiftScene.Instance.RiftTutorialUI.CanDoAction (RiftConfig.TUTORIAL_ACTION.STATION)) // Only do when station shown
		    return;

		if (hasClickedOnStage)
			return;

        hasClickedOnStage = true;

        // Timing after the pick: the mask closes at once, ProcessStep runs at 0.5s, and the object
        // hides at 2s. AnimateCloseMask's reveal ends at 0.75 + 1 = 1.75s, so it finishes before
        // SetActive(false).
        RiftMng.Instance.PickStage(path.Position, () =>
        {
            AnimateCloseMask();

            LeanTween.delayedCall(0.5f, () =>
            {
                RiftScene.Instance.ProcessStep();
            });

            LeanTween.delayedCall(2f, () =>
            {
                hasClickedOnStage = false;
				RiftScene.Instance.RiftTutorialUI.OnAction(RiftConfig.TUTORIAL_ACTION.STATION); 
                // Deactivating triggers OnDisable, which stops the lightning loop and removes the
                // XP text.
                this.gameObject.SetActive(false);
            });
        }
        );
    }
    #endregion Setup

    #region Legend
    /// <summary>
    /// Shows one legend row for each rarity the player has unlocked. Prismatic paths use their own
    /// unlock flag instead of the rarity list.
    /// </summary>
    private void RefreshLegend()
    {
        List<RiftConfig.PATH_RARITIES> unlockedPaths = RiftMng.Instance.RiftPlayer.UnlockedPathRarities();

        commonPathLegend.SetActive(unlockedPaths.Contains(RiftConfig.PATH_RARITIES.COMMON));
        uncommonPathLegend.SetActive(unlockedPaths.Contains(RiftConfig.PATH_RARITIES.UNCOMMON));
        rarePathLegend.SetActive(unlockedPaths.Contains(RiftConfig.PATH_RARITIES.RARE));
        legendaryPathLegend.SetActive(unlockedPaths.Contains(RiftConfig.PATH_RARITIES.LEGENDARY));
        collectorPathLegend.SetActive(unlockedPaths.Contains(RiftConfig.PATH_RARITIES.COLLECTOR));
        prismaticPathLegend.SetActive(RiftMng.Instance.RiftPlayer.UnlockedPrismaticPaths());
    }
    #endregion Legend

    #region Map Generation
    /// <summary>
    /// The root stage gets index 0 of 1 sibling, so it takes the MIDDLE position and recursion
    /// builds the rest of the tree.
    /// </summary>
    private void GenerateMap()
    {
        ClearMap();

        GeneratePaths(RiftMng.Instance.CurrentRift.FirstMapPath, null, 0, 1);

        // Put fake stages below all others
        foreach (var route in riftMapLayout.GetComponentsInChildren<RiftPathPrefab>().OrderByDescending(p => p.transform.localPosition.y))
        {
            // Walking stages from highest y to lowest and moving each to the end leaves them after
            // all roads, with lower stages drawn over higher ones. The two loops below then push
            // fake stages to the front, and then fake roads in front of those. The final draw
            // order is fake roads, fake stages, real roads, real stages.
            route.transform.SetAsLastSibling();
        }

        foreach (var route in riftMapLayout.GetComponentsInChildren<RiftPathPrefab>())
        {
            if (route.IsFake)
            {
                route.transform.SetAsFirstSibling();
            }
        }

        foreach (var link in riftMapLayout.GetComponentsInChildren<RiftPathRoadPrefab>())
        {
            if (link.IsFake)
            {
                link.transform.SetAsFirstSibling();
            }
        }

        // Unity removes objects passed to Destroy in ClearMap only at the end of the frame. After
        // 0.1s the search returns only the new roads. There is always at least one road, because
        // the root gets either real children or a fake continuation.
        LeanTween.delayedCall(0.1f, () =>
        {
            pathsLinksList = riftMapLayout.GetComponentsInChildren<RiftPathRoadPrefab>().ToList();
            ShowLightningAtPath();
        });
    }

    /// <summary>
    /// Children named "VFX_Lightningpoint" survive the clear. Every other child of the layout is
    /// destroyed.
    /// </summary>
    private void ClearMap()
    {
        goToCenterButton.SetActive(false);

        // Reset ScrollRect pos to default
        riftScroll.normalizedPosition = new Vector2(0.0f, 0.5f);

        foreach (Transform child in riftMapLayout)
        {
            if (child.gameObject.name.Equals("VFX_Lightningpoint"))
                continue;

            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Recursively instantiates one stage and its subtree. pathIndex and siblingPathsCount choose
    /// the vertical slot. A null path makes a fake stage, which needs a non-null parent because the
    /// fake branch reads parent.Path and parent.FakeStageNumber.
    /// </summary>
    private void GeneratePaths(RiftPath path, RiftPathPrefab parent, int pathIndex, int siblingPathsCount)
    {
        GameObject pathPrefabGO = Instantiate((path == null) ? riftFakePathPrefab : riftPathPrefab, riftMapLayout, false);
        RiftPathPrefab pathPrefab = pathPrefabGO.GetComponent<RiftPathPrefab>();

        // The second argument is true only for the root stage.
        pathPrefab.SetPath(path, parent == null);

        // Slot by (index, count): (0,1) MIDDLE, (0,2) TOP_MIDDLE, (1,2) BOTTOM_MIDDLE, (0,3) TOP,
        // (1,3) MIDDLE, and index 2 BOTTOM. Any other pair keeps the prefab's existing Position.
        switch (pathIndex)
        {
            case 0:
                switch (siblingPathsCount)
                {
                    case 1:
                        pathPrefab.Position = PATH_POSITION.MIDDLE;
                        break;
                    case 2:
                        pathPrefab.Position = PATH_POSITION.TOP_MIDDLE;
                        break;
                    case 3:
                        pathPrefab.Position = PATH_POSITION.TOP;
                        break;
                }
                break;

            case 1:
                switch (siblingPathsCount)
                {
                    case 2:
                        pathPrefab.Position = PATH_POSITION.BOTTOM_MIDDLE;
                        break;
                    case 3:
                        pathPrefab.Position = PATH_POSITION.MIDDLE;
                        break;
                }
                break;

            case 2:
                pathPrefab.Position = PATH_POSITION.BOTTOM;
                break;
        }

        // A fake stage that follows a real one is number 1, and each further fake is its parent's
        // number + 1.
        if (path == null)
        {
            if (parent.Path == null)
            {
                pathPrefab.FakeStageNumber = parent.FakeStageNumber + 1;
            }
            else
            {
                pathPrefab.FakeStageNumber = 1;
            }
        }

        // Only real stages numbered one above the first map path's stage get the click handler, so
        // only the next step can be picked.
        if (path != null && path.Stage.StageNumber == RiftMng.Instance.CurrentRift.FirstMapPath.Stage.StageNumber + 1)
        {
            pathPrefab.OnStageClicked = ChoseStage;
        }

        // ParentPath must be set before PlaceStagePrefab, which reads the parent's position and
        // slot.
        pathPrefab.ParentPath = parent;

        if (parent != null)
        {
            PlaceStagePrefab(pathPrefab);

            // The road is built after placement because it reads both final local positions.
            LinkTwoPaths(pathPrefab.ParentPath.transform.localPosition, pathPrefab.transform.localPosition, pathPrefab.ParentPath.Path, pathPrefab.Path, path == null);
        }
        else
        {
            // The root has no parent to offset from, so it sits at a fixed x of 300 on the y = 0
            // line.
            pathPrefabGO.transform.localPosition = new Vector3(300, 0, 0);
        }

        if (path != null)
        {
            for (int i = 0; i < path.Paths.Count; i++)
            {
                GeneratePaths(path.Paths[i], pathPrefab, i, path.Paths.Count);
            }

            // True only when the path has no children. A dead end gets a fake continuation
            // instead.
            if (1 - path.Paths.Count > 0)
            {
                GeneratePaths(null, pathPrefab, 0, 1);
            }
        }
        else if (pathPrefab.FakeStageNumber < 5)
        {
            // Fakes chain while their number is below 5, so each dead end is followed by fakes 1
            // to 5. Fake 5 stops the chain.
            GeneratePaths(null, pathPrefab, 0, 1);
        }
    }

    /// <summary>
    /// x is the parent's x + 500. The y offset comes from GetPosYToAdd, using the parent's slot and
    /// this stage's number (or its fake number for fake stages).
    /// </summary>
    private void PlaceStagePrefab(RiftPathPrefab pathPrefab)
    {
        Vector3 pathDistance = new Vector3(distance, 0f, 0f);
        pathDistance += pathPrefab.ParentPath.transform.localPosition;

        Vector3 fixHeight = GetPosYToAdd(pathPrefab.ParentPath, pathPrefab.Path == null ? pathPrefab.FakeStageNumber : pathPrefab.Path.Stage.StageNumber);

        // The child's own slot picks the component to use: TOP takes x, TOP_MIDDLE takes x/2,
        // MIDDLE takes y (always 0), BOTTOM_MIDDLE takes z/2 and BOTTOM takes z. Example: with a
        // MIDDLE parent at the next stage, the factor is 1.2, x is 500 and z is -500, so two
        // siblings land at +250 and -250.
        switch (pathPrefab.Position)
        {
            case RiftPathPrefab.PATH_POSITION.TOP:
                pathDistance += new Vector3(0f, fixHeight.x, 0f);
                break;

            case RiftPathPrefab.PATH_POSITION.TOP_MIDDLE:
                pathDistance += new Vector3(0f, fixHeight.x / 2, 0f);
                break;

            case RiftPathPrefab.PATH_POSITION.MIDDLE:
                pathDistance += new Vector3(0f, fixHeight.y, 0f);
                break;

            case RiftPathPrefab.PATH_POSITION.BOTTOM_MIDDLE:
                pathDistance += new Vector3(0f, fixHeight.z / 2, 0f);
                break;

            case RiftPathPrefab.PATH_POSITION.BOTTOM:
                pathDistance += new Vector3(0f, fixHeight.z, 0f);
                break;
        }

        pathPrefab.transform.localPosition = pathDistance;
    }

    /// <summary>
    /// Spawns one road centred between two stages and stretched to their distance. Rarities are set
    /// only on real roads. The end points are stored for the lightning effect.
    /// </summary>
    private void LinkTwoPaths(Vector3 originPos, Vector3 destinationPos, RiftPath leftPath, RiftPath rightPath, bool fake)
    {
        Vector3 middlePos = (originPos + destinationPos) / 2;
        Vector3 diff = destinationPos - originPos;

        GameObject path = Instantiate(fake ? riftFakePathRoadPrefab : riftPathRoadPrefab, riftMapLayout, false);
        path.GetComponent<RiftPathRoadPrefab>().IsFake = fake;

        if (!fake)
        {
            path.GetComponent<RiftPathRoadPrefab>().SetRarities(leftPath, rightPath);
        }

        // Nodes Path generative code
        if (originPos.y != destinationPos.y)
        {
            // Sloped roads are 32 wide with the node sprite on the road and both blends. Level
            // roads are 8 wide and keep their prefab sprite.
            path.GetComponent<RectTransform>().sizeDelta = new Vector2(32, Vector3.Distance(originPos, destinationPos));
            path.transform.GetChild(0).GetComponent<Image>().sprite = nodeMapSprite;
            path.GetComponent<RiftPathRoadPrefab>().LeftWSPathBlend.GetComponent<Image>().sprite = nodeMapSprite;
            path.GetComponent<RiftPathRoadPrefab>().RightWSPathBlend.GetComponent<Image>().sprite = nodeMapSprite;

            // In UI space a larger y is higher, so a road that climbs toward its destination gets
            // the flip material and swapped blends.
            if (originPos.y < destinationPos.y)
            {
                path.transform.GetChild(0).GetComponent<Image>().material = horizontalFlipMat;
                path.GetComponent<RiftPathRoadPrefab>().SwapBlends();
            }
        } else
        {
            path.GetComponent<RectTransform>().sizeDelta = new Vector2(8, Vector3.Distance(originPos, destinationPos));
        }

        // The road's length runs along its local height, hence the extra 90°. Example: from
        // (300,0) to (800,500), atan2 gives 45°, so the rotation is 135°, the length is about 707
        // and the road sits at (550,250).
        path.transform.localRotation = Quaternion.Euler(0, 0, 90 + (Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg));
        path.transform.localPosition = middlePos;

        path.GetComponent<RiftPathRoadPrefab>().OriginPos = originPos;
        path.GetComponent<RiftPathRoadPrefab>().DestinationPos = destinationPos;
    }
    #endregion

    #region Actions
    /// <summary>
    /// A touch stops an automatic recenter so the drag takes over. Resetting the id lets Update
    /// show the button again.
    /// </summary>
    public void OnPointerDown()
    {
        if (scrollTweenID >= 0)
        {
            LeanTween.cancel(scrollTweenID);
            scrollTweenID = -1;
        }
    }

    /// <summary>
    /// Tweens the view back to the default (0, 0.5) in 0.5s. While the id is set, Update does not
    /// show the button again.
    /// </summary>
    public void OnGoToCenter()
    {
        goToCenterButton.SetActive(false);

        scrollTweenID = LeanTween.value(gameObject, ((Vector2 value) =>
        {
            riftScroll.normalizedPosition = value;
        }), riftScroll.normalizedPosition, new Vector2(0f, 0.5f), 0.5f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() => { scrollTweenID = -1; }).uniqueId;
    }

    /// <summary>
    /// Sets the matchmaking rule id to -99 and then opens the home scene.
    /// </summary>
    public void OnSkillz()
    {
        MatchmakingMng.Instance.LastBattleRuleID = -99;
        ScenesMng.Instance.ShowHome();
    }

    #endregion Actions

    #region Geometry Functions
    /// <summary>
    /// Returns candidate y offsets for the children of rPP: x for upward slots, z for downward
    /// slots, and y is always 0. A null parent gives zero.
    /// </summary>
    public Vector3 GetPosYToAdd(RiftPathPrefab rPP, int pathStage)
    {
        Vector3 yPos = Vector3.zero;

        if (rPP == null)
        {
            return yPos;
        }

       // With current stage C, s = pathStage - C + 5, and every base offset is divided by s/5.
       // Example: pathStage C+1 gives s = 6 and a divisor of 1.2, while C+5 gives a divisor of 2,
       // which halves the spread. The result grows without limit as s nears 0.
       float stageDistanceFromCurrentStage = pathStage - RiftMng.Instance.CurrentRift.Stage.StageNumber + flattenMagnitude;

        // Base (x, z) pairs by parent slot: TOP (600, 300), TOP_MIDDLE (300, 150), MIDDLE (600,
        // -600), BOTTOM_MIDDLE (-150, -300), BOTTOM (-300, -600).
        switch (rPP.Position)
        {
            // x=up | z=diagonal
            case RiftPathPrefab.PATH_POSITION.TOP:
                yPos.x += height / (stageDistanceFromCurrentStage / flattenMagnitude);
                yPos.y += 0f;
                yPos.z += 300 / (stageDistanceFromCurrentStage / flattenMagnitude);
                break;

            case RiftPathPrefab.PATH_POSITION.TOP_MIDDLE:
                yPos.x += 300 / (stageDistanceFromCurrentStage / flattenMagnitude);
                yPos.y += 0f;
                yPos.z += 150 / (stageDistanceFromCurrentStage / flattenMagnitude);
                break;

            // x=up | z=diagonal
            case RiftPathPrefab.PATH_POSITION.MIDDLE:
                yPos.x += height / (stageDistanceFromCurrentStage / flattenMagnitude);
                yPos.y += 0f;
                yPos.z += -600 / (stageDistanceFromCurrentStage / flattenMagnitude);
                break;

            case RiftPathPrefab.PATH_POSITION.BOTTOM_MIDDLE:
                yPos.x += -1 * (300 / 2) / (stageDistanceFromCurrentStage / flattenMagnitude);
                yPos.y += 0f;
                yPos.z += -1 * 300 / (stageDistanceFromCurrentStage / flattenMagnitude);
                break;

            // x=up | z=diagonal
            case RiftPathPrefab.PATH_POSITION.BOTTOM:
                yPos.x += -1 * (300 / 1) / (stageDistanceFromCurrentStage / flattenMagnitude);
                yPos.y += 0f;
                yPos.z += -1 * 600 / (stageDistanceFromCurrentStage / flattenMagnitude);
                break;
        }
        return yPos;
    }
    #endregion

    #region Header
    public void OnSkillGaugeTooltip()
    {
        GenericToolTipView.Instance.Show(_("Skill experience gauge"), _("Fill this gauge to unlock new skill points"));
    }

    /// <summary>
    /// The badges first show the counts from before this step's player data is applied. The buttons
    /// stay hidden and the header waits off-screen at x = -1200 until the delayed call below.
    /// </summary>
    private void AnimateOpenMask()
    {
        SoundMng.Instance.PlaySFX("rift_metro_jingle");

        visibilityText.GetComponent<Translatable>().X_Start("").Translate();

        // Notifications
        skillzNotif.SetActive(RiftMng.Instance.RiftPlayer.AvailableSkillPoints > 0);
        skillzNotifCount.text = RiftMng.Instance.RiftPlayer.AvailableSkillPoints.ToString();

        objectivesNotif.SetActive(RiftObjectivesView.Instance.NotificationObjectivesIDs.Count > 0);
        objectivesNotifCount.text = RiftObjectivesView.Instance.NotificationObjectivesIDs.Count.ToString();

        goToCenterButton.SetActive(false);
        skillsBtn.gameObject.SetActive(false);
        legendBtn.gameObject.SetActive(false);
        objectivesBtn.gameObject.SetActive(false);
        exitBtn.gameObject.SetActive(false);

        // With the mask not inverted, the width tween from 0 to 10000 over 1s reveals the map, and
        // the star particles start when it ends.
        mapMask.invertMask = false;
        mapMask.invertOutsides = false;

        LeanTween.value(maskTransform.gameObject, (value) =>
        {
            maskTransform.sizeDelta = new Vector2(value, maskTransform.sizeDelta.y);
        }, 0, 10000, 1f).setOnComplete(() => {
            starParticles.SetActive(true);
        });

        topZoneGroup.anchoredPosition = new Vector2(-1200f, -50f);

        // The XP gain is the sum of "theriftxp" rewards on the first map path, matched
        // case-insensitively. A null reward list counts as 0.
        LeanTween.delayedCall(0.5f, () =>
        {
            long xpWon = 0;

            if (RiftMng.Instance.CurrentRift.FirstMapPath.Rewards != null)
            {
                foreach (Reward reward in RiftMng.Instance.CurrentRift.FirstMapPath.Rewards)
                {
                    if (reward.Type.ToLower().Equals("theriftxp"))
                    {
                        xpWon += reward.Value;
                    }
                }
            }

            // These are read before SetData applies the new player data, so they hold the old
            // values for the comparisons below.
            int skillPointsBefore = RiftMng.Instance.RiftPlayer.AvailableSkillPoints;
            int xpBefore = RiftMng.Instance.RiftPlayer.CurrentLevelXP;
            int xpToLevelUp = RiftMng.Instance.RiftPlayer.NextLevelXP;

            // Example: 30 XP of a 120 XP level gives a fill of 0.25.
            levelBarImg.fillAmount = (float)xpBefore / (float)xpToLevelUp;

            skillsBtn.gameObject.SetActive(true);
            legendBtn.gameObject.SetActive(true);
            objectivesBtn.gameObject.SetActive(true);
            exitBtn.gameObject.SetActive(true);

            TweenUtils.MoveAnchoredX(topZoneGroup, 50, 0.75f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
            {
                // The new player data is applied only after the header has slid in, so the bar and
                // badges change in view.
                RiftMng.Instance.RiftPlayer.SetData(RiftMng.Instance.CurrentRift.FirstMapPath.RiftPlayerData);

                skillzNotif.SetActive(RiftMng.Instance.RiftPlayer.AvailableSkillPoints > 0);
                skillzNotifCount.text = RiftMng.Instance.RiftPlayer.AvailableSkillPoints.ToString();

                LeanTween.delayedCall(0.5f, () =>
                {
                    // More skill points than before means a level-up. The bar fills to 1, the
                    // level-up text pops in and out, and then the bar refills to the new fraction.
                    // Otherwise it fills straight to the new fraction.
                    if (RiftMng.Instance.RiftPlayer.AvailableSkillPoints > skillPointsBefore)
                    {
                        if (RiftMng.Instance.RiftPlayer.CurrentLevelXP != xpBefore || RiftMng.Instance.RiftPlayer.AvailableSkillPoints != skillPointsBefore)
                        {
                            // The old floating text is removed first so only one exists. A new one
                            // spawns only while the object is still active.
                            if(currentXpText != null)
                            {
                                LeanTween.cancel(currentXpText);
                                Destroy(currentXpText);
                                currentXpText = null;
                            }

                            if(gameObject.activeSelf)
                            {
                                currentXpText = RiftFXsUI.Instance.SpawnStaticTextFromUICameraPosition("+" + xpWon.ToString() + " " + _("skills experience points"), false, RiftFXsUI.TEXT_COLOR.DECREASE, levelBarImg.transform.position, 1.5f, 1.0f);
                            }

                        }

                        TweenUtils.FillImg(levelBarImg, 1f, 0.33f).setOnComplete(() =>
                        {
                            levelUpText.transform.localScale = Vector3.zero;
                            levelUpText.gameObject.SetActive(true);

                            LeanTween.scale(levelUpText.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
                            {
                                LeanTween.scale(levelUpText.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
                                {
                                    levelUpText.gameObject.SetActive(false);
                                    TweenUtils.FillImg(levelBarImg, (float)RiftMng.Instance.RiftPlayer.CurrentLevelXP / (float)RiftMng.Instance.RiftPlayer.NextLevelXP, 0.33f);
                                });
                            });
                        });
                    }
                    else
                    {
                        if (RiftMng.Instance.RiftPlayer.CurrentLevelXP != xpBefore || RiftMng.Instance.RiftPlayer.AvailableSkillPoints != skillPointsBefore)
                        {
                            if (currentXpText != null)
                            {
                                LeanTween.cancel(currentXpText);
                                Destroy(currentXpText);
                                currentXpText = null;
                            }

                            if (gameObject.activeSelf)
                            {
                                currentXpText = RiftFXsUI.Instance.SpawnStaticTextFromUICameraPosition("+" + xpWon.ToString() + " " + _("skills experience points"), false, RiftFXsUI.TEXT_COLOR.DECREASE, levelBarImg.transform.position, 1.5f, 1.0f);
                            }
                        }

                        TweenUtils.FillImg(levelBarImg, (float)RiftMng.Instance.RiftPlayer.CurrentLevelXP / (float)RiftMng.Instance.RiftPlayer.NextLevelXP, 0.33f);
                    }
                });
            });

            Translatable visiblityTranslatable = visibilityText.GetComponent<Translatable>();

            string toAdd = RiftWeathersMng.Instance.GetWeather(RiftMng.Instance.CurrentRift.Stage).WeatherVisibilityDescription;

            // The two tags are passed as format arguments around the weather visibility text,
            // colouring part of it red.
            visiblityTranslatable.X_Start(toAdd, new List<object> { "<color=red>", "</color>" }).Translate();
        });

        // The vignette fades from transparent to opaque in 1s.
        vignetteEffectImg.color = new Color(0f, 0f, 0f, 0f);
        LeanTween.alpha(vignetteEffectImg.rectTransform, 1f, 1f);
    }

    /// <summary>
    /// Reverses the opening: the mask is inverted, the header slides out over 0.75s, and the
    /// buttons, stars, legend and XP text are removed.
    /// </summary>
    private void AnimateCloseMask()
    {
        SoundMng.Instance.PlaySFX("rift_metro_jingle");

        mapMask.invertMask = true;
        mapMask.invertOutsides = true;

        // Because the mask is inverted, growing the width from 0 hides the map. The growth waits
        // until the header has left, 0.75s later.
        maskTransform.sizeDelta = new Vector2(0, maskTransform.sizeDelta.y);

        TweenUtils.MoveAnchoredX(topZoneGroup, -1200f, 0.75f).setEase(LeanTweenType.easeInCubic);

        visibilityText.GetComponent<Translatable>().X_Start("").Translate();
        goToCenterButton.SetActive(false);
        starParticles.SetActive(false);
        skillsBtn.gameObject.SetActive(false);

        // Collapsing the legend to y scale 0 makes OnLegend open it on the next click.
        legendTransform.localScale = new Vector3(1, 0, 1);
        legendBtn.gameObject.SetActive(false);
        objectivesBtn.gameObject.SetActive(false);
        exitBtn.gameObject.SetActive(false);

        if (currentXpText != null)
        {
            LeanTween.cancel(currentXpText);
            Destroy(currentXpText);
            currentXpText = null;
        }

        LeanTween.delayedCall(0.75f, () =>
        {
            LeanTween.value(maskTransform.gameObject, (value) =>
            {
                maskTransform.sizeDelta = new Vector2(value, maskTransform.sizeDelta.y);
            }, 0, 10000, 1f);
        });

        // The vignette fades from opaque to transparent in 1s.
        vignetteEffectImg.color = new Color(0f, 0f, 0f, 1f);
        LeanTween.alpha(vignetteEffectImg.rectTransform, 0f, 1f);
    }
    #endregion Header

    #region FX
        /// <summary>
        /// Endless loop: it picks a random road and moves the effect from its origin to its
        /// destination in 1s, then repeats after 0.25s. Roads that are fake or have a zero origin
        /// are skipped and retried after 0.25s. Each delay is bound to lightningFX, so cancelling
        /// it stops the loop.
        /// </summary>
        private void ShowLightningAtPath()
    {
        LeanTween.cancel(lightningFX);
        // Range with ints excludes the upper bound, so the index is always within the list.
        int random = UnityEngine.Random.Range(0, pathsLinksList.Count);

        if(pathsLinksList[random].OriginPos != Vector3.zero && !pathsLinksList[random].IsFake)
        {
            lightningFX.transform.localPosition = pathsLinksList[random].OriginPos;
            lightningFX.SetActive(true);

            LeanTween.moveLocal(lightningFX, pathsLinksList[random].DestinationPos, 1f).setOnComplete(() =>
            {
                lightningFX.SetActive(false);
                LeanTween.delayedCall(lightningFX, .25f, ShowLightningAtPath);
            });
        } else
        {
            LeanTween.delayedCall(lightningFX, .25f, ShowLightningAtPath);  // Ensure loop is never broken;
        }
    }

    #endregion FX
    #region Legend
    /// <summary>
    /// Cancels any running legend tween first. Any y scale above 0 counts as open, so a click
    /// during the opening animation closes the legend.
    /// </summary>
    public void OnLegend()
    {
        LeanTween.cancel(legendTransform.gameObject);

        if (legendTransform.localScale.y > 0)
        {
            LeanTween.scaleY(legendTransform.gameObject, 0, 0.33f).setEase(LeanTweenType.easeInBack);
        }
        else
        {
            LeanTween.scaleY(legendTransform.gameObject, 1, 0.33f).setEase(LeanTweenType.easeOutBack);
        }
    }
    #endregion Legend

    #region Objectives
    /// <summary>
    /// Until the explorer tab is unlocked, a popup names skill 5's title and the view stays closed.
    /// Opening it clears the objectives badge.
    /// </summary>
    public void OnObjectives()
    {
        if (!RiftMng.Instance.IsExplorerTabUnlocked())
        {
            GenericPopupView.Instance.Show(_("Locked"), _("Unlock the \"{0}\" skill first", RiftConfig.GetSkillTitle(5)));
            return;
        }

        objectivesNotif.SetActive(false);

        RiftObjectivesView.Instance.Show();
    }
    #endregion
}
