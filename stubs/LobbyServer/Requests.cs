// Stand-in for the game's lobby server: what each request does to the profiles, worked out from the
// request, the catalogue's tables and Common.Lobby.Functions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using Common;
using Common.Lobby;
using Common.Lobby.Protocol;

namespace LobbyServer
{
    public partial class Server
    {
        const int FullHealth = 100;

        // Values of the client's resource types that ItemAmountType.type carries.
        const int GeneralType = 0, WeaponType = 1, WeaponModType = 3, ClothesType = 7, ChestType = 9;

        // Quest slots are the bits 1, 2 and 4 of a slot mask.
        const int AllQuestSlots = 7;

        static readonly string[] nameParts = { "Swift", "Silent", "Iron", "Red", "Grey", "Wolf", "Hawk", "Fox", "Bear", "Viper" };

        readonly HashSet<string> usedPurchaseTokens = new HashSet<string>();

        void Dispatch(Connection c, Message request)
        {
            var account = c.account;
            switch (request)
            {
                case C2L.Authorization r:
                    Authorize(c, r);
                    break;
                case C2L.RestoreSession r:
                    RestoreSession(c, r);
                    break;
                case C2L.Ping r:
                    Reply(c, new L2C.Pong { messageId = r.messageId });
                    break;
                case C2L.GetServerTime r:
                    Reply(c, new L2C.GetServerTimeResult { messageId = r.messageId, dateTime = DateTime.UtcNow });
                    break;
                case C2L.GetItems r:
                    Reply(c, new L2C.GetItemsResult { messageId = r.messageId, result = L2C.TransactionResult.Result.Success },
                        p => ES.TableSetPacker.PackFull(catalogue.items, p));
                    break;
                case C2L.GetCards r:
                    Reply(c, new L2C.GetCardsResult { messageId = r.messageId, result = L2C.TransactionResult.Result.Success },
                        p => ES.TableSetPacker.PackFull(catalogue.cards, p));
                    break;
                case C2L.GetMaps r:
                    Reply(c, new L2C.GetMapsResult { messageId = r.messageId, result = L2C.TransactionResult.Result.Success },
                        p => ES.TableSetPacker.PackFull(catalogue.maps, p));
                    break;
                case C2L.GetProfile r:
                    Reply(c, new L2C.GetProfileResult { messageId = r.messageId, result = L2C.TransactionResult.Result.Success, userTables = account.users });
                    break;
                case C2L.GetProfileLevel r:
                    {
                        Account other;
                        int level = accounts.TryGetValue(r.userId, out other) ? Owned(other, ItemNamed("level")) : 0;
                        Reply(c, new L2C.GetProfileLevelResult { messageId = r.messageId, level = level });
                        break;
                    }
                case C2L.CurrentMatchInfoRequest r:
                    Reply(c, new L2C.CurrentMatchInfoResult { messageId = r.messageId, matchId = account.matchId });
                    break;
                case C2L.MatchFinishInfoRequest r:
                    Reply(c, MatchFinishTable(r));
                    SendMatchAward(c, account, r.matchId);
                    break;
                case C2L.SetName r:
                    Reply(c, new L2C.SetNameResult { messageId = r.messageId, result = SetName(account, r.name) });
                    break;
                case C2L.GetRandomNames r:
                    Reply(c, new L2C.GetRandomNamesResult { messageId = r.messageId, names = RandomNames(5) });
                    break;
                case C2L.Purchase r:
                    {
                        var given = new List<L2C.ItemAmountType>();
                        bool bought = Purchase(account, r.price, Math.Max(1, r.amount), given);
                        Reply(c, new L2C.BuyBundleResult
                        {
                            messageId = r.messageId,
                            result = bought ? L2C.BuyBundleResult.Result.Success : L2C.BuyBundleResult.Result.Failure,
                            ItemAmountType = given.ToArray(),
                        });
                        break;
                    }
                case C2L.PurchaseGoogle r:
                    Reply(c, new L2C.PurchaseGoogleResult { messageId = r.messageId, success = PurchaseGoogle(account, r.receipt) });
                    break;
                case C2L.Equip r:
                    {
                        ulong equippedId = Equip(account, r);
                        Reply(c, new L2C.EquipResult { messageId = r.messageId, equippedId = equippedId, result = Result(equippedId != 0) });
                        break;
                    }
                case C2L.Unequip r:
                    {
                        bool owned = OwnsLoadout(account, r.loadout);
                        if (owned)
                            Functions.UnequipPossession(account.users, r.loadout, r.slot);
                        Reply(c, new L2C.UnequipResult { messageId = r.messageId, result = Result(owned) });
                        break;
                    }
                case C2L.EquipWeaponModifier r:
                    {
                        ulong equippedId = EquipWeaponModifier(account, r);
                        Reply(c, new L2C.EquipResult { messageId = r.messageId, equippedId = equippedId, result = Result(equippedId != 0) });
                        break;
                    }
                case C2L.UnequipWeaponModifier r:
                    {
                        bool owned = OwnsLoadout(account, r.loadout);
                        if (owned)
                            Functions.UnequipWeaponModifier(account.users, r.loadout, r.weaponPossession, r.modifierPossession);
                        Reply(c, new L2C.TransactionResult { messageId = r.messageId, result = Result(owned) });
                        break;
                    }
                case C2L.RepairPossession r:
                    Reply(c, new L2C.RepairPossessionResult { messageId = r.messageId, success = Repair(account, r.possession) });
                    break;
                case C2L.TakeExtractedContent r:
                    {
                        var given = new List<L2C.ItemAmountType>();
                        bool taken = TakeExtractedContent(account, r.extractor, r.forcibly, given);
                        Reply(c, new L2C.TakeExtractedContentResult
                        {
                            messageId = r.messageId,
                            result = taken ? L2C.TakeExtractedContentResult.Result.Success : L2C.TakeExtractedContentResult.Result.Failure,
                            ItemAmountType = given.ToArray(),
                        });
                        break;
                    }
                case C2L.GetLeaderboardTop r:
                    Log("   league " + r.league);
                    Reply(c, LeaderboardTop(account, r));
                    break;
                case C2L.GetLeaderboardRankByScore r:
                    Reply(c, new L2C.GetLeaderboardRankByScoreResult
                    {
                        messageId = r.messageId,
                        result = L2C.TransactionResult.Result.Success,
                        rank = LeagueRatings(r.league).Count(score => score.score > r.topScore),
                    });
                    break;
                case C2L.ActivateQuest r:
                    Reply(c, new L2C.ActivateQuestResult { messageId = r.messageId, success = ActivateQuest(account, r.achievementQuest) });
                    break;
                case C2L.DeactivateQuest r:
                    Reply(c, new L2C.DeactivateQuestResult { messageId = r.messageId, success = DeactivateQuest(account, r.accountAchievementQuest) });
                    break;
                case C2L.GetQuestReward r:
                    {
                        var given = new List<L2C.ItemAmountType>();
                        QuestReward(account, r.accountQuest, given);
                        Reply(c, new L2C.QuestReward { messageId = r.messageId, ItemAmountType = given.ToArray() });
                        break;
                    }
                case C2L.ToBattle r:
                    Reply(c, ToBattle(account, r));
                    break;
                case C2L.ToMainMenu r:
                    Reply(c, ToMainMenu(account, r));
                    break;
                case C2L.GetGameServers r:
                    Reply(c, new L2C.GetGameServersResult { messageId = r.messageId, ips = new[] { GameServerLongAddress() } });
                    break;
                case C2L.Link r:
                    Reply(c, Link(c, r));
                    break;
                case C2L.CheckAccountLink r:
                    Reply(c, new L2C.CheckAccountLink
                    {
                        messageId = r.messageId,
                        accounts = (!string.IsNullOrEmpty(r.googleId) && logins.ContainsKey(LoginKey(C2L.AuthorizationType.Google, r.googleId)) ? L2C.CheckAccountLink.AccountType.Google : 0)
                            | (r.vkId != 0 && logins.ContainsKey(LoginKey(C2L.AuthorizationType.Vk, r.vkId.ToString())) ? L2C.CheckAccountLink.AccountType.Vk : 0),
                    });
                    break;
                default:
                    Log("No reply for " + request.GetType().Name);
                    break;
            }
        }

