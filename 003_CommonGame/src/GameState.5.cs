using System.Linq;
using Net;
using Commands;
using Reflection;
using ES;
using Vector3 = BEPUutilities.Vector3;

namespace Common.Game
{
    public partial class GameState
    {
        /// <summary>
        /// Game time is stored as a single row in the gameTime table. Tables hand out copies, so
        /// the setter has to read the row, change it and write it back with AddReplace. Assigning
        /// to the result of GetCopy would change nothing.
        /// </summary>
        public int Time
        {
            get
            {
                return tables.gameTime.GetCopy().time;
            }

            set
            {
                var x = tables.gameTime.GetCopy();
                x.time = value;
                tables.gameTime.AddReplace(ref x);
            }
        }

        public static bool usePregeneratedCardActions = false;

        [ProcessorMaker(ProcessorName.Damage)]
        public static System.Action<GameState> MakeProcessorDamage(QueryExecutor queryExecutor)
        {
            // This selects each Damage row joined to the victim avatar's Health. Only damage whose
            // victim has a Health component is recorded.
            var query =
                new Query().
                Join<GameStateTables>().
                Components<Damage>(ts => ts.damage).
                Join<GameStateTables>(ts => ts.damage, c => c.victimAvatar).
                Components<Health>(ts => ts.health).
                Prepare(queryExecutor);

            return gs =>
            {
                query.Exec(
                    gs.tables,
                    (ulong damageID, ref Damage damage) =>
                    {
                        Avatar victim;
                        // Damage against an avatar that is no longer in the avatar table records
                        // no attack.
                        if (gs.tables.avatar.TryGetCopy(damage.victimAvatar, out victim))
                        {
                            int attackEndTime = gs.Time + 5.ToTicks();
                            var attackerAvatar = damage.attackerAvatar;
                            var victimAvatar = damage.victimAvatar;
                            // There is at most one Attack row per attacker/victim pair. If a row
                            // for the pair already exists, it is updated in place. A new row is
                            // added only when no existing row matches.
                            if (!gs.tables.attack.FindFirstAndAssign(
                                    (ref Attack attack, ulong a, ulong v, int t) =>
                                    {
                                        if (attack.attacker == a && attack.victim == v)
                                        {
                                            attack.time = t;
                                            return true;
                                        }
                                        return false;
                                    },
                                    attackerAvatar, victimAvatar, gs.Time
                                ))
                            {
                                // A new pair expires 5 seconds after now. The last loop in OnKill
                                // drops Attack rows whose time has passed.
                                gs.tables.attack.Add(gs.tables.attackEntity.Next(), new Attack()
                                {
                                    attacker = damage.attackerAvatar,
                                    victim = damage.victimAvatar,
                                    time = attackEndTime,
                                });
                            }
                        }
                    }
                );
            };
        }
        
        [ProcessorMaker(ProcessorName.DamageMarker)]
        public static System.Action<GameState> MakeProcessorDamageMarker(QueryExecutor queryExecutor)
        {
            // Damage markers last 3 seconds of game time. Anything created before now minus 3
            // seconds is dropped on each run.
            const float handImageVisibilitySec = 3;
            return gs =>
            {
                var endTime = gs.Time - handImageVisibilitySec.ToTicks();
                gs.tables.damageMarker.RemoveAll(c => c.createdTime < endTime);
            };
        }
        
