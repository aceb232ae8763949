/*
 * Shows one mission objective as a row and turns a tap into navigation towards that objective.
 * SetObjective stores a PlayerMission, and Refresh fills in the name, the description, a countdown
 * or permanent label, and a progress bar that is hidden once the mission is done. OnClickInList
 * shows the prizes in a popup. OnAction closes the objective list and, based on the mission's
 * action, opens a generic info popup or moves HomeScene to the matching view. When that view is
 * not ready yet, a Show helper is registered as the view's load callback. Each helper starts a
 * one-line tutorial whose cursor points at the control to press. Every method reads the stored
 * playerMission, so SetObjective must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using WebSocketSharp;

public class ObjectivePrefab : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI nameText = null;
    [SerializeField] TextMeshProUGUI descriptionText = null;
    [SerializeField] TextMeshProUGUI progressionText = null;
    [SerializeField] TextMeshProUGUI timerText = null;
    [SerializeField] Image progressBarImg = null;

    PlayerMission playerMission = null;

    public void SetObjective(PlayerMission m)
    {
        playerMission = m;
        Refresh();
    }

    void Refresh()
    {
        // Only the name label and progress bar are optional. The description, timer and
        // progression texts are used without a null check, so the prefab needs them assigned.
        if(nameText != null) nameText.text = playerMission.Mission.Name;
        descriptionText.text = playerMission.Mission.Description;

        // A DateEnd of 0 marks a mission with no end, which shows a localized permanent label
        // instead of a countdown.
        if(playerMission.Mission.DateEnd == 0)
        {
            timerText.text = T._("Permanent");
        }
        else
        {
            // The remaining seconds are DateEnd minus the current timestamp, passed whole as the
            // seconds argument, which TimeSpan normalizes. The result is formatted as
            // days:hours:minutes:seconds, so 3723 seconds left gives 00:01:02:03.
            timerText.text = new TimeSpan(0, 0, playerMission.Mission.DateEnd - (int)AcuteUtils.Timestamp).ToString(@"dd\:hh\:mm\:ss");
        }

        // The bar's parent object and the x/y text are switched off for a finished mission and
        // back on otherwise, so a row that is refreshed again shows the right state.
        if(progressBarImg != null) progressBarImg.transform.parent.gameObject.SetActive(!playerMission.IsDone);
        progressionText.gameObject.SetActive(!playerMission.IsDone);

        if(!playerMission.IsDone)
        {
            progressionText.text = playerMission.Quantity.ToString() + "/" + playerMission.Mission.Quantity.ToString();
            // Both operands are cast to float, so integer division does not truncate the ratio to
            // 0.
            float ratio = (float)playerMission.Quantity / (float)playerMission.Mission.Quantity;
            // The ratio is mapped into 0.04–0.96, so the bar never looks fully empty or fully
            // full. For example, 3 of 10 gives 0.04 + 0.3 × 0.92 = 0.316.
            ratio = 0.04f + (ratio * 0.92f);
            if (progressBarImg != null)
                progressBarImg.fillAmount = ratio;
        }
    }

    /// <summary>
    /// Opens the full objective list from this row. OnAction hides the same list before it
    /// navigates.
    /// </summary>
    public void OnClick()
    {
        ProgressedMissionsView.Instance.ShowObjectiveList();
    }

    /// <summary>
    /// Joins the mission's prize descriptions with ", " and shows them under the mission name. For
    /// example, prizes "A" and "B" give "A, B", and no prizes give an empty popup body.
    /// </summary>
    public void OnClickInList()
    {
        string prizes = "";
        foreach(string prize in playerMission.PrizesDescription)
        {
            // The separator is added only after something has been written, so there is no leading
            // comma. An empty first entry also suppresses the comma before the next one.
            if(!prizes.IsNullOrEmpty())
            {
                prizes += ", ";
            }
            prizes += prize;
        }
        GenericPopupView.Instance.Show(playerMission.Mission.Name, prizes);
    }

    public void OnAction()
    {
        // The list is hidden before any branch runs, including the branches that only show a
        // popup. Every branch falls back to ShowGenericObjectiveInfos when no HomeScene instance
        // exists.
        ProgressedMissionsView.Instance.HideObjectiveList();
        switch (playerMission.Mission.Action)
        {
            case MissionsConfig.ACTION.NONE:
                ShowGenericObjectiveInfos();
                break;
            // If the play view is already active, the daily boxes are pointed at right away.
            // Otherwise the play view is opened and ShowDailyBoxes is set as its OnModesLoaded
            // callback.
            case MissionsConfig.ACTION.DAILY_BOX:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowDailyBoxes();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                        HomeScene.Instance.PlayView.OnModesLoaded = ShowDailyBoxes;
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            case MissionsConfig.ACTION.BUY_MARKET:
                if (HomeScene.Instance != null)
                {
                    HomeScene.Instance.OnMarket();
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            // Opens the missions view with the unfinished filter forced on. If that view is
            // already active, only the generic popup is shown and the filter is left alone.
            case MissionsConfig.ACTION.FINISH_MISSION:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.MissionsView.isActiveAndEnabled == false)
                    {
                        HomeScene.Instance.OnMissions();
                        HomeScene.Instance.MissionsView.ShouldForceUnfinishedFilter = true;
                    }
                    else
                    {
                        ShowGenericObjectiveInfos();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            // With the card info view active, the first owned card is pointed at now. With the
            // collection active, the collection and info-card callbacks are armed so the pointer
            // follows the next load. Otherwise the same flag and callbacks are set and the
            // collection is opened, with the flag set before OnCollection runs.
            case MissionsConfig.ACTION.EVOLVE_CARD:
                if (HomeScene.Instance != null)
                {
                    if (InfoCardView.Instance.isActiveAndEnabled)
                    {
                        ShowFirstOwnedCardToEvolve();
                    }
                    else if (HomeScene.Instance.CollectionView.isActiveAndEnabled)
                    {
                        HomeScene.Instance.CollectionView.ShouldShowFirstCardToEvolve = true;
                        HomeScene.Instance.CollectionView.OnFirstCardLineLoaded = ShowCardToEvolve;
                        InfoCardView.Instance.OnOwnedCardsLoaded = ShowFirstOwnedCardToEvolve;
                    }
                    else
                    {
                        HomeScene.Instance.CollectionView.ShouldShowFirstCardToEvolve = true;
                        HomeScene.Instance.OnCollection();
                        HomeScene.Instance.CollectionView.OnFirstCardLineLoaded = ShowCardToEvolve;
                        InfoCardView.Instance.OnOwnedCardsLoaded = ShowFirstOwnedCardToEvolve;
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            // In a room already running the tutorial rule, the opponent is pointed at now. In
            // another room, or when neither view is active, the tutorial rule is stored in
            // MatchmakingMng and the play view is opened, with ShowFirstUnfinishedTutorial waiting
            // on OnRoomDisplayed. From the play view, the first room of the tutorial battle rule
            // is entered directly.
            case MissionsConfig.ACTION.PLAY_TUTORIAL:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.RoomView.isActiveAndEnabled)
                    {
                        if (HomeScene.Instance.RoomView.Room.IDBattleRule == ModesConfig.TUTORIAL)
                        {
                            ShowFirstUnfinishedTutorial();
                        }
                        else
                        {
                            MatchmakingMng.Instance.LastBattleRuleID = ModesConfig.TUTORIAL;
                            HomeScene.Instance.RoomView.OnRoomDisplayed = ShowFirstUnfinishedTutorial;
                            HomeScene.Instance.OnPlay();
                        }
                    }
                    else if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        HomeScene.Instance.RoomView.OnRoomDisplayed = ShowFirstUnfinishedTutorial;
                        HomeScene.Instance.OnRoom(BattleRulesMng.Instance.GetBattleRule(ModesConfig.TUTORIAL).Rooms[0]);
                    }
                    else
                    {
                        MatchmakingMng.Instance.LastBattleRuleID = ModesConfig.TUTORIAL;
                        HomeScene.Instance.RoomView.OnRoomDisplayed = ShowFirstUnfinishedTutorial;
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            // A visible buy popup means only the buy button is pointed at. With the shop open, the
            // required pack is pointed at now and the button pointer waits on OnBuyPopupOpened.
            // With the shop closed, both pointers wait on callbacks and the shop is opened.
            case MissionsConfig.ACTION.BUY_PACK:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.ShopView.BuyPopupGroup.activeInHierarchy)
                    {
                        ShowBuyPackButton();
                    }
                    else if (HomeScene.Instance.ShopView.isActiveAndEnabled)
                    {
                        HomeScene.Instance.ShopView.OnBuyPopupOpened = ShowBuyPackButton;
                        ShowRequiredPack();
                    }
                    else
                    {
                        HomeScene.Instance.ShopView.OnBuyPopupOpened = ShowBuyPackButton;
                        HomeScene.Instance.ShopView.OnPacksLoaded = ShowRequiredPack;
                        HomeScene.Instance.OnShop();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            // Each FIGHT_* case below follows the same rule: open the play view if it is not
            // active, otherwise show the generic popup.
            case MissionsConfig.ACTION.FIGHT_TRAINING:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            case MissionsConfig.ACTION.FIGHT_TOURNEY:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            case MissionsConfig.ACTION.FIGHT_EFC:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            case MissionsConfig.ACTION.FIGHT_SURVIVOR:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            case MissionsConfig.ACTION.FIGHT_DEATHMATCH:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            case MissionsConfig.ACTION.FIGHT_TERMINUS:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            case MissionsConfig.ACTION.FIGHT_RIFT:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.PlayView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnPlay();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            // The same pattern applies to the market view: open it if it is not active, otherwise
            // show the generic popup.
            case MissionsConfig.ACTION.SELL_KATE:
                if (HomeScene.Instance != null)
                {
                    if (HomeScene.Instance.MarketView.isActiveAndEnabled)
                    {
                        ShowGenericObjectiveInfos();
                    }
                    else
                    {
                        HomeScene.Instance.OnMarket();
                    }
                }
                else
                {
                    ShowGenericObjectiveInfos();
                }
                break;
            // Any action without its own case shows the mission name and description.
            default:
                ShowGenericObjectiveInfos();
                break;
        }
    }

    void ShowGenericObjectiveInfos()
    {
        GenericPopupView.Instance.Show(playerMission.Mission.Name, playerMission.Mission.Description);
    }

    /// <summary>
    /// Builds one tutorial line with a hand cursor that waits for a screen touch. It adds one
    /// cursor position per daily box that is closed and whose mode the player's level unlocks
    /// (MinLevel ≤ LevelNumber). If no box qualifies, the line is still started with an empty
    /// position list.
    /// </summary>
    void ShowDailyBoxes()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
        foreach (ModePrefab modePrefab in FindObjectsOfType<ModePrefab>())
        {
            if (modePrefab.DailyBox != null && !modePrefab.DailyBox.IsOpen && modePrefab.Mode.MinLevel <= PlayerMng.Instance.Player.LevelNumber)
            {
                // The button's world position is converted to a screen point through CameraUI
                // before it is stored as a cursor position.
                Vector2 pos = CameraUI.Instance.WorldToScreenPoint(modePrefab.DBButtonGroup.transform.position);
                line.CursorPos.Add(pos);
            }
        }
        TutorialView.Instance.StartTutorial(new List<TutorialLine>() { line });
    }

    void ShowFirstCardOfMarket()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
        if(HomeScene.Instance.MarketView.CardsOffersLayout.GetComponentInParent<ScrollRect>().verticalNormalizedPosition < 1f)
        {
            HomeScene.Instance.MarketView.OnFirstCardLineLoaded = ShowFirstCardOfMarket;
            HomeScene.Instance.MarketView.ApplyFilters();
            return;
        }
        if(HomeScene.Instance.MarketView.CardsOffersLayout.transform.childCount < 1)
        {
            return;
        }
        Vector2 pos = HomeScene.Instance.MarketView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.MarketView.CardsOffersLayout.transform.GetChild(0).position);
        line.CursorPos.Add(pos);
        TutorialView.Instance.StartTutorial(new List<TutorialLine>() { line });
    }

    void ShowFirstMarketOffer()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
    }

    void ShowCardToEvolve()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
        // Pointing waits until the list is scrolled to its top, which is a
        // verticalNormalizedPosition of 1. Until then the method re-registers itself on
        // OnFirstCardLineLoaded and returns, so it runs again after the next card line loads.
        if (HomeScene.Instance.CollectionView.CardsLayout.GetComponentInParent<ScrollRect>().verticalNormalizedPosition < 1f)
        {
            HomeScene.Instance.CollectionView.OnFirstCardLineLoaded = ShowCardToEvolve;
            return;
        }
        if (HomeScene.Instance.CollectionView.CardsLayout.transform.childCount < 1)
        {
            return;
        }
        // The first child is projected with the collection view's own camera, not CameraUI.
        Vector2 pos = HomeScene.Instance.CollectionView.GetComponentInChildren<Camera>().WorldToScreenPoint(HomeScene.Instance.CollectionView.CardsLayout.transform.GetChild(0).position);
        line.CursorPos.Add(pos);
        TutorialView.Instance.StartTutorial(new List<TutorialLine>() { line });
    }

    void ShowFirstOwnedCardToEvolve()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
        // The owned-cards list must be visible and scrolled to its left end, which is a
        // horizontalNormalizedPosition of 0. Otherwise the method re-arms itself on
        // OnOwnedCardsLoaded, calls OnOwned and returns.
        if (!InfoCardView.Instance.OwnedCardsLayout.gameObject.activeInHierarchy || InfoCardView.Instance.OwnedCardsLayout.GetComponentInParent<ScrollRect>().horizontalNormalizedPosition > 0f)
        {
            InfoCardView.Instance.OnOwnedCardsLoaded = ShowFirstOwnedCardToEvolve;
            InfoCardView.Instance.OnOwned();
            return;
        }
        if (InfoCardView.Instance.OwnedCardsLayout.childCount < 1)
        {
            return;
        }
        // The first owned card's world position is used as the cursor position as is, with no
        // camera conversion.
        Vector2 pos = InfoCardView.Instance.OwnedCardsLayout.GetChild(0).position;
        line.CursorPos.Add(pos);
        TutorialView.Instance.StartTutorial(new List<TutorialLine>() { line });
    }

    void ShowFirstUnfinishedTutorial()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
        if (HomeScene.Instance.RoomView.PlayersInRoomLayout.childCount < 1)
        {
            return;
        }
        // Only the first NPC whose tutorial is not done gets the pointer, on its challenge button.
        // If every NPC has finished its tutorial, no tutorial starts.
        foreach(PlayerInRoomPrefab playerInRoomPrefab in HomeScene.Instance.RoomView.PlayersInRoomLayout.GetComponentsInChildren<PlayerInRoomPrefab>())
        {
            if(playerInRoomPrefab.Player.IsNPC && !playerInRoomPrefab.Player.IsTutorialDone)
            {
                Vector2 pos = CameraUI.Instance.WorldToScreenPoint(playerInRoomPrefab.ChallengeButton.transform.position);
                line.CursorPos.Add(pos);
                TutorialView.Instance.StartTutorial(new List<TutorialLine>() { line });
                return;
            }
        }
    }

    void ShowRequiredPack()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
        // If the pack list is hidden, the method switches the shop to card packs and returns
        // without pointing. This call does not re-register itself.
        if (!HomeScene.Instance.ShopView.CurrentPackLayout.gameObject.activeInHierarchy)
        {
            HomeScene.Instance.ShopView.OnCardsPacks();
            return;
        }
        if (HomeScene.Instance.ShopView.CurrentPackLayout.childCount < 1)
        {
            return;
        }
        // Only the first required pack ID is looked up. No pointer appears when the mission has no
        // requirements or pack IDs, or when that pack is not in the current list.
        if (playerMission.Mission.Requirements != null && playerMission.Mission.Requirements.PacksIDs != null && playerMission.Mission.Requirements.PacksIDs.Count > 0)
        {
            foreach (CardsPackPrefab cardsPackPrefab in HomeScene.Instance.ShopView.CurrentPackLayout.GetComponentsInChildren<CardsPackPrefab>())
            {
                if (cardsPackPrefab.Pack.ID == playerMission.Mission.Requirements.PacksIDs[0])
                {
                    Vector2 pos = CameraUI.Instance.WorldToScreenPoint(cardsPackPrefab.transform.position);
                    line.CursorPos.Add(pos);
                    TutorialView.Instance.StartTutorial(new List<TutorialLine>() { line });
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Points at the shop's buy button. OnAction calls it directly when the buy popup is already
    /// open and otherwise sets it as the OnBuyPopupOpened callback.
    /// </summary>
    void ShowBuyPackButton()
    {
        TutorialLine line = new TutorialLine(0, "", TutorialConfig.NPC.NONE, TutorialConfig.POSITION.TOP_RIGHT, TutorialConfig.ACTION.NONE, TutorialConfig.CURSOR.HAND, TutorialConfig.WAITFORACTION.START_TOUCHING_SCREEN, TutorialConfig.HIGHLIGHT.NONE);
        Vector2 pos = CameraUI.Instance.WorldToScreenPoint(HomeScene.Instance.ShopView.BuyPackBtn.transform.position);
        line.CursorPos.Add(pos);
        TutorialView.Instance.StartTutorial(new List<TutorialLine>() { line });
    }
}
