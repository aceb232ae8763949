/// <summary>
/// Read-only achievement record with an ID, rarity, title and description. It adds no parsing of
/// its own, so all of its fields are filled through the base SetData.
/// </summary>
public class RiftAchievement : ServerObject {
	protected int id ;
	protected int rarity;
	protected string title;
	protected string description;

	public int ID {
		get {
			return id;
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
	
	public string Description {
		get {
			return description;
		}
	}
	
	public RiftAchievement( Data data ) {
		SetData( data ) ;
	}
}
