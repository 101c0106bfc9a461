/*
 * Enumerates which resource an item restores, with explicit values 0 to 2.
 */
namespace Model
{
	public enum ItemRecoveryType
	{
		HPRecovery = 0,
		MPRecovery = 1,
		ActRecovery = 2,
	}
}
