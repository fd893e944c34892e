/*
 * Fills a two-team scoreboard from game state. Awake finds each team's six player rows and the
 * timer labels under the window's canvas. Init builds one prepared query over scores, connection
 * ratings, clients and accounts, and stores a delegate in updateTeamInfo that refreshes one team
 * per call. For that team the delegate gathers up to six clients, adds total and live scores,
 * sorts the rows, writes them into the labels and blanks unused rows, then updates the time-left
 * text from the match state. canvasGroup starts at alpha 0.
 */
namespace GameClient.UI.HUD
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ES;

    using Common;
    using Common.Game;

    using GameClient.UI.MainMenu;

    using Managers;

    using UnityEngine;
    using UnityEngine.UI;

    public abstract class StatsWindow : MonoBehaviour
    {
        /// <summary>
        /// Snapshot of one scoreboard row, rebuilt on every refresh; selected marks the local
        /// client's row.
        /// </summary>
        private struct PlayerInfo
        {
            public PlayerInfo(string name, int score, int kills, int assists, int deaths, int ping, bool selected) : this()
            {
                this.name = name;
                this.score = score;
                this.kills = kills;
                this.assists = assists;
                this.deaths = deaths;
                this.ping = ping;
                this.selected = selected;
            }

            public string name  { get; private set; }

            public int score { get; private set; }

            public int kills { get; private set; }

            public int assists { get; private set; }

            public int deaths { get; private set; }

            public int ping { get; private set; }

            public bool selected { get; private set; }
        }

        private const int TeamsCount = 2;

        /// <summary>
        /// Row capacity per team, matching the Player1 to Player6 row objects that TeamFields looks
        /// up; further clients of a team are not shown.
        /// </summary>
        private const int PlayersCount = 6;

        protected const float ShowSpeed = 13.0f;

        protected const float HideSpeed = 7.0f;

        private Text timeLeftLabel;

        private Text timeLeftStaticLabel;

        /// <summary>
        /// Set once the two bookmark sprites have been swapped for a local player on team 2, so the
        /// swap, which would undo itself if repeated, happens at most once per window.
        /// </summary>
        private bool teamBookmarksSetted;

        class TeamFields
        {
            private class PlayerFields
            {
                /// <summary>
                /// The order must match the order of a row's child objects, because PlayerFields
                /// binds label i to child i; deaths comes before assists here, so the fourth child
                /// is the deaths cell.
                /// </summary>
                public enum LabelNames
                {
                    name,
                    score,
                    kills,
                    deaths,
                    assists,
                }

                public Text[] Labels = new Text[Enum.GetValues(typeof(LabelNames)).Length];
                private Image[] labelBackgrounds = new Image[Enum.GetValues(typeof(LabelNames)).Length];

                /// <summary>
                /// Each child of the row holds a background Image, and that Image's first child
                /// carries the Text.
                /// </summary>
                public PlayerFields(Transform playerFildTransform)
                {
                    for (int i = 0; i < Labels.Length; i++)
                    {
                        labelBackgrounds[i] = playerFildTransform.GetChild(i).GetComponent<Image>();
                        Labels[i] = labelBackgrounds[i].transform.GetChild(0).GetComponent<Text>();
                    }
                }

                static readonly Color32 selectedBgColor = new Color32(174, 124, 79, 255);
                static readonly Color32 neutralBgColor = new Color32(83, 92, 100, 255);

                static readonly Color32 selectedLabelColor = Color.white;
                static readonly Color32 neutralLabelColor = new Color32(165, 168, 172, 255);

                /// <summary>
                /// Reading checks only the score cell's background; writing recolors every cell's
                /// background and text to the selected or neutral pair.
                /// </summary>
                public bool isSelected
                {
                    get { return labelBackgrounds[(int)LabelNames.score].color == (Color)selectedBgColor; }
                    set
                    {
                        Color32 c1 = value ? selectedBgColor : neutralBgColor;
                        Color32 c2 = value ? selectedLabelColor : neutralLabelColor;

                        for (int i = 0; i < Labels.Length; i++)
                        {
                            labelBackgrounds[i].color = c1;
                            Labels[i].color = c2;
                        }
                    }
                }
            }

            public Image bookmarkImage;
            private readonly PlayerFields[] players;

            /// <summary>
            /// team is 1-based and forms paths such as Team1/Players/Player3 under the given
            /// transform.
            /// </summary>
            public TeamFields(Transform transform, int team)
            {
                this.players = new PlayerFields[PlayersCount];

                this.bookmarkImage = transform.Find("Team" + team + "/Headers/Bookmark").GetComponent<Image>();

                for (int i = 0; i < PlayersCount; i++)
                {
                    int index = i + 1;
                    RectTransform playersFild = transform.Find("Team" + team + "/Players/Player" + index).GetComponent<RectTransform>();
                    this.players[i] = new PlayerFields(playersFild);
                }
            }

            /// <summary>
            /// Blanks every label of row index and removes its highlight.
            /// </summary>
            public void ClearPlayerInfo(int index)
            {
                SetPlayerInfo(index, "", "", "", "", "", "", false);
            }

            /// <summary>
            /// Writes rows 0 to Count-1 in list order, so the list must hold no more than
            /// PlayersCount entries to stay inside the row array.
            /// </summary>
            public void UpdatePlayersInfo(List<PlayerInfo> playersInfo)
            {
                for (int i = 0; i < playersInfo.Count; i++)
                {
                    SetPlayerInfo(
                        i,
                        playersInfo[i].name,
                        playersInfo[i].score.ToString(),
                        playersInfo[i].kills.ToString(),
                        playersInfo[i].assists.ToString(),
                        playersInfo[i].deaths.ToString(),
                        playersInfo[i].ping.ToString(),
                        playersInfo[i].selected);
                }
            }

            private void SetPlayerInfo(int index, string name, string score, string kills, string assists, string deaths, string ping, bool selected)
            {
                PlayerFields player = this.players[index];

                player.Labels[(int)PlayerFields.LabelNames.name].text = name;
                player.Labels[(int)PlayerFields.LabelNames.score].text = score;
                player.Labels[(int)PlayerFields.LabelNames.kills].text = kills;
                player.Labels[(int)PlayerFields.LabelNames.assists].text = assists;
                player.Labels[(int)PlayerFields.LabelNames.deaths].text = deaths;

                player.isSelected = selected;
            }
        }

        private TeamFields[] teams;

        protected CanvasGroup canvasGroup;

        /// <summary>
        /// Null until Init runs; it is called with a window and a team, and team must be 1 or 2
        /// because it indexes teams after subtracting one.
        /// </summary>
        protected static Action<StatsWindow, ulong> updateTeamInfo;

        public static void Init(QueryExecutor queryExecutor)
        {
            updateTeamInfo = MakeProcessorUpdateTeamInfo(queryExecutor);
        }

        /// <summary>
        /// Prepares the query once and returns a closure that reuses it; each call walks rows that
        /// join scores, connection ratings and clients, and, through client.user, accounts.
        /// </summary>
        private static Action<StatsWindow, ulong> MakeProcessorUpdateTeamInfo(QueryExecutor queryExecutor)
        {
            var query =
                new Query().
                    Join<MatchStateTables>().
                    Components<ClientScore, ClientScore>((MatchStateTables ts) => ts.totalScore, (MatchStateTables ts) => ts.liveScore).
                    Join<GameStateTables>().
                    Components<ConnectionRating, Client>((GameStateTables ts) => ts.connectionRating, (GameStateTables ts) => ts.client).
                    Join<UserTables>((GameStateTables ts) => ts.client, (Client c) => c.user).
                    Components<Account>((UserTables ts) => ts.account).
                    Prepare(queryExecutor);

            return
                (self, team) =>
                {
                    var gs = GameMatch.instance.gamestate;

                    var ts = gs.tables;
            
                    // Teams are numbered from 1 while the teams array is 0-based, so team 2 maps
                    // to teams[1].
                    var teamIndex = (int)team - 1;
                    var playerIndex = 0;

                    var teamUI = self.teams[teamIndex];
                    var playersInfo = new List<PlayerInfo>();

                    query.Exec(
                        gs, gs.matchState, ts, gs.profiles,
                        (GameState gs2, ulong scoreID, ref ClientScore totalScore, ref ClientScore liveScore, ulong clientID, ref ConnectionRating connectionRating, ref Client client, ulong userID, ref Account user) =>
                        {
                            // playerIndex counts the rows taken, so once six clients of this team
                            // are collected later matches are ignored.
                            if (client.team == team && playerIndex < PlayersCount)
                            {
                                // Shown stats add total and live values, e.g. 12 kills plus 3 live
                                // kills shows 15; selected is true only for the local client's
                                // row.
                                playersInfo.Add(new PlayerInfo(user.login, totalScore.score + liveScore.score, totalScore.kills + liveScore.kills, totalScore.assists + liveScore.assists, totalScore.deaths + liveScore.deaths, (int)(connectionRating.lerpTime * ((1.0f / 60) * 2000)), GameMatch.instance.localClientID == clientID));

                                ++playerIndex;

                                // When the local client is on team 2, the two teams' bookmark
                                // sprites are exchanged once.
                                if (!self.teamBookmarksSetted
                                    && (GameMatch.instance.localClientID == clientID)
                                    && (team == 2))
                                {
                                    self.teams[0].bookmarkImage.SwapSprites(self.teams[1].bookmarkImage);

                                    self.teamBookmarksSetted = true;
                                }
                            }
                        });

                    // Sorting happens before writing, so row order follows rank rather than query
                    // order.
                    playersInfo.Sort(ComparePlayerInfoByScore);

                    teamUI.UpdatePlayersInfo(playersInfo);

                    // Starts after the last filled row: with 4 players, rows 4 and 5 are blanked,
                    // clearing values left by earlier refreshes.
                    for (int i = playerIndex; i < PlayersCount; i++)
                    {
                        teamUI.ClearPlayerInfo(i);
                    }

                    MatchState matchState;
                    // If no match state is found under key 1, the method returns after the rows
                    // are updated and leaves the timer labels as they were.
                    if (!gs.matchState.matchState.TryGetCopy(1, out matchState))
                    {
                        return;
                    }
                    
                    if (matchState.matchMode == MatchMode.Play)
                    {
                        // The difference is divided by 30, and the result is shown as its quotient
                        // and remainder by 60: a result of 125 prints 02:05.
                        var leftTime = (matchState.matchModeSwitchTime - GameMatch.instance.gamestate.Time) / 30;

                        self.timeLeftLabel.text = string.Format("{0:00}:{1:00}", leftTime / 60, leftTime % 60);
                        self.timeLeftStaticLabel.text = LocalizationManager.instance.GetLocalizedValue("UntilTheEndOfTheMatch");
                    }
                    else
                    {
                        self.timeLeftLabel.text = "";
                        self.timeLeftStaticLabel.text = "";
                    }
                };
        }

        /// <summary>
        /// Binds every label once; the window begins invisible through alpha 0, and each looked-up
        /// path must exist or GetComponent is called on null and throws.
        /// </summary>
        protected virtual void Awake()
        {
            var transform = this.transform.Find("StatsWindowCanvas/StatsWindow");

            this.canvasGroup = transform.GetComponent<CanvasGroup>();
            this.canvasGroup.alpha = 0.0f;

            this.teams = new TeamFields[TeamsCount];
            for (int i = 0; i < TeamsCount; i++)
            {
                this.teams[i] = new TeamFields(transform, i + 1);
            }

            this.timeLeftLabel = transform.Find("TimeLeft").GetComponent<Text>();
            this.timeLeftStaticLabel = transform.Find("TimeLeftStatic").GetComponent<Text>();
        }

        /// <summary>
        /// Orders from best to worst: higher score first, then more kills, then reversed name
        /// comparison; e.g. two players on score 10 with 4 and 2 kills put the 4-kill player first.
        /// </summary>
        private static int ComparePlayerInfoByScore(PlayerInfo player1, PlayerInfo player2)
        {
            if (player1.score < player2.score)
            {
                return 1;
            }
            if (player1.score > player2.score)
            {
                return -1;
            }

            if (player1.kills < player2.kills)
            {
                return 1;
            }
            if (player1.kills > player2.kills)
            {
                return -1;
            }
            return player2.name.CompareTo(player1.name);
        }
    }
}
