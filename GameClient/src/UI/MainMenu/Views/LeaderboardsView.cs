/*
 * Shows a nine-league leaderboard: a vertical league selector that the user drags and that snaps
 * to one league, and a scroll list of that league's top players filled from LobbyNet.leaderboards.
 * Selecting a league, on enable or when a drag ends on a different league, goes through
 * RefreshTop, which sends a top request, clears the old rows and sets updateInProgress. Update
 * then polls the cached leaderboards every frame, spinning a loading image until the entry for the
 * current league appears, and then builds the rows once. The local player's row is mirrored by a
 * pinned item and by a copy that follows the row while the list scrolls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using RatingInfo = GameClient.Network.LobbyNet.Leaderboard;
using Transform = UnityEngine.Transform;

namespace GameClient.UI.MainMenu.Views {
    public class LeaderboardsView : MonoBehaviour {
        /// <summary>
        /// Cell of the league selector; UpdateLeagueItemsPositions recolors its text and glow every
        /// frame by how far the cell sits from the center.
        /// </summary>
        private class LeagueItem {
            public Transform transform;
            public Text text;
            public Image glow;
        }

        // ListBox

        private bool updateInProgress;

        private Transform listContentRoot;
        private GameObject itemTemplate;
        private GameObject separatorTemplate;
        private GameObject loadingImage;
        private RectTransform loadingImageTransform;
        private float loadingImageAngle;

        /// <summary>
        /// Row and separator instances of the current list, destroyed and cleared by RefreshTop
        /// before each new request.
        /// </summary>
        private readonly List<GameObject> items = new List<GameObject>(30);
        private readonly List<GameObject> separators = new List<GameObject>(30);

        /// <summary>
        /// Fixed copy of the local player's row; dynamicLocalItem is a clone of it made in Awake
        /// that is moved onto the list row, and dynamicLocalItemUpperLimit marks the height above
        /// which that clone is hidden.
        /// </summary>
        private GameObject localItem;
        private GameObject dynamicLocalItem;
        private Transform dynamicLocalItemUpperLimit;

        private Text localIndex;
        private Text localName;
        private Text localScore;

        private Text dynamicLocalIndex;
        private Text dynamicLocalName;
        private Text dynamicLocalScore;

        /// <summary>
        /// The list row that belongs to the local player, or null while the list is reloading or
        /// has no such row; Update uses it to decide which local copy to show.
        /// </summary>
        private GameObject localListItem;

        // LeagueSelector

        private Transform leagueSelectorTransform;
        private ScrollController leagueScrollController;
        private float leagueSelectorHeight;
        /// <summary>
        /// Index i holds the cell for league i + 1.
        /// </summary>
        private LeagueItem[] leagueItems;
        private float leagueItemHeight;
        /// <summary>
        /// Vertical offset of the whole selector: cell i sits at leagueItemsPosition +
        /// leagueItemHeight * i, so the offset runs from 0 (league 1 centered) down to minus eight
        /// cell heights (league 9 centered).
        /// </summary>
        private float leagueItemsPosition;
        /// <summary>
        /// Stored as the negated zero-based league, so it is zero or negative: league 3 is -2,
        /// which puts cell 2 at offset 0. GetCurrentLeagueIndex turns it back into the one-based
        /// league.
        /// </summary>
        private int currentLeague;
        /// <summary>
        /// Whether the selector was pressed on the previous frame, so the snap is computed once, on
        /// the frame the drag is released.
        /// </summary>
        private bool prevPressed;

        private void Awake() {
            // league selections

            List<Dropdown.OptionData> leagues = new List<Dropdown.OptionData>(9);

            for(int i = 0; i < 9; i++) {
                string name = LocalizationManager.instance.GetLocalizedValue("League_" + (i + 1));
                Sprite icon = UnityEngine.Resources.Load<Sprite>("Sprites/UI/HUD/MatchResult/League_0" + (i + 1));
                Dropdown.OptionData option = new Dropdown.OptionData(name, icon);

                leagues.Add(option);
            }

            // ListBox

            localItem = transform.Find("LocalItem*").gameObject;

            localIndex = localItem.transform.Find("Index*").GetComponent<Text>();
            localName = localItem.transform.Find("Player*").GetComponent<Text>();
            localScore = localItem.transform.Find("Score*").GetComponent<Text>();

            // The clone is parented to this view rather than to the list content, so it can be
            // drawn over the list at the list row's position.
            dynamicLocalItem = Instantiate(localItem, transform, false);

            dynamicLocalIndex = dynamicLocalItem.transform.Find("Index*").GetComponent<Text>();
            dynamicLocalName = dynamicLocalItem.transform.Find("Player*").GetComponent<Text>();
            dynamicLocalScore = dynamicLocalItem.transform.Find("Score*").GetComponent<Text>();

            dynamicLocalItem.SetActive(false);

            dynamicLocalItemUpperLimit = transform.Find("DynamicLocalItemUpperLimit*");

            listContentRoot = transform.Find("List*/Viewport*/Content*");
            itemTemplate = listContentRoot.Find("Item*").gameObject;
            // Templates stay inactive inside the content root; Update instantiates and activates
            // copies of them.
            itemTemplate.SetActive(false);
            separatorTemplate = listContentRoot.Find("Separator*").gameObject;
            separatorTemplate.SetActive(false);
            loadingImage = transform.Find("LoadingImage*").gameObject;
            loadingImage.SetActive(false);
            loadingImageTransform = loadingImage.GetComponent<RectTransform>();

            // League selector

            leagueSelectorTransform = transform.Find("LeagueSelector*");
            leagueScrollController = leagueSelectorTransform.GetComponent<ScrollController>();
            leagueSelectorHeight = leagueSelectorTransform.GetComponent<RectTransform>().rect.height;

            GameObject pattern = leagueSelectorTransform.Find("LeagueItem*").gameObject;

            leagueItems = new LeagueItem[9];

            // Cells 1 to 8 are clones of the pattern, and the pattern itself becomes cell 0, so
            // all nine cells exist before their text and sprites are set.
            for(int i = 1; i < 9; i++) {
                GameObject itemObj = Instantiate(pattern, pattern.transform.parent, false);
                LeagueItem item = new LeagueItem();

                item.transform = itemObj.transform;
                leagueItems[i] = item;
            }

            leagueItems[0] = new LeagueItem { transform = pattern.transform };

            for(int i = 0; i < 9; i++) {
                LeagueItem item = leagueItems[i];

                item.text = item.transform.FindChildComponent<Text>("Text*");
                item.text.text = LocalizationManager.instance.GetLocalizedValue("League_" + (i + 1));

                Image image = item.transform.FindChildComponent<Image>("Image*");
                image.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/UI/HUD/MatchResult/League_0" + (i + 1));
                item.glow = item.transform.FindChildComponent<Image>("Glow*");
            }

            // The cell height is the step used both for placing cells and for turning a drag
            // offset into a league.
            leagueItemHeight = pattern.GetComponent<RectTransform>().sizeDelta.y;

            // Moved to the end of the sibling order so the gradients are drawn over the cloned
            // cells, which were appended after them.
            leagueSelectorTransform.Find("Gradient1*").SetAsLastSibling();
            leagueSelectorTransform.Find("Gradient2*").SetAsLastSibling();
            leagueSelectorTransform.Find("Gradient3*").SetAsLastSibling();

            RefreshTop();
        }

        /// <summary>
        /// Converts currentLeague back to the one-based league, e.g. -2 gives 2 + 1 = 3; this
        /// relies on currentLeague never being positive.
        /// </summary>
        private ulong GetCurrentLeagueIndex() {
            return (ulong)(currentLeague * -1) + 1;
        }

        private void RefreshTop() {
            UpdateLeagueItems();

            // The answer is not awaited here; Update polls LobbyNet.leaderboards for this league
            // index every frame.
            Network.LobbyNet.instance.SendLeaderboardTopRequest(GetCurrentLeagueIndex());
            updateInProgress = true;
            loadingImage.SetActive(true);

            foreach(GameObject item in items) {
                Destroy(item);
            }

            foreach(GameObject separator in separators) {
                Destroy(separator);
            }

            items.Clear();
            separators.Clear();

            // Both local copies stay hidden until Update knows where the local player stands in
            // the new list.
            localItem.SetActive(false);
            dynamicLocalItem.SetActive(false);

            localListItem = null;
        }

        public void ResetLeagueSelector() {
            // Centers the selector on the player's own league (league 4 gives currentLeague -3),
            // places the cells there without animation, then requests that league's top.
            currentLeague = ((int)Network.LobbyNet.instance.CurrentProfile.Rating.league - 1) * -1;
            leagueItemsPosition = leagueItemHeight * currentLeague;
            UpdateLeagueItemsPositions(true);
            RefreshTop();
        }

        public void OnEnable() {
            ResetLeagueSelector();
        }

        private void UpdateLeagueItems() {
            // While dragging, the vertical pointer delta is scaled from screen pixels to selector
            // height and added to the offset, which is clamped between 0 and minus eight cell
            // heights.
            if(leagueScrollController.IsPressed) {
                leagueItemsPosition += leagueScrollController.Delta.y / Screen.height * leagueSelectorHeight;
                leagueItemsPosition = Mathf.Clamp(leagueItemsPosition, -leagueItemHeight * 8, 0);
                prevPressed = true;
            } else {
                // On release the offset is rounded to a league: each whole cell moved counts, and
                // a remainder beyond a third of a cell counts as one more. With height 100 and
                // currentLeague -2 (position -200), releasing at -130 gives delta 70, no whole
                // cell, but 70 > 33.3, so currentLeague becomes -1, league 2. Releasing at -180
                // gives delta 20 and league 3 stays.
                if(prevPressed) {
                    prevPressed = false;
                    int prevLeague = currentLeague;
                    float prevPos = currentLeague * leagueItemHeight;
                    float delta = leagueItemsPosition - prevPos;

                    if(delta > 0) {
                        currentLeague += (int)(delta / leagueItemHeight);

                        if(delta % leagueItemHeight > leagueItemHeight / 3) {
                            ++currentLeague;
                        }
                    } else if(delta < 0) {
                        currentLeague += (int)(delta / leagueItemHeight);

                        // Mirror of the positive case: % keeps the sign of delta, so the remainder
                        // is compared against minus a third of a cell.
                        if(delta % leagueItemHeight < -leagueItemHeight / 3) {
                            --currentLeague;
                        }
                    }

                    // The list is cleared and requested again only when the snap actually changed
                    // the league.
                    if(prevLeague != currentLeague) {
                        RefreshTop();
                    }
                }

                // When not pressed, the offset glides toward the chosen league's position at 4.5
                // cell heights per second of unscaled time, so Time.timeScale does not slow it.
                leagueItemsPosition = Mathf.MoveTowards(leagueItemsPosition, currentLeague * leagueItemHeight, leagueItemHeight * 4.5f * Time.unscaledDeltaTime);
            }

            UpdateLeagueItemsPositions(false);
        }

        private void UpdateLeagueItemsPositions(bool force) {
            // With force the cells jump to their targets; otherwise they ease toward them with a
            // lerp scaled by frame time.
            for(int i = 0; i < 9; i++) {
                LeagueItem item = leagueItems[i];
                Vector3 targetPos = new Vector3(item.transform.localPosition.x, leagueItemsPosition + leagueItemHeight * i, item.transform.localPosition.z);

                if(force) {
                    item.transform.localPosition = targetPos;
                } else {
                    item.transform.localPosition = Vector3.Lerp(item.transform.localPosition, targetPos, Time.unscaledDeltaTime * 10);
                }

                // colorParam is the cell's distance from the center in cell heights, capped at 1:
                // y = 0 gives 0, and y of one cell height or more either way gives 1. At 0 the
                // text is white and the glow opaque; at 1 the text is dim and the glow
                // transparent.
                float colorParam = (item.transform.localPosition.y + leagueItemHeight) / leagueItemHeight;
                colorParam = Mathf.Clamp(colorParam, 0, 2);
                colorParam--;
                colorParam = Mathf.Abs(colorParam);

                item.text.color = Color.Lerp(Color.white, new Color(0.4f, 0.4f, 0.3f), colorParam);
                item.glow.color = new Color(1, 1, 1, 1 - colorParam);
            }
        }

        private void Update() {
            UpdateLeagueItems();

            // When the list row is below the pinned local item, the pinned item is shown;
            // otherwise the clone is shown only while it is below the upper limit mark. The clone
            // is moved onto the row every frame either way; all comparisons use world-space y.
            if(localListItem != null) {
                bool itemsContainsLocalItem = localListItem.transform.position.y < localItem.transform.position.y;
                localItem.SetActive(itemsContainsLocalItem);
                bool showLocalItem = !itemsContainsLocalItem && dynamicLocalItem.transform.position.y < dynamicLocalItemUpperLimit.transform.position.y;
                dynamicLocalItem.SetActive(showLocalItem);
                dynamicLocalItem.transform.position = localListItem.transform.position;
            }

            if(!updateInProgress) {
                return;
            }

            ulong leagueIndex = GetCurrentLeagueIndex();

            RatingInfo ratingInfo;

            // waiting loading

            if(!Network.LobbyNet.instance.leaderboards.TryGetValue(leagueIndex, out ratingInfo)) {
                // The loading image turns at 180 degrees per second of unscaled time until the
                // league's entry appears.
                loadingImageAngle += Time.unscaledDeltaTime * 180;
                loadingImageAngle %= 360;
                loadingImageTransform.localRotation = Quaternion.Euler(0, 0, loadingImageAngle);
                return;
            }

            // Clearing the flag makes this a one-time build per request, so the rows are not
            // recreated on the next frame.
            updateInProgress = false;
            loadingImage.SetActive(false);

            // check local profile on top

            int localIndex = -1;

            // localIndex becomes the local player's position in the server list, or stays -1 if
            // the player is absent.
            for(int i = 0; i < ratingInfo.ids.Length; i++) {
                if(ratingInfo.ids[i] == Network.LobbyNet.instance.CurrentProfile.UserId) {
                    localIndex = i;
                    break;
                }
            }

            // update local item in top (in case when local score was updated)

            ulong[] ids;
            string[] names;
            int[] scores;

            // When viewing the player's own league, with the player missing from a non-empty list
            // and the profile score at least the last listed score, the profile score takes a
            // place in the top. The arrays are copied so the cached leaderboard stays unchanged,
            // and the first entry whose score is not above the player's is overwritten. Scores 50,
            // 40, 30 with a profile score of 35 overwrite the third entry; the list length stays
            // the same.
            if(ratingInfo.ids.Length != 0 && leagueIndex == Network.LobbyNet.instance.CurrentProfile.Rating.league && localIndex == -1 && Network.LobbyNet.instance.CurrentProfile.Rating.score >= ratingInfo.scores[ratingInfo.scores.Length - 1]) {
                ids = new ulong[ratingInfo.ids.Length];
                names = new string[ratingInfo.names.Length];
                scores = new int[ratingInfo.scores.Length];

                System.Array.Copy(ratingInfo.ids, ids, ratingInfo.ids.Length);
                System.Array.Copy(ratingInfo.names, names, ratingInfo.names.Length);
                System.Array.Copy(ratingInfo.scores, scores, ratingInfo.scores.Length);

                for(int i = 0; i < ids.Length; i++) {
                    if(scores[i] <= Network.LobbyNet.instance.CurrentProfile.Rating.score) {
                        ids[i] = Network.LobbyNet.instance.CurrentProfile.UserId;
                        names[i] = Network.LobbyNet.instance.CurrentProfile.PlayerName;
                        scores[i] = Network.LobbyNet.instance.CurrentProfile.Rating.score;
                        break;
                    }
                }
            } else {
                // Here the cached arrays are used directly, so the score update and reordering
                // below also change the data held in LobbyNet.leaderboards.
                ids = ratingInfo.ids;
                names = ratingInfo.names;
                scores = ratingInfo.scores;

                // If the player is listed with a score that differs from the profile, the profile
                // score is written in and all three arrays are reordered together by descending
                // score. Because equal scores are swapped too, entries with the same score can
                // change places.
                if(localIndex != -1 && scores[localIndex] != Network.LobbyNet.instance.CurrentProfile.Rating.score) {
                    scores[localIndex] = Network.LobbyNet.instance.CurrentProfile.Rating.score;

                    for(int i = 0; i < scores.Length - 1; ++i) {
                        for(int j = i + 1; j < scores.Length; ++j) {
                            if(scores[i] <= scores[j]) {
                                ulong temp = ids[i];
                                ids[i] = ids[j];
                                ids[j] = temp;

                                int score = scores[i];
                                scores[i] = scores[j];
                                scores[j] = score;

                                string name = names[i];
                                names[i] = names[j];
                                names[j] = name;
                            }
                        }
                    }
                }
            }

            // Each row gets its own separator, and the displayed rank is the array position plus
            // one.
            for(int i = 0; i < names.Length; ++i) {
                GameObject itemInstance = Instantiate(itemTemplate, listContentRoot, false);

                GameObject separatorInstance = Instantiate(separatorTemplate, listContentRoot, false);
                separatorInstance.SetActive(true);
                separators.Add(separatorInstance);

                Text indexText = itemInstance.transform.Find("Index*").GetComponent<Text>();
                Text nameText = itemInstance.transform.Find("Player*").GetComponent<Text>();
                Text scoreText = itemInstance.transform.Find("Score*").GetComponent<Text>();

                indexText.text = (i + 1).ToString();
                nameText.text = names[i];
                scoreText.text = scores[i].ToString();

                // The player's row is highlighted and its texts are copied into both local items;
                // setting localListItem here hands their visibility over to Update.
                if(ids != null && ids[i] == Network.LobbyNet.instance.CurrentProfile.UserId) {
                    itemInstance.transform.Find("Select*").gameObject.SetActive(true);
                    localListItem = itemInstance;
                    this.localIndex.text = indexText.text;
                    this.localName.text = nameText.text;
                    this.localScore.text = scoreText.text;
                    dynamicLocalIndex.text = this.localIndex.text;
                    dynamicLocalName.text = this.localName.text;
                    dynamicLocalScore.text = this.localScore.text;
                }

                itemInstance.SetActive(true);
                items.Add(itemInstance);
            }

            // if we not find local item in top
            if(localListItem == null) {
                // When the player is not in the list, the server rank and score are shown if the
                // rank is not -1; otherwise a placeholder rank with the profile score is shown,
                // but only while the player's own league is displayed.
                if(ratingInfo.localRank != -1) {
                    // local item in current league
                    this.localIndex.text = ratingInfo.localRank.ToString();
                    localName.text = Network.LobbyNet.instance.CurrentProfile.PlayerName;
                    localScore.text = ratingInfo.localScore.ToString();
                    dynamicLocalIndex.text = this.localIndex.text;
                    dynamicLocalName.text = localName.text;
                    dynamicLocalScore.text = localScore.text;
                    localItem.SetActive(true);
                } else if(Network.LobbyNet.instance.CurrentProfile.Rating.league == leagueIndex) {
                    // local item not rated on server and show in local league
                    this.localIndex.text = "---";
                    localName.text = Network.LobbyNet.instance.CurrentProfile.PlayerName;
                    localScore.text = Network.LobbyNet.instance.CurrentProfile.Rating.score.ToString();
                    dynamicLocalIndex.text = this.localIndex.text;
                    dynamicLocalName.text = localName.text;
                    dynamicLocalScore.text = localScore.text;
                    localItem.SetActive(true);
                }
            }
        }
    }
}
