/*
 * Builds and copies a game state and runs its per-tick steps. The main constructor takes the
 * shared table sets and adds a gameTime row and an rngState row to the game tables under entity 1.
 * Copy shares another state's references, while CopyTables copies its contents.
 * ProduceCardsActions rebuilds the card lookups from the current card tables. StartTick advances
 * the clock, the random helpers draw from the rngState row, and RunProcessors commits the game and
 * pending-achievement tables after each processor. RegisterWWW adds save, load and new-entity
 * handlers to the debug web server and registers the state and megacards sets with the editor.
 */
using System;
using System.Collections.Generic;
using Common.Debug;
using Common.Game.Physics;
using ES;

namespace Common.Game
{
	// Members of GameState.ScoreAndDeathReplaced.cs and GameState.InputAndShootingReplaced.cs that the other
	// pieces and the client call; those two files are written against another query API and are not compiled.
	public partial class GameState
	{
		public Monitor Monitor { get; private set; }
		public ILogger Log { get; private set; }

		int megaCardsVersion = -1;
        
		/// <summary>
		/// Copy assigns these dictionaries by reference, so ProduceCardsActions on any copy clears
		/// and refills the dictionaries that every sharing state uses.
		/// </summary>
		Dictionary<ulong, CardModificatorDelegate> cardModificatorActions =
            new Dictionary<ulong, CardModificatorDelegate>();

        Dictionary<ulong, List<CardFieldProcessorDelegate>> cardModificatorActions2 =
            new Dictionary<ulong, List<CardFieldProcessorDelegate>>();

        Dictionary<ulong, List<float>> cardModificatorParams2 =
            new Dictionary<ulong, List<float>>();

        public GameState(Monitor monitor,
            TableComparer comparer,
            PhyDescTables phyDescTables,
            UserTables profiles, ItemTables items, CardTables cards, MatchStateTables matchState,
            InputActionTables inputActions, NavAgentTables navTables,
            AchievementTables pendingAchievements, AchievementTables grantedAchievements)
		{
			this.comparer = comparer;
			Monitor = monitor;
			Log = monitor.Log;
			this.phyDescTables = phyDescTables;
			this.profiles = profiles;
			this.items = items;
			this.cards = cards;
			// Each state built this way gets its own empty megaCards set instead of a shared one.
			this.megaCards = new CardTables();
			this.matchState = matchState;
			this.inputActions = inputActions;
			this.navTables = navTables;
			this.pendingAchievements = pendingAchievements;
			this.grantedAchievements = grantedAchievements;

			tables = new GameStateTables();
            var gameTimeRow = new GameTime();
            gameTimeRow.time = 1;
			// Entity 1 holds the single clock row that StartTick reads, and the clock starts at
			// time 1.
			tables.gameTime.Add(1, gameTimeRow);
			tables.rngState.Add(1);
		}

		/// <summary>
		/// The new state gets its own game tables, which are copied by content, and shares every
		/// other set with gs2.
		/// </summary>
		public GameState(GameState gs2)
		{
			tables = new GameStateTables();
			Copy(gs2);
		}

		public void Copy(GameState gs2)
		{
			Monitor = gs2.Monitor;
			Log = Monitor.Log;
			comparer = gs2.comparer;
			tables.Copy(gs2.tables);
			phyDescTables = gs2.phyDescTables;
			profiles = gs2.profiles;
			items = gs2.items;
			cards = gs2.cards;
			megaCards = gs2.megaCards;
			matchState = gs2.matchState;
			inputActions = gs2.inputActions;
			navTables = gs2.navTables;
			cardModificatorActions = gs2.cardModificatorActions;
			cardModificatorActions2 = gs2.cardModificatorActions2;
			cardModificatorParams2 = gs2.cardModificatorParams2;
			pendingAchievements = gs2.pendingAchievements;
			grantedAchievements = gs2.grantedAchievements;
		}

		public float ShockDeferItervalSec = 0.25f;

		public static bool IsScoringEnabled(GameState gs)
		{
			// Reads the match mode from row 1 of the matchState table.
			return gs.matchState.matchState.GetCopy(1).matchMode == MatchMode.Gameplay;
		}

		public void ProduceCardsActions()
		{
			Log.Trace(LogTag.Note, "Producing card actions from tables version=" + cards.Version);
			cardModificatorActions.Clear();
            cardModificatorActions2.Clear();
            cardModificatorParams2.Clear();
			generateCardsActions(cards);
			generateCardsActions(megaCards);

			if (bodyStateID == null)
				bodyStateID = new ulong[2];
			// The state value is used as the array index. For example, a row with state 1 and id
			// 40 sets bodyStateID[1] = 40. If two rows have the same state, the later one wins,
			// and a state with no row keeps its earlier id.
			for (int i = 0; i < cards.cardBodyState.count; ++i)
				bodyStateID[(int)cards.cardBodyState.data[i].state] = cards.cardBodyState.ids[i];

			if (moveStateID == null)
				moveStateID = new ulong[3];
			for (int i = 0; i < cards.cardMoveState.count; ++i)
				moveStateID[(int)cards.cardMoveState.data[i].state] = cards.cardMoveState.ids[i];

			if (aimStateID == null)
				aimStateID = new ulong[2];
			for (int i = 0; i < cards.cardAimState.count; ++i)
				aimStateID[(int)cards.cardAimState.data[i].state] = cards.cardAimState.ids[i];
            
			if (weaponStateID == null)
				weaponStateID = new ulong[3];
			// First returns 0 if any of these named cards is missing from
			// the table.
			weaponStateID[0] = cards.card.First(c => c.name == "weapon_brandnew");
			weaponStateID[1] = cards.card.First(c => c.name == "weapon_worn");
			weaponStateID[2] = cards.card.First(c => c.name == "weapon_broken");
		}

