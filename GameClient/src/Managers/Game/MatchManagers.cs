/*
 * Match-side managers of a networked match. Each is built with the GameMatch, and its FrameUpdate
 * reads game-state tables and brings scene or HUD objects in line with them. Most keep a
 * dictionary of what they already show, add entries for new rows, then gather vanished keys into a
 * reused list and remove them in a second pass, because a dictionary cannot change while it is
 * enumerated. DeathLogManager and RewardManager instead keep a high-water mark so each entry or
 * rise is handled once. PickupsAnimationManager finds drop objects by the "Drop <id>" names that
 * PickupManager gives them through RowObjectManager.
 */
using System.Collections.Generic;
using Common.Game;
using ES;
using GameClient.Player;
using GameClient.UI.HUD;
using UnityEngine;

namespace GameClient.Managers.Game
{
    /// <summary>
    /// A marker shown for an avatar (AvatarManager keeps a table of them).
    /// </summary>
    public struct MarkerHandle : IComponent
    {
    }

    /// <summary>
    /// A weapon hit effect already shown, by its game-state id.
    /// </summary>
    public struct WeaponHitEffectHandle : IComponent
    {
    }

    /// <summary>
    /// Reads the death log of a networked match: when the local avatar dies, its killer is handed
    /// to the avatar manager for the death camera.
    /// </summary>
    public class DeathLogManager : Manager
    {
        /// <summary>
        /// Highest createdTime already handled; starting at -1 lets an entry created at time 0
        /// count on the first pass.
        /// </summary>
        private int lastCreatedTime = -1;

        public DeathLogManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "DeathLogManager";
        }

