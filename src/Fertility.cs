/// <summary>
/// A perk with no behaviour of its own beyond PerkBase.
/// </summary>
public class Fertility : PerkBase
{
	public Fertility()
	{
	}
}