        static bool OwnsLoadout(Account account, ulong loadout)
        {
            return account.users.loadout.GetCopyOrNew(loadout).account == account.id;
        }

        static L2C.TransactionResult.Result Result(bool success)
        {
            return success ? L2C.TransactionResult.Result.Success : L2C.TransactionResult.Result.Failure;
        }

        static string LoginKey(C2L.AuthorizationType type, string id)
        {
            // A VK sign-in from the phone is the same VK account.
            if (type == C2L.AuthorizationType.VkMobile)
                type = C2L.AuthorizationType.Vk;
            return type + ":" + id;
        }

        // Sign-in

        void Authorize(Connection c, C2L.Authorization r)
        {
            Account account = null;
            bool isNew = false;
            switch (r.authorizationType)
            {
                case C2L.AuthorizationType.GuestSignUp:
                    if (!string.IsNullOrEmpty(r.id))
                    {
                        account = CreateAccount();
                        account.guestPassword = string.IsNullOrEmpty(r.key) ? r.id : r.key;
                        logins[LoginKey(C2L.AuthorizationType.GuestSignIn, r.id)] = account.id;
                        logins[LoginKey(C2L.AuthorizationType.GuestSignIn, account.id.ToString())] = account.id;
                        isNew = true;
                    }
                    break;
                case C2L.AuthorizationType.GuestSignIn:
                    {
                        ulong id;
                        if (r.id != null && logins.TryGetValue(LoginKey(r.authorizationType, r.id), out id) && accounts[id].guestPassword == r.key)
                            account = accounts[id];
                        break;
                    }
                default:
                    if (!string.IsNullOrEmpty(r.id) && !string.IsNullOrEmpty(r.key))
                    {
                        ulong id;
                        string key = LoginKey(r.authorizationType, r.id);
                        if (logins.TryGetValue(key, out id))
                            account = accounts[id];
                        else
                        {
                            account = CreateAccount();
                            logins[key] = account.id;
                            isNew = true;
                        }
                    }
                    break;
            }

            if (account == null)
            {
                Reply(c, new L2C.AuthorizationResult { messageId = r.messageId, result = L2C.TransactionResult.Result.AuthenticationError });
                return;
            }

            c.account = account;
            account.restoreSessionKey = NewSessionKey();
            account.users.account.Assign(account.id, (ref Common.Account row, int _) => row.sessionNum++, 0);
            Reply(c, new L2C.AuthorizationResult
            {
                messageId = r.messageId,
                result = L2C.TransactionResult.Result.Success,
                isNewUser = isNew,
                userId = account.id,
                singupDate = account.signupDate,
                sessionNum = account.users.account.GetCopy(account.id).sessionNum,
                restoreSessionKey = account.restoreSessionKey,
            });
        }

