/*
 * Groups the tables that describe one match: settings, match mode, teams and scores. Client
 * metadata and pending score updates carry DontPack, unlike the other tables.
 */
using ES;

namespace Common.Game
{
    public class MatchStateTables : TableSet<MatchStateTables>
    {
        public Table<ScoringSettings> scoringSettings;
        public Table<TeamScore> teamScore;
        public Table<ClientScore> totalScore;
        public Table<ClientScore> bestScore;
        public Table<ClientScore> liveScore;

        [DontPack]
        public Table<ClientMetaData> clientMetaData;

        [DontPack]
        public Table<UpdateTotalAndBestScore> updateTotalAndBestScore;

        public Table<MatchState> matchState;
        public Table<MatchSettings> matchSettings;
        public Table<Team> team;
    }
}
