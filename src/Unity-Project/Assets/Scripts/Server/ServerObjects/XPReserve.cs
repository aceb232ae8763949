/// <summary>
/// XP reserve with a current and a maximum amount. IsFull is true once the current amount reaches
/// or exceeds the maximum.
/// </summary>
public class XPReserve : ServerObject {
	protected int currentXP;
	public int maxXP;

	#region getters/setters
	public int CurrentXP {
		get {
			return currentXP;
		}
	}

	public int MaxXP {
		get {
			return maxXP;
		}
	}

	public bool IsFull {
		get {
			return currentXP >= maxXP;
		}
	}
	#endregion



	public XPReserve(Data data) {
		SetData(data);
	}
}
