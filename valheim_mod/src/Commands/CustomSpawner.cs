/*
 * Spawns prefabs around players and customizes each spawn: its level, its drops, its hit points, a
 * display name taken from the requester, and damage ranges stored on the object's ZDO. Execute
 * reads the arguments and either spawns locally through SpawnObjects or packs the arguments with
 * the host's settings into a ZPackage and broadcasts it. RPC_SpawnObjects runs the same per-spawn
 * pipeline from received NetworkSpawnData. Both paths place each spawn with GetPointAtHalfOfSphere
 * and create it through SpawnSingleObject, which registers it with the SummonController. They then
 * apply the Process helpers in a fixed order.
 */
using System.Collections.Generic;
using System;
using ModHelper.Interfaces;
using UnityEngine;
using EventsIO.Interfaces;
using ModHelper;
using ModHelperUnity;
using valheim_mod.Patchers;

namespace valheim_mod.Commands
{
    public class CustomSpawner : IConsoleCommandWithData
    {
        public string Id => "custom_spawn";
        /// <summary>
        /// Only the overload that receives event data does any work; this one always reports
        /// failure.
        /// </summary>
        public bool Execute(IEnumerable<string> args) => false;

        /// <summary>
        /// Arguments are consumed in a fixed order from one enumerator: name, count (default 1),
        /// level, health multiplier (default 1), then the damage ranges. IsValidSpawnCommandArgs
        /// checks them in the same order.
        /// </summary>
        public bool Execute(IEnumerable<string> args, IEventsData data)
        {
            var enumerator = args?.GetEnumerator();
            var createObjName = CommandsArgsReader.ReadString(enumerator);
            var count = CommandsArgsReader.ReadInt(enumerator, defaultValue: 1);
            var level = CommandsArgsReader.ReadInt(enumerator);
            var hitsPercent = CommandsArgsReader.ReadFloat(enumerator, 1f);
            var damage = new DamageRanges();
            damage.ReadFromArgs(enumerator);
            // The drop flag comes from local settings and travels in the package, so receivers use
            // the sender's choice.
            var isDrop = InteractiveMod.Settings.isSpawnsHaveDrop;
            if (InteractiveMod.Settings.isAllPlayers)
            {
                // When broadcasting, nothing is spawned directly here; the spawning is left to the
                // receivers of the RPC.
                var zpack = GenerateSpawnPackage(createObjName, count, level, hitsPercent, isDrop, damage, data);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_CustomSpawner", new object[] { zpack });
            }
            else
                SpawnObjects(createObjName, count, level, hitsPercent, damage, isDrop, data);
            return true;
        }

        /// <summary>
        /// ZPackage is read back sequentially, so the receiving side must read these fields in
        /// exactly this order and with these types. The layout is seven settings values, then name,
        /// count, level, health multiplier, four damage values and the requester name.
        /// </summary>
        public static ZPackage GenerateSpawnPackage(string name, int count, int level, float hitsPercent, bool isDrop, DamageRanges damage, IEventsData data)
        {
            var zpack = new ZPackage();
            zpack.Write(InteractiveMod.Settings.hitpointsModifier);
            zpack.Write(InteractiveMod.Settings.spawnDamageModifier);
            zpack.Write(InteractiveMod.Settings.buildingDamageModifier);
            zpack.Write(isDrop);
            zpack.Write(InteractiveMod.Settings.isKillSpawnsAfterPlayerDeath);
            zpack.Write(InteractiveMod.Settings.isEnableSpawnDeathTimer);
            zpack.Write(InteractiveMod.Settings.spawnDeathTimerDuration);
            zpack.Write(name);
            zpack.Write(count);
            zpack.Write(level);
            zpack.Write(hitsPercent);
            zpack.Write(damage.MinPhysicalDamage);
            zpack.Write(damage.MaxPhysicalDamage);
            zpack.Write(damage.MinElementalDamage);
            zpack.Write(damage.MaxElementalDamage);
            // A missing event source or username is written as a fixed placeholder, so the package
            // layout never changes.
            zpack.Write(data?.Username ?? "name_error");
            return zpack;
        }

