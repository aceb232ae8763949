using System;

/// <summary>
/// Characters are sayings in battle and in rift.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class CharacterDialogueLine : ServerObject
{
	/// <summary>
	/// These fields are set only by SetData when a server key matches the field name exactly; any
	/// other spelling leaves them at 0 or null.
	/// </summary>
	private int characterInBattleID;

	/// <summary>
	/// Gets the character in battle ID.
	/// </summary>
	/// <value>The character in battle ID.</value>
	public int CharacterInBattleID
	{
		get { return characterInBattleID; }
	}

	private int characterInTheRiftID; 

	/// <summary>
	/// Gets the character in the rift ID.
	/// </summary>
	/// <value>The character in the rift ID.</value>
	public int CharacterInTheRiftID
	{
		get 
		{ 
			return characterInTheRiftID; 
		}
	}
	
	private string text; 

	/// <summary>
	/// Gets the text of the dialog box.
	/// </summary>
	/// <value>The text.</value>
	public string Text
	{
		get 
		{ 
			return text; 
		}
	}

	/// <summary>
	/// Constructor from ws data.
	/// </summary>
	/// <param name="data">Data.</param>
	public CharacterDialogueLine(Data data)
	{
		SetData(data);
	}
}