        [ProcessorMaker(ProcessorName.HitIndicator)]
        public static System.Action<GameState> MakeProcessorHitIndicator(QueryExecutor queryExecutor)
        {
            // Hit indicators last 2 seconds of game time, one second less than damage markers.
            const float hitImageVisibilitySec = 2;
            return gs =>
            {
                var endTime = gs.Time - hitImageVisibilitySec.ToTicks();
                gs.tables.hitIndicator.RemoveAll(c => c.createdTime < endTime);
            };
        }
        
        
        
        
        [ProcessorMaker(ProcessorName.InitShock)]
        public static System.Action<GameState> MakeProcessorInitShock(QueryExecutor queryExecutor)
        {
            // This selects each pending DamageShock joined to the shocked avatar's
            // CharacterSheetParams.
            var queryShock =
                new Query().
                Join<GameStateTables>().
                Components<DamageShock>(ts => ts.damageShock).
                Join<GameStateTables>(ts => ts.damageShock, c => c.avatar).
                Components<CharacterSheetParams>(ts => ts.characterSheetParams).
                Prepare(queryExecutor);

            return gs =>
            {
                queryShock.Exec(
                    gs.tables,
                    (ulong taskID, ref DamageShock damage, ulong sender, ref CharacterSheetParams charSheetParams) =>
                    {
                        // The DamageShock row is consumed here, so each one raises the shock flag
                        // once. The flag stays set on the character sheet.
                        gs.tables.damageShock.Delete(taskID);
                        charSheetParams.shock = true;
                    });
            };
        }
        [ProcessorMaker(ProcessorName.UpdateShock)]
        public static System.Action<GameState> MakeProcessorUpdateShock(QueryExecutor queryExecutor)
        {
            
            // This query covers every character controller, whether shocked or not.
            var queryResetShock =
                new Query().
                Join<GameStateTables>().
                Components<CharacterController>(ts => ts.characterController).
                Prepare(queryExecutor);
                
            var queryCalcShock =
                new Query().
                Join<GameStateTables>().
                Components<DamageShock>(ts => ts.damageShock).
                Join<GameStateTables>(ts => ts.damageShock, c => c.avatar).
                Components(ts => ts.characterController, ts => ts.characterSheetParams).
                Prepare(queryExecutor);

            return gs =>
            {
                // Every controller is cleared first and then set again for each avatar that still
                // has a DamageShock. If the two steps ran the other way round, the reset would
                // wipe the new flags. Running them in this order also makes shock last only while
                // a DamageShock row exists.
                queryResetShock.Exec(
                    gs.tables,
                    (ulong playerID, ref CharacterController charController) =>
                    {
                        charController.isShocked = false;
                    });
                queryCalcShock.Exec(
                    gs.tables,
                    (ulong damageID, ref DamageShock damage, ulong player, ref CharacterController charController, ref CharacterSheetParams charSheetParams) =>
                    {
                        charController.isShocked = true;
                    });
            };
        }

        /// <summary>
        /// Returns a check for whether a spawn point is free. A point is taken when any avatar
        /// other than ignoreAvatarID stands within 1 unit of it. The squared length is compared
        /// with 1, so no square root is needed. If no avatar is near, the result is true.
        /// </summary>
        static System.Func<GameState, SpawnZone, ulong, bool> MakeProcessorIsSpawnAvailable(QueryExecutor queryExecutor)
        {
            var avatarQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.avatar, ts => ts.transformation).
                Prepare(queryExecutor);

            return (gs, currentSpawn, ignoreAvatarID)=>
            {
                bool result = true;
                avatarQuery.Exec(
                    gs.tables,
                    (ulong avatarID, ref Avatar avatar, ref Transformation transformation) =>
                    {
                        if (avatarID != ignoreAvatarID && (transformation.position - currentSpawn.point).LengthSquared() <= 1f)
                        {
                            result = false;
                        }
                    });
                return result;
            };
        }
        [ProcessorMaker(ProcessorName.RespawnAvatars)]
        public static System.Action<GameState> MakeProcessorRespawnAvatars(QueryExecutor queryExecutor)
        {
            // Each RespawnAvatar request is paired with its Client row. A request without a client
            // is not visited.
            var query =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.respawnAvatar, ts => ts.client).
                Prepare(queryExecutor);