        void RestoreSession(Connection c, C2L.RestoreSession r)
        {
            Account account;
            bool restored = accounts.TryGetValue(r.userId, out account) && account.restoreSessionKey != 0
                && account.restoreSessionKey == r.restoreSessionKey;
            if (restored)
                c.account = account;
            Reply(c, new L2C.RestoreSessionResult
            {
                messageId = r.messageId,
                result = restored ? L2C.TransactionResult.Result.Success : L2C.TransactionResult.Result.AuthenticationError,
            });
        }

        long NewSessionKey()
        {
            long key;
            do
            {
                key = (long)(((ulong)(uint)random.Next() << 32) | (uint)random.Next());
            } while (key == 0);
            return key;
        }

        /// <summary>
        /// Links a service account to the signed-in one. When the service id already has another profile, a default
        /// link only names it; TakeMine moves the id to the signed-in profile, TakeTheirs switches the session to the
        /// other profile.
        /// </summary>
        L2C.LinkResult Link(Connection c, C2L.Link r)
        {
            var result = new L2C.LinkResult { messageId = r.messageId, result = L2C.TransactionResult.Result.Failure };
            if (string.IsNullOrEmpty(r.id) || string.IsNullOrEmpty(r.key))
                return result;
            string key = LoginKey(r.authorizationType, r.id);
            ulong linked;
            if (!logins.TryGetValue(key, out linked) || r.linkType == C2L.LinkType.TakeMine)
            {
                logins[key] = c.account.id;
                linked = c.account.id;
            }
            else if (linked != c.account.id && r.linkType == C2L.LinkType.TakeTheirs)
            {
                accounts[linked].restoreSessionKey = c.account.restoreSessionKey;
                c.account = accounts[linked];
            }
            result.result = L2C.TransactionResult.Result.Success;
            result.newUserId = linked;
            return result;
        }

        /// <summary>A new profile: its account row, one loadout, the lowest league, and the catalogue's default items (equip ones put on).</summary>
        Account CreateAccount()
        {
            var account = new Account { id = NewId(), signupDate = DateTime.UtcNow.Date };
            accounts.Add(account.id, account);
            var users = account.users;
            users.account.Add(account.id, new Common.Account { login = "Guest" + account.id, freeNameChangesCount = 1 });
            ulong loadout = NewId();
            users.loadout.Add(loadout, new Loadout { account = account.id, name = "default" });
            users.rating.Add(account.id, new Rating { league = catalogue.items.league.First() });
            users.matchesCount.Add(account.id, new MatchesCount());
            users.questSlot.Add(account.id, new QuestSlot { slotMask = AllQuestSlots });
            var defaults = catalogue.items.defaultItemSet;
            for (int i = 0; i < defaults.count; i++)
            {
                var row = defaults.data[i];
                ulong possession = Give(account, row.item, row.amount, 0, null);
                var item = catalogue.items.item.GetCopy(row.item);
                if (row.equip && possession != 0)
                    Functions.EquipPossession(users, NewId(), loadout, possession, (EquipmentSlot)((int)item.slotMask & -(int)item.slotMask));
            }
            return account;
        }

