/*
 * One clan's standings row: id, name, icon, client-clan flag, rank, previous and current scores,
 * and checkpoints.
 */
namespace Talrora.Social.Competitions
{
    public class ClanStandingsVO
    {
        public string clanId;
        public string clanName;
        public string clanIconId;
        public bool isClientClan;
        public int rank;
        public int previousScore;
        public int currentScore;
        public int[] checkpoints;
    }
}
