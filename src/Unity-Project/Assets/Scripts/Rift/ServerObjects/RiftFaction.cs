/*
 * Rift faction with a description and a list of bonuses. The list is rebuilt from the server array
 * on each update, with every entry parsed as a RiftFactionBonus.
 */
using System;
using System.Collections.Generic;

public class RiftFaction : ServerObject {
	protected int id;
	protected string description;
	protected List<RiftFactionBonus> bonuses;
	
	public int ID {
		get {
			return id;
		}
	}
	
	public string Description {
		get {
			return description;
		}
	}
	
	public List<RiftFactionBonus> Bonuses {
		get {
			return bonuses;
		}
	}
	
	public RiftFaction( Data data ) {
		SetData( data ) ;
	}

	protected override void SetSpecificData(string key, object value) {
		if (key.Equals("bonuses")) {
			bonuses = new List<RiftFactionBonus>();
			foreach(object json in value as List<object>) {
				bonuses.Add(new RiftFactionBonus(new Data(json)));
			}
		}
		
		base.SetSpecificData(key, value);
	}
}
