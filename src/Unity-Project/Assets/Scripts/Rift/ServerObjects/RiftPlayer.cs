/*
 * Rift progression for the player: XP, skill points, and unlocked skill and achievement IDs. The
 * unlocked skills drive the path-rarity and prismatic-path checks in this class. Rift.IsTutorial
 * also reads the skill count through RiftMng.
 */
using System;
using System.Collections.Generic;


public class RiftPlayer : ServerObject {
	private int id ;
	private int currentLevelXP ;
	private int nextLevelXPFloor ;
	private int availableSkillPoints ;
	private List<int> unlockedSkillsIDs ;
	private List<int> unlockedAchievementsIDs ;
	
	
	public int ID {
		get {
			return id ;
		}
	}
	
	public int CurrentLevelXP {
		get {
			return currentLevelXP ;
		}
	}
	
	public int NextLevelXP {
		get {
			return nextLevelXPFloor ;
		}
	}
	
	public int AvailableSkillPoints {
		get {
			// Negative server values are clamped to 0 for callers.
			if( availableSkillPoints < 0 ) {
				return 0 ;
			}
			return availableSkillPoints ;
		}
	}
	
	public List<int> UnlockedSkillsIDs {
		get {
			return unlockedSkillsIDs ;
		}
	}
	
	public List<int> UnlockedAchievementsIDs {
		get {
			return unlockedAchievementsIDs ;
		}
	}
	
	public RiftPlayer( Data data ) {
		SetData( data ) ;
	}

	protected override void SetSpecificData ( string key, object value ) {
		if( key.Equals( "skillsIDs" ) ) {
			// The list always starts with 0, so after this key arrives its count equals the number
			// of server skills plus one.
			unlockedSkillsIDs = new List<int>() { 0 } ;
			foreach( object json in value as List<object> ) {
				unlockedSkillsIDs.Add( Convert.ToInt32( json ) ) ;
			}
		}
		else if( key.Equals( "achievementsIDs" ) ) {
			unlockedAchievementsIDs = new List<int> () ;
			foreach( object json in value as List<object> ) {
				unlockedAchievementsIDs.Add( Convert.ToInt32( json ) ) ;
			}
		}
		
		base.SetSpecificData( key, value );
	}
	
	/// <summary>
	/// Each rarity is added when its skill ID is unlocked, always in this fixed order. For example,
	/// skills {0, 30, 33} give [COMMON, RARE]. This throws if "skillsIDs" has never arrived.
	/// </summary>
	public List<RiftConfig.PATH_RARITIES> UnlockedPathRarities() {
		List<RiftConfig.PATH_RARITIES> output = new List<RiftConfig.PATH_RARITIES>() ;
		if( unlockedSkillsIDs.Contains( 30 ) ) {
			output.Add( RiftConfig.PATH_RARITIES.COMMON ) ;
		}
		if( unlockedSkillsIDs.Contains( 31 ) ) {
			output.Add( RiftConfig.PATH_RARITIES.UNCOMMON ) ;
		}
		if( unlockedSkillsIDs.Contains( 33 ) ) {
			output.Add( RiftConfig.PATH_RARITIES.RARE ) ;
		}
		if( unlockedSkillsIDs.Contains( 5 ) ) {
			output.Add( RiftConfig.PATH_RARITIES.LEGENDARY ) ;
		}
		if( unlockedSkillsIDs.Contains( 35 ) ) {
			output.Add( RiftConfig.PATH_RARITIES.COLLECTOR ) ;
		}

		return output ;
	}
	

	public bool UnlockedPrismaticPaths() {
		return unlockedSkillsIDs.Contains( 37 ) ;
	}
}