        /// <summary>
        /// Every validator advances the same enumerator, so the checks line up with argument
        /// positions. The name must resolve to a prefab in the current scene, count must be within
        /// 1–20, level within 0–3 and the health multiplier within 0–50, followed by the damage
        /// ranges.
        /// </summary>
        public static bool IsValidSpawnCommandArgs(IEnumerable<string> args)
        {
            var enumerator = args.GetEnumerator();
            return CommandsValidator.IsValidString(enumerator,
                       name => ZNetScene.instance?.GetPrefab(name),
                       false)
                   && CommandsValidator.IsValidInt(enumerator, 1, 20, true)
                   && CommandsValidator.IsValidInt(enumerator, 0, 3, true)
                   && CommandsValidator.IsValidFloat(enumerator, 0, 50f, true)
                   && DamageRanges.IsValidDamage(enumerator, true);
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => IsValidSpawnCommandArgs(args);

        public static void ProcessLevel(GameObject obj, int level = -1)
        {
            try
            {
                var character = obj.GetComponentInChildren<Character>();
                // Only levels above 0 are applied; the default of -1 and a value of 0 leave the
                // prefab's own level.
                if (character != null && level > 0)
                    character.SetLevel(level);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"ProcessLevel: {ex}");
            }
        }

        public static void ProcessDropItems(GameObject obj, bool enableDrop)
        {
            try
            {
                // Processs drop items
                var characterDrop = obj.GetComponentInChildren<CharacterDrop>();
                if (characterDrop != null)
                {
                    if (enableDrop)
                    {
                        LoggerFactory.Logger.LogDebugInfo("drop items fixed");
                        characterDrop.SetDropsEnabled(true);
                    }
                    else // clear items
                    {
                        LoggerFactory.Logger.LogDebugInfo("drop items fixed");
                        characterDrop.SetDropsEnabled(false);
                        characterDrop.m_drops = new List<CharacterDrop.Drop>();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"ProcessDropItems: {ex}");
            }
        }

        public static void ProcessHitPoints(GameObject obj, float healthPercent, int hitpointsModifier)
        {
            try
            {
                var character = obj.GetComponentInChildren<Character>();
                if (character != null)
                {
                    var baseHitPoints = character.GetMaxHealth();
                    // The modifier is a percentage, and dividing by 100f keeps the result
                    // fractional. Example: base 100 HP, health multiplier 1.5 and modifier 200
                    // give 100 × 1.5 × 2 = 300. That value is set as both max and current health,
                    // so the spawn starts at full health.
                    var multiplierHP = hitpointsModifier / 100f;
                    var newMaxHitpoints = baseHitPoints * healthPercent * multiplierHP;
                    character.SetMaxHealth(newMaxHitpoints);
                    character.SetHealth(newMaxHitpoints);
                    if (GameProxy.IsDebugMode())
                        LoggerFactory.Logger.LogDebugInfo($"ProcessHitPoints for spawn: name {character.m_name}, " +
                            $"base max hp {baseHitPoints}, new max hp {newMaxHitpoints}, multiplier HP {multiplierHP}");
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"ProcessHitPoints: {ex}");
            }
        }

        public static void ProcessEnemyName(GameObject obj, string name, Player owner = null)
        {
            try
            {
                var character = obj.GetComponentInChildren<Character>();
                if (character != null)
                {
                    // The local name changes at once; the ZDO value and the broadcast carry the
                    // name to other clients.
                    character.m_name = name;
                    LoggerFactory.Logger.LogDebugInfo("local name fixed " + name);
                    var zdo = GameProxy.GetZDO(character);
                    if (zdo != null)
                    {
                        zdo.Set(GameProxy.CustomNameId, name);
                        var zpackage = new ZPackage();
                        // The object is identified by the two parts of its ZDO uid, written before
                        // the name so receivers can locate the same object.
                        zpackage.Write(zdo.m_uid.ID);
                        zpackage.Write(zdo.m_uid.UserID);
                        zpackage.Write(name);
                        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_ChangeSpawnedMobNames", new object[] { zpackage });
                    }
                    // The spawning player's name is stored on the ZDO only when an owner is given.
                    if (owner != null && zdo != null)
                        zdo.Set(GameProxy.PlayerNameSpawnId, owner.GetPlayerName());
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"ProcessEnemyName: {ex}");
            }
        }

        public static void ProcessDamageZDO(ZDO zdo, DamageRanges damage, int spawnDamageModifier)
        {
            if (zdo != null)
            {
                // Example: a modifier of 150 gives a factor of 1.5, so a physical range of 10–20
                // is stored as 15–30.
                var damageModifier = spawnDamageModifier / 100f;
                zdo.Set(CharacterRPC_DamagePatcher.CustomMinDamageId, damage.MinPhysicalDamage * damageModifier);
                zdo.Set(CharacterRPC_DamagePatcher.CustomMaxDamageId, damage.MaxPhysicalDamage * damageModifier);
                // Elemental values are written only when the minimum elemental damage is nonzero;
                // otherwise those keys are left untouched.
                if (damage.MinElementalDamage != 0)
                {
                    zdo.Set(CharacterRPC_DamagePatcher.CustomMinElemDamageId, damage.MinElementalDamage * damageModifier);
                    zdo.Set(CharacterRPC_DamagePatcher.CustomMaxElemDamageId, damage.MaxElementalDamage * damageModifier);
                }
                LoggerFactory.Logger.LogDebugInfo("net data set");
            }
        }

        public static void ProcessEnemyDamage(GameObject obj, DamageRanges damage, int spawnDamageModifier)
        {
            try
            {
                // Damage data is stored only for Humanoid spawns; other characters keep their
                // default damage.
                var humanoid = obj.GetComponentInChildren<Humanoid>();
                if (humanoid != null)
                {
                    LoggerFactory.Logger.LogDebugInfo("Humanoid found");
                    ProcessDamageZDO(GameProxy.GetZDO(humanoid), damage, spawnDamageModifier);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"ProcessEnemyDamage: {ex}");
            }
        }

        public static void ProcessDurability(GameObject obj)
        {
            // This helper and the next three item helpers have no effect when the object has no
            // ItemDrop, so calling them on creatures changes nothing.
            var item = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (item != null)
                item.m_durability = item.GetMaxDurability();
        }

        public static void ProcessQuality(GameObject obj, int quality)
        {
            var item = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (item != null)
                item.m_quality = quality;
        }

        public static void ProcessItemName(GameObject obj, string name)
        {
            var item = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (item != null)
                item.m_crafterName = name;
        }

        /// <summary>
        /// Fills one stack and returns how many items are left over. Example: a max stack of 50 and
        /// a count of 120 set the stack to 50 and return 70, while a count of 30 sets the stack to
        /// 30 and returns 0. Negative counts are treated as 1.
        /// </summary>
        public static int ProcessItemCount(GameObject obj, int count)
        {
            if (count < 0)
                count = 1;
            var item = obj.GetComponentInChildren<ItemDrop>()?.m_itemData;
            if (item != null)
            {
                var maxCount = item.m_shared.m_maxStackSize;
                if (maxCount < count)
                {
                    item.m_stack = maxCount;
                    count -= maxCount;
                    return count;
                }
                else
                    item.m_stack = count;
            }
            return 0;
        }

        public static Vector3 GetPointAtHalfOfSphere(Vector3 basePos, Vector3 forward, float radius)
        {
            // The height of a random point on the sphere is dropped, so the horizontal offset's
            // length ranges from 0 up to the radius.
            Vector3 offset = UnityEngine.Random.onUnitSphere * radius;
            offset.y = 0f;
            var forwardPos = forward;
            forwardPos.y = 0;
            // Vector3.Angle returns an unsigned angle between 0 and 180 degrees.
            float angle = Vector3.Angle(offset, forwardPos);
            float angleBehindSide = Mathf.Deg2Rad * (Mathf.Abs(angle) - 90f);
            // Offsets pointing behind the player are pushed along forward by twice their length
            // times the sine of how far they are past 90 degrees. Example: with a unit horizontal
            // forward, an offset of length 6.5 directly behind (180 degrees) gets sin(90°) = 1, so
            // 13 is added and the point ends 6.5 in front. At exactly 90 degrees nothing moves.
            if (angle > 90f || angle < -90f)
                offset += forward * offset.magnitude * Mathf.Sin(angleBehindSide) * 2f;
            return basePos + offset;
        }

        public static GameObject SpawnSingleObject(GameObject prefab, Vector3 pos)
        {
            // The object is spawned with no rotation; callers turn it afterwards.
            var go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            try
            {
                // Items get full durability and quality 1; objects without an ItemDrop are
                // unaffected.
                ProcessDurability(go);
                ProcessQuality(go, 1);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"SpawnSingleObject: {ex}");
            }
            // Registration happens even if the item adjustments threw, so every spawn, effects
            // included, is handed to the SummonController.
            SummonController.instance.AddCharacter(go);
            return go;
        }