            var avatarQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.transformation, ts => ts.avatar).
                Prepare(queryExecutor);

            var transformQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.transformation).
                Prepare(queryExecutor);

            var spawnZoneQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.spawnZone).
                Prepare(queryExecutor);

            var spawnPointQuery =
                new Query().
                Join<GameStateTables>().
                Components(ts => ts.spawnPoint).
                Join<GameStateTables>(ts => ts.spawnPoint, a => a.spawnZone).
                Components(ts => ts.spawnZone).
                Prepare(queryExecutor);
            
            var IsSpawnAvailable = MakeProcessorIsSpawnAvailable(queryExecutor);

            
            return
                gs =>
                {
                    query.Exec(gs.tables, (ulong id, ref RespawnAvatar reply, ref Client client) =>
                    {
                        // The request is deleted before any early return. An invalid request is
                        // therefore dropped and not retried on the next run.
                        gs.tables.respawnAvatar.Delete(id);

                        // An avatarID of 0 means the request names no avatar.
                        if (reply.avatarID == 0)
                        {
                            return;
                        }

                        Avatar avatar = default(Avatar);
                        if (!gs.tables.avatar.TryGetCopy(reply.avatarID, out avatar))
                        {
                            return;
                        }

                        Transformation transform;
                        try
                        {
                            // An avatar without a transformation row ends the request. Nothing is
                            // written in that case.
                            transform = gs.tables.transformation.GetCopyOrNew(reply.avatarID);
                        }
                        catch (System.Collections.Generic.KeyNotFoundException)
                        {
                            return;
                        }

                        // This finds the first spawn zone whose box contains the avatar's current
                        // position and whose team matches the avatar's team. Bounds are inclusive
                        // on every axis, and each pair is read with 1 as the lower bound and 2 as
                        // the upper.
                        var spawns =
                            spawnZoneQuery.First(gs.tables,
                                (ulong e, ref SpawnZone spawnZone) =>
                                {
                                    var shouldSwitch =
                                        transform.position.X >= spawnZone.pointX1 &&
                                            transform.position.X <= spawnZone.pointX2 &&

                                        transform.position.Y >= spawnZone.pointY1 &&
                                            transform.position.Y <= spawnZone.pointY2 &&

                                        transform.position.Z >= spawnZone.pointZ1 &&
                                            transform.position.Z <= spawnZone.pointZ2;
                                    return shouldSwitch && spawnZone.team == avatar.team;
                                });
                        // A result of 0 means no matching zone was found, and the avatar stays
                        // where it is.
                        if (spawns == 0)
                            return;

                        // The position and rotation are taken from the first spawn point that
                        // belongs to the chosen zone. IsSpawnAvailable is built above but is not
                        // consulted here.
                        transform.position =
                            spawnPointQuery
                                .FirstAssign(
                                    gs.tables,
                                    (ulong e, ref SpawnPoint spawnPoint, ulong sz1, ref SpawnZone spawnZone1) =>
                                        sz1 == spawns,
                                    (ulong spId, ref SpawnPoint p, ulong z, ref SpawnZone spawnZone) =>
                                    {
                                        transform.rotation = p.rotation;
                                        return p.point;
                                    });
                        
                        // The changed copy has to be written back for the move to take effect.
                        gs.tables.transformation.AddReplace(reply.avatarID, transform);
                    });
                };
        }


        [ProcessorMaker(ProcessorName.AutoRespawnAvatars)]
        public static System.Action<GameState> MakeProcessorAutoRespawnAvatars(QueryExecutor queryExecutor)
        {
            // This selects AllowRespawn rows whose autoRespawnTime is at or before the current
            // game time.
            var query =
                new Query().
                Join<GameStateTables>().
                Components<AllowRespawn>((ts, t) => ts.allowRespawn, (c, t) => c.autoRespawnTime <= t).
                Prepare(queryExecutor);
            var idTables = new IdTables();
            return
                gs =>
                {
                    // A fresh set is used on each run, so avatars collected on earlier runs do not
                    // carry over.
                    var readyTables = new IdTables();
                    query.Exec(
                        gs.tables,
                        closure =>
                            (readyTables.ids.AssignSet(closure.id)),
                        readyTables
                    );
                    idSetHelp.SetCommandAvatarIsReadyForRespawn(gs, readyTables.ids);
                };
        }
        /// <summary>
        /// Handles a respawn command that holds an array of avatar IDs. Only IDs whose AllowRespawn
        /// afterTime has passed stay in the set. Requested IDs without an AllowRespawn row are
        /// filtered out.
        /// </summary>
        public static System.Action<GameState, Command> MakeProcessorRespawnCommands(QueryExecutor queryExecutor)
        {
            var query =
                new Query().
                Join<IdTables>().
                Components<EmptyIdComponent>(ts => ts.ids).
                Join<GameStateTables>().
                Components<AllowRespawn>((ts, t) => ts.allowRespawn, (c, t) => c.afterTime <= t).
                Prepare(queryExecutor);
            var tmpIdList = new IdTables();
            return (gs, rcCmd)=>
                {
                    var requestedAvatarIDs = rcCmd.ReadArray<ulong>();
                    // The ID set is shared by every call of this processor, so it is emptied
                    // before the requested IDs are loaded.
                    tmpIdList.ids.Clear();
                    foreach (var id in requestedAvatarIDs)
                    {
                        tmpIdList.ids.Add(id);
                    }
                    query.Exec(
                        gs.tables,
                        closure =>
                            (tmpIdList.ids.AssignSet(closure.id)),
                        tmpIdList
                    );
                    idSetHelp.SetCommandAvatarIsReadyForRespawn(gs, tmpIdList.ids);
                    // The command is returned to its pool only after its array has been read and
                    // used. It must not be touched after this call.
                    rcCmd.ReturnToPool();
                };
        }
        
        [ProcessorMaker(ProcessorName.OnKill)]
        public static System.Action<GameState> MakeProcessorOnKill(QueryExecutor queryExecutor)
        {
            var queryDeath =
                new Query().
                Join<GameStateTables>().
                Components<Death>().
                Join<GameStateTables>().
                Components<Avatar>(). 
                Join<MatchStateTables>().
                Components<ClientScore, ClientMetaData>().
                Prepare(queryExecutor);

            // The two ClientScore components are the live score and the total score, in that
            // order. The final join gives the killer's team and its TeamScore.
            var queryKiller =
                new Query().
                Join<GameStateTables>().
                Components<Death>().
                Join<GameStateTables>().
                Components<CharacterState, Avatar>(). 
                Join<MatchStateTables>().
                Components<ClientScore, ClientScore, ClientMetaData>().
                Join<MatchStateTables>().
                Components<TeamScore>(). 
                Prepare(queryExecutor);

            var queryAttack =
                new Query().
                Join<GameStateTables>().
                Components<Attack>().
                Prepare(queryExecutor);
                
            var queryWeapon =
                new Query().
                Join<UserTables>().
                Components<Equipped>().
                Join<UserTables>().
                Components<Possession>(). 
                Join<IdTables>().
                Components<EmptyIdComponent>(). 
                Prepare(queryExecutor);
            
            // These respawn processors run on every OnKill pass, but only when scoring is enabled.
            // They run before deaths are processed.
            var grantProcessors = new System.Action<GameState>[]
                {
                    MakeProcessorRespawnAvatars(queryExecutor),
                    MakeProcessorAutoRespawnAvatars(queryExecutor),
                };
            var tmpIdList = new IdTables();
            return
                gs =>
                {
                    // When scoring is disabled, the whole step is skipped, including the respawn
                    // processors and the expiry cleanup at the end.
                    if (!IsScoringEnabled(gs)) return;
                    var scoring = gs.matchState.scoringSettings.GetCopy();
                    var now = gs.Time;
                    // Award windows are counted in raw Time units: 60 past now for awards and 150
                    // for the multi-kill chain.
                    var defaultEndTime = now + 60;
                    var multiKillEndTime = now + 150;
                    foreach (var processor in grantProcessors)
                    {
                        processor(gs);
                    }
                    // This is shared by both loops below. It holds the current death's victim for
                    // the killer loop.
                    Avatar victimAvatar = default(Avatar);
                    queryDeath.Exec(
                        gs.tables, gs.tables, gs.matchState,
                        (ulong deathID, ref Death death, ulong victimID, ref Avatar avatar, ulong clientID, ref ClientScore liveScore, ref ClientMetaData metaData) =>
                        {
                            // Death ends the victim's kill chain. The end time is set to
                            // int.MaxValue so the next kill after respawn always starts a new
                            // chain at 1.
                            metaData.killSequence = 0;
                            metaData.killSequenceEndTime = int.MaxValue;
                            // Playing time is measured up to this death. The start is then pushed
                            // to int.MaxValue until it is set again.
                            liveScore.playingTime = now - metaData.startPlayingTime;
                            metaData.startPlayingTime = int.MaxValue;
                            // Any award still pending for the victim's client gets its window
                            // closed at now.
                            gs.pendingAchievements.awardedClient.FindAndAssign((ulong id, ref AwardedClient c, ulong client, int t) =>
                                {
                                    if (c.client == client) c.endTime = t;
                                },
                                clientID, now);
                            liveScore.deaths++;
                            // A death with no kills in this life counts toward the comeBack award.
                            if (liveScore.kills == 0) ++metaData.innocentDeaths;
                            Qte qte = default(Qte);
                            // This looks at the killer's Qte row, not the victim's. A death counts
                            // as a qte death when the killer was in a Qte stage.
                            if (gs.tables.qte.TryGetCopy(death.killerAvatar, out qte))
                            {
                                if (qte.stage != QteStage.None) liveScore.qteDeaths += 1;
                            }
                        });

                    queryKiller.Exec(
                        gs.tables, gs.tables, gs.matchState, gs.matchState,
                        (ulong deathID, ref Death death, ulong killerID, ref CharacterState charState, ref Avatar killerAvatar, ulong killerClientID, ref ClientScore killerLiveScore, ref ClientScore killerTotalScore, ref ClientMetaData killerMetaData, ulong killerTeamID, ref TeamScore killerTeamScore) =>
                            {
                                ulong k = 0;
                                var victimID = death.victim;
                                bool avatarFound = gs.tables.avatar.TryGetCopy(death.victim, out victimAvatar);
                                // On a suicide, only the suicide award is queued. The early return
                                // skips scoring and also skips clearing Attack rows on this
                                // victim.
                                if (killerID == death.victim)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.suicide.Add(k);
                                    return;
                                }
                                if (death.isHeadShot)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    LastHeadShotTime time;
                                    // A second headshot arriving while the last one is still on
                                    // record gives a double headshot and clears the record. A
                                    // third headshot then starts over as a single. The record
                                    // expires 3.5 seconds after it was made.
                                    if (gs.tables.lastHeadShotTime.TryGetCopy(killerID, out time))
                                    {
                                        gs.pendingAchievements.doubleHeadShot.Add(k);
                                        gs.tables.lastHeadShotTime.Delete(killerID);
                                    }
                                    else
                                    {
                                        gs.pendingAchievements.headShot.Add(k);
                                        gs.tables.lastHeadShotTime.Add(killerID, new LastHeadShotTime() { time = now });
                                    }
                                }
                                // If the victim is not in the avatar table, the kill is scored as
                                // a zombie kill in the else branch below.
                                if (avatarFound)
                                {
                                killerLiveScore.score += scoring.personalRewardForAvatar;
                                int killerScore = killerTotalScore.score + killerLiveScore.score;
                                // bestManScore keeps the highest combined score of total plus live
                                // that any member of the team has reached.
                                killerTeamScore.bestManScore = System.Math.Max(killerTeamScore.bestManScore, killerScore);
                                killerTeamScore.score += scoring.teamRewardForAvatar;
                                var attackerTransform = gs.tables.transformation.GetCopy(killerID);
                                var targetTransform = gs.tables.transformation.GetCopy(death.victim);
                                if (charState.body == CharacterState.Body.Crouch && death.dmgType == Damage.DamageType.Gun) killerLiveScore.crouchKills++;
                                if (charState.aim == CharacterState.Aim.Aim && death.dmgType == Damage.DamageType.Gun) killerLiveScore.aimKills++;
                                if (charState.ground == CharacterState.Ground.Air && death.dmgType == Damage.DamageType.Gun)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.jumpkill.Add(k);
                                }
                                // A kill inside the open window extends the chain, and otherwise
                                // the chain starts at 1. Each kill moves the window to 150 past
                                // now. For example, kills at 0, 100 and 200 make a chain of 3,
                                // which is a triple kill. A kill at 400 after the one at 200 would
                                // restart the chain at 1.
                                if (killerMetaData.killSequenceEndTime > now) ++killerMetaData.killSequence;
                                else killerMetaData.killSequence = 1;
                                if (killerMetaData.killSequence > 1)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    switch (killerMetaData.killSequence)
                                    {
                                        case 2:
                                            gs.pendingAchievements.doubleKill.Add(k);
                                            break;
                                        case 3:
                                            gs.pendingAchievements.tripleKill.Add(k);
                                            break;
                                        case 4:
                                            gs.pendingAchievements.quadrupleKill.Add(k);
                                            break;
                                        // A chain of 5 or more gives the generic multiKill.
                                        default:
                                            gs.pendingAchievements.multiKill.Add(k);
                                            break;
                                    }
                                }
                                killerMetaData.killSequenceEndTime = multiKillEndTime;
                                var targetLook = targetTransform.rotation.Forward();
                                var attackerLook = attackerTransform.rotation.Forward();
                                // A positive dot product means the killer and the victim faced
                                // broadly the same way, so the killer was behind the victim.
                                if (Vector3.Dot(attackerLook, targetLook) > 0)
                                {
                                    if (death.dmgType == Damage.DamageType.Gun || death.dmgType == Damage.DamageType.Knife)
                                    {
                                        killerLiveScore.backStabs++;
                                        k = gs.pendingAchievements.achievmentEntity.Next();
                                        gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                        gs.pendingAchievements.backStab.Add(k);
                                    }
                                }
                                var dist = (attackerTransform.position - targetTransform.position).LengthSquared();
                                // The distance is compared squared, so 900 means 30 units or more.
                                // Only gun kills count.
                                if (dist >= 900 && death.dmgType == Damage.DamageType.Gun)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.farKill.Add(k);
                                }
                                CommonKillCount count = default(CommonKillCount);
                                // Key 1 holds the single kill counter for the match. The first
                                // kill award goes to whoever scores while the counter is missing
                                // or 0.
                                if (!gs.tables.commonKillCount.TryGetCopy(1, out count) || count.kills == 0)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.firstKill.Add(k);
                                }
                                ++count.kills;
                                gs.tables.commonKillCount.AddReplace(1, count);

                                // The rescue counters are copied into locals because the lambda
                                // below cannot capture ref parameters. They are written back after
                                // the query.
                                int rescues = killerLiveScore.rescues;
                                int rescuedTeam = killerLiveScore.rescuedTeam;
                                queryAttack.Exec(
                                    gs.tables,
                                    (ulong attackID, ref Attack attack) =>
                                    {
                                        if (attack.victim == victimID)
                                        {
                                            // Every other attacker on this victim counts as a
                                            // rescue. Bit 1 marks an attacker whose client is the
                                            // killer's client, and bit 2 marks any other attacker.
                                            // The award needs exactly 2 rescues with both bits
                                            // set, and then the counters are reset.
                                            if (attack.attacker != killerID)
                                            {
                                                ++rescues;
                                                rescuedTeam |= killerClientID == attack.attackerClient ? 1 : 2;
                                                if (rescues == 2 && (rescuedTeam & 3) == 3)
                                                {
                                                    rescues = 0;
                                                    rescuedTeam = 0;
                                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerClientID, endTime = defaultEndTime });
                                                    gs.pendingAchievements.teamRescue.Add(k);
                                                }
                                            }
                                        }
                                    });
                                killerLiveScore.rescues = rescues;
                                killerLiveScore.rescuedTeam = rescuedTeam;

                                var victimPrimaryWeapon = 0UL;
                                // Teams are numbered 1 and 2, so XOR with 3 gives the other team.
                                // For example, 1 gives 2 and 2 gives 1.
                                var victimTeam = killerTeamID ^ 3UL;
                                var mask = gs.matchState.team.GetCopy(victimTeam).mask;
                                Client victimClient = default(Client);
                                if (gs.tables.client.TryGetCopy(victimAvatar.client, out victimClient))
                                {
                                    int victimMask = victimClient.mask;
                                    var killerAvatarClientID = killerAvatar.client;
                                    // There is one KilledEnemy row per killer client. It is reused
                                    // if present and otherwise made new, then replaced with the
                                    // latest victim's mask. It expires 60 seconds after now.
                                    var killedEnemyID = gs.tables.killedEnemy.First(c => c.killerClient == killerAvatarClientID);
                                    if (killedEnemyID == 0)
                                        killedEnemyID = gs.tables.killedEnemyEntity.Next();
                                    gs.tables.killedEnemy.AddReplace(
                                        killedEnemyID,
                                        new KilledEnemy() { killerClient = killerAvatar.client, enemyTeam = victimTeam, enemyMask = victimMask, endTime = now + 60.ToTicks() }
                                        );
                                    killerLiveScore.killedEnemyTeam |= victimMask;
                                    ((TableSet<IdTables>)tmpIdList).Clear();
                                    // The set holds only the victim's user. The weapon query
                                    // matches the equipped Primary card that this user possesses.
                                    tmpIdList.ids.Add(victimClient.user);
                                    queryWeapon.Exec(
                                        gs.profiles, gs.profiles, tmpIdList,
                                        (ulong eqID1, ref Equipped eq1, ulong posID1, ref Possession pos, ulong testID) =>
                                        {
                                            if (pos.mainInstance == testID && eq1.category == CardCategory.Primary)
                                            {
                                                victimPrimaryWeapon = eq1.instanceId;
                                            }
                                        });
                                }
                                // The victim team's mask is compared with the OR of every enemy
                                // mask this killer has on record. When they are equal, the killer
                                // has covered the whole team, so the records are cleared and
                                // teamKill is queued.
                                if (mask == gs.tables.killedEnemy.FoldLeft(0, (int m, ref KilledEnemy c, ulong killer) =>
                                    {
                                        if (c.killerClient == killer) m |= c.enemyMask;
                                        return m;
                                    }, killerClientID))
                                {
                                    gs.tables.killedEnemy.RemoveAll(c => c.killerClient == killerClientID);
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.teamKill.Add(k);
                                }

                                // This is the lifetime version of the check, using the bits
                                // gathered in the live score. Setting it to -1 keeps it from
                                // matching the mask again and repeating the award.
                                if (killerLiveScore.killedEnemyTeam == mask)
                                {
                                    killerLiveScore.killedEnemyTeam = -1;
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.teamKillForLife.Add(k);
                                }
                                // Two or more deaths without a kill before this kill give a
                                // comeBack. The counter is then cleared either way.
                                if (killerMetaData.innocentDeaths > 1)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.comeBack.Add(k);
                                }
                                killerMetaData.innocentDeaths = 0;
                                LastKiller lastKiller = default(LastKiller);
                                // lastKiller is keyed by the victim client and holds who killed
                                // them last. If the killer's own record names this victim, the
                                // award is revenge and the record is removed.
                                if (gs.tables.lastKiller.TryGetCopy(killerAvatar.client, out lastKiller))
                                {
                                    if (lastKiller.killer == victimAvatar.client)
                                    {
                                        k = gs.pendingAchievements.achievmentEntity.Next();
                                        gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                        gs.pendingAchievements.revenge.Add(k);
                                        gs.tables.lastKiller.Delete(killerAvatar.client);
                                    }
                                }
                                // The victim now remembers this killer for a later revenge.
                                gs.tables.lastKiller.AddReplace(victimAvatar.client, new LastKiller() { killer = killerAvatar.client });

                                k = gs.pendingAchievements.achievmentEntity.Next();
                                gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                // The index is the killer's kill count before this kill, so the
                                // first kill has index 0.
                                gs.pendingAchievements.kill.Add(k, new Kill() { victimPrimaryWeapon = victimPrimaryWeapon, index = killerTotalScore.kills + killerLiveScore.kills });
                                ++killerLiveScore.kills;
                                }
                                else
                                {
                                    killerLiveScore.score += scoring.personalRewardForZombie;
                                    int killerScore = killerTotalScore.score + killerLiveScore.score;
                                    killerTeamScore.bestManScore = System.Math.Max(killerTeamScore.bestManScore, killerScore);
                                    killerTeamScore.score += scoring.teamRewardForZombie;
                                    ++killerLiveScore.zombieKills;
                                    // The zombieKill award is given once, exactly on the fifth
                                    // zombie kill.
                                    if (killerLiveScore.zombieKills == 5)
                                    {
                                        k = gs.pendingAchievements.achievmentEntity.Next();
                                        gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                        gs.pendingAchievements.zombieKill.Add(k);
                                    }
                                    Qte qte = default(Qte);
                                    if (gs.tables.qte.TryGetCopy(death.victim, out qte))
                                    {
                                        if (qte.stage != QteStage.None) ++killerLiveScore.qteKills;
                                    }
                                }
                                // Every kill that is not a suicide clears all Attack rows on the
                                // victim, so a later life starts with no assists.
                                gs.tables.attack.RemoveAll(c => c.victim == victimID);
                            });

                    // Headshot records older than 3.5 seconds are dropped, which ends the double
                    // headshot window.
                    gs.tables.lastHeadShotTime.RemoveAll(c => c.time + 3.5f.ToTicks() <= now);
                    gs.tables.killedEnemy.RemoveAll(c => c.endTime <= now);
                    // Attack rows whose time is at or before now are dropped here.
                    gs.tables.attack.RemoveAll(c => c.time <= now);
                };
        }
    }
}
