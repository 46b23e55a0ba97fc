/*
 * Spawns configured creatures in water near players. Execute reads the name, count, level,
 * hit-point percent and damage ranges. It either packs them with the drop setting and event data
 * into a routed RPC, or spawns locally for every target player. Both spawn paths find water by
 * sampling ground heights around the player. They set up each creature in the same order: facing,
 * level, effect, drops, hit points, name, damage. The RPC path takes its modifiers from the
 * received data, while the local path uses this peer's settings.
 */
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using ModHelperUnity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class WaterEnemiesSpawner : IConsoleCommandWithData
    {
        public string Id => "spawn_in_water";

        public bool Execute(IEnumerable<string> args)
        {
            return false;
        }

        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            var strIter = args?.GetEnumerator();


            // Argument order: name, count, level, hit points percent, then damage ranges read from the
            // same iterator.
            string objName = CommandsArgsReader.ReadString(strIter, "");
            int count = CommandsArgsReader.ReadInt(strIter, 1);
            int level = CommandsArgsReader.ReadInt(strIter, 0);
            float hitsPercent = CommandsArgsReader.ReadFloat(strIter, 1);
            var damage = new DamageRanges();
            // DamageRanges consumes the remaining arguments from the same enumerator, so it has to
            // be read after the four values above.
            damage.ReadFromArgs(strIter);//load int ranges



            // The drop setting is read once here and passed to whichever path runs.
            bool hasDrop = InteractiveMod.Settings.isSpawnsHaveDrop;

            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_CustomSpawnerWater", CustomSpawner.GenerateSpawnPackage(objName, count, level, hitsPercent, hasDrop, damage, data));
            }
            else
            {
                SpawnObjectsInWater(objName, count, level, hitsPercent, damage, hasDrop, data);
            }
            return true;

        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CustomSpawner.IsValidSpawnCommandArgs(args
                );
        }
        /// <summary>
        /// Samples a grid from -range to +range in steps of 2 on x and z; range 30 gives 31 by 31,
        /// or 961, height queries. A sample counts as water when the solid ground height there is
        /// below the water level. One water sample is picked at random and keeps basePos.y as its
        /// height. If none is found, the method falls back to a GetPointAtHalfOfSphere point with
        /// radius 5.
        /// </summary>
        public static Vector3 GetPointAtWater(Vector3 basePos, Vector3 forward, int range)
        {
            List<Vector3> waterPositions = new List<Vector3>();
            for (int x = -range; x <= range; x += 2)
            {
                for (int z = -range; z <= range; z += 2)
                {
                    var pos = basePos + new Vector3(x, 0, z);
                    var height = ZoneSystem.instance.GetSolidHeight(pos);
                    if (height < ZoneSystem.instance.m_waterLevel)
                    {
                        waterPositions.Add(pos);
                    }
                }
            }
            // The comparer truncates the distance difference to an int, so points whose distances
            // differ by less than one unit compare as equal.
            waterPositions.Sort((x, y) => (int)(Vector3.Distance(basePos, x) - Vector3.Distance(basePos, y)));
            if (waterPositions.Count > 0)
            {
                LoggerFactory.Logger.Log($"found water {waterPositions.Count} cells");
                return UtilityRandom.GetRandomItemFromList(waterPositions);
            }
            return CustomSpawner.GetPointAtHalfOfSphere(basePos, forward, 5.0f);
        }

        public static void SpawnObjectsInWater(string name, int count, int level, float hitsPercent, DamageRanges damage, bool enableDrop, IEventsData data, string fxSpawnName = "vfx_spawn_small")
        {
            var obj = ZNetScene.instance.GetPrefab(name);
            if (obj == null)
            {
                LoggerFactory.LogWithUI($"Missing object {name}");
                return;
            }
            var fxObj = ZNetScene.instance.GetPrefab(fxSpawnName);
            if (fxObj == null)
            {
                LoggerFactory.Logger.Log($"Missing fx object {fxSpawnName}");
            }
            // Each target player gets count spawns, so two target players with count 3 give six
            // creatures.
            foreach (var p in GameProxy.TargetPlayers)
            {
                var playerTransform = p.transform;
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        // Each spawn runs its own grid search and random pick.
                        var spawnPos = GetPointAtWater(playerTransform.position, playerTransform.forward, 30);
                        // The creature appears one unit above the sampled point, and the effect at
                        // the point itself.
                        var spawned = CustomSpawner.SpawnSingleObject(obj, spawnPos + Vector3.up);

                        // Turns the creature to face the player it was spawned for.
                        MathUtility.LookAt(spawned.transform, p.transform);

                        CustomSpawner.ProcessLevel(spawned, level);

                        if (fxObj != null)
                        {
                            CustomSpawner.SpawnSingleObject(fxObj, spawnPos);
                        }

                        //process drop items
                        CustomSpawner.ProcessDropItems(spawned, enableDrop);

                        //process hitpoints
                        CustomSpawner.ProcessHitPoints(spawned, hitsPercent, InteractiveMod.Settings.hitpointsModifier);

                        //process enemy name
                        if (data != null && data.Username != null)
                        {
                            // The name comes from the event user and is applied relative to this
                            // player.
                            CustomSpawner.ProcessEnemyName(spawned, data.Username, p);
                        }

                        //setup damage
                        CustomSpawner.ProcessEnemyDamage(spawned, damage, InteractiveMod.Settings.spawnDamageModifier);

                    }
                    catch (Exception e)
                    {
                        // Each spawn has its own try, so a failure is logged and the loop moves on
                        // to the next. The logged index is the requested count, not i.
                        LoggerFactory.Logger.Log($"SpawnObjectsInWater spawn {name} index {count} error: {e}");
                    }
                }
            }

        }

        /// <summary>
        /// Receiving side of the routed spawn. It spawns data.argCount creatures around the local
        /// player only, using the received level, drop flag, hit-point percent, modifiers, user
        /// name and four damage bounds. A null package or an unknown prefab logs and spawns
        /// nothing, while a missing effect prefab only skips the effect.
        /// </summary>
        public static void RPC_SpawnObjectsInWater(NetworkSpawnData data, string fxSpawnName = "vfx_spawn_small")
        {
            if (data == null)
            {
                LoggerFactory.Logger.Log("RPC_SpawnObjectsInWater NetworkSpawnData is null");
                return;
            }
            var obj = ZNetScene.instance.GetPrefab(data.argName);
            if (obj == null)
            {
                LoggerFactory.LogWithUI($"Missing object {data.argName}");
                return;
            }
            var fxObj = ZNetScene.instance.GetPrefab(fxSpawnName);
            if (fxObj == null)
            {
                LoggerFactory.Logger.Log($"Missing fx object {fxSpawnName}");
            }
            var p = GameProxy.CurrentPlayer;
            var playerTransform = p.transform;
            for (int i = 0; i < data.argCount; i++)
            {
                try
                {
                    var spawnPos = GetPointAtWater(playerTransform.position, playerTransform.forward, 30);
                    var spawned = CustomSpawner.SpawnSingleObject(obj, spawnPos + Vector3.up);

                    MathUtility.LookAt(spawned.transform, p.transform);

                    CustomSpawner.ProcessLevel(spawned, data.argLevel);

                    if (fxObj != null)
                    {
                        CustomSpawner.SpawnSingleObject(fxObj, spawnPos);
                    }

                    //process drop items
                    CustomSpawner.ProcessDropItems(spawned, data.isSpawnsHaveDrop);

                    //process hitpoints
                    CustomSpawner.ProcessHitPoints(spawned, data.argHitsPercent, data.hitpointsModifier);

                    //process enemy name
                    if (data.username != null)
                    {
                        CustomSpawner.ProcessEnemyName(spawned, data.username, p);
                    }

                    //process damage
                    CustomSpawner.ProcessEnemyDamage(spawned, new DamageRanges()
                    {
                        MaxElementalDamage = data.argMaxElementalDamage,
                        MaxPhysicalDamage = data.argMaxPhysicalDamage,
                        MinElementalDamage = data.argMinElementalDamage,
                        MinPhysicalDamage = data.argMinPhysicalDamage,
                    }, data.spawnDamageModifier);
                }
                catch (Exception e)
                {
                    // Error handling matches the local path: each failing spawn is logged on its
                    // own.
                    LoggerFactory.Logger.Log($"RPC_SpawnObjectsInWater spawn {data.argName} index {data.argCount} error: {e}");
                }
            }

        }
    }
}
