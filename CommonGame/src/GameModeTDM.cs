/*
 * Runs a team match as a small state machine stored in row 1 of the match-state tables: waiting
 * for players, a frozen countdown, timed gameplay, and a finished state. UpdateMatch drives the
 * first two transitions and returns true only when gameplay starts. The isMatchOver delegate
 * reports when the gameplay or closing timer has run out, and FinishGameplay then marks the match
 * finished. InitMatchState must run first, since the other methods read row 1 of matchSettings or
 * matchState.
 */
using ES;

namespace Common.Game
{
    public class GameModeTDM
    {
        public GameState gamestate;
        public System.Func<GameState, bool> isMatchOver;
        private System.Action restartGame;

        public GameModeTDM(GameState gs, QueryExecutor queryExecutor, System.Action restartGame = null )
        {
            gamestate = gs;
            // Built once here; the returned delegate reads the match state from the GameState it
            // is given, not from this instance.
            isMatchOver = MakeIsMatchOver(queryExecutor);
            this.restartGame = restartGame;
        }

        public void InitMatchState(MatchStateTables matchState) {
            matchState.matchSettings.Add(1, new MatchSettings
            {
                mimimumAvatarsToStart = 4,
                matchDuration = 240f,
                freezeDuration = 5f,
                closingDuration = 0.25f
            });

            matchState.scoringSettings.Add(1, new ScoringSettings
            {
                teamScoreToWin = 5000,
                personalRewardForAvatar = 100,
                teamRewardForAvatar = 100,

                personalRewardForZombie = 10,
                teamRewardForZombie = 10
            });

            // Two teams with ids 1 and 2; teamScore gets one row for each.
            matchState.team.Add(1);
            matchState.team.Add(2);

            matchState.matchState.Add(1);
            matchState.teamScore.Add(1);
            matchState.teamScore.Add(2);


            matchState.Version = gamestate.Time;
        }

        public void AddClient(MatchStateTables matchState, ulong clientID)
        {
            // A new client may respawn once 3.ToTicks() has passed and is respawned automatically
            // 15.ToTicks() after that; the matchState argument is not used.
            gamestate.tables.allowRespawn.Add(clientID, new AllowRespawn
            {
                afterTime = gamestate.Time + 3.ToTicks(),
                autoRespawnTime = gamestate.Time + 3.ToTicks() + 15.ToTicks()
            });
        }

        public void RemoveClient(MatchStateTables matchState, ulong clientID)
        {
        }

        public bool UpdateMatch(MatchStateTables matchState)
        {
            // The row is edited in a local value and only takes effect when written back with
            // AddReplace.
            MatchState mst = matchState.matchState.GetCopy(1);
            if (mst.matchMode == MatchMode.WaitingForPlayers)
            {
                MatchSettings ms = matchState.matchSettings.GetCopy(1);

                // Freeze starts once the avatar count reaches mimimumAvatarsToStart, which
                // InitMatchState sets to 4; with freezeDuration 5 the switch time becomes now plus
                // 5.ToTicks().
                if (gamestate.tables.avatar.count >= ms.mimimumAvatarsToStart)
                {
                    mst.matchMode = MatchMode.Frozen;
                    mst.matchModeSwitchTime = gamestate.Time + ms.freezeDuration.ToTicks();
                    matchState.matchState.AddReplace(1, ref mst);
                    gamestate.Log.Log(Common.Debug.LogTag.Main, "Freeze time started", 0UL);
                }
            }
            else if (mst.matchMode == MatchMode.Frozen)
            {
                // restartGame runs before the mode switches to Gameplay, and the true return tells
                // the caller that gameplay has just begun.
                if (gamestate.Time >= mst.matchModeSwitchTime)
                {
                    // restartGame defaults to null, so it is only called when one was given.
                    if (restartGame != null)
                        restartGame();

                    MatchSettings ms = matchState.matchSettings.GetCopy(1);
                    mst.matchMode = MatchMode.Gameplay;
                    mst.matchModeSwitchTime = gamestate.Time + ms.matchDuration.ToTicks();
                    matchState.matchState.AddReplace(1, ref mst);
                    gamestate.Log.Log(Common.Debug.LogTag.Main, "GAMEPLAY", 0UL);
                    
                    return true;
                }
            }
            return false;
        }

        private System.Func<GameState, bool> MakeIsMatchOver(QueryExecutor queryExecutor)
        {
            Query compiledQuery = new Query().Join<MatchStateTables>().Components((MatchStateTables ts) => ts.teamScore).Prepare(queryExecutor);
            
            return (GameState gs) =>
            {
                MatchState mst = gs.matchState.matchState.GetCopy(1);
                // Gameplay and Closing both end when their switch time is reached; any other mode
                // never reports the match as over.
                if (mst.matchMode == MatchMode.Gameplay)
                {
                    if (gs.Time >= mst.matchModeSwitchTime)
                        return true;

                }
                else if (mst.matchMode == MatchMode.Closing)
                {
                    if (gs.Time >= mst.matchModeSwitchTime)
                        return true;
                }
                return false;
            };
        }

        public void FinishGameplay(MatchStateTables matchState)
        {
            MatchState matchStateRow = matchState.matchState.GetCopy(1);
            matchStateRow.matchMode = MatchMode.Finished;
            matchState.matchState.AddReplace(1, ref matchStateRow);
            // Increments Version after the mode change, which UpdateMatch does not do for its own
            // transitions.
            ++matchState.Version;
            gamestate.Log.Log(Common.Debug.LogTag.Main, "FINISH", 0UL);
        }

        public bool IsFrozen(MatchStateTables matchState)
        {
            MatchState matchStateRow = matchState.matchState.GetCopy(1);
            // Counts as frozen for any mode other than Gameplay, Closing or WaitingForPlayers, so
            // Finished is frozen too.
            return matchStateRow.matchMode != MatchMode.Gameplay && matchStateRow.matchMode != MatchMode.Closing && matchStateRow.matchMode != MatchMode.WaitingForPlayers;
        }
    }
}
