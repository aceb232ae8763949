/*
 * Card in a rift hand or pick list. It is built either from server data or from a local Card at a
 * given level and state. The same instance can receive server data repeatedly, because
 * RiftHand.UpdateHand calls SetData on cards it already holds. SetSpecificData therefore drops a
 * cached Clan whose ID no longer matches, and the Clan getter later fetches the correct one from
 * ClansMng.
 */
using System;

public class RiftCard : ServerObject {
	private int id;
	private int id_character;
	private int id_faction;
	private string name;
	private int id_clan;
	private Clan clan;
	private int min_level;
	private int level;
	private int max_level;
	private int power;
	protected string rarity;
	/// <summary>
	/// The is leader 
	/// </summary>
	protected bool isLeader;
	/// <summary>
	/// The is Oculus
	/// </summary>
	protected bool isOculus;
	/// <summary>
	/// The is meteora 
	/// </summary>
	protected bool isMeteora;
	/// <summary>
	/// The is noel 
	/// </summary>
	protected bool isNoel;
	/// <summary>
	/// The is miss 
	/// </summary>
	protected bool isMiss;
	private string state;
	private bool pickable;
	
	/// <summary>
	/// Stays -1 until server data or a caller sets it. RiftHand sorts cards by this value and
	/// groups them into slots with it.
	/// </summary>
	private int position = -1 ;
	
	public int Position {
		get {
			return position ;
		}
		set {
			position = value ;
		}
	}
	
	public int ID {
		get {
			return id ;
		}
	}
	
	public int CharacterID {
		get {
			return id_character ;
		}
	}
	
	public int FactionID {
		get {
			return id_faction ;
		}
	}
	
	public string Name {
		get {
			return name ;
		}
	}
	
	public int ClanID {
		get {
			return id_clan ;
		}
	}
	
	public Clan Clan {
		get {
			// The clan is resolved lazily and cached. Assigning through the setter, or having
			// SetSpecificData clear the cache, controls when the next lookup happens.
			if( clan == null ) {
				clan = ClansMng.Instance.GetClan( id_clan ) ;
			}
			return clan ;
		}
		set {
			clan = value ;
		}
	}
	
	public int MinLevel {
		get {
			return min_level ;
		}
	}
	
	public int Level {
		get {
			return level ;
		}
	}
	
	public int MaxLevel {
		get {
			return max_level ;
		}
	}
	
	public int Power {
		get {
			return power ;
		}
	}
	
	public RarityConfig.RARITIES Rarity {
		get {
			return RarityConfig.ToRarity(rarity);
		}
	}

	public bool IsLeader {
		get {
			// Computed from id_clan rather than the isLeader field. The ternary selects the clan
			// ID to compare against based on ServerConfig.IsDevBuild().
			return ServerConfig.IsDevBuild() ? id_clan == 36 : id_clan == 36;
		}
	}

	public bool IsOculus {
		get {
			// Computed from id_clan rather than the isOculus field. The clan ID compared against
			// differs between dev builds and other builds.
			return ServerConfig.IsDevBuild() ? id_clan == 69 : id_clan == 56;
		}
	}

	public bool IsMeteora {
		get {
			return isMeteora;
		}
	}

	public bool IsNoel {
		get {
			return isNoel;
		}
	}

	public bool IsMiss {
		get {
			return isMiss;
		}
	}
	
	public string State {
		get {
			return state ;
		}
	}
	
	public bool Pickable {
		get {
			return pickable ;
		}
	}
	
	/// <summary>
	/// Builds a card from a local Card definition. id and power are set to 0, and position stays
	/// -1, because there is no server record behind this card.
	/// </summary>
	public RiftCard( Card c , int l , string s ) {
		name = c.Name ;
		min_level = c.LevelMin ;
		max_level = c.LevelMax ;
		level = l ;
		state = s ;
		power = 0 ;
		clan = c.Clan ;
		id_clan = c.ClanID ;
		id_faction = c.FactionID;
		id_character = c.ID ;
		id = 0 ;
		isMeteora = c.IsMeteora;
		isNoel = c.IsNoel;
		isMiss = c.IsMiss;
	}
	
	public RiftCard( Data data ) {
		SetData( data );
	}
	
	protected override void SetSpecificData ( string key, object value ) {
		if( key.Equals( "id_clan" ) ) {
			// The cache is cleared only when a clan is already resolved and its ID differs from
			// the incoming one. A null cache is left for the lazy lookup to fill.
			if( ( clan != null ) && ( clan.ID != Convert.ToInt32( value ) ) ) {
				clan = null ;
			}
		}
		else if( key.Equals( "level_max" ) )
		{
			// Stores the server's "level_max" key in max_level before the base handling runs.
			max_level = Convert.ToInt32( value ) ;
		}
		
		base.SetSpecificData( key, value );
	}
}
