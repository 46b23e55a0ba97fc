/*
 * Gives a named item with a count, a quality level and a name tag taken from the event user.
 * Execute either packs the arguments into a routed RPC for all peers or calls GiveItems for the
 * local player. GiveItems resolves the item prefab and places the items either in the inventory
 * or, by default, on the ground ahead of the player. It does the latter through SpawnItemAtFront,
 * which repeats until the whole count is spawned.
 */
using System;
using System.Collections.Generic; 
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class GiveItem : IConsoleCommandWithData
    {
        public string Id => "give_item";

        public bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data)
        {
            // All reads share one enumerator, so each Read call takes the next argument in turn:
            // name, then count, then level. The second parameter of each call is its default.
            var strIter = args?.GetEnumerator();

            string name = CommandsArgsReader.ReadString(strIter, "");
            int count = CommandsArgsReader.ReadInt(strIter, 1);
            int level = CommandsArgsReader.ReadInt(strIter, 1);
            // Without event data or a user name, the literal "name_error" becomes the name tag.
            var username = data?.Username ?? "name_error";

            if (InteractiveMod.Settings.isAllPlayers)
            {
                // The handler that receives this package must read the values in the order they
                // are written: name, count, level, username.
                ZPackage give_item = new ZPackage();
                give_item.Write(name);
                give_item.Write(count);
                give_item.Write(level);
                give_item.Write(username);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_GiveItem", give_item);
            }
            else
            {
                GiveItems(GameProxy.CurrentPlayer, name, count, level, username);
            }
            return true;
        }

        public bool Execute(IEnumerable<string> args)//not called
        {
            return false;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var strIter = args?.GetEnumerator();
            // Checks run in order on the same enumerator. The name must resolve to an item prefab,
            // the count must be 1..500 and the level 0..2.
            return CommandsValidator.IsValidString(strIter, (string name) => ObjectDB.instance?.GetItemPrefab(name)) &&
                CommandsValidator.IsValidInt(strIter, 1, 500, true) && CommandsValidator.IsValidInt(strIter, 0, 2, true);
        }

        public static void SpawnItemAtFront(Player p, GameObject prefab, int count, int level, string itemName)
        {
            var fxObj = ZNetScene.instance?.GetPrefab("vfx_offering");
            if (fxObj == null)
            {
                LoggerFactory.Logger.Log($"Missing fx object vfx_offering");
            }
            try
            {
                var playerTransform = p.transform;
                // The target point is three units along the player's facing. The item appears one
                // unit above it and the offering effect at it.
                var pos = playerTransform.position + playerTransform.forward * 3.0f;

                var spawned = CustomSpawner.SpawnSingleObject(prefab, pos + Vector3.up);
                CustomSpawner.ProcessQuality(spawned, level);
                CustomSpawner.ProcessItemName(spawned, itemName);
                // ProcessItemCount returns the part of the count that the spawned object did not
                // take. For example, if it returns 70 for a count of 120, the recursive call below
                // spawns another object for those 70.
                var remain = CustomSpawner.ProcessItemCount(spawned, count);


                if (fxObj != null)
                {
                    CustomSpawner.SpawnSingleObject(fxObj, pos);
                }
                
                // Recursion continues until a pass reports no remainder, and each pass spawns the
                // effect again.
                if (remain > 0)
                {
                    SpawnItemAtFront(p, prefab, remain, level, itemName);
                }

            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"SpawnObjects spawn {prefab?.name} index {count} error: {e}");
            }
        }
        /// <summary>
        /// isAlwayesFront defaults to true, and the shown callers keep that default. So the
        /// inventory branch runs only when a caller passes false and the inventory reports room for
        /// the count. A null username falls back to the player's own name.
        /// </summary>
        public static void GiveItems(Player p, string name, int count, int level, string username, bool isAlwayesFront =true)
        {
            var obj = ObjectDB.instance?.GetItemPrefab(name);
            if (obj == null)
            {
                LoggerFactory.LogWithUI($"Missing item {name}");
                return;
            }
            try
            {

                var inventory = p.GetInventory();
                var nickname = username ?? p.GetPlayerName();
                if (!isAlwayesFront && inventory != null && inventory.CanAddItem(obj, count))
                {
                    inventory.AddItem(name, count, level, 0, p.GetPlayerID(), nickname);
                }
                else
                {
                    SpawnItemAtFront(p, obj, count, level, nickname);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"GiveItems {name} count {count} error: {e}");
            }
        }

    }
}