		/// <summary>
		/// Copies contents into this state's own sets. The game tables and megaCards are always
		/// copied, and the other sets only when their Version differs from gs2's. If gs2 has no
		/// grantedAchievements, this state drops its set; if this state has none, a new set is
		/// created and filled.
		/// </summary>
		public void CopyTables(GameState gs2)
		{
			tables.Copy(gs2.tables);

			if (phyDescTables.Version != gs2.phyDescTables.Version)
			{
				phyDescTables.Copy(gs2.phyDescTables);
			}

			if (profiles.Version != gs2.profiles.Version)
			{
				profiles.Copy(gs2.profiles);
			}

			if (items.Version != gs2.items.Version)
			{
				items.Copy(gs2.items);
			}

			if (cards.Version != gs2.cards.Version)
			{
				cards.Copy(gs2.cards);
			}

			megaCards.Copy(gs2.megaCards);

			if (matchState.Version != gs2.matchState.Version)
			{
				matchState.Copy(gs2.matchState);
			}

			if (inputActions.Version != gs2.inputActions.Version)
			{
				inputActions.Copy(gs2.inputActions);
			}

			if (navTables.Version != gs2.navTables.Version)
			{
				navTables.Copy(gs2.navTables);
			}

			if (pendingAchievements.Version != gs2.pendingAchievements.Version)
			{
				pendingAchievements.Copy(gs2.pendingAchievements);
			}

			if (grantedAchievements != null)
			{
				if (gs2.grantedAchievements != null)
				{
					if (grantedAchievements.Version != gs2.grantedAchievements.Version)
					{
						grantedAchievements.Copy(gs2.grantedAchievements);
					}
				}
				else
				{
					grantedAchievements = null;
				}
			}
			else
			{
				if (gs2.grantedAchievements != null)
				{
					grantedAchievements = new AchievementTables();
					grantedAchievements.Copy(gs2.grantedAchievements);
				}
			}
		}

		public void RegisterWWW(AutoServer.Server www, Debug.Editor editor, Func<string, Func<string, string>, string> postHook)
		{
			www.AddHandler(
				"/state/new/",
				(req => {
					 // Takes the next id from the gameEntity range without adding any rows, and
					 // selects it in Monitor's editor, not in the editor parameter.
					 var entity = tables.gameEntity.Next();
					 Monitor.Editor.SetSelected(entity);
					 return entity.ToString();
				 })
			);

			www.AddHandler(
				"/state/save/",
				(req => {
					 Debug.Editor.Save(tables, "state.json");
					 return "saved";
				 })
			);
			www.AddHandler(
				"/state/load/",
				(req => {
					 // Editor.Load merges the saved rows into the tables and takes the saved id
					 // counters, so rows that are not in the file stay.
					 Debug.Editor.Load(tables, "state.json");
					 return "loaded";
				 })
			);

			// The lambdas read the fields each time they are called, so the editor sees megaCards
			// even after Copy replaces it.
			editor.AddTableSetEdit(
				"state", (() => tables),
				postHook
			);
			editor.AddTableSetEdit(
				"megacards", (() => megaCards),
				postHook
			);
		}

		public void StartTick()
		{
			// GetCopy returns a copy, so the incremented value must be written back with
			// AddReplace.
			var gameTime = tables.gameTime.GetCopy(1UL);
			gameTime.time++;
			tables.gameTime.AddReplace(1UL, ref gameTime);
		}

		ulong NewInputAction(int observeTime, ulong character)
		{
			var entity = inputActions.actionEntity.Next();
			inputActions.inputAction.Add(
				entity,
				new InputAction
				{
					observeTime = observeTime, character = character,
				}
			);
			return entity;
		}

		public float NextRandomFloat(ref RNGState rngState)  {
			return RandomXoroshiro.NextFloat(ref rngState);
		}

		public float NextRandomFloat() {
			// These helpers all advance the first rngState row, so calls on the same state share
			// one sequence. The overload above takes a separate state from the caller.
			return RandomXoroshiro.NextFloat(ref tables.rngState.data[0]);
		}

		public void SeedRandom(ulong seed) {
			RandomXoroshiro.Seed(ref tables.rngState.data[0], seed);
		}

		public int NextRandomInt(int maxVal) {
			return RandomXoroshiro.NextInt(ref tables.rngState.data[0], maxVal);
		}


		public void RunProcessors(Action<GameState>[] processors)
		{
			// Slots that are null are skipped, and the commits run after each processor, not once
			// at the end.
			for (int i = 0; i < processors.Length; i++)
			{
				if (processors[i] != null)
				{
					processors[i](this);
					tables.Commit();
					pendingAchievements.Commit();
				}
			}
		}
	}
}