        L2C.TransactionResult.Result SetName(Account account, string name)
        {
            var row = account.users.account.GetCopy(account.id);
            name = name == null ? "" : name.Trim();
            if (name.Length == 0 || row.freeNameChangesCount <= 0 || accounts.Values.Any(a => a != account && a.users.account.GetCopy(a.id).login == name))
                return L2C.TransactionResult.Result.Failure;
            row.login = name;
            row.freeNameChangesCount--;
            row.nameChangedByUser = true;
            account.users.account.AddReplace(account.id, row);
            return L2C.TransactionResult.Result.Success;
        }

        /// <summary>Names of two parts and a number that no profile holds.</summary>
        string[] RandomNames(int count)
        {
            var names = new List<string>();
            while (names.Count < count)
            {
                string name = nameParts[random.Next(nameParts.Length)] + nameParts[random.Next(nameParts.Length)] + random.Next(100, 1000);
                if (!names.Contains(name) && !accounts.Values.Any(a => a.users.account.GetCopy(a.id).login == name))
                    names.Add(name);
            }
            return names.ToArray();
        }

        // Possessions

        ulong ItemNamed(string name)
        {
            return catalogue.items.item.First(i => i.name == name);
        }

        /// <summary>The amount of the item the account owns, leases that have run out left out.</summary>
        int Owned(Account account, ulong item)
        {
            var possession = account.users.possession;
            var now = DateTime.UtcNow;
            int amount = 0;
            for (int i = 0; i < possession.count; i++)
            {
                var row = possession.data[i];
                if (row.item == item && (row.kind != PossessionKind.Lease || row.expireTime > now))
                    amount += row.amount;
            }
            return amount;
        }

        /// <summary>Gives every item of the bundle.</summary>
        void GiveBundle(Account account, ulong bundle, List<L2C.ItemAmountType> given)
        {
            for (int i = 0; i < catalogue.items.bundleContent.count; i++)
            {
                var content = catalogue.items.bundleContent.data[i];
                if (content.bundle == bundle)
                    Give(account, content.item, content.amount, content.leaseDuration, given);
            }
        }

        /// <summary>
        /// Gives an amount of an item: a chest starts opening in a free extractor slot, a lease adds its time to the
        /// lease possession, anything else adds to the possession of the item (its health and upgrade level start
        /// with it). Returns the possession, 0 for a chest that started opening.
        /// </summary>
        ulong Give(Account account, ulong item, int amount, int leaseSeconds, List<L2C.ItemAmountType> given)
        {
            var items = catalogue.items;
            var users = account.users;
            var now = DateTime.UtcNow;
            if (given != null)
                given.Add(new L2C.ItemAmountType { item = item, amount = amount, type = ResourceTypeOf(item) });

            Extract extract;
            if (items.extract.TryGetCopy(item, out extract))
            {
                int started = 0;
                for (int e = 0; e < items.extractor.count && started < amount; e++)
                {
                    int slot = items.extractor.data[e].slot;
                    if (Owned(account, items.extractor.ids[e]) > 0 && !users.activeExtractor.Any(a => a.slot == slot))
                    {
                        users.activeExtractor.Add(NewId(), new ActiveExtractor { account = account.id, extract = item, slot = slot, endTime = now.AddSeconds(extract.duration) });
                        started++;
                    }
                }
                amount -= started;
                if (amount == 0)
                    return 0;
            }

            var kind = leaseSeconds > 0 ? PossessionKind.Lease : PossessionKind.Normal;
            ulong id = users.possession.First(p => p.item == item && p.kind == kind);
            if (id != 0)
            {
                var row = users.possession.GetCopy(id);
                if (kind == PossessionKind.Lease)
                    row.expireTime = (row.expireTime > now ? row.expireTime : now).AddSeconds(leaseSeconds);
                else
                    row.amount += amount;
                users.possession.AddReplace(id, row);
                return id;
            }

            id = NewId();
            users.possession.Add(id, new Possession
            {
                account = account.id,
                item = item,
                amount = amount,
                kind = kind,
                expireTime = kind == PossessionKind.Lease ? now.AddSeconds(leaseSeconds) : default(DateTime),
            });
            if (items.repairItem.Exists(item))
                users.possessionHealth.Add(id, new PossessionHealth { health = FullHealth });
            if (items.upgrade.Exists(item))
                users.possessionUpgrade.Add(id, new PossessionUpgrade { level = 1 });
            return id;
        }

