/*
 * Node of the rift map tree. Each node holds its stage, rewards, optional raw player data and
 * child paths, and the children are built recursively from the "paths" array. A node's position is
 * its index among its siblings, supplied by the caller; Rift uses 0 for the root. The constructor
 * assigns position after SetData, so the argument overrides any "position" key in the server data.
 */
using System;
using System.Collections.Generic;


public class RiftPath : ServerObject {
	protected RiftStage stage ;
	protected int rarity ;
	protected string title ;
	protected string discoveredBy ;
	protected List<RiftPath> paths ;
	protected List<Reward> rewards ;
	protected int doneAchievementID ;
	protected bool discoveredByPlayer ;
	protected int position ;
	/// <summary>
	/// Kept as raw Data from the "player" key rather than parsed into a typed object.
	/// </summary>
	protected Data riftPlayerData ;
	protected bool isPrismatic ;
	protected bool isReward ;

	#region getters/setters
	public RiftStage Stage {
		get {
			return stage;
		}
	}

	public int Rarity {
		get {
			return rarity;
		}
	}

	public string Title {
		get {
			return title;
		}
	}

	public string DiscoveredBy {
		get {
			return discoveredBy;
		}
	}

	public List<RiftPath> Paths {
		get {
			return paths;
		}
	}

	public List<Reward> Rewards {
		get {
			return rewards;
		}
	}

	public int DoneAchievementID {
		get {
			return doneAchievementID;
		}
	}

	public bool DiscoveredByPlayer {
		get {
			return discoveredByPlayer ;
		}
	}

	public int Position {
		get {
			return position;
		}
	}

	public Data RiftPlayerData {
		get {
			return riftPlayerData;
		}
	}

	public bool IsPrismatic {
		get {
			return isPrismatic;
		}
	}

    public bool IsReward {
        get {
            return isReward;
        }
    }
    #endregion
    
    
    public RiftPath( Data data , int pos = 0 ) {
		SetData( data ) ;
		position = pos ;
	}

	protected override void SetSpecificData( string key , object value ) {

		if( key.Equals( "stage" ) ) {
			stage = new RiftStage( new Data( value ) );
		} else if( key.Equals( "paths" ) ) {
			paths = new List<RiftPath>();
			int index = 0 ;
			foreach( object json in value as List<object> ) {
				// Recursion depth follows the nesting depth of the server data. Each child
				// receives its index within this array as its position.
				paths.Add( new RiftPath( new Data( json ), index ) );
				index++;
			}
		} else if( key.Equals( "rewards" ) ) {
			rewards = new List<Reward>();
			foreach( object json in value as List<object> ) {
				rewards.Add( new Reward( new Data( json ) ) );
			}
		} else if( key.Equals( "player" ) ) {
			riftPlayerData = new Data( value ) ;
		}

		base.SetSpecificData( key , value ) ;
	}
}
