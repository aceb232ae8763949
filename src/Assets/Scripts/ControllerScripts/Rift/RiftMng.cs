/*
 * Keeps a client-side copy of the current rift run, mirrored from server calls made through
 * RiftHandler. Each action method sends its request, and the reply callback passes the returned
 * data to UpdateRiftData before calling the caller's optional callback. UpdateRiftData builds
 * currentRift or refreshes it in place. Methods that start or end a run clear currentRift first,
 * so a fresh Rift is built from the reply. LoadInfos fills the static tables behind the lookup
 * methods and ResetCost, and GetRiftPlayer fills riftPlayer; both must finish before those members
 * are used.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RiftMng : MonoBehaviour
{
	/// <summary>
	/// Set in the constructor, so it refers to the most recently constructed component.
	/// </summary>
	public static RiftMng Instance;

	private Rift currentRift = null;
	private List<RiftBonus> leaderBonuses;
	private List<RiftFaction> factions;
	private List<RiftAchievement> achievements;
	private RiftPlayer riftPlayer;
	private Ranking ranking;
	private RiftSkill firstSkill;
	private int resetVallenoPerSkill;
	private int nbStageFightsDamageIncreaseFloor;
	private int percentageDamageIncrease;
	private int multiplierPrismaticMode;
	/// <summary>
	/// Starts empty and is only exposed here; it is filled through AlreadyPlayedDialogs by other
	/// code.
	/// </summary>
	private List<int> alreadyPlayedDialogs = new List<int>();

	public Rift CurrentRift { get { return currentRift; } }
	public List<RiftBonus> LeaderBonuses { get { return leaderBonuses; } }
	public List<RiftFaction> Factions { get { return factions; } }
	public List<RiftAchievement> Achievements { get { return achievements; } }
	public RiftPlayer RiftPlayer { get { return riftPlayer; } }
	public Ranking Ranking { get { return ranking; } }
	public RiftSkill FirstSkill { get { return firstSkill; } }
	public int ResetCost
	{
		// Per-skill price times the number of unlocked skills: 50 per skill with 3 skills unlocked
		// costs 150. Needs both LoadInfos and GetRiftPlayer to have run.
		get { return resetVallenoPerSkill * riftPlayer.UnlockedSkillsIDs.Count; }
	}
	public int NbStageFightsDamageIncreaseFloor { get { return nbStageFightsDamageIncreaseFloor; } }
	public int PercentageDamageIncrease { get { return percentageDamageIncrease; } }
	public int MultiplierPrismaticMode { get { return multiplierPrismaticMode; } }
	public List<int> AlreadyPlayedDialogs { get { return alreadyPlayedDialogs; } }

    public RiftMng()
    {
		Instance = this;
	}

	public void LoadCurrentRift(Action onLoaded)
	{
		RiftHandler.GetRift((Data data) => 
				{
					UpdateRiftData(data);
					if (onLoaded != null) onLoaded();
				}
		);
	}

	public void CreateNewRift(Action onCreated)
	{
		RiftHandler.StartRift((Data data) => 
				{
					// Dropping the old object makes UpdateRiftData construct a new Rift instead of
					// merging into the previous one. References held elsewhere keep the old
					// object.
					currentRift = null;
					UpdateRiftData(data);
					if (onCreated != null) onCreated();
				}
		);
	}

	public void ForfeitCurrentRift(Action onForfeited)
	{
		RiftHandler.ForfeitRift((Data data) => 
				{
					currentRift = null;
					UpdateRiftData(data);
					if (onForfeited != null) onForfeited();
				}
		);
	}

	public void EndRiftRest(Action onRestEnded)
	{
		RiftHandler.EndRiftRest((Data data) => 
				{
					currentRift = null;
					UpdateRiftData(data);
					if (onRestEnded != null) onRestEnded();
				}
		);
	}

	public void EndRiftShield(Action onShieldEnded)
	{
		RiftHandler.EndRiftShield((Data data) => 
				{
					currentRift = null;
					UpdateRiftData(data);
					if (onShieldEnded != null) onShieldEnded();
				}
		);
	}

	public void EndRiftTraining(Action onTrainingEnded)
	{
		RiftHandler.EndRiftTraining((Data data) => 
				{
					currentRift = null;
					UpdateRiftData(data);
					if (onTrainingEnded != null) onTrainingEnded();
				}
		);
	}

	public void PickRiftLeader(long cardPickedPos, long cardTargetedPos, Action onPickDone)
	{
		// The positions go straight to the server; the local rift changes only once the reply
		// arrives.
		RiftHandler.PickLeader(cardPickedPos, cardTargetedPos, 
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onPickDone != null) onPickDone();
				}
		);
	}

	public void SkipPickRiftLeader(Action onSkipPickDone)
	{
		RiftHandler.SkipPickLeader(
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onSkipPickDone != null) onSkipPickDone();
				}
		);
	}

	public void PickRiftOculus(long cardPickedPos, long cardTargetedPos, Action onPickDone)
	{
		RiftHandler.PickOculus(cardPickedPos, cardTargetedPos, 
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onPickDone != null) onPickDone();
				}
		);
	}

	public void SkipPickRiftOculus(Action onSkipPickDone)
	{
		RiftHandler.SkipPickOculus(
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onSkipPickDone != null) onSkipPickDone();
				}
		);
	}

	public void PickRiftCard(long cardPickedPos, long cardTargetedPos, Action onPickDone)
	{
		RiftHandler.PickCard(cardPickedPos, cardTargetedPos, 
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onPickDone != null) onPickDone();
				}
		);
	}

	public void SkipPickRiftCard(Action onSkipPickDone)
	{
		RiftHandler.SkipPickCard(
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onSkipPickDone != null) onSkipPickDone();
				}
		);
	}

	public void PickRiftPerk(long perkPickedPos, long cardTargetedPos, Action onPickDone, Action onPickError)
	{
		// This is the only action here that forwards an error callback. onPickError is handed to
		// RiftHandler as is, and the rift is not updated on that path.
		RiftHandler.PickPerk(perkPickedPos, cardTargetedPos, 
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onPickDone != null) onPickDone();
				},
				onPickError
		);
	}

	public void PlayRiftRound(Action<List<bool>, int> onFightDone)
	{
		RiftHandler.PlayRiftRound( 
				(Data data, List<bool> results, int damages) => 
				{
					UpdateRiftData(data);
					// Rift data is refreshed before the caller receives the per-fight results and
					// damage, so the callback sees the post-round state.
					if (onFightDone != null) onFightDone(results, damages);
				}
		);
	}

	public void SwitchCards(long cardMovedPos, long cardTargetedPos, Action onSwitchDone)
	{
		RiftHandler.SwitchCards(cardMovedPos, cardTargetedPos,
				(Data data) => 
				{
					UpdateRiftData(data);
					if (onSwitchDone != null) onSwitchDone();
				}
		);
	}

	public void LoadInfos(Action onInfosLoaded)
	{
		RiftHandler.LoadInfos(
				(List<RiftBonus> leaderBonuses, List<RiftFaction> factions, List<RiftAchievement> achievements, RiftSkill firstSkill, int resetCostPerSkill, int nbFightsBeforeIncrease, int increaseValue, int multiplierPrismaticMode) => 
				{
					// Replaces all cached tables and tuning values together.
					UpdateInfos(leaderBonuses, factions, achievements, firstSkill, resetCostPerSkill, nbFightsBeforeIncrease, increaseValue, multiplierPrismaticMode);
					if (onInfosLoaded != null) onInfosLoaded();
				}
		);
	}

	public void PickStage(int stagePos, Action onPickStageDone)
	{
		RiftHandler.PickStage(stagePos,
				(Data data) =>
				{
					UpdateRiftData(data);
					if (onPickStageDone != null) onPickStageDone();
				}
		);
	}

	public void EndRiftRun(Action<List<Reward>> onRiftRunEnded)
	{
		// The reply carries only rewards, so currentRift is left as it was.
		RiftHandler.EndRiftRun(
				(List<Reward> rewards) => 
				{
					if (onRiftRunEnded != null) onRiftRunEnded(rewards);
				}
		);
	}

	public void GetRiftPlayer(Action onRiftPlayerLoaded)
	{
		RiftHandler.GetRiftPlayer((RiftPlayer rP) => 
				{
					riftPlayer = rP;
					if (onRiftPlayerLoaded != null) onRiftPlayerLoaded();
				}
		);
	}

	public void GetRanking(Action onRankingLoaded)
	{
		RiftHandler.GetRanking((Ranking r) => 
				{
					ranking = r;
					if (onRankingLoaded != null) onRankingLoaded();
				}
		);
	}

	public void UnlockSkill(int skillID, Action onSkillUnlocked)
	{
		// Nothing is cached on success; riftPlayer is replaced only when GetRiftPlayer runs again.
		RiftHandler.UnlockSkill(skillID, () => 
				{
					if (onSkillUnlocked != null) onSkillUnlocked();
				}
		);
	}

	public void ResetSkills(Action onSkillsReset)
	{
		RiftHandler.ResetSkills(() => 
				{
					if (onSkillsReset != null) onSkillsReset();
				}
		);
	}

	private void UpdateRiftData(Data data)
	{
		// The first reply builds the Rift, and later replies update the same instance through
		// SetData.
		if (currentRift == null) currentRift = new Rift(data);
		else currentRift.SetData(data);
	}

	/// <summary>
	/// Parameters map in order onto the fields below; resetVallenoPerSkill feeds ResetCost.
	/// </summary>
	private void UpdateInfos(List<RiftBonus> l, List<RiftFaction> f, List<RiftAchievement> a, RiftSkill fs, int rCPS, int nSFDIF, int pDI, int mPM)
	{
		leaderBonuses = l;
		factions = f;
		achievements = a;
		firstSkill = fs;
		resetVallenoPerSkill = rCPS;
		nbStageFightsDamageIncreaseFloor = nSFDIF;
		percentageDamageIncrease = pDI;
		multiplierPrismaticMode = mPM;
	}

	public RiftFaction GetFaction(int id)
	{
		// Linear scan that returns the first faction with the id, or null if none matches.
		// factions must already be filled by LoadInfos.
		foreach(RiftFaction faction in factions)
		{
			if (faction.ID == id)
				return faction;
		}

		return null;
	}

	public RiftBonus GetLeaderBonus(int leaderID)
	{
		// Compares the leader id against each bonus's ID field. The first match wins, and null is
		// returned when there is none.
		foreach (RiftBonus bonus in leaderBonuses)
		{
			if (bonus.ID == leaderID)
				return bonus;
		}

		return null;
	}

	public RiftAchievement GetAchievement(int id)
	{
		foreach(RiftAchievement achievement in achievements)
		{
			if(achievement.ID == id)
				return achievement;
		}

		return null;
	}

	public bool IsExplorerTabUnlocked()
	{
		// Returns false until GetRiftPlayer has stored a player.
		if(riftPlayer == null) return false;
		return riftPlayer.UnlockedSkillsIDs.Contains(RiftConfig.GetExplorationTabUnlockSkillID());
	}

	public bool IsLeaderPowerIncreaseUnlocked()
	{
		if(riftPlayer == null) return false;
		// Same check as above, against a different skill id taken from RiftConfig.
		return riftPlayer.UnlockedSkillsIDs.Contains(RiftConfig.GetLeaderPowerSkillID());
	}
}
