namespace API
{
    /// <summary>
    /// gve_battles/resume.json の team_battle_end の値
    /// </summary>
    public class D159Resume
    {
        public enum IsEnd
        {
            InvalidAccess = -1,
            NowInBattle = 0,
            Inactivity = 1,
            NotActiveBattle = 2
        }
    }
}