        /// <summary>Takes an amount of an item from the account's possessions; one emptied is dropped from every loadout.</summary>
        void Take(Account account, ulong item, int amount)
        {
            var users = account.users;
            while (amount > 0)
            {
                ulong id = users.possession.First(p => p.item == item && p.amount > 0);
                if (id == 0)
                    return;
                var row = users.possession.GetCopy(id);
                int taken = Math.Min(amount, row.amount);
                row.amount -= taken;
                amount -= taken;
                if (row.amount > 0)
                {
                    users.possession.AddReplace(id, row);
                    continue;
                }
                users.possession.Delete(id);
                if (users.possessionHealth.Exists(id))
                    users.possessionHealth.Delete(id);
                if (users.possessionUpgrade.Exists(id))
                    users.possessionUpgrade.Delete(id);
                users.equipped.RemoveAll(e => e.possession == id);
                users.fittedWeaponModifier.RemoveAll(f => f.weaponPossession == id || f.modifierPossession == id);
            }
        }

        int ResourceTypeOf(ulong item)
        {
            var items = catalogue.items;
            if (items.weapon.Exists(item))
                return WeaponType;
            if (items.weaponModifier.Exists(item))
                return WeaponModType;
            if (items.clothes.Exists(item))
                return ClothesType;
            if (items.extract.Exists(item))
                return ChestType;
            return GeneralType;
        }

        static bool Compare(int owned, BundleRequirementComparisonOperator comparison, int amount)
        {
            switch (comparison)
            {
                case BundleRequirementComparisonOperator.Equal:
                    return owned == amount;
                case BundleRequirementComparisonOperator.LessOrEqual:
                    return owned <= amount;
                default:
                    return owned >= amount;
            }
        }

        int UpgradeLevel(Account account, ulong item)
        {
            ulong possession = account.users.possession.First(p => p.item == item && p.kind == PossessionKind.Normal);
            PossessionUpgrade upgrade;
            return possession != 0 && account.users.possessionUpgrade.TryGetCopy(possession, out upgrade) ? upgrade.level : 0;
        }

        /// <summary>
        /// Buys a price amount times: the account must own its price contents and meet its bundle's requirements
        /// (and the level before an upgrade bundle's); it pays them and gets the bundle's contents, subscription
        /// time and upgrade.
        /// </summary>
        bool Purchase(Account account, ulong priceId, int amount, List<L2C.ItemAmountType> given)
        {
            var items = catalogue.items;
            Price price;
            if (!items.price.TryGetCopy(priceId, out price))
                return false;
            ulong bundle = price.bundle;

            var cost = new List<PriceContent>();
            for (int i = 0; i < items.priceContent.count; i++)
            {
                if (items.priceContent.data[i].price == priceId)
                    cost.Add(items.priceContent.data[i]);
            }
            if (cost.Any(content => Owned(account, content.currency) < content.amount * amount))
                return false;

            for (int i = 0; i < items.bundleRequirement.count; i++)
            {
                var requirement = items.bundleRequirement.data[i];
                if (requirement.bundle != bundle)
                    continue;
                if (!Compare(Owned(account, requirement.item), requirement.comparisonOperator, requirement.amount))
                    return false;
                BundleRequirementUpgrade upgradeRequirement;
                if (items.bundleRequirementUpgrade.TryGetCopy(items.bundleRequirement.ids[i], out upgradeRequirement)
                    && !Compare(UpgradeLevel(account, requirement.item), upgradeRequirement.comparisonOperator, upgradeRequirement.level))
                    return false;
            }

            var contents = new List<BundleContent>();
            for (int i = 0; i < items.bundleContent.count; i++)
            {
                if (items.bundleContent.data[i].bundle == bundle)
                    contents.Add(items.bundleContent.data[i]);
            }
            foreach (var content in contents)
            {
                int limit = items.item.GetCopy(content.item).possessionLimit;
                if (limit > 0 && content.leaseDuration == 0 && Owned(account, content.item) + content.amount * amount > limit)
                    return false;
            }

            BundleUpgrade upgrade;
            bool upgrades = items.bundleUpgrade.TryCopyFirst(u => u.bundle == bundle, out upgrade);
            if (upgrades && UpgradeLevel(account, upgrade.item) != upgrade.level - 1)
                return false;

            foreach (var content in cost)
                Take(account, content.currency, content.amount * amount);
            foreach (var content in contents)
                Give(account, content.item, content.amount * amount, content.leaseDuration * amount, given);
            if (upgrades)
            {
                ulong possession = account.users.possession.First(p => p.item == upgrade.item && p.kind == PossessionKind.Normal);
                account.users.possessionUpgrade.AddReplace(possession, new PossessionUpgrade { level = upgrade.level });
            }
            BundleSubscriptionStatusContent subscription;
            if (items.bundleSubscriptionStatusContent.TryGetCopy(bundle, out subscription))
            {
                var now = DateTime.UtcNow;
                var status = account.users.currentSubscriptionStatus.GetCopyOrNew(account.id);
                status.endTime = (status.status == subscription.status && status.endTime > now ? status.endTime : now).AddSeconds(subscription.duration * amount);
                status.status = subscription.status;
                account.users.currentSubscriptionStatus.AddReplace(account.id, status);
            }
            return true;
        }

