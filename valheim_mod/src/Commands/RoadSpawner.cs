/*
 * Lays paved road pieces in front of the player for a duration given in milliseconds. SpawnRoad
 * places one piece at once, then appends a finite periodic task with period 0.4. Each tick places
 * another piece one unit ahead of the player's position at that moment.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine; 

namespace valheim_mod.Commands
{
    public class RoadSpawner : IConsoleCommand
    {
        private const string constID = "spawn_road";

        public string Id => constID;

        public bool Execute(IEnumerable<string> args)
        {
            // The duration defaults to 10000, and validation accepts 0..500000.
            int durationMs = CommandsArgsReader.ReadInt(args?.GetEnumerator(), 10000);

            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZPackage start_road = new ZPackage();
                start_road.Write(durationMs);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_RoadSpawner", start_road);
            }
            else
            {
                SpawnRoad(GameProxy.CurrentPlayer, durationMs);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500000);
        }

        public static void SpawnRoadOnce(Player p, GameObject roadPrefab)
        {
            if (roadPrefab == null)
            {
                LoggerFactory.Logger.Log($"can't find roadPrefab");
                return;
            }
            // Normalizing keeps the offset at exactly one unit ahead.
            var pos = p.transform.position + p.transform.forward.normalized;
            CustomSpawner.SpawnSingleObject(roadPrefab, pos);
        }

        public static void SpawnRoad(Player p, int timer)
        {
            var roadPrefab = ZNetScene.instance.GetPrefab("paved_road");
            SpawnRoadOnce(p, roadPrefab);

            // The trigger count is the duration divided by 400, truncated. 10000 gives 25 repeats,
            // 1000 gives 2 (from 2.5), and anything under 400 gives 0, leaving only the first
            // piece.
            var data = new ModHelper.PeriodicTaskData
            {
                id = constID,
                triggerTimes = (int)(timer/400.0f),
                period = 0.4f,
                periodicAction = new Action(periodicAction),
                isInfiniteRepeates = false
            };

            //time to paved by default = 10000
            //400ms per instantiate

            void periodicAction()
            {
                // The local function captures this player and prefab, so every tick reuses them.
                // If the prefab is missing, each tick only logs.
                SpawnRoadOnce(p, roadPrefab);
            }

            GameProxy.ScheduleManager.AppendPeriodicTask(data);
        }
    }
}
