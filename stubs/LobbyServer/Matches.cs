// Stand-in for the lobby's side of matches: the game server it hosts gets the sessions ToBattle gives,
// and its finished matches come back as finish tables, awards credited to the profiles.
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Lobby.Protocol;

namespace LobbyServer
{
    public partial class Server
    {
        GameServer.Server games;
        readonly Dictionary<ulong, L2C.MatchAward> awards = new Dictionary<ulong, L2C.MatchAward>();

        /// <summary>Sends players to this game server and takes its match results.</summary>
        public void HostGames(GameServer.Server games)
        {
            this.games = games;
            GameServerPort = games.Port;
            games.MatchFinished += MatchFinished;
        }

        void AddToMatch(Account account)
        {
            if (games != null)
                games.AddSession(account.matchId, account.sessionKey, account.id, account.users, catalogue.items, catalogue.cards);
        }

        /// <summary>
        /// The finish table of the match; every player gets the league's win or lose bundle, a counted win or loss, its rating
        /// change and kills, and a winner the league's chest.
        /// </summary>
        void MatchFinished(GameServer.MatchResult result)
        {
            lock (sync)
            {
                ulong winner = result.score1 > result.score2 ? 1UL : result.score2 > result.score1 ? 2UL : 0;
                var table = new L2C.MatchFinishTable { matchId = result.matchId, success = true, score1 = result.score1, score2 = result.score2, matchFinishUserInfo = new ES.Table<MatchFinishUserInfo>() };
                foreach (var user in result.users.OrderBy(u => u.Key))
                {
                    var score = user.Value.score;
                    bool won = user.Value.team == winner;
                    table.matchFinishUserInfo.Add(user.Key, new MatchFinishUserInfo { team = user.Value.team, score = score.score, kills = score.kills + score.zombieKills, deaths = score.deaths });
                    Account account;
                    if (!accounts.TryGetValue(user.Key, out account))
                        continue;
                    var award = catalogue.items.leagueAward.GetCopy(account.users.rating.GetCopy(account.id).league);
                    ulong bundle = won ? award.winBundle : award.loseBundle;
                    GiveBundle(account, bundle, null);
                    account.users.matchesCount.Assign(account.id, (ref MatchesCount row, bool w) => { if (w) row.wins++; else row.losses++; }, won);
                    Rate(account, won);
                    if (won && award.extract != 0)
                        Give(account, award.extract, 1, 0, null);
                    CountKills(account, score.kills + score.zombieKills);
                    awards[account.id] = new L2C.MatchAward { matchId = result.matchId, receivedAwards = new[] { new L2C.MatchAwardInfo { bundle = bundle, amount = 1 } } };
                }
                finishedMatches[result.matchId] = table;
                Log("Match " + result.matchId + " finished " + result.score1 + ":" + result.score2);
            }
        }

        /// <summary>
        /// A win adds 25 to the rating and, at the league's top, moves up a league with its award; a loss takes 25 off, not
        /// below nought or the league's floor, as the client counts a left match.
        /// </summary>
        void Rate(Account account, bool won)
        {
            var rating = account.users.rating.GetCopy(account.id);
            var leagues = catalogue.items.league;
            var league = leagues.GetCopy(rating.league);
            rating.score = won ? rating.score + 25 : rating.score - 25 < 0 ? 0 : System.Math.Max(rating.score - 25, league.decreaseRating);
            int next = System.Array.IndexOf(leagues.ids, rating.league) + 1;
            if (won && rating.score >= league.increaseRating && next < leagues.count)
            {
                rating.league = leagues.ids[next];
                LeagueIncreaseAward increase;
                if (catalogue.items.leagueIncreaseAward.TryGetCopy(rating.league, out increase))
                    GiveBundle(account, increase.bundle, null);
            }
            account.users.rating.AddReplace(account.id, rating);
        }

        /// <summary>The match's kills are added to the account's "kills" achievement, which quests count.</summary>
        void CountKills(Account account, int kills)
        {
            ulong achievement = catalogue.items.achievement.First(a => a.name == "kills");
            ulong granted = account.users.grantedAchievement.First(a => a.achievement == achievement);
            if (granted == 0)
                account.users.grantedAchievement.Add(NewId(), new GrantedAchievement { account = account.id, achievement = achievement, amount = kills });
            else
                account.users.grantedAchievement.Assign(granted, (ref GrantedAchievement row, int n) => row.amount += n, kills);
        }

        /// <summary>The award of the match the client asks the finish table of, once.</summary>
        void SendMatchAward(Connection c, Account account, ulong matchId)
        {
            L2C.MatchAward award;
            if (awards.TryGetValue(account.id, out award) && award.matchId == matchId)
            {
                awards.Remove(account.id);
                Reply(c, award);
            }
        }
    }
}
