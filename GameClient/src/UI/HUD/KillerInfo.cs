/*
 * Collects details about the avatar that killed the local player: its weapon name, health and
 * armor, the names of its cap, jacket and pants, and the killer's login. Init must run with a
 * QueryExecutor before any instance is built, because the constructor calls the static FillInfo
 * delegate that Init creates. The prepared query is run against a shared GameMatch id list that is
 * reset to hold only the killer's avatar id.
 */
using Common;
using Common.Game;
using ES;
using static ES.Query;
using System;

namespace GameClient.UI.HUD
{
    public class KillerInfo
    {
        /// <summary>
        /// Fills every property from the game state straight away, and needs Init to have run
        /// first.
        /// </summary>
        public KillerInfo(GameState gs, DeathLog logEntry)
        {
            FillInfo(gs, logEntry, this);
        }

        public static void Init(QueryExecutor queryExecutor)
        {
            FillInfo = MakeProcessorFillKillerInfo(queryExecutor);
        }

        public string KillerName { get; set; }

        public string WeaponName { get; set; }

        public string CapName { get; set; }

        public string JacketName { get; set; }

        public string PantsName { get; set; }

        public int Health { get; set; }

        public int Armor { get; set; }

        public int MaxHealth { get; set; }

        public int MaxArmor { get; set; }

        /// <summary>
        /// Shared by all instances and assigned by Init.
        /// </summary>
        private static System.Action<GameState, DeathLog, KillerInfo> FillInfo;

        private static System.Action<GameState, DeathLog, KillerInfo>
            MakeProcessorFillKillerInfo(QueryExecutor queryExecutor)
        {
            // Each row pairs an equipped item whose avatar is in the id list passed to Exec with
            // that avatar's Health and CurrentWeapon components.
            var query = new Query()
                .Join<GameStateTables>()
                    .Components<EquippedItem>(tables => tables.equippedItem)
                .Join<IdTables>(tables => tables.equippedItem, value => value.avatar)
                    .Components<EmptyIdComponent>(tables => tables.ids)
                .JoinTo1<GameStateTables>(tables => tables.equippedItem, value => value.avatar)
                    .Components<Health, CurrentWeapon>(tables => tables.health, tables => tables.currentWeapon)
                .Prepare(queryExecutor);

            return (gamestate, logEntry, self) =>
            {
                // The helper list lives on GameMatch, so it is cleared and refilled on every call.
                // This way only the killer's items pass the id join.
                GameMatch.instance.helperIdList.ids.Clear();
                GameMatch.instance.helperIdList.ids.Add(logEntry.killerAvatarId);
                query.Exec(gamestate,
                    gamestate.tables,
                    GameMatch.instance.helperIdList,
                    gamestate.tables, 
                    (GameState gs,
                        ulong itemId, ref EquippedItem equippedItem,
                        ulong tmpId, ref EmptyIdComponent tmp,
                        ulong healthId, ref Health health, ref CurrentWeapon currentWeapon) =>
                    {
                        // The item that is the current weapon supplies the weapon name and all
                        // four health values. Other items fill the cap, jacket or pants name by
                        // slot, and items in any other slot are ignored.
                        if (itemId == currentWeapon.weapon)
                        {
                            self.Health = health.hp;
                            self.Armor = health.ap;
                            self.MaxHealth = health.maxHp;
                            self.MaxArmor = health.maxAp;
                            self.WeaponName = MainMenu.ItemsManager.Instance
                                .GetItemById(equippedItem.item).name;
                        }
                        else if (equippedItem.slot == EquipmentSlot.Cap)
                        {
                            self.CapName = MainMenu.ItemsManager.Instance
                                .GetItemById(equippedItem.item).name;
                        }
                        else if (equippedItem.slot == EquipmentSlot.Jacket)
                        {
                            self.JacketName = MainMenu.ItemsManager.Instance
                                .GetItemById(equippedItem.item).name;
                        }
                        else if (equippedItem.slot == EquipmentSlot.Pants)
                        {
                            self.PantsName = MainMenu.ItemsManager.Instance
                                .GetItemById(equippedItem.item).name;
                        }
                    });

                // If no account exists for the killer, KillerName keeps its earlier value, while
                // the other fields are already filled.
                Account account;
                if (!gamestate.profiles.account.TryGetCopy(logEntry.killerUserId, out account))
                    return;

                self.KillerName = account.login;
            };
        }
    }
}
