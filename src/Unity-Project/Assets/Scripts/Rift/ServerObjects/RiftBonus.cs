/*
 * Rift bonus whose target and affected positions are stored as ints and read back as RiftConfig
 * enums. It also carries a strength for normal play and a separate strength for prismatic play.
 */
using UnityEngine;

public class RiftBonus : ServerObject {
	protected int id ;
	protected int id_affects ;
	protected int id_affects_position ;
	
	protected float value ;
	protected float value_prismatic ;
	
	public int ID {
		get {
			return id;
		}
	}
	
	public RiftConfig.BONUS_AFFECTS Affects {
		get {
			return (RiftConfig.BONUS_AFFECTS)id_affects ;
		}
	}
	
	public RiftConfig.BONUS_AFFECTS_POSITIONS AffectsPositions {
		get {
			return (RiftConfig.BONUS_AFFECTS_POSITIONS)id_affects_position ;
		}
	}
	
	/// <summary>
	/// Returns only the magnitude, so the sign is dropped: a stored value of -0.5 gives 0.5.
	/// PrismaticIntensity does the same for value_prismatic.
	/// </summary>
	public float Intensity {
		get {
			return Mathf.Abs(value) ;
		}
	}
	
	public float PrismaticIntensity {
		get {
			return Mathf.Abs( value_prismatic ) ;
		}
	}
	
	
	public RiftBonus( Data data ) {
		SetData( data ) ;
	}
}
