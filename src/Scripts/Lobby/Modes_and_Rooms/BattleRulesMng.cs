using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle rules (game modes) with their rooms, the player's data in each mode and the daily boxes.
/// </summary>
public class BattleRulesMng : MonoBehaviour
{
    public static BattleRulesMng Instance = null;

    /// <summary>Battle rules, filled by the Room constructor</summary>
    private List<BattleRule> battleRules = new List<BattleRule>();
    /// <summary>Daily boxes of the player</summary>
    private List<DailyBox> dailyBoxes = new List<DailyBox>();
    /// <summary>Time accumulated towards the next second of the daily boxes countdowns</summary>
    private float dailyBoxesTimer = 0f;

    /// <summary>Accesses attribute battleRules</summary>
    public List<BattleRule> BattleRules { get { return battleRules; } }
    /// <summary>Called every second while daily boxes countdowns run</summary>
    public Action OnDailyBoxesTimerRefresh { get; set; }

    public BattleRulesMng()
    {
        // Room constructors reach the manager through this field, so it must be set before the
        // first Room is built in LoadRooms.
        Instance = this;
    }

    /// <summary>Loads the rooms of every mode (each new Room registers itself in its battle rule, known ones are kept)</summary>
    public void LoadRooms(Action onLoaded)
    {
        API.DoSingleApiCall(new APICall("rooms.list", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                Debug.Log("Error while loading rooms");
            }
            else if (data.Exist("rooms"))
            {
                foreach (object room in data.Get<List<object>>("rooms"))
                {
                    // The Room constructor registers the room in its battle rule, so the object is
                    // not kept here.
                    new Room(new Data(room));
                }
            }

            // Runs on error too, so callers cannot tell a failed load from a successful one.
            if (onLoaded != null)
            {
                onLoaded();
            }
        }));
    }

    /// <summary>Loads the player's data in each mode and the daily boxes</summary>
    public void LoadPlayerData(Action onLoaded)
    {
        API.DoSingleApiCall(new APICall("rooms.playerData", null, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                Debug.Log("Error while loading modes player data");
            }
            else
            {
                if (data.Exist("PlayerData"))
                {
                    foreach (object o in data.Get<List<object>>("PlayerData"))
                    {
                        Data playerData = new Data(o);
                        // Player data for a battle rule not yet known is dropped, so rooms must be
                        // loaded before this runs.
                        BattleRule br = GetBattleRule(playerData.Get<long>("id_battle_rule"));
                        if (br != null)
                        {
                            br.PlayerData = new BattleRulePlayerData(playerData);
                        }
                    }
                }
                if (data.Exist("DailyBoxes"))
                {
                    // The list is cleared only when the response has DailyBoxes. Otherwise the
                    // previous boxes stay.
                    dailyBoxes.Clear();
                    foreach (object o in data.Get<List<object>>("DailyBoxes"))
                    {
                        dailyBoxes.Add(new DailyBox(new Data(o)));
                    }
                }
            }

            if (onLoaded != null)
            {
                onLoaded();
            }
        }));
    }

    /// <summary>Adds a battle rule if not already known</summary>
    public void AddBattleRule(BattleRule battleRule)
    {
        if (GetBattleRule(battleRule.ID) == null)
        {
            battleRules.Add(battleRule);
        }
    }

    /// <summary>Gets a battle rule by id, null if unknown</summary>
    public BattleRule GetBattleRule(long id)
    {
        return battleRules.Find(br => br.ID == id);
    }

    public Sprite GetBattleRuleLogo(long id)
    {
        // For id 3 this loads "Modes/3/Logo". It returns null when no such sprite exists.
        return Resources.Load<Sprite>("Modes/" + id + "/Logo");
    }

    public Sprite GetBattleRuleCharacter(long id)
    {
        return Resources.Load<Sprite>("Modes/" + id + "/Character");
    }

    public Sprite GetBattleRuleBackground(long id)
    {
        return Resources.Load<Sprite>("Modes/" + id + "/Background");
    }

    /// <summary>Whether the five base tutorials are done (always true when there is no tutorial mode)</summary>
    public bool HasDoneFiveTutorials()
    {
        BattleRule tutorial = GetBattleRule(ModesConfig.TUTORIAL);
        if (tutorial == null)
        {
            return true;
        }
        // Missing player data counts as not done.
        return tutorial.PlayerData != null && tutorial.PlayerData.NbTutorialsDone >= 5;
    }

    /// <summary>Gets the daily box of a mode, null if this mode has none</summary>
    public DailyBox GetDailyBoxForMode(int modeID)
    {
        int boxID = -1;
        if (modeID == ModesConfig.RIFT) boxID = ModesConfig.DAILY_BOX_RIFT;
        else if (modeID == ModesConfig.FREE_FIGHT) boxID = ModesConfig.DAILY_BOX_FREE_FIGHT;
        else if (modeID == ModesConfig.TOURNEY) boxID = ModesConfig.DAILY_BOX_TOURNEY;
        else if (modeID == ModesConfig.EFC) boxID = ModesConfig.DAILY_BOX_EFC;
        else if (modeID == ModesConfig.SURVIVOR) boxID = ModesConfig.DAILY_BOX_SURVIVOR;
        else if (modeID == ModesConfig.TRAINING) boxID = ModesConfig.DAILY_BOX_TRAINING;
        // A mode with no box leaves boxID at -1, and only a box with ID -1 would match.
        return dailyBoxes.Find(db => db.ID == boxID);
    }

    /// <summary>Opens a full daily box and shows its rewards</summary>
    public void OpenDailyBox(int boxID, Action onOpened, Action onFailed)
    {
        var openParams = new Dictionary<string, object>();
        openParams.Add("id", boxID);

        API.DoSingleApiCall(new APICall("dailyboxes.open", openParams, (Data data, ErrorsData errors) =>
        {
            if (errors != null && errors.HasErrors())
            {
                // Only the first error message is shown.
                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                if (onFailed != null)
                {
                    onFailed();
                }
                return;
            }

            if (data.Exist("DailyBox"))
            {
                DailyBox box = new DailyBox(data.GetData("DailyBox"));
                // Replaces the stored box with the same ID. The fresh one goes to the end of the
                // list.
                dailyBoxes.RemoveAll(db => db.ID == box.ID);
                dailyBoxes.Add(box);
            }
            if (data.Exist("Rewards"))
            {
                RewardsView.Instance.ShowRewards(data.Get("Rewards"));
            }

            if (onOpened != null)
            {
                onOpened();
            }
        }));
    }

    /// <summary>Counts down the opened daily boxes every second of game time</summary>
    private void Update()
    {
        dailyBoxesTimer += Time.deltaTime;
        if (dailyBoxesTimer < 1f)
        {
            return;
        }
        // One second is subtracted rather than resetting to zero, so the leftover fraction carries
        // over: 0.7 + 0.4 leaves 0.1. At most one second is counted per frame, so a 2.5 s frame
        // counts one.
        dailyBoxesTimer -= 1f;

        bool hasOpenBox = false;
        bool hasBoxAvailableAgain = false;
        foreach (DailyBox db in dailyBoxes)
        {
            if (!db.IsOpen)
            {
                continue;
            }
            hasOpenBox = true;
            db.NextIn--;
            if (db.NextIn <= 0)
            {
                // Clamping to -1 makes IsOpen false, so the box stops counting down until the
                // reload gives it a new value.
                db.NextIn = -1;
                hasBoxAvailableAgain = true;
            }
        }

        if (hasBoxAvailableAgain)
        {
            // The reload replaces the box list, and listeners are called once it completes instead
            // of now. The delegate is read at call time.
            LoadPlayerData(OnDailyBoxesTimerRefresh);
        }
        else if (hasOpenBox && OnDailyBoxesTimerRefresh != null)
        {
            OnDailyBoxesTimerRefresh();
        }
    }
}
