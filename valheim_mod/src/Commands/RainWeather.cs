/*
 * Timed meteor-rain weather command whose projectile, on-hit prefab, environment and damage come
 * from the constructor, so one class backs several command ids. TriggerRainCommand switches every
 * peer's environment by RPC. After a 4-second delay, InitMakingRain starts three periodic spawners
 * whose periods are divided by spawnFrequency. A timer task registered under Id later stops those
 * spawners, clears the environment and removes the shared meteor owner. The periodic task ids
 * derive from the command id, which lets the end timer find them by name.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class RainWeather : IConsoleCommand
    {
        /// <summary>
        /// Suffixed ids keep each instance's periodic tasks distinct, so instances with different
        /// command ids don't finish each other's spawners.
        /// </summary>
        protected readonly string periodicRareID;
        protected readonly string periodicCommonID;
        protected readonly string periodicCommonRangeID;
        protected readonly string prefabNameProj;
        protected readonly string prefabNameOnHit;
        protected readonly string weather;
        protected float spawnFrequency;
        protected MeteorSpawner.MeteorProjectileParameters meteorParameters;

        /// <summary>
        /// True from a trigger until the end timer runs. Nothing else in this class reads it.
        /// </summary>
        public bool isActive;

        public virtual string Id { get; }

        public RainWeather(string cmdID, string prefabNameProj, string prefabNameOnHit, string weather, MeteorSpawner.MeteorProjectileParameters meteorParameters = null, float spawnFrequency = 1f)
        {
            this.prefabNameProj = prefabNameProj;
            this.prefabNameOnHit = prefabNameOnHit;
            this.weather = weather;
            this.meteorParameters = meteorParameters;
            // A zero frequency is not stored; any other value replaces the field.
            if (spawnFrequency != 0)
            {
                this.spawnFrequency = spawnFrequency;
            }
            Id = cmdID;
            periodicRareID = cmdID + "_rare";
            periodicCommonID = cmdID + "_common";
            periodicCommonRangeID = cmdID + "_common_range";
            isActive = false;
        }

        public virtual bool Execute(IEnumerable<string> args)
        {
            // Without an argument the rain lasts 20000 ms.
            TriggerRainCommand(CommandsArgsReader.ReadInt(args?.GetEnumerator(), 20000));
            return true;
        }

        public virtual bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Accepts 0 to 500000 ms. Values under 10000 are raised in TriggerRainCommand.
            return CommandsValidator.IsValidInt(args?.GetEnumerator(), 0, 500000, false);
        }

        /// <summary>
        /// Meteors start 40 to 60 units up and up to 40 units out, aimed exactly at the player
        /// because both target bounds are zero. They use velocity 10 and accuracy 80.
        /// </summary>
        protected virtual void SpawnRareMeteorsAction()
        {
            MeteorSpawner.SpawnCustomMeteorForAllPlayers(prefabNameProj,
                            new MeteorSpawner.MeteorSpawnRange
                            {
                                randomRangeMin = new Vector3(-40f, 40f, -40f),
                                randomRangeMax = new Vector3(40f, 60f, 40f),
                                targetRandomRangeMin = Vector3.zero,
                                targetRandomRangeMax = Vector3.zero
                            },
                            prefabNameOnHit,
                            meteorParameters, true,
                            10f, 80f);
        }

        /// <summary>
        /// The target bounds are left at their default zero vectors, so these meteors also aim
        /// straight at the player. They start 20 to 40 units up, with accuracy 15.
        /// </summary>
        protected virtual void SpawnCommonMeteorsAction()
        {
            MeteorSpawner.SpawnCustomMeteorForAllPlayers(prefabNameProj,
                            new MeteorSpawner.MeteorSpawnRange
                            {
                                randomRangeMin = new Vector3(-20f, 20f, -20f),
                                randomRangeMax = new Vector3(20f, 40f, 20f)
                            },
                                prefabNameOnHit,
                                meteorParameters, true,
                            10f, 15f);
        }

        /// <summary>
        /// Two volleys per tick, both starting 30 to 50 units up. The first lands anywhere within
        /// 30 units of the player horizontally, the second within 10.
        /// </summary>
        protected virtual void SpawnCommonRangeMeteorsAction()
        {
            MeteorSpawner.SpawnCustomMeteorForAllPlayers(prefabNameProj,
                            new MeteorSpawner.MeteorSpawnRange
                            {
                                randomRangeMin = new Vector3(-30f, 30f, -30f),
                                randomRangeMax = new Vector3(30f, 50f, 30f),
                                targetRandomRangeMin = new Vector3(-30f, 0f, -30f),
                                targetRandomRangeMax = new Vector3(30f, 0f, 30f)
                            },
                                prefabNameOnHit,
                                meteorParameters, true,
                            10f, 30f);

            MeteorSpawner.SpawnCustomMeteorForAllPlayers(prefabNameProj,
                            new MeteorSpawner.MeteorSpawnRange
                            {
                                randomRangeMin = new Vector3(-30f, 30f, -30f),
                                randomRangeMax = new Vector3(30f, 50f, 30f),
                                targetRandomRangeMin = new Vector3(-10f, 0f, -10f),
                                targetRandomRangeMax = new Vector3(10f, 0f, 10f)
                            },
                                prefabNameOnHit,
                                meteorParameters, true,
                            10f, 30f);
        }

        /// <summary>
        /// The base periods are 14, 9 and 7 seconds. With spawnFrequency 2 they become 7, 4.5 and
        /// 3.5 seconds.
        /// </summary>
        protected virtual void InitMakingRain()
        {
            PeriodicTaskData taskData = new PeriodicTaskData
            {
                id = periodicRareID,
                period = 14f / spawnFrequency,
                periodicAction = SpawnRareMeteorsAction
            };
            GameProxy.ScheduleManager.NewPeriodicTask(taskData, false);

            taskData = new PeriodicTaskData
            {
                id = periodicCommonID,
                period = 9f / spawnFrequency,
                periodicAction = SpawnCommonMeteorsAction
            };
            GameProxy.ScheduleManager.NewPeriodicTask(taskData, false);

            taskData = new PeriodicTaskData
            {
                id = periodicCommonRangeID,
                period = 7f / spawnFrequency,
                periodicAction = SpawnCommonRangeMeteorsAction
            };
            GameProxy.ScheduleManager.NewPeriodicTask(taskData, false);
        }

        protected virtual void TriggerRainCommand(int timer)
        {
            // Example: a 5000 ms request is logged and raised to 10000 ms.
            if(timer < 10000)
            {
                LoggerFactory.Logger.Log(this.Id + " fix timer to 10000ms");
                timer = 10000;
            }

            var zpackage = new ZPackage();
            zpackage.Write(weather);
            // Every peer receives the weather name to switch to before any task is scheduled.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_ChangePlayerDebugEnv", zpackage);

            // If an end timer under Id already exists, no new start task is queued. A repeated
            // trigger during active rain then only adds another end timer and does not create a
            // second set of spawners.
            if (!GameProxy.ScheduleManager.IsTaskExists(Id))
            {
                // The start task has no id and runs InitMakingRain once after 4 seconds.
                TimerTaskData initTimerData = new TimerTaskData
                {
                    duration = 4f,
                    finishAction = () =>
                    {
                        InitMakingRain();
                    }
                };
                GameProxy.ScheduleManager.NewTimerTask(initTimerData, false);
            }

            isActive = true;

            // The duration is in seconds, so 20000 ms becomes 20.
            TimerTaskData timerData = new TimerTaskData
            {
                id = Id,
                duration = timer / 1000f,
                finishAction = () =>
                {
                    isActive = false;
                    // The periodic tasks are finished by the same ids InitMakingRain gave them.
                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicRareID);
                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicCommonID);
                    GameProxy.ScheduleManager.FinishImmediatlyPeriodicTask(periodicCommonRangeID);

                    var emptyEnvPackage = new ZPackage();
                    // An empty environment name is what this code broadcasts to end the weather on
                    // every peer.
                    emptyEnvPackage.Write(string.Empty);
                    ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_ChangePlayerDebugEnv", emptyEnvPackage);
                    // Removing the owner here means the next rain builds a fresh attacker.
                    MeteorSpawner.RemoveMeteorOwner();
                }
            };
            GameProxy.ScheduleManager.AppendTimerTask(timerData, true);
        }
    }
}
