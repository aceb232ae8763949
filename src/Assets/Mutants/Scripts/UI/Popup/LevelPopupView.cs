/*
 * Displays the player's level and XP bar in a popup and lists level missions, loaded
 * asynchronously, as instantiated entries under root. Show fills the bar, then hands the loaded
 * missions to PopulateMissions, which sorts them and builds the list. OnScroll, OnLevelClick and
 * OnClaim all index into the list by child position, so they depend on the order PopulateMissions
 * creates. previousSelectedChild tracks the highlighted entry between scroll events, and Hide
 * destroys the entries so the next Show rebuilds them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelPopupView : View
{
    [SerializeField]
    private MotionPopup motionPopup;
    [SerializeField]
    private GameObject missionsLoader;
    [SerializeField]
    private GameObject missionsTopLoader;
    [SerializeField]
    private GameObject missionPrefab;
    [SerializeField]
    private TextMeshProUGUI nextLevelTxt;
    [SerializeField]
    private RectTransform root;

    [SerializeField]
    private TextMeshProUGUI playerLevel;
    [SerializeField]
    private Image playerXpBarImg;
    [SerializeField]
    private Sprite normalXpBarSprite;
    [SerializeField]
    private Sprite ultraXpBarSprite;
    [SerializeField]
    private Material ultraXpBarMat;

    [SerializeField]
    private ScrollRect scrollView;
    [SerializeField]
    private GameObject claimBtn;

    /// <summary>
    /// Child index under root of the entry currently marked selected; reset to 0 whenever the list
    /// is rebuilt.
    /// </summary>
    int previousSelectedChild;

    public void Show(bool isLevelUpAnim)
    {
        motionPopup.Show();

        // Loaders stay visible until the mission callback reaches PopulateMissions, which turns
        // them off.
        missionsTopLoader.SetActive(true);
        missionsLoader.SetActive(true);

        RefreshXpBar();
        // Stays hidden until PopulateMissions finds a claimable mission.
        claimBtn.SetActive(false);
        MissionsHandler.LoadLevelsMissions((missions) =>
        {
            PopulateMissions(missions, isLevelUpAnim);
        });
    }

    public void Hide()
    {
        // Entries are rebuilt on every Show, so they are removed here rather than kept between
        // openings.
        foreach (Transform t in root.transform)
        {
            Destroy(t.gameObject);
        }

        motionPopup.Hide();
    }

    protected override IEnumerator PreInitialize()
    {
        return base.PreInitialize();
    }

    protected override IEnumerator PlayOnEnableAnimations()
    {
        return base.PlayOnEnableAnimations();
    }

    private void RefreshXpBar()
    {
        playerLevel.text = PlayerMng.Instance.Player.DisplayedLevel;

        // Fraction of the current level completed: 250 of 1000 points gives 0.25; the float casts
        // keep integer division from yielding 0.
        playerXpBarImg.fillAmount = (float)PlayerMng.Instance.Player.CurrentLevelPoints / (float)PlayerMng.Instance.Player.NextLevelPoints;
        // Levels above 1000 switch to the ultra sprite and material; otherwise the material is
        // cleared so the image's default applies.
        playerXpBarImg.sprite = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarSprite : normalXpBarSprite;
        playerXpBarImg.material = PlayerMng.Instance.Player.LevelNumber > 1000 ? ultraXpBarMat : null;
    }

    private void PopulateMissions(List<PlayerMission> missions, bool isLevelUpAnim)
    {
        missionsLoader.SetActive(false);
        missionsTopLoader.SetActive(false);

        int playerLevel = PlayerMng.Instance.Player.LevelNumber;

        if (missions.Count > 0)
        {
            // Ascending by required level, so the last element holds the highest quantity.
            missions = missions.OrderBy(m => m.Mission.Quantity).ToList();

            // Shows the highest mission level only if the player has not reached it yet; otherwise
            // shows a dash.
            if (missions.Last().Mission.Quantity > PlayerMng.Instance.Player.LevelNumber)
            {
                nextLevelTxt.text = missions.Last().Mission.Quantity.ToString();
            }
            else
            {
                nextLevelTxt.text = "-";
            }

            // Iterating backwards makes child 0 the highest-level mission and the last child the
            // lowest; the second SetMission argument is true only for child 0.
            for (int i = missions.Count - 1; i >= 0; i--)
            {
                LevelMissionPrefab obj = Instantiate(missionPrefab, root).GetComponent<LevelMissionPrefab>();
                if (obj != null)
                {
                    obj.SetMission(missions[i], i == missions.Count - 1, this);
                }
            }

            previousSelectedChild = 0;

            // missions[1] is the second-lowest level, and the claim button appears only when the
            // player is exactly at that level; with 4 missions it sits at child 2, the childCount
            // - 2 that OnClaim reads.
            if (missions.Count > 1 && missions[1].Mission.Quantity == PlayerMng.Instance.Player.LevelNumber)
            {
                claimBtn.SetActive(true);
            }
        }
    }

    public void OnScroll()
    {
        // verticalNormalizedPosition is 1 at the top and 0 at the bottom, matching child 0 at the
        // top; with 5 children factor is 0.25, and a position of 0.6 gives floor(0.4 / 0.25) = 1.
        float scrollPos = scrollView.verticalNormalizedPosition;
        float factor = 1.0f / (root.transform.childCount - 1);
        int newSelectedChild = Mathf.FloorToInt((1.0f - scrollPos) / factor);

        // Rejects positions that map outside the child range, such as overscroll past either end.
        if (newSelectedChild >= root.transform.childCount || newSelectedChild < 0)
        {
            return;
        }

        if (newSelectedChild == previousSelectedChild)
        {
            return;
        }

        root.GetChild(previousSelectedChild).GetComponent<LevelMissionPrefab>().SetSelected(false);
        root.GetChild(newSelectedChild).GetComponent<LevelMissionPrefab>().SetSelected(true);

        previousSelectedChild = newSelectedChild;
    }

    /// <summary>
    /// A card as first prize opens that card's details; any other non-empty prize list opens the
    /// rewards view; a null or empty list does nothing.
    /// </summary>
    public void OnLevelClick(int childIndex)
    {
        LevelMissionPrefab levelMission = root.GetChild(childIndex).GetComponent<LevelMissionPrefab>();

        if (levelMission.PlayerMission.MissionPrizes != null && levelMission.PlayerMission.MissionPrizes.Count > 0 && levelMission.PlayerMission.MissionPrizes[0].Card != null)
        {
            InfoCardView.Instance.ShowCardInfos(levelMission.PlayerMission.MissionPrizes[0].Card, "#infos", levelMission.PlayerMission.MissionPrizes[0].Card.Level, levelMission.PlayerMission.MissionPrizes[0].Card.State);
        }
        else if (levelMission.PlayerMission.MissionPrizes != null && levelMission.PlayerMission.MissionPrizes.Count > 0 && levelMission.PlayerMission.MissionPrizes[0].Card == null)
        {
            RewardsView.Instance.ShowRewards(levelMission.PlayerMission.MissionPrizes);
        }
    }

    public void OnClaim()
    {
        // Child childCount - 2 is missions[1] in the sorted list, the same mission whose level
        // enabled the claim button in PopulateMissions.
        if (root.childCount > 1)
        {
            LightRewardsView.Instance.ShowRewards(root.GetChild(root.childCount - 2).GetComponent<LevelMissionPrefab>().PlayerMission.MissionPrizes);
        }
        claimBtn.SetActive(false);
    }
}
