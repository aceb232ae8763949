/*
 * Holds the client's copy of one rift run as the server sends it. The base SetData walks the
 * server's key/value pairs and calls SetSpecificData for each key. That method builds nested
 * objects (hands, picks, perks, stage, map, leader bonuses) for the keys it recognises, then
 * passes every key on to the base class. The two hands persist across updates and are merged by
 * RiftHand.UpdateHand, while picks, perks and win rates are rebuilt from scratch each time. Key
 * order matters: a "step" key equal to MAP empties the AI hand, but an "ai_hand" key processed
 * after it fills the hand again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Rift : ServerObject {
	protected int id ;
	protected int date_creation ;
	protected int time_expiration ;
	protected RiftStage stage ;
	protected int step ;
	protected int player_lives ;
	protected int player_max_lives ;
	protected int player_shield ;
	protected int ai_lives ;
	protected int ai_max_lives ;
	protected int ai_shield ;
	protected int continues ;
	protected List<int> win_rates ;
	protected RiftHand player_hand ;
	protected RiftHand ai_hand ;
	protected List<RiftCard> picks ;
	protected List<RiftPerk> perks ;
	protected int nb_rewards ;
	protected int nb_picks_left ;
	protected int fights ;
	protected int victories ;
	protected int defeats ;
	protected RiftPath map ;
	protected RiftPerk last_ai_perk ;
	protected RiftBonus player_global_leader_ability ;
	protected RiftBonus ai_global_leader_ability ;

	protected int healed_lives;		
	protected int generated_shield;
	protected int added_power;
	

	protected bool is_tutorial;
	
	
	/// <summary>
	/// Starts false and has no setter in this class, so only the base data loading can change it.
	/// </summary>
	protected bool prismatic_mode = false;
	
	
	public int ID {
		get {
			return id;
		}
	}
	
	public int DateCreation {
		get {
			return date_creation;
		}
	}
	
	public int TimeExpiration {
		get {
			return time_expiration;
		}
	}
	
	public RiftStage Stage {
		get {
			return stage;
		}
	}
	
	/// <summary>
	/// Stored as a raw int and cast to RiftConfig.STEP in both directions, so the client can move
	/// the step locally without a server update.
	/// </summary>
	public RiftConfig.STEP Step {
		get {
			return (RiftConfig.STEP)step;
		}
		set {
			step = (int)value ;
		}
	}
	
	public int PlayerLives {
		get {
			return player_lives;
		}
	}
	
	public int PlayerMaxLives {
		get {
			return player_max_lives;
		}
	}
	
	public int PlayerShield {
		get {
			return player_shield;
		}
	}
	
	public int OpponentLives {
		get {
			return ai_lives;
		}
	}
	
	public int OpponentMaxLives {
		get {
			return ai_max_lives;
		}
	}
	
	public int OpponentShield {
		get {
			return ai_shield;
		}
	}
	
	public int Continues {
		get {
			return continues;
		}
	}
	
	public List<int> Winrates {
		get {
			return win_rates;
		}
	}
	
	public RiftHand PlayerHand {
		get {
			return player_hand;
		}
	}
	
	public RiftHand OpponentHand {
		get {
			return ai_hand;
		}
	}
	
	public List<RiftCard> Picks {
		get {
			return picks;
		}
	}
	
	public List<RiftPerk> Perks {
		get {
			return perks;
		}
	}
	
	public int RewardsCount {
		get {
			return nb_rewards;
		}
	}
	
	public int PicksLeftCount {
		get {
			return nb_picks_left;
		}
	}
	
	public int FightsCount {
		get {
			return fights;
		}
	}
	
	public int VictoriesCount {
		get {
			return victories;
		}
	}
	
	public int DefeatsCount {
		get {
			return defeats;
		}
	}
	
	public RiftPath FirstMapPath {
		get {
			return map;
		}
	}
	
	public RiftPerk LastOpponentPerk {
		get {
			return last_ai_perk;
		}
		set {
			last_ai_perk = value ;
		}
	}
	
	public RiftBonus PlayerLeaderBonusGlobalAbility {
		get {
			return player_global_leader_ability;
		}
	}
	
	public RiftBonus OpponentLeaderBonusGlobalAbility {
		get {
			return ai_global_leader_ability;
		}
	}
	
	public int RestHeal {
		get {
			return healed_lives;
		}
	}
	
	public int GeneratedShields {
		get {
			return generated_shield;
		}
	}
	
	public int AddedPower {
		get {
			return added_power;
		}
	}
	
	/// <summary>
	/// Read from the shared RiftMng player rather than from this object. RiftPlayer seeds its skill
	/// list with 0, so a count of 1 or less means the server listed no unlocked skills. Reading
	/// this throws if RiftMng.Instance, its RiftPlayer or the skill list is still null.
	/// </summary>
	public bool IsTutorial {
		get {
			return RiftMng.Instance.RiftPlayer.UnlockedSkillsIDs.Count <= 1;
		}
	}
	
	public bool PrismaticMode {
		get {
			return prismatic_mode;
		}
	}
	
	
	public Rift( Data data ) {
		SetData( data ) ;
	}
	
	protected override void SetSpecificData( string key , object value ) {
		// The hand object is created once and reused, so UpdateHand can match incoming cards
		// against existing ones by ID instead of discarding them.
		if ( key.Equals( "player_hand" ) ) {
			if ( player_hand == null ) {
				player_hand = new RiftHand();
			}
			player_hand.UpdateHand( value as List<object> );
		} else if ( key.Equals( "ai_hand" ) ) {
			if ( ai_hand == null ) {
				ai_hand = new RiftHand();
			}
			ai_hand.UpdateHand( value as List<object> );
		} else if ( key.Equals( "picks" ) ) {
			// Rebuilt on every update. Each card is given its array index as "position" and marked
			// "pickable" before construction, so the third element gets position 2.
			picks = new List<RiftCard>();
			int index = 0;
			foreach( object json in value as List<object> ) {
				Data cowData = new Data( json );
				cowData.AddSingleData("position",index);
				cowData.AddSingleData("pickable",true);
				picks.Add( new RiftCard( cowData ) );
				index++;
			}
		} else if ( key.Equals( "perks" ) ) {
			// Rebuilt on every update, with each perk tagged with its array index as "position".
			perks = new List<RiftPerk>();
			int index = 0;
			foreach( object json in value as List<object> ) {
				Data cowData = new Data( json );
				cowData.AddSingleData("position", index);
				perks.Add( new RiftPerk( cowData ) );
				index++;
			}
		} else if ( key.Equals( "win_rates" ) ) {
			win_rates = new List<int>();
			foreach( object json in value as List<object>) {
				// Entries arrive as untyped objects, so each one is converted to int individually.
				win_rates.Add( Convert.ToInt32( json ) );
			}
		} else if( key.Equals("stage") ) {
			stage = new RiftStage( new Data( value ) ) ;
		} else if( key.Equals("map") ) {
			// The root path always gets position 0. Its child paths receive their own sibling
			// indices inside RiftPath.
			map = new RiftPath( new Data( value ), 0 ) ;
		} else if( key.Equals("last_ai_perk") ) {
			Data perkData = new Data( value ) ;
			// The perk is only replaced when the payload has at least one entry. A null or empty
			// payload keeps the previous last_ai_perk.
			if( ( perkData != null ) && ( perkData.GetData() != null ) && ( perkData.GetData().Count > 0 ) ) {
				last_ai_perk = new RiftPerk( new Data( value ) ) ;
			}
		} else if( key.Equals("step") ) {
			step = Convert.ToInt32( value ) ;
			// Entering the MAP step clears the AI hand's cards but keeps the RiftHand object, so
			// later "ai_hand" updates still merge into it.
			if( ( step == (int)RiftConfig.STEP.MAP ) && ( ai_hand != null ) && ( ai_hand.Cards != null ) ) {
				ai_hand.Cards.Clear();
			}
		}
		else if( key.Equals("player_global_leader_ability") )
		{
			Data bonusData = new Data( value ) ;
			// An empty or null payload leaves the previous player leader bonus in place. Otherwise
			// the whole payload is also copied under a "bonus" key before the RiftBonus is built.
			if( (bonusData.IsNull() == false) && ( bonusData.GetData().Count > 0 ) ) {
				bonusData.AddSingleData("bonus",value);
				player_global_leader_ability = new RiftBonus( bonusData ) ;
			}
		}
		else if( key.Equals("ai_global_leader_ability") )
		{
		Data bonusData2 = new Data( value ) ;
		// Same handling as the player leader bonus, applied to the AI side.
		if( (bonusData2.IsNull() == false) && ( bonusData2.GetData().Count > 0 ) ) {
				bonusData2.AddSingleData("bonus",value);
				ai_global_leader_ability = new RiftBonus( bonusData2 ) ;
			}
		}
		// This runs for every key, including the ones handled above.
		base.SetSpecificData( key , value ) ;
	}
}