        public static void SpawnObjects(string name, int count, int level, float hitsPercent, DamageRanges damage, bool enableDrop, IEventsData data, string fxSpawnName = "vfx_spawn_small", Func<Player, Vector3> customPos = null)
        {
            // A missing prefab aborts the whole call, while a missing effect prefab only skips the
            // effect.
            var prefabGo = ZNetScene.instance.GetPrefab(name);
            if (prefabGo == null)
            {
                LoggerFactory.LogWithUI("Missing object " + name);
                return;
            }
            var fxPrefabGo = ZNetScene.instance.GetPrefab(fxSpawnName);
            if (fxPrefabGo == null)
                LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
            // Each target player receives count spawns, so the total is count times the number of
            // target players.
            foreach (var player in GameProxy.TargetPlayers)
            {
                var tr = player.transform;
                for (var i = 0; i < count; ++i)
                {
                    // Each spawn has its own try block, so a failure is logged with its index and
                    // the loop continues.
                    try
                    {
                        var pos = customPos == null ? GetPointAtHalfOfSphere(tr.position, tr.forward, 6.5f) : customPos(player);
                        // spawn object
                        var go = SpawnSingleObject(prefabGo, pos + Vector3.up);
                        MathUtility.LookAt(go.transform, player.transform);
                        ProcessLevel(go, level);
                        if (fxPrefabGo != null) //We spawn it ourselves cause we dont trust ZNetScene to see the sync zdo
                            SpawnSingleObject(fxPrefabGo, pos);
                        ProcessDropItems(go, enableDrop);
                        ProcessHitPoints(go, hitsPercent, InteractiveMod.Settings.hitpointsModifier);
                        // The naming step is skipped when there is no event data or no username.
                        if (data != null && data.Username != null)
                            ProcessEnemyName(go, data.Username, player);
                        ProcessEnemyDamage(go, damage, InteractiveMod.Settings.spawnDamageModifier);
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.Logger.Log($"SpawnObjects spawn {name} index {i} error: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SpawnObjects, this method spawns only around the local player and takes every
        /// modifier from the received data instead of local settings.
        /// </summary>
        public static void RPC_SpawnObjects(NetworkSpawnData data, string fxSpawnName = "vfx_spawn_small", Func<Player, Vector3> customPos = null)
        {
            if (data == null)
            {
                LoggerFactory.Logger.Log("RPC_SpawnObjects NetworkSpawnData is null");
                return;
            }
            var prefabGo = ZNetScene.instance.GetPrefab(data.argName);
            if (prefabGo == null)
            {
                LoggerFactory.LogWithUI("Missing object " + data.argName);
                return;
            }
            var fxPrefabGo = ZNetScene.instance.GetPrefab(fxSpawnName);
            if (fxPrefabGo == null)
                LoggerFactory.Logger.Log("Missing fx object " + fxSpawnName);
            var player = GameProxy.CurrentPlayer;
            var tr = player.transform;
            for (var i = 0; i < data.argCount; ++i)
            {
                try
                {
                    var pos = customPos == null ? GetPointAtHalfOfSphere(tr.position, tr.forward, 6.5f) : customPos(player);
                    // spawn object
                    var go = SpawnSingleObject(prefabGo, pos + Vector3.up);
                    MathUtility.LookAt(go.transform, player.transform);
                    ProcessLevel(go, data.argLevel);
                    if (fxPrefabGo != null) //We spawn it ourselves cause we dont trust ZNetScene to see the sync zdo
                        SpawnSingleObject(fxPrefabGo, pos);
                    ProcessDropItems(go, data.isSpawnsHaveDrop);
                    ProcessHitPoints(go, data.argHitsPercent, data.hitpointsModifier);
                    if (data.username != null)
                        ProcessEnemyName(go, data.username, player);
                    // The four damage values arrive as separate fields and are reassembled into a
                    // DamageRanges here.
                    ProcessEnemyDamage(go, new DamageRanges
                    {
                        MinPhysicalDamage = data.argMinPhysicalDamage,
                        MaxPhysicalDamage = data.argMaxPhysicalDamage,
                        MinElementalDamage = data.argMinElementalDamage,
                        MaxElementalDamage = data.argMaxElementalDamage
                    }, data.spawnDamageModifier);
                }
                catch (Exception ex)
                {
                    LoggerFactory.Logger.Log($"RPC_SpawnObjects spawn {data.argName} index {i} error: {ex}");
                }
            }
        }
    }
}