        public override void FrameUpdate()
        {
            var deathLog = gameMatch.gamestate.tables.deathLog;
            // The maximum is gathered apart from lastCreatedTime so the threshold stays fixed
            // during the loop. With rows at times 5 then 3 and the mark at -1, raising the mark to
            // 5 at once would skip the row at 3.
            int newest = lastCreatedTime;
            for (int i = 0; i < deathLog.count; i++)
            {
                if (deathLog.data[i].createdTime <= lastCreatedTime)
                {
                    continue;
                }
                // A localAvatarID of 0 means no local avatar, so rows whose victim is 0 are not
                // taken as the local death.
                if (deathLog.data[i].victimAvatarId == gameMatch.localAvatarID && gameMatch.localAvatarID != 0)
                {
                    // If several new deaths of the local avatar arrive in one frame, the last in
                    // table order sets the killer.
                    gameMatch.GetAvatarManager().SetKillerId(deathLog.data[i].killerAvatarId);
                }
                newest = Mathf.Max(newest, deathLog.data[i].createdTime);
            }
            lastCreatedTime = newest;
        }
    }

    /// <summary>
    /// Minimap markers of a networked match: one marker for each avatar shown (the local player's,
    /// a friend's or an enemy's), removed with its avatar.
    /// </summary>
    public class MiniMapMarkerManager : Manager
    {
        private readonly Dictionary<AvatarDescription, MiniMapMarker> markers = new Dictionary<AvatarDescription, MiniMapMarker>();
        private readonly List<AvatarDescription> gone = new List<AvatarDescription>();

        public MiniMapMarkerManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "MiniMapMarkerManager";
        }

        public override void FrameUpdate()
        {
            var avatars = gameMatch.GetAvatarManager().handles.avatarTable;
            for (int i = 0; i < avatars.count; i++)
            {
                var avatar = avatars.data[i].avatarDescription;
                // An avatar that already has a marker is skipped, so its marker type is chosen
                // once; a later change of isEnemy does not change it.
                if (avatar == null || markers.ContainsKey(avatar))
                {
                    continue;
                }
                var type = avatar.isLocalAvatar ? MiniMapMarker.MarkerType.LocalPlayer
                    : avatar.isEnemy ? MiniMapMarker.MarkerType.RemotePlayerEnemy : MiniMapMarker.MarkerType.RemotePlayerFriend;
                markers.Add(avatar, MiniMapMarker.AddMiniMapMarker(avatar, type));
            }

            // Removals are gathered first, then applied after the enumeration.
            gone.Clear();
            foreach (var pair in markers)
            {
                bool shown = false;
                for (int i = 0; i < avatars.count && !shown; i++)
                {
                    shown = avatars.data[i].avatarDescription == pair.Key;
                }
                if (!shown)
                {
                    gone.Add(pair.Key);
                }
            }
            foreach (var avatar in gone)
            {
                // The table entry is removed even when the stored marker is null.
                if (markers[avatar] != null)
                {
                    markers[avatar].DestroyMarker();
                }
                markers.Remove(avatar);
            }
        }
    }

    /// <summary>
    /// Keeps the nick labels of the other avatars in the match bound to them and shown, and knows
    /// which avatar is under the crosshair (from the previous frame's aim ray).
    /// </summary>
    public class PlayerNickManager : Manager
    {
        /// <summary>
        /// 0 when the match has no RaycastManager.
        /// </summary>
        public ulong AvatarUnderCrosshairId { get; private set; }

        private readonly List<NickAbove> shownNicks = new List<NickAbove>();
        private readonly List<NickAbove> currentNicks = new List<NickAbove>();

        public PlayerNickManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "PlayerNickManager";
        }

        public override void FrameUpdate()
        {
            var raycastManager = gameMatch.GetManager<RaycastManager>();
            AvatarUnderCrosshairId = raycastManager == null ? 0 : raycastManager.hitAvatarId;

            var avatarManager = gameMatch.GetAvatarManager();
            var avatars = avatarManager.handles.avatarTable;
            currentNicks.Clear();
            for (int i = 0; i < avatars.count; i++)
            {
                var avatar = avatars.data[i].avatarDescription;
                var nick = avatar.nickAbove;
                if (nick == null || avatar.isLocalAvatar)
                {
                    continue;
                }
                currentNicks.Add(nick);
                // A label is rebound only when it points at another manager or avatar, for example
                // a pooled label now on a new avatar; otherwise the name lookup is skipped.
                if (nick.Manager != this || nick.AvatarId != avatar.id)
                {
                    nick.Manager = this;
                    nick.AvatarManager = avatarManager;
                    nick.AvatarId = avatar.id;
                    nick.IsSelf = false;
                    // The local avatar was skipped above, so every label bound here belongs to
                    // another player.
                    nick.Name = GetName(avatar.clientID);
                }
                if (!nick.gameObject.activeSelf)
                {
                    nick.gameObject.SetActive(true);
                }
            }

            // The labels of avatars that left the match (back in their pool) are put away.
            foreach (var nick in shownNicks)
            {
                // shownNicks holds last frame's labels; one missing from this frame's list is
                // hidden. The null check also covers labels whose objects Unity has destroyed.
                if (nick != null && !currentNicks.Contains(nick))
                {
                    nick.gameObject.SetActive(false);
                }
            }
            // This frame's list becomes next frame's comparison set.
            shownNicks.Clear();
            shownNicks.AddRange(currentNicks);
        }

        /// <summary>
        /// Hides the death marker of every avatar in the table; FrameUpdate does not call it.
        /// </summary>
        public void RemoveDeathMarkers()
        {
            var avatars = gameMatch.GetAvatarManager().handles.avatarTable;
            for (int i = 0; i < avatars.count; i++)
            {
                var marker = avatars.data[i].avatarDescription.deathMarker;
                if (marker != null)
                {
                    marker.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The login of the client's user, cut to the length a nick label shows.
        /// </summary>
        private string GetName(ulong clientId)
        {
            Client client;
            Common.Account account;
            var gamestate = gameMatch.gamestate;
            // A missing client row, a missing account or a null login all give an empty name.
            if (!gamestate.tables.client.TryGetCopy(clientId, out client) || !gamestate.profiles.account.TryGetCopy(client.user, out account) || account.login == null)
            {
                return string.Empty;
            }
            // If maxNickLength were 10, a 14-character login would keep its first 10 characters.
            return account.login.Length > NickAbove.maxNickLength ? account.login.Substring(0, NickAbove.maxNickLength) : account.login;
        }
    }

    /// <summary>
    /// Shows a damage marker, pointing at the source, for each damage marker row of the local avatar
    /// and hides it when the row goes; hidden markers are reused.
    /// </summary>
    public class DamageMarkerManager : Manager
    {
        /// <summary>
        /// shown maps a damage-marker row id to the marker displaying it; markers holds every
        /// marker created, for reuse.
        /// </summary>
        private readonly Dictionary<ulong, UI.HUD.DamageMarker> shown = new Dictionary<ulong, UI.HUD.DamageMarker>();
        private readonly List<UI.HUD.DamageMarker> markers = new List<UI.HUD.DamageMarker>();
        private readonly List<ulong> gone = new List<ulong>();

        public DamageMarkerManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "DamageMarkerManager";
        }

        public override void FrameUpdate()
        {
            var rows = gameMatch.gamestate.tables.damageMarker;
            for (int i = 0; i < rows.count; i++)
            {
                // Rows for other avatars, and rows already on screen, are skipped.
                if (rows.data[i].avatar != gameMatch.localAvatarID || shown.ContainsKey(rows.ids[i]))
                {
                    continue;
                }

                // A reusable marker has Id 0 and an inactive object.
                var marker = markers.Find(m => m != null && m.Id == 0 && !m.gameObject.activeSelf);
                if (marker == null)
                {
                    marker = UI.HUD.DamageMarker.AddDamageMarker();
                    if (marker == null)
                    {
                        // Returning here also skips the removal pass for this frame; the next
                        // FrameUpdate tries again.
                        return;
                    }
                    markers.Add(marker);
                }
                marker.Id = rows.ids[i];
                marker.SetPosition(rows.data[i].damagePosition.ToUnity());
                shown.Add(rows.ids[i], marker);
            }

            gone.Clear();
            foreach (var pair in shown)
            {
                // Existence is checked by row id, so a marker stays until its row leaves the
                // table.
                if (!rows.Exists(pair.Key))
                {
                    gone.Add(pair.Key);
                }
            }
            foreach (var id in gone)
            {
                shown[id].HideMarker(id);
                shown.Remove(id);
            }
        }
    }

    /// <summary>
    /// Match rewards shown during the match: each new kill of the local client shows the kill
    /// message with the kill count.
    /// </summary>
    public class RewardManager : Manager
    {
        /// <summary>
        /// Last kill count shown; starting at 0 makes the first kill show "+1".
        /// </summary>
        private int kills;

        public RewardManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "RewardManager";
        }

        public override void FrameUpdate()
        {
            ClientScore score;
            // Only a rise is shown. Going from 2 to 4 kills within one frame shows "+4" once, and
            // a lower score leaves kills unchanged.
            if (gameMatch.localClientID == 0 || !gameMatch.gamestate.matchState.liveScore.TryGetCopy(gameMatch.localClientID, out score) || score.kills <= kills)
            {
                return;
            }
            kills = score.kills;
            KillMessage.ShowKillMessage("+" + kills);
        }
    }

    /// <summary>
    /// Base of the managers that keep one scene object for each row of a game-state table, placed at
    /// the row's transformation.
    /// </summary>
    public abstract class RowObjectManager : Manager
    {
        /// <summary>
        /// One scene object for each row id.
        /// </summary>
        private readonly Dictionary<ulong, GameObject> objects = new Dictionary<ulong, GameObject>();
        private readonly List<ulong> gone = new List<ulong>();

        protected RowObjectManager(GameMatch gameMatch)
            : base(gameMatch)
        {
        }

        /// <summary>
        /// Only the first count entries of ids are used, since the table arrays can be longer than
        /// the live rows.
        /// </summary>
        protected void SyncObjects(ulong[] ids, int count, string objectName)
        {
            var transformations = gameMatch.gamestate.tables.transformation;
            for (int i = 0; i < count; i++)
            {
                GameObject view;
                if (!objects.TryGetValue(ids[i], out view))
                {
                    // The "name id" format is what PickupsAnimationManager searches for with
                    // "Drop".
                    objects.Add(ids[i], view = new GameObject(objectName + " " + ids[i]));
                }
                Transformation transformation;
                // A row without a transformation keeps its last position, or the origin if it was
                // just created.
                if (transformations.TryGetCopy(ids[i], out transformation))
                {
                    view.transform.position = transformation.position.ToUnity();
                }
            }

            gone.Clear();
            foreach (var id in objects.Keys)
            {
                // The search is limited to the first count ids, so stale entries past count do not
                // keep an object alive.
                if (System.Array.IndexOf(ids, id, 0, count) < 0)
                {
                    gone.Add(id);
                }
            }
            foreach (var id in gone)
            {
                Object.Destroy(objects[id]);
                objects.Remove(id);
            }
        }

        /// <summary>
        /// Destroys every object; the next SyncObjects recreates objects for any rows still
        /// present.
        /// </summary>
        public void Reset()
        {
            foreach (var view in objects.Values)
            {
                Object.Destroy(view);
            }
            objects.Clear();
        }
    }

    /// <summary>
    /// Objects for the health and ammo drops of the match; prepares the pickup indicator's query.
    /// </summary>
    public class PickupManager : RowObjectManager
    {
        public PickupManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "PickupManager";
            // The only manager here that uses the query executor.
            PickupIndicator.Init(queryExecutor);
        }

        public override void FrameUpdate()
        {
            var drops = gameMatch.gamestate.tables.drop;
            SyncObjects(drops.ids, drops.count, "Drop");
        }
    }

    /// <summary>
    /// Objects for the grenades in flight.
    /// </summary>
    public class GrenadeManager : RowObjectManager
    {
        public GrenadeManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "GrenadeManager";
        }

        public override void FrameUpdate()
        {
            var grenades = gameMatch.gamestate.tables.grenade;
            SyncObjects(grenades.ids, grenades.count, "Grenade");
        }
    }

    /// <summary>
    /// Spinning and bobbing of the drops (presentation only).
    /// </summary>
    public class PickupsAnimationManager : Manager
    {
        /// <summary>
        /// 90 degrees per second is a quarter turn each second; the bob moves 0.1 up and down.
        /// </summary>
        private const float DegreesPerSecond = 90f;
        private const float BobHeight = 0.1f;

        private float time;

        public PickupsAnimationManager(GameMatch gameMatch, QueryExecutor queryExecutor)
            : base(gameMatch)
        {
            name = "PickupsAnimationManager";
        }

        public override void FrameUpdate()
        {
            // One clock shared by all drops, so they spin and bob in step.
            time += Time.deltaTime;
            var drops = gameMatch.gamestate.tables.drop;
            for (int i = 0; i < drops.count; i++)
            {
                // Drops whose object PickupManager has not created yet, or that have no
                // transformation, are skipped.
                var view = GameObject.Find("Drop " + drops.ids[i]);
                Transformation transformation;
                if (view == null || !gameMatch.gamestate.tables.transformation.TryGetCopy(drops.ids[i], out transformation))
                {
                    continue;
                }
                // At time π/4 seconds, sin(π/2) = 1, so the drop sits 0.1 above its row position;
                // sin(2t) gives a period of π seconds.
                view.transform.position = transformation.position.ToUnity() + Vector3.up * (BobHeight * Mathf.Sin(time * 2f));
                // The rotation is set absolutely from the clock, so at 2 seconds every drop faces
                // 180 degrees.
                view.transform.rotation = Quaternion.Euler(0, time * DegreesPerSecond, 0);
            }
        }
    }
}
