/*
 * Enumerates eight kinds of invalid action, covering storage, locks, clan and competition cases.
 */
namespace Talrora.GameStates.World
{
	public enum InvalidActionType
	{
		OutOfStorage,
		RegionLocked,
		LevelLocked,
		QuestLocked,
		JoinClan,
		LeaveClan,
		CompetitionTabClickRejected,
		MissingCharacters
	}
}
