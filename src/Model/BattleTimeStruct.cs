/*
 * Groups server-sync and start times with the next HP, MP and act recovery values.
 */
namespace Model
{
	
	public struct BattleTimeStruct{
		public double ServerSync;
		public double Start;
		public int NextHPRecovery;
		public int NextMPRecovery;
		public int NextActRecovery;
	}	
}
