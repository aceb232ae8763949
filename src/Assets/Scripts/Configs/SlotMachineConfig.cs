/// <summary>
/// Declares an empty class with no members or values.
/// </summary>
public class SlotMachineConfig
{

}
