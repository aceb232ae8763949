using System;
using System.Collections.Generic;

/// <summary>
/// List a Dialogues.
/// </summary>
/// <seealso cref="ServerObject" />
[Serializable]
public class CharacterDialogue : ServerObject
{
	private int id;
	
	/// <summary>
	/// Gets the ID.
	/// </summary>
	/// <value>The ID.</value>
	public int ID
	{ 
		get { return id; } 
	}

	private List<CharacterDialogueLine> lines; 

	/// <summary>
	/// Gets the lines of the Dialogue.
	/// </summary>
	/// <value>The lines.</value>
	public List<CharacterDialogueLine> Lines
	{
		get 
		{ 
			return lines; 
		}
	}

	/// <summary>
	/// Constructor from ws data.
	/// </summary>
	/// <param name="data">Data.</param>
	public CharacterDialogue(Data data)
	{
		SetData(data);
	}
	
	/// <summary>
	/// Called when [set data].
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	protected override void SetSpecificData(string key, object value)
	{
		if (key.Equals("Lines"))
		{
			// "Lines" does not match the field name lines because field lookup is case-sensitive,
			// so it lands here. Each call rebuilds the list. The value must be a list, and items
			// that are not dictionaries become empty lines.
			lines = new List<CharacterDialogueLine>();
			foreach (object o in value as List<object>)
			{
				lines.Add(new CharacterDialogueLine(new Data(o)));
			}
		}
		
		base.SetSpecificData(key, value);
	}
}
