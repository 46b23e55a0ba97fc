/*
 * Spawns meteor projectiles aimed at players. All of them share one lazily created attacker, the
 * static Owner. Owner is built from the prefab named in the settings, placed at the current
 * player, given a random name, no drops, changed hit points and a fixed 8 physical damage. It is
 * rebuilt whenever it is null, dead or has no valid ZDO. RemoveMeteorOwner kills and destroys it.
 * Execute goes through SpawnMeteor and SpawnCustomMeteor for each target player.
 * SpawnCustomMeteorForAllPlayers is the variant used by the rain weather commands.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelperUnity;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class MeteorSpawner : IConsoleCommand
    {
        /// <summary>
        /// Launch offsets are picked between randomRangeMin and randomRangeMax relative to the
        /// player. The aim point is the player plus an offset picked between the two target bounds.
        /// </summary>
        public class MeteorSpawnRange
        {
            public Vector3 randomRangeMin;
            public Vector3 randomRangeMax;
            public Vector3 targetRandomRangeMin;
            public Vector3 targetRandomRangeMax;
        }

        /// <summary>
        /// damage is written to the attacker's ZDO; aoe is copied onto each projectile.
        /// </summary>
        public class MeteorProjectileParameters
        {
            public DamageRanges damage;
            public float aoe;
        }

        /// <summary>
        /// Static, so every MeteorSpawner and every RainWeather instance shares one owner until
        /// RemoveMeteorOwner clears it.
        /// </summary>
        private static Character owner;

        private static readonly string[] meterosOwnerNames = new string[]
        {
            "Meteor Spawner -_-", 
            "Meteor Spawner >_>",
            "Meteor Spawner (T_T)",
            "Meteor Spawner <_<"
        };

        private const string constID = "spawn_meteor";


        /// <summary>
        /// A null ZDO counts as invalid through the "?? false".
        /// </summary>
        private static bool IsInvalidOwner(Character owner)
        {
            return owner.IsDead() || (!(GameProxy.GetZDO(owner)?.IsValid() ?? false));
        }

        private static string GetRandomMeterosOwnerName()
        {
            return UtilityRandom.GetRandomItemFromList(meterosOwnerNames);
        }

        public static Character Owner
        {
            get
            {
                try
                {
                    
                    // Recreation happens only here, on first access after the owner is null, dead
                    // or detached.
                    if (owner == null || IsInvalidOwner(owner))
                    {
                        string prefabID = InteractiveMod.Settings.meteorSpawnerType;
                        GameObject gobject = ZNetScene.instance?.GetPrefab(prefabID);
                        // With no current player the owner appears at the world origin.
                        Vector3 pos = GameProxy.CurrentPlayer?.transform.position ?? Vector3.zero;


                        // If the prefab lookup returned null, Instantiate throws. The catch below
                        // then leaves owner null.
                        GameObject customPerson = UnityEngine.Object.Instantiate(gobject, pos, Quaternion.identity);
                        CustomSpawner.ProcessEnemyName(customPerson, GetRandomMeterosOwnerName());
                        CustomSpawner.ProcessDropItems(customPerson, false);
                        CustomSpawner.ProcessHitPoints(customPerson, 5, 100);

                        DamageRanges dr = new DamageRanges();
                        dr.MinPhysicalDamage = 8f;
                        dr.MaxPhysicalDamage = 8f;
                        dr.MinElementalDamage = 0f;
                        dr.MaxElementalDamage = 0f;

                        CustomSpawner.ProcessEnemyDamage(customPerson, dr, 100);

                        // The Character may sit on a child object, so children are searched as
                        // well.
                        owner = customPerson?.GetComponentInChildren<Character>();

                        LoggerFactory.Logger.Log("MeteorSpawner: meteor owner created");
                    }
                }
                catch (Exception e)
                {
                    // Resetting to null makes the next access try again instead of keeping a
                    // half-built owner.
                    LoggerFactory.Logger.LogDebugError($"get meteor owner: {e}");
                    owner = null;
                }
                return owner;
            }
        }

        /// <summary>
        /// Clearing the field after destroying it means the next Owner access builds a fresh
        /// attacker.
        /// </summary>
        public static void RemoveMeteorOwner()
        {
            if (owner != null)
            {
                EnemiesRemover.Kill(owner);
                ZNetScene.instance?.Destroy(owner.gameObject);
                owner = null;
            }
        }

        public virtual string Id => constID;

        public virtual bool Execute(IEnumerable<string> args)
        {
            var it = args?.GetEnumerator();
            SpawnMeteor(CommandsArgsReader.ReadString(it, ""));
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidString(args?.GetEnumerator(),
                    (name) => ZNetScene.instance?.GetPrefab(name), false);
        }

        /// <summary>
        /// Each target player gets one meteor that starts 20 to 30 units above them and up to 20
        /// units away on each horizontal axis. It is aimed at the player's position, with no on-hit
        /// prefab.
        /// </summary>
        public void SpawnMeteor(string name)
        {
            foreach (var player in GameProxy.TargetPlayers)
            {
                Vector3 offset = MathUtility.GetRandomVector(new Vector3(-20f, 20f, -20f), new Vector3(20f, 30f, 20f));
                SpawnCustomMeteor(name, player.transform.position, offset, "");
            }
        }

        /// <summary>
        /// A null projectile is ignored. A blank on-hit name keeps the prefab's own m_spawnOnHit.
        /// Without parameters, the projectile keeps its prefab aoe and the owner's damage stays
        /// unchanged.
        /// </summary>
        public static void SetupMeteorProjectile(Projectile projectile, Character attackOwner, string onHitPrefabName, MeteorProjectileParameters parameters)
        {
            if (projectile == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(onHitPrefabName))
            {
                projectile.m_spawnOnHit = ZNetScene.instance?.GetPrefab(onHitPrefabName);
            }

            if (parameters != null)
            {
                projectile.m_aoe = parameters.aoe;
                CustomSpawner.ProcessDamageZDO(GameProxy.GetZDO(attackOwner), parameters.damage, 100);
            }
        }

        /// <summary>
        /// With isIgnoreClosePlayers, a player is skipped when IsPlayerCloseToOthers reports them
        /// within 30 units of an already-targeted player. This gives one meteor per cluster. For
        /// example, A and B stand 10 apart and C stands 100 away: A and C are targeted and B is
        /// skipped. Without the flag the list stays empty and every player is targeted.
        /// </summary>
        public static void SpawnCustomMeteorForAllPlayers(string nameProjectile, MeteorSpawnRange range,
            string onHitPrefabName, MeteorProjectileParameters parameters, bool isIgnoreClosePlayers, 
            float velocity = 10f, float accuracy = 5f)
        {
            var targetedPlayers = new List<Player>();
            foreach (var player in GameProxy.TargetPlayers)
            {
                if (isIgnoreClosePlayers)
                {
                    if (GameProxy.IsPlayerCloseToOthers(player, targetedPlayers, 30f))
                    {
                        continue;
                    }
                    else
                    {
                        targetedPlayers.Add(player);
                    }
                }
                Vector3 offset = MathUtility.GetRandomVector(range.randomRangeMin, range.randomRangeMax);
                Vector3 targetOffset = MathUtility.GetRandomVector(range.targetRandomRangeMin, range.targetRandomRangeMax);

                Vector3 target = player.transform.position + targetOffset;

                var projectile = GameProxy.SpawnProjectile(player.transform.position + offset, nameProjectile);

                // Owner is read twice; the first read may create it, and the second returns the
                // same instance.
                SetupMeteorProjectile(GameProxy.SetupProjectilePhysics(Owner, projectile, target, velocity, accuracy), Owner, onHitPrefabName, parameters);
            }
        }

        /// <summary>
        /// The meteor starts at target + offset and is aimed at target. Damage is fixed at 8 to 12
        /// physical and 8 to 12 elemental, with a 5-unit area of effect.
        /// </summary>
        public static void SpawnCustomMeteor(string nameProjectile, Vector3 target, Vector3 offset, string onHitPrefabName, float velocity = 10f, float accuracy = 5f)
        {
            var projectile = GameProxy.SpawnProjectile(target + offset, nameProjectile);

            SetupMeteorProjectile(GameProxy.SetupProjectilePhysics(Owner, projectile, target, velocity, accuracy), Owner, onHitPrefabName,
                new MeteorProjectileParameters { damage = new DamageRanges
            {
                MinPhysicalDamage = 8f,
                MaxPhysicalDamage = 12f,
                MinElementalDamage = 8f,
                MaxElementalDamage = 12f
            }, aoe = 5f });
        }
    }
}
