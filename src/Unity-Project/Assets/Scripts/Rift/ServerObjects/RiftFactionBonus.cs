/*
 * Pairs a count with a RiftBonus. A new bonus object is built from the nested server payload
 * whenever the "bonus" key arrives.
 */
using System;

public class RiftFactionBonus : ServerObject {
	protected int count;
	protected RiftBonus bonus;

	public int Count {
		get {
			return count;
		}
	}

	public RiftBonus Bonus {
		get {
			return bonus;
		}
	}
	
	public RiftFactionBonus( Data data ) {
		SetData( data ) ;
	}

	protected override void SetSpecificData(string key, object value) {
		if(key.Equals("bonus")) {
			bonus = new RiftBonus(new Data(value));
		}
		
		base.SetSpecificData(key, value);
	}
}