        /// <summary>
        /// A store purchase: the receipt's product names a store bundle, whose contents the account gets once per
        /// receipt (its purchase token, order or transaction id).
        /// </summary>
        bool PurchaseGoogle(Account account, string receipt)
        {
            string product = null, token = null;
            try
            {
                using (var document = JsonDocument.Parse(receipt ?? ""))
                    FindReceiptFields(document.RootElement, ref product, ref token);
            }
            catch (JsonException)
            {
                return false;
            }
            var items = catalogue.items;
            ulong bundle = items.bundle.First(b => b.name == product);
            if (bundle == 0 || !items.productGoogle.Exists(bundle) || !usedPurchaseTokens.Add(token ?? receipt))
                return false;
            GiveBundle(account, bundle, null);
            return true;
        }

        /// <summary>The productId and the purchase token or order id of a receipt, searched through its JSON and the JSON it holds as text.</summary>
        static void FindReceiptFields(JsonElement element, ref string product, ref string token)
        {
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in element.EnumerateObject())
                {
                    if (property.Value.ValueKind == JsonValueKind.String)
                    {
                        string value = property.Value.GetString();
                        if (property.Name == "productId")
                            product = value;
                        else if (property.Name == "purchaseToken" || property.Name == "orderId" || property.Name == "TransactionID")
                            token = token ?? value;
                        else if (value.StartsWith("{"))
                        {
                            try
                            {
                                using (var inner = JsonDocument.Parse(value))
                                    FindReceiptFields(inner.RootElement, ref product, ref token);
                            }
                            catch (JsonException)
                            {
                            }
                        }
                    }
                    else
                        FindReceiptFields(property.Value, ref product, ref token);
                }
            }
            else if (element.ValueKind == JsonValueKind.Array)
            {
                foreach (var value in element.EnumerateArray())
                    FindReceiptFields(value, ref product, ref token);
            }
        }

        /// <summary>Puts the account's possession into a slot of its item, while the item's equip requirements are owned.</summary>
        ulong Equip(Account account, C2L.Equip r)
        {
            var users = account.users;
            var items = catalogue.items;
            Possession possession;
            if (!OwnsLoadout(account, r.loadout) || !users.possession.TryGetCopy(r.possession, out possession)
                || possession.amount <= 0 || (possession.kind == PossessionKind.Lease && possession.expireTime <= DateTime.UtcNow))
                return 0;
            var item = items.item.GetCopy(possession.item);
            if (r.slot == EquipmentSlot.None || (item.slotMask & r.slot) != r.slot)
                return 0;
            for (int i = 0; i < items.equipRequirement.count; i++)
            {
                var requirement = items.equipRequirement.data[i];
                if (requirement.item == possession.item && Owned(account, requirement.requirement) < requirement.amount)
                    return 0;
            }
            ulong equippedId = NewId();
            Functions.EquipPossession(users, equippedId, r.loadout, r.possession, r.slot);
            return equippedId;
        }

        /// <summary>Fits a modifier possession to a weapon possession the catalogue lets it fit.</summary>
        ulong EquipWeaponModifier(Account account, C2L.EquipWeaponModifier r)
        {
            var users = account.users;
            Possession weapon, modifier;
            if (!OwnsLoadout(account, r.loadout)
                || !users.possession.TryGetCopy(r.weaponPossession, out weapon) || !users.possession.TryGetCopy(r.modifierPossession, out modifier)
                || !catalogue.items.weaponModifierFit.Any(f => f.weapon == weapon.item && f.modifier == modifier.item))
                return 0;
            ulong equippedId = NewId();
            Functions.EquipWeaponModifier(users, equippedId, r.loadout, r.weaponPossession, r.modifierPossession);
            return equippedId;
        }

        /// <summary>Restores a possession's health for its price in soft currency: the repair cost of each point of health missing.</summary>
        bool Repair(Account account, ulong possessionId)
        {
            Possession possession;
            RepairItem repair;
            PossessionHealth health;
            if (!account.users.possession.TryGetCopy(possessionId, out possession) || !catalogue.items.repairItem.TryGetCopy(possession.item, out repair)
                || !account.users.possessionHealth.TryGetCopy(possessionId, out health))
                return false;
            int cost = (FullHealth - health.health) * repair.repairCost;
            ulong soft = ItemNamed("soft_currency");
            if (Owned(account, soft) < cost)
                return false;
            if (cost > 0)
                Take(account, soft, cost);
            account.users.possessionHealth.AddReplace(possessionId, new PossessionHealth { health = FullHealth });
            return true;
        }

        /// <summary>
        /// Opens a chest whose time is up (the account's level in minutes is free); forcibly opens it before that for
        /// a hard currency unit per hour left, started hours counted whole.
        /// </summary>
        bool TakeExtractedContent(Account account, ulong extractorId, bool forcibly, List<L2C.ItemAmountType> given)
        {
            var users = account.users;
            ActiveExtractor extractor;
            if (!users.activeExtractor.TryGetCopy(extractorId, out extractor))
                return false;
            var timeLeft = extractor.endTime - DateTime.UtcNow - Functions.GetExtractFreeTime(users, account.id, ItemNamed("level"));
            int cost = (int)Math.Ceiling(timeLeft.TotalSeconds / 3600);
            if (cost > 0)
            {
                ulong hard = ItemNamed("hard_currency");
                if (!forcibly || Owned(account, hard) < cost)
                    return false;
                Take(account, hard, cost);
            }
            users.activeExtractor.Delete(extractorId);
            ulong bundle = catalogue.items.extract.GetCopy(extractor.extract).bundle;
            GiveBundle(account, bundle, given);
            return true;
        }

        // Quests

        /// <summary>Puts an owned quest into a free slot, its progress counted from the achievement's amount now.</summary>
        bool ActivateQuest(Account account, ulong questItem)
        {
            var users = account.users;
            AchievementQuest quest;
            if (!catalogue.items.achievementQuest.TryGetCopy(questItem, out quest) || Owned(account, questItem) <= 0
                || users.accountAchievementQuest.Any(q => q.quest == questItem))
                return false;
            int used = 0;
            for (int i = 0; i < users.accountAchievementQuest.count; i++)
                used |= users.accountAchievementQuest.data[i].slot;
            int free = users.questSlot.GetCopy(account.id).slotMask & ~used;
            if (free == 0)
                return false;
            users.accountAchievementQuest.Add(NewId(), new AccountAchievementQuest
            {
                quest = questItem,
                account = account.id,
                startCount = AchievementAmount(account, quest.achievement),
                slot = free & -free,
            });
            return true;
        }

        /// <summary>Drops an active quest: it leaves its slot and the account's possessions.</summary>
        bool DeactivateQuest(Account account, ulong accountQuest)
        {
            AccountAchievementQuest quest;
            if (!account.users.accountAchievementQuest.TryGetCopy(accountQuest, out quest))
                return false;
            account.users.accountAchievementQuest.Delete(accountQuest);
            Take(account, quest.quest, 1);
            return true;
        }

        /// <summary>Gives a finished quest's reward bundle and drops the quest; nothing while its count is not reached.</summary>
        void QuestReward(Account account, ulong accountQuest, List<L2C.ItemAmountType> given)
        {
            AccountAchievementQuest active;
            if (!account.users.accountAchievementQuest.TryGetCopy(accountQuest, out active))
                return;
            var quest = catalogue.items.achievementQuest.GetCopy(active.quest);
            if (AchievementAmount(account, quest.achievement) - active.startCount < quest.count)
                return;
            DeactivateQuest(account, accountQuest);
            GiveBundle(account, quest.reward, given);
        }

        static int AchievementAmount(Account account, ulong achievement)
        {
            GrantedAchievement granted;
            return account.users.grantedAchievement.TryCopyFirst(a => a.achievement == achievement, out granted) ? granted.amount : 0;
        }

        // Leaderboards

        /// <summary>The ratings in the league, best first.</summary>
        List<KeyValuePair<Account, Rating>> LeagueRatingRows(ulong league)
        {
            return accounts.Values.Select(a => new KeyValuePair<Account, Rating>(a, a.users.rating.GetCopy(a.id)))
                .Where(p => p.Value.league == league).OrderByDescending(p => p.Value.score).ThenBy(p => p.Key.id).ToList();
        }

        IEnumerable<Rating> LeagueRatings(ulong league)
        {
            return LeagueRatingRows(league).Select(p => p.Value);
        }

        const int LeaderboardTopSize = 100;

        L2C.GetLeaderboardTopResult LeaderboardTop(Account account, C2L.GetLeaderboardTop r)
        {
            var rows = LeagueRatingRows(r.league);
            var top = rows.Take(LeaderboardTopSize).ToList();
            int rank = rows.FindIndex(p => p.Key == account);
            return new L2C.GetLeaderboardTopResult
            {
                messageId = r.messageId,
                ids = top.Select(p => p.Key.id).ToArray(),
                names = top.Select(p => p.Key.users.account.GetCopy(p.Key.id).login).ToArray(),
                scores = top.Select(p => p.Value.score).ToArray(),
                rank = rank,
                score = account.users.rating.GetCopy(account.id).score,
            };
        }

        // Matches

        /// <summary>Sends the player to the game server for a map of the catalogue that the player's level opens, with a primary weapon equipped; a player in a match goes back to it.</summary>
        L2C.ToBattleResult ToBattle(Account account, C2L.ToBattle r)
        {
            var result = new L2C.ToBattleResult { messageId = r.messageId, serverAdress = GameServerAddress, serverPort = GameServerPort };
            if (account.matchId != 0)
            {
                result.result = L2C.ToBattleResult.Result.Reconnect;
                result.map = account.map;
                result.matchId = account.matchId;
                result.sessionKey = account.sessionKey;
                return result;
            }
            // No map named: any map the player's level opens.
            var maps = catalogue.maps;
            int level = Owned(account, ItemNamed("level"));
            var open = new List<string>();
            for (int i = 0; i < maps.map.count; i++)
            {
                if (maps.mapRequiredPlayerLevel.GetCopyOrNew(maps.map.ids[i]).level <= level && (string.IsNullOrEmpty(r.map) || maps.map.data[i].name == r.map))
                    open.Add(maps.map.data[i].name);
            }
            if (open.Count == 0)
            {
                result.result = L2C.ToBattleResult.Result.MatchWithIdNotFound;
                return result;
            }
            var users = account.users;
            ulong loadout = users.loadout.First(l => l.account == account.id);
            if (!users.equipped.Any(e => e.loadout == loadout && e.slot == EquipmentSlot.PrimaryWeapon))
            {
                result.result = L2C.ToBattleResult.Result.WeaponNotEquipped;
                return result;
            }
            account.matchId = NewId();
            account.sessionKey = (ulong)NewSessionKey();
            account.map = open[random.Next(open.Count)];
            users.matchesCount.Assign(account.id, (ref MatchesCount row, int _) => row.startedMatchesCount++, 0);
            result.result = L2C.ToBattleResult.Result.Success;
            result.map = account.map;
            result.matchId = account.matchId;
            result.sessionKey = account.sessionKey;
            AddToMatch(account);
            return result;
        }

        /// <summary>Leaves the match; the reply carries the account's possessions and their health as they are now.</summary>
        L2C.ToMainMenuResult ToMainMenu(Account account, C2L.ToMainMenu r)
        {
            account.matchId = 0;
            account.sessionKey = 0;
            account.map = null;
            var health = new ES.Table<PossessionHealth>();
            health.Copy(account.users.possessionHealth);
            var possession = new ES.Table<Possession>();
            possession.Copy(account.users.possession);
            return new L2C.ToMainMenuResult { messageId = r.messageId, success = true, possesionHealth = health, possesion = possession };
        }

        readonly Dictionary<ulong, L2C.MatchFinishTable> finishedMatches = new Dictionary<ulong, L2C.MatchFinishTable>();

        L2C.MatchFinishTable MatchFinishTable(C2L.MatchFinishInfoRequest r)
        {
            L2C.MatchFinishTable finished;
            if (!finishedMatches.TryGetValue(r.matchId, out finished))
                finished = new L2C.MatchFinishTable { matchId = r.matchId, success = false, matchFinishUserInfo = new ES.Table<MatchFinishUserInfo>() };
            return new L2C.MatchFinishTable
            {
                messageId = r.messageId,
                matchId = finished.matchId,
                success = finished.success,
                matchFinishUserInfo = finished.matchFinishUserInfo,
                score1 = finished.score1,
                score2 = finished.score2,
            };
        }

        /// <summary>The game server's address as GetGameServersResult carries it: the IPv4 address above a 16-bit port.</summary>
        ulong GameServerLongAddress()
        {
            var address = IPAddress.Parse(GameServerAddress).GetAddressBytes();
            return ((ulong)BitConverter.ToUInt32(address, 0) << 16) | (uint)GameServerPort;
        }
    }
}
