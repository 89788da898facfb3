/*
 * Drives the clan leaderboard tab of the competition screen. Init takes the leaderboard view from
 * the shared competition view, and Show makes it the active content. Each refresh first requests
 * contact info for every listed player and redraws only when that request completes. Init must run
 * before Show, since both use the fields it sets.
 */
using Core;
using Talrora.Managers;
using Talrora.Social.Contacts;
using Core.AsyncTasks;
using System.Linq;
using Talrora.Social.Competitions;

namespace Talrora.Social
{ 
  public class ClanLeaderboardUC : IEventHandler, ICompetitionUC
  {
    private CompetitionVH competitionVH;
    private ClanLeaderboardVH leaderboardVH;

    public ClanLeaderboardUC() { }

    public void Init(CompetitionVH competitionVH)
    {
      this.competitionVH = competitionVH;
      leaderboardVH = competitionVH.ClanLeaderboard;
    }

    public void Dispose()
    {
      this.competitionVH = null;
    }

    public void Show()
    {
      competitionVH.SetActiveContent(leaderboardVH.gameObject);

      UpdateView();
    }

    public void Hide()
    {
      competitionVH.SetActiveContent(null);
    }

    public void Update() { }

    public void UpdateView()
    {
      var data = CompetitionDataManager.Instance;
      var entries = data.ClientClanLeaderboardVOs;

      // Contact info for every leaderboard player is fetched before drawing, and nothing is
      // redrawn until the task completes.
      ContactInfoRequest request = ContactsManager.CreateGetContactInfoRequest(entries.Select(x => x.playerContact), false);

      request.TaskCompleted += (IAsyncTask obj) =>
      {
        // The leaderboard list is read again when the request completes instead of reusing
        // entries. The league definition is looked up by the client's current league id.
        leaderboardVH.UpdateView(data.ClientClanLeaderboardVOs, ClanDataManager.LeagueDefs[data.ClientLeagueId]);
      };

      request.StartTask();
    }

    public bool HandlesTabClick(int tabIndex, ref int targetTab)
    {
      return false;
    }

    public void HandleEvent(string eventType, object eventData)
    {
      switch (eventType)
      {
        default:
          break;
      }
    }
  }
}
