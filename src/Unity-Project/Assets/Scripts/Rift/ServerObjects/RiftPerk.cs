/*
 * Perk offered or applied during a rift run. Rift gives each perk its list index as its position.
 * The positions_applied list starts empty and is replaced with converted ints whenever its key
 * arrives.
 */
using System;
using System.Collections.Generic;

public class RiftPerk : ServerObject {
	private int id;
	private int rarity;
	private int value;
	private int value_prismatic;
	private int position;
	private List<int> positions_applied = new List<int>();
	
	public int ID {
		get {
			return id ;
		}
	}
	
	public int Rarity {
		get {
			return rarity ;
		}
	}
	
	public int Value {
		get {
			return value ;
		}
	}
	
	public int PrismaticValue {
		get {
			return value_prismatic ;
		}
	}
	
	public int Position {
		get {
			return position ;
		}
	}
	
	public List<int> PositionsApplied {
		get {
			return positions_applied ;
		}
	}
	
	public bool Targetable {
		get {
			// True only for perk IDs 2 and 4.
			return ( ( id == 2 ) || ( id == 4 ) ) ;
		}
	}
	
	public RiftPerk( Data data ) {
		SetData( data ) ;
	}
	
	
	protected override void SetSpecificData ( string key, object value ) {
		if( key.Equals( "positions_applied" ) ) {
			positions_applied = new List<int>() ;
			foreach( object json in value as List<object> ) {
				positions_applied.Add( Convert.ToInt32( json ) ) ;
			}
		}
		
		base.SetSpecificData( key, value );
	}
}
