/*
 * Builds the per-tick processors that turn damage and deaths into attack tracking, score changes
 * and pending achievements, plus two that expire on-screen hit and damage markers. Each maker
 * prepares its queries once against the QueryExecutor and returns a closure that is later run with
 * a GameState, reading and writing gs.tables, gs.matchState, gs.profiles and
 * gs.pendingAchievements. The Damage processor keeps one Attack row per attacker and victim pair,
 * pushed 5 seconds ahead on every hit. The OnKill processor reads those rows to count rescues,
 * removes them for each killed victim, and purges expired ones. Within OnKill the respawn
 * processors run first, then victim-side death bookkeeping, then killer-side scoring, then expiry
 * cleanup.
 */
using System.Linq;
using ES;
using Vector3 = BEPUutilities.Vector3;

namespace Common.Game
{
    public partial class GameState
    {
        /// <summary>
        /// Game clock in ticks, kept in the gameTime table; the offsets added or subtracted from it
        /// elsewhere are converted with ToTicks or added as raw tick counts. The setter reads the
        /// stored row, changes only its time field and writes it back with AddReplace, so other
        /// fields in that row are kept.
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

        /// <summary>
        /// Records who is hurting whom so OnKill can later tell which other attackers hit a victim
        /// before it died.
        /// </summary>
        [ProcessorMaker(ProcessorName.Damage)]
        public static System.Action<GameState> MakeProcessorDamage(QueryExecutor queryExecutor)
        {
            // Pairs each Damage row with the Health of its victim avatar, so damage aimed at an
            // entity without Health is never visited.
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
                    gs.tables, gs.tables,
                    (ulong damageID, ref Damage damage, ulong victimID, ref Health health) =>
                    {
                        Avatar victim;
                        // Damage whose victim has no Avatar row is ignored and leaves no Attack
                        // record.
                        if (gs.tables.avatar.TryGetCopy(damage.victimAvatar, out victim))
                        {
                            // The attack stays open for 5 seconds after this hit; OnKill deletes
                            // rows whose time has passed.
                            int attackEndTime = gs.Time + 5.ToTicks();
                            // Copied into locals and passed as arguments so the search lambda
                            // needs no captured state.
                            var attackerAvatar = damage.attackerAvatar;
                            var victimAvatar = damage.victimAvatar;
                            // The search lambda returns true only for the row of this same
                            // attacker and victim, moving its time forward; when none matches, a
                            // new Attack row is created. Repeated hits therefore refresh one row
                            // per pair instead of adding duplicates.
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
                                    attackerAvatar, victimAvatar, attackEndTime
                                ))
                            {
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
        
        /// <summary>
        /// Drops damage markers once they are older than 3 seconds, measured against the current
        /// game time.
        /// </summary>
        [ProcessorMaker(ProcessorName.DamageMarker)]
        public static System.Action<GameState> MakeProcessorDamageMarker(QueryExecutor queryExecutor)
        {
            const float handImageVisibilitySec = 3;
            return gs =>
            {
                var endTime = gs.Time - handImageVisibilitySec.ToTicks();
                // Only rows created strictly before now minus 3 seconds are removed; a marker
                // exactly 3 seconds old survives one more run.
                gs.tables.damageMarker.RemoveAll(c => c.createdTime < endTime);
            };
        }
        
        /// <summary>
        /// Same expiry as the damage markers, but for hit indicators with a 2 second lifetime.
        /// </summary>
        [ProcessorMaker(ProcessorName.HitIndicator)]
        public static System.Action<GameState> MakeProcessorHitIndicator(QueryExecutor queryExecutor)
        {
            const float hitImageVisibilitySec = 2;
            return gs =>
            {
                var endTime = gs.Time - hitImageVisibilitySec.ToTicks();
                gs.tables.hitIndicator.RemoveAll(c => c.createdTime < endTime);
            };
        }
        
        
        
        
        /// <summary>
        /// Applies the consequences of every Death row: victim statistics, killer score, team
        /// score, and achievements queued in gs.pendingAchievements.
        /// </summary>
        [ProcessorMaker(ProcessorName.OnKill)]
        public static System.Action<GameState> MakeProcessorOnKill(QueryExecutor queryExecutor)
        {
            // Victim side: each Death joined to the victim's Avatar and, through its client, to
            // that client's live score and metadata in match state.
            var queryDeath =
                new Query().
                Join<GameStateTables>().
                Components<Death>(ts => ts.death).
                Join<GameStateTables>(ts => ts.death, c => c.victim).
                Components<Avatar>(ts => ts.avatar). 
                Join<MatchStateTables>(ts => ts.avatar, c => c.client).
                Components<ClientScore, ClientMetaData>(ts => ts.liveScore, ts => ts.clientMetaData).
                Prepare(queryExecutor);

            // The killer's team and its TeamScore come from the killer's avatar; the two ClientScore
            // components are the live score and the total score of the killer's client, in that order.
            var queryKiller =
                new Query().
                Join<GameStateTables>().
                Components<Death>(ts => ts.death).
                Join<GameStateTables>(ts => ts.death, c => c.killerAvatar).
                Components<CharacterState, Avatar>(ts => ts.characterState, ts => ts.avatar). 
                Join<MatchStateTables>(ts => ts.avatar, c => c.team).
                Components<TeamScore>(ts => ts.teamScore). 
                JoinTo1<MatchStateTables>(ts => ts.death, c => c.killerClient).
                Components<ClientScore, ClientScore, ClientMetaData>(ts => ts.liveScore, ts => ts.totalScore, ts => ts.clientMetaData).
                Prepare(queryExecutor);

            // Walks every Attack row; used to count the other attackers of a victim.
            var queryAttack =
                new Query().
                Join<GameStateTables>().
                Components<Attack>(ts => ts.attack).
                Prepare(queryExecutor);
                
            // Primary-weapon Equipped rows joined to their Possession and then to the id set
            // passed in, so the caller limits results to the users it puts in that set.
            var queryWeapon =
                new Query().
                Join<UserTables>().
                Components<Equipped>(ts => ts.equipped, c => c.slot == EquipmentSlot.PrimaryWeapon).
                Join<UserTables>(ts => ts.equipped, c => c.possession).
                Components<Possession>(ts => ts.possession). 
                Join<IdTables>(ts => ts.possession, c => c.account).
                Components<EmptyIdComponent>(ts => ts.ids). 
                Prepare(queryExecutor);
            
            // Both respawn processors run at the start of every OnKill run, before any death is
            // scored, but only when scoring is enabled.
            var grantProcessors = new System.Action<GameState>[]
                {
                    MakeProcessorRespawnAvatars(queryExecutor),
                    MakeProcessorAutoRespawnAvatars(queryExecutor),
                };
            // Shared across runs; cleared and refilled before each weapon lookup, so it only ever
            // holds the current victim's user.
            var tmpIdList = new IdTables();
            return
                gs =>
                {
                    // With scoring disabled nothing below runs, including the respawn processors
                    // and the expiry cleanup at the end.
                    if (!IsScoringEnabled(gs)) return;
                    var scoring = gs.matchState.scoringSettings.GetCopy();
                    var now = gs.Time;
                    // Offsets are added as raw ticks: achievements are shown until defaultEndTime,
                    // and a further kill before multiKillEndTime extends the killer's streak.
                    var defaultEndTime = now + 60;
                    var multiKillEndTime = now + 150;
                    foreach (var processor in grantProcessors)
                    {
                        processor(gs);
                    }
                    // Declared outside the killer lambda so TryGetCopy there can fill it; a failed
                    // lookup leaves the default value.
                    Avatar victimAvatar = default(Avatar);
                    // Runs before the killer query, so the victim's streak reset and death
                    // counters are already updated when kills are scored.
                    queryDeath.Exec(
                        gs.tables, gs.tables, gs.matchState,
                        (ulong deathID, ref Death death, ulong victimID, ref Avatar avatar, ulong clientID, ref ClientScore liveScore, ref ClientMetaData metaData) =>
                        {
                            // A death ends the victim's kill streak; killSequenceEndTime of
                            // int.MaxValue makes the next kill add to a zero streak and start at
                            // 1.
                            metaData.killSequence = 0;
                            metaData.killSequenceEndTime = int.MaxValue;
                            // playingTime is the span since startPlayingTime; setting that start
                            // to int.MaxValue marks the client as no longer playing.
                            liveScore.playingTime = now - metaData.startPlayingTime;
                            metaData.startPlayingTime = int.MaxValue;
                            // Every pending achievement of this client ends now, cutting short any
                            // still on display.
                            gs.pendingAchievements.awardedClient.FindAndAssign((ulong id, ref AwardedClient c, ulong client, int t) =>
                                {
                                    if (c.client == client) c.endTime = t;
                                },
                                clientID, now);
                            liveScore.deaths++;
                            // innocentDeaths counts deaths while the live score has no kills; the
                            // killer side awards a comeback when it exceeds 1.
                            if (liveScore.kills == 0) ++metaData.innocentDeaths;
                            Qte qte = default(Qte);
                            // The Qte row is looked up by the killer's avatar, and the death
                            // counts as a QTE death only when that stage is not None.
                            if (gs.tables.qte.TryGetCopy(death.killerAvatar, out qte))
                            {
                                if (qte.stage != QteStage.None) liveScore.qteDeaths += 1;
                            }
                        });

                    // Killer side: one call per Death whose killer avatar has CharacterState, a
                    // team with TeamScore and a client with both score rows.
                    queryKiller.Exec(
                        gs.tables, gs.tables, gs.matchState, gs.matchState,
                        (ulong deathID, ref Death death, ulong killerID, ref CharacterState charState, ref Avatar killerAvatar, ulong killerTeamID, ref TeamScore killerTeamScore, ulong killerClientID, ref ClientScore killerLiveScore, ref ClientScore killerTotalScore, ref ClientMetaData killerMetaData) =>
                            {
                                // Every achievement is a new entity id from achievmentEntity; it
                                // gets an AwardedClient row naming the recipient and display end,
                                // plus a row in the table of its kind.
                                ulong k = 0;
                                var victimID = death.victim;
                                // A victim without an Avatar row takes the zombie branch further
                                // down.
                                bool avatarFound = gs.tables.avatar.TryGetCopy(death.victim, out victimAvatar);
                                // Suicide queues only the suicide achievement and returns, so no
                                // score or streak changes and the victim's Attack rows are left
                                // for time-based expiry.
                                if (killerID == death.victim)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.suicide.Add(k);
                                    return;
                                }
                                // Checked before the avatar branch, so zombie kills count too. A
                                // second headshot while the killer's LastHeadShotTime row exists
                                // (it is purged after 3.5 seconds) gives doubleHeadShot and clears
                                // the row; otherwise headShot is given and the window opens.
                                if (death.isHeadShot)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    LastHeadShotTime time;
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
                                if (avatarFound)
                                {
                                killerLiveScore.score += scoring.personalRewardForAvatar;
                                // bestManScore keeps the highest total-plus-live score seen; with
                                // total 100 and live 20 after the reward, a best of 110 becomes
                                // 120.
                                int killerScore = killerTotalScore.score + killerLiveScore.score;
                                killerTeamScore.bestManScore = System.Math.Max(killerTeamScore.bestManScore, killerScore);
                                killerTeamScore.score += scoring.teamRewardForAvatar;
                                // Both positions and rotations are read as copies for the facing
                                // and distance checks below.
                                var attackerTransform = gs.tables.transformation.GetCopy(killerID);
                                var targetTransform = gs.tables.transformation.GetCopy(death.victim);
                                // Crouch and aim kill counters only count gun kills.
                                if (charState.body == CharacterState.Body.Crouch && death.dmgType == Damage.DamageType.Gun) killerLiveScore.crouchKills++;
                                if (charState.aim == CharacterState.Aim.Aim && death.dmgType == Damage.DamageType.Gun) killerLiveScore.aimKills++;
                                if (charState.ground == CharacterState.Ground.Air && death.dmgType == Damage.DamageType.Gun)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.jumpkill.Add(k);
                                }
                                // A kill before the previous kill's window closes lengthens the
                                // streak. Example: a kill at 1000 sets the end to 1150; another at
                                // 1100 makes the streak 2 and earns doubleKill.
                                if (killerMetaData.killSequenceEndTime > now) ++killerMetaData.killSequence;
                                else killerMetaData.killSequence = 1;
                                if (killerMetaData.killSequence > 1)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    // Streaks of 2, 3 and 4 have their own achievement; 5 or more
                                    // each give multiKill.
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
                                        default:
                                            gs.pendingAchievements.multiKill.Add(k);
                                            break;
                                    }
                                }
                                // Every kill reopens the streak window, also for the first kill of
                                // a streak.
                                killerMetaData.killSequenceEndTime = multiKillEndTime;
                                var targetLook = targetTransform.rotation.Forward();
                                var attackerLook = attackerTransform.rotation.Forward();
                                // A positive dot product of the two forward vectors means killer
                                // and victim face within 90 degrees of the same direction; only
                                // gun and knife kills then count as back stabs.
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
                                // Squared distance avoids a square root; 900 here means 30 units
                                // apart or more.
                                var dist = (attackerTransform.position - targetTransform.position).LengthSquared();
                                if (dist >= 900 && death.dmgType == Damage.DamageType.Gun)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.farKill.Add(k);
                                }
                                CommonKillCount count = default(CommonKillCount);
                                // Row 1 of commonKillCount is the shared kill counter; a missing
                                // row or zero count makes this the first kill, and the default
                                // count lets the increment start at 1.
                                if (!gs.tables.commonKillCount.TryGetCopy(1, out count) || count.kills == 0)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.firstKill.Add(k);
                                }
                                ++count.kills;
                                gs.tables.commonKillCount.AddReplace(1, count);

                                // The ref score fields cannot be captured by the lambda, so the
                                // rescue counters are copied to locals and written back after the
                                // scan.
                                int rescues = killerLiveScore.rescues;
                                int rescuedTeam = killerLiveScore.rescuedTeam;
                                queryAttack.Exec(
                                    gs.tables,
                                    (ulong attackID, ref Attack attack) =>
                                    {
                                        // Each open Attack on this victim by someone other than
                                        // the killer counts as a rescue; bit 1 is set when that
                                        // row's attackerClient is the killer's client, bit 2
                                        // otherwise.
                                        if (attack.victim == victimID)
                                        {
                                            if (attack.attacker != killerID)
                                            {
                                                ++rescues;
                                                rescuedTeam |= killerClientID == attack.attackerClient ? 1 : 2;
                                                // The award needs exactly 2 rescues with both bits
                                                // set, after which both counters restart; it goes to
                                                // killerClientID.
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

                                // Stays 0 when the victim's primary weapon cannot be found.
                                var victimPrimaryWeapon = 0UL;
                                // XOR with 3 swaps team ids 1 and 2, giving the other team, whose
                                // mask is the full set of enemy member bits.
                                var victimTeam = killerTeamID ^ 3UL;
                                var mask = gs.matchState.team.GetCopy(victimTeam).mask;
                                Client victimClient = default(Client);
                                if (gs.tables.client.TryGetCopy(victimAvatar.client, out victimClient))
                                {
                                    int victimMask = victimClient.mask;
                                    var killerAvatarClientID = killerAvatar.client;
                                    // There is one KilledEnemy row per killer client and victim
                                    // mask. It is reused if present and otherwise made new, then
                                    // replaced. It expires 60 seconds after now.
                                    var killedEnemyID = gs.tables.killedEnemy.First(c => c.killerClient == killerAvatarClientID && c.enemyMask == victimMask);
                                    if (killedEnemyID == 0)
                                        killedEnemyID = gs.tables.killedEnemyEntity.Next();
                                    gs.tables.killedEnemy.AddReplace(
                                        killedEnemyID,
                                        new KilledEnemy() { killerClient = killerAvatar.client, enemyTeam = victimTeam, enemyMask = victimMask, endTime = now + 60.ToTicks() }
                                        );
                                    // Collects the mask of every victim killed by this client,
                                    // later compared with the full team mask.
                                    killerLiveScore.killedEnemyTeam |= victimMask;
                                    ((TableSet<IdTables>)tmpIdList).Clear();
                                    tmpIdList.ids.Add(victimClient.user);
                                    queryWeapon.Exec(
                                        gs.profiles, gs.profiles, tmpIdList,
                                        (ulong eqID1, ref Equipped eq1, ulong posID1, ref Possession pos, ulong testID, ref EmptyIdComponent empty) =>
                                        {
                                            if (pos.account == testID)
                                            {
                                                victimPrimaryWeapon = pos.item;
                                            }
                                        });
                                }
                                // ORs the masks of all live KilledEnemy rows of this killer;
                                // equality with the team mask means every enemy member fell within
                                // their 60 second windows. Example: victim masks 1, 2 and 4 give 7
                                // for a team mask of 7.
                                if (mask == gs.tables.killedEnemy.FoldLeft(0, (int m, ref KilledEnemy c, ulong killer) =>
                                    {
                                        if (c.killerClient == killer) m |= c.enemyMask;
                                        return m;
                                    }, killerClientID))
                                {
                                    // Rows are cleared so the same kills cannot earn the award
                                    // again.
                                    gs.tables.killedEnemy.RemoveAll(c => c.killerClient == killerClientID);
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.teamKill.Add(k);
                                }

                                if (killerLiveScore.killedEnemyTeam == mask)
                                {
                                    // -1 has all bits set, so later ORs keep it at -1 and the
                                    // award does not repeat unless the team mask is itself -1.
                                    killerLiveScore.killedEnemyTeam = -1;
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.teamKillForLife.Add(k);
                                }
                                // Counter filled by the victim side; it is reset after every
                                // avatar kill whether or not the award is given.
                                if (killerMetaData.innocentDeaths > 1)
                                {
                                    k = gs.pendingAchievements.achievmentEntity.Next();
                                    gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                    gs.pendingAchievements.comeBack.Add(k);
                                }
                                killerMetaData.innocentDeaths = 0;
                                LastKiller lastKiller = default(LastKiller);
                                // lastKiller is keyed by a client and names whoever last killed
                                // that client; killing that client back gives revenge and clears
                                // the row.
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
                                // Records the killer as the victim's last killer for a possible
                                // revenge later.
                                gs.tables.lastKiller.AddReplace(victimAvatar.client, new LastKiller() { killer = killerAvatar.client });

                                k = gs.pendingAchievements.achievmentEntity.Next();
                                gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                // index is the killer's kill count before this kill, total plus
                                // live. Example: 10 total and 2 live give index 12, then live
                                // kills becomes 3.
                                gs.pendingAchievements.kill.Add(k, new Kill() { victimPrimaryWeapon = victimPrimaryWeapon, index = killerTotalScore.kills + killerLiveScore.kills });
                                ++killerLiveScore.kills;
                                }
                                else
                                {
                                    // Zombie kill: separate rewards and counters, and no kill
                                    // achievement or streak.
                                    killerLiveScore.score += scoring.personalRewardForZombie;
                                    int killerScore = killerTotalScore.score + killerLiveScore.score;
                                    killerTeamScore.bestManScore = System.Math.Max(killerTeamScore.bestManScore, killerScore);
                                    killerTeamScore.score += scoring.teamRewardForZombie;
                                    ++killerLiveScore.zombieKills;
                                    // Awarded only when the live zombie count reaches exactly 5.
                                    if (killerLiveScore.zombieKills == 5)
                                    {
                                        k = gs.pendingAchievements.achievmentEntity.Next();
                                        gs.pendingAchievements.awardedClient.Add(k, new AwardedClient() { client = killerAvatar.client, endTime = defaultEndTime });
                                        gs.pendingAchievements.zombieKill.Add(k);
                                    }
                                    Qte qte = default(Qte);
                                    // Here Qte is looked up on the victim.
                                    if (gs.tables.qte.TryGetCopy(death.victim, out qte))
                                    {
                                        if (qte.stage != QteStage.None) ++killerLiveScore.qteKills;
                                    }
                                }
                                // The victim's attacks are removed after the rescue count so they
                                // are never counted for another kill.
                                gs.tables.attack.RemoveAll(c => c.victim == victimID);
                            });

                    // Cleanup after all deaths: headshot windows close 3.5 seconds after the
                    // headshot, and KilledEnemy and Attack rows go once their end time is reached.
                    gs.tables.lastHeadShotTime.RemoveAll(c => c.time + 3.5f.ToTicks() <= now);
                    gs.tables.killedEnemy.RemoveAll(c => c.endTime <= now);
                    gs.tables.attack.RemoveAll(c => c.time <= now);
                };
        }
    }
}
