/// <summary>
/// Read-only view of one cauldron crafting job (recipe, start time, crafted character, completion
/// flag); the constructor hands the server Data to the inherited SetData, and nothing here writes
/// the fields afterwards.
/// </summary>
public class CauldronCraft : ServerObject
{
	private int id_recipe = 0;
	private long time_start = 0;

	private int id_crafted_character = 0;

	private bool is_complete = false;

	public int RecipeID { get { return id_recipe; } }
	public long StartTime { get { return time_start; } }

	public int CraftCharacterID { get { return id_crafted_character; } }

	public bool IsComplete { get { return is_complete; } }

	public CauldronCraft(Data data)
	{
		SetData(data);
	}
}
