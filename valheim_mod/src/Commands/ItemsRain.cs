/*
 * Rains randomly chosen items around the local player for a while. Execute stores the range,
 * period and a '|'-separated item list in fields. StartRain then registers a periodic task under
 * the command Id that spawns one random item per tick. It also adds a timer task with the same Id
 * whose finish action ends the periodic task. Each tick reads itemsArr from the field, so a later
 * Execute replaces the item list a running rain uses.
 */
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class ItemsRain : IConsoleCommand
    {

        int maxRange;
        float rangePeriod;
        int rangeSpawnHeight;
        string[] itemsArr;

        public string Id => "items_rain";

        public bool Execute(IEnumerable<string> args)
        {
            var strIter = args?.GetEnumerator();
            // Argument order is duration, maximum range, spawn period, then item names joined by
            // '|'. For example, "A|B" gives two names.
            int duration = CommandsArgsReader.ReadInt(strIter, 60);

            maxRange = CommandsArgsReader.ReadInt(strIter, 30);
            rangePeriod = CommandsArgsReader.ReadFloat(strIter, 1);
            string itemsListStr = CommandsArgsReader.ReadString(strIter,"");

            rangeSpawnHeight = 13;
            itemsArr = itemsListStr.Split('|');
            StartRain(duration);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // This always accepts, so item names are not checked here. A name that does not
            // resolve fails inside SpawnRandomItem, where the error is caught and logged.
            return true;
        }

        protected void SpawnItem(string itemName, Vector3 pos)
        {
            UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(itemName), pos, Quaternion.identity);
        }

        public static Vector3 GetPointOfSphere(Vector3 basePos, int height, float radius)
        {
            // The sphere point's y is replaced, so height is a fixed offset above the base and
            // only x and z come from the sphere. For radius 30, the unit point (0.6, 0.8, 0)
            // scales to (18, 24, 0), y becomes 13, and the result is basePos + (18, 13, 0).
            var pos = UnityEngine.Random.onUnitSphere * radius;
            pos.y = height;
            return basePos + pos;
        }

        protected void SpawnRandomItem(int maxRange, int height)
        {
            try
            {
                string itemName = UtilityRandom.GetRandomItemFromList(itemsArr);

                var pos = GetPointOfSphere(GameProxy.CurrentPlayer.transform.position, height, maxRange);

                SpawnItem(itemName, pos);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"Spawn items rain error: {e}");
            }
        }

        protected void InitRangeTask(string id, int max, float period, int height)
        {
            // If a task with this id already exists, no new periodic task is made. Starting a
            // second rain then only appends another timer task.
            if (!GameProxy.ScheduleManager.IsTaskExists(id))
            {
                var data = new PeriodicTaskData
                {
                    id = id,
                    period = period,
                    periodicAction = new Action(periodicAction)
                };

                void periodicAction()
                {
                    SpawnRandomItem(max, height);
                }

                GameProxy.ScheduleManager.NewPeriodicTask(data, false);
            }
        }

        public void StartRain(int duration)
        {
            LoggerFactory.Logger.Log($"Start rain for {duration}");
            InitRangeTask(Id, maxRange, rangePeriod, rangeSpawnHeight);

            void finishAction()
            {
                // When the timer completes, the periodic task is ended through the shared Id.
                GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(Id);
                LoggerFactory.Logger.Log($"Rain is finished");
            }

            var data = new TimerTaskData
            {
                id = Id,
                duration = duration,
                finishAction = finishAction
            };

            GameProxy.ScheduleManager.AppendTimerTask(data);
        }
    }
}
