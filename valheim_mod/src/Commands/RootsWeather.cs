/*
 * Timed "weather_roots" command that switches every peer to the "GDKing" environment and, after a
 * 4-second delay, spawns TentaRoot objects around players every 4.9 seconds. Each tick makes one
 * batch of 1 or 2 roots close to the player and one batch of 3 or 4 farther out, using the event
 * data from the latest trigger. A timer task under Id clears the environment and stops the
 * periodic task when the duration runs out.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class RootsWeather : IConsoleCommandWithData
    {
        const string constID = "weather_roots";
        const string periodicTaskID = "weather_roots_periodic";

        /// <summary>
        /// Overwritten on every trigger and read on every tick, so a later trigger changes the data
        /// used by roots already being spawned.
        /// </summary>
        IEventsData lastEventsData;

        public virtual string Id => constID;

        public virtual bool Execute(IEnumerable<string> args)
        {
            // Only the overload that takes event data runs this command; the plain call reports
            // failure.
            return false;
        }

        public virtual bool Execute(IEnumerable<string> args, IEventsData data)
        {
            StartRootsWeather(CommandsArgsReader.ReadInt(args?.GetEnumerator(), 20000), data);
            return true;
        }

        public virtual bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500000, false);
        }

        protected virtual void SpawnRootsAction()
        {
            DamageRanges dr = new DamageRanges();
            dr.MinPhysicalDamage = 15f;
            dr.MaxPhysicalDamage = 20f;
            // Unity's integer Random.Range excludes its maximum, so Range(1, 3) yields 1 or 2 and
            // Range(3, 5) yields 3 or 4. The roots deal 15 to 20 physical damage.
            CustomSpawner.SpawnObjects("TentaRoot", UnityEngine.Random.Range(1, 3), 1, 1f, dr, false, lastEventsData, "fx_gdking_rootspawn", GetPosShort);
            CustomSpawner.SpawnObjects("TentaRoot", UnityEngine.Random.Range(3, 5), 1, 1f, dr, false, lastEventsData, "fx_gdking_rootspawn", GetPosLong);
        }

        protected virtual Vector3 GetPosShort(Player p)
        {
            return GetPos(p, UnityEngine.Random.Range(2f, 5f));
        }

        protected virtual Vector3 GetPosLong(Player p)
        {
            return GetPos(p, UnityEngine.Random.Range(8f, 16f));
        }

        /// <summary>
        /// Flattening a random sphere point can shorten it. With rangeMod 10, the point (0.6, 0.8,
        /// 0) gives the offset (6, 0, 0), so the real distance ranges up to rangeMod. The result
        /// keeps the player's height.
        /// </summary>
        protected virtual Vector3 GetPos(Player p, float rangeMod)
        {
            var offset = UnityEngine.Random.onUnitSphere * rangeMod;
            offset.y = 0;
            return p.transform.position + offset;
        }

        public virtual void InitRoots()
        {
            PeriodicTaskData taskData = new PeriodicTaskData
            {
                id = periodicTaskID,
                period = 4.9f,
                periodicAction = SpawnRootsAction
            };

            GameProxy.ScheduleManager.NewPeriodicTask(taskData, false);
        }

        public virtual void StartRootsWeather(int timer, IEventsData data)
        {
            // Requests under 10000 ms are raised to 10000 ms, as in RainWeather.
            if (timer < 10000)
            {
                LoggerFactory.Logger.Log(this.Id+" fix timer to 10000ms");
                timer = 10000;
            }

            string weather = "GDKing";
            var zpackage = new ZPackage();
            zpackage.Write(weather);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_ChangePlayerDebugEnv", zpackage);

            lastEventsData = data;

            // The delayed InitRoots is queued only when no end timer under Id exists, so repeated
            // triggers don't stack periodic tasks.
            if (!GameProxy.ScheduleManager.IsTaskExists(Id))
            {
                TimerTaskData initTimerData = new TimerTaskData
                {
                    duration = 4f,
                    finishAction = () =>
                    {
                        InitRoots();
                    }
                };
                GameProxy.ScheduleManager.NewTimerTask(initTimerData, false);
            }
            
            // The duration is in seconds. The default 20000 ms gives 20.
            TimerTaskData timerData = new TimerTaskData
            {
                id = Id,
                duration = timer / 1000f,
                finishAction = () =>
                {
                    var emptyEnvPackage = new ZPackage();
                    emptyEnvPackage.Write(string.Empty);
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_ChangePlayerDebugEnv", emptyEnvPackage);

                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicTaskID);
                }
            };
            GameProxy.ScheduleManager.AppendTimerTask(timerData, true);
        }
    }
}
