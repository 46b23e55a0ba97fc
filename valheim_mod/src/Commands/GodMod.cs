/*
 * Grants the local player temporary god mode with a shield effect that follows them. It acts
 * directly, or, when the all-players setting is on, it broadcasts the duration in a ZPackage.
 * CreateGodModTimer turns god mode on, creates the shield with a periodic task that keeps it at
 * the player, and appends a timer task that undoes all three. The effect transform is instance
 * state shared by the follow task and the finish action, and both tasks use the same id.
 */
using System.Collections.Generic;
using System;
using ModHelper.Interfaces;
using UnityEngine;
using ModHelper;

namespace valheim_mod.Commands
{
    public class GodMod : IConsoleCommand
    {
        private const string constID = "god_mod";
        public string Id => constID;
        /// <summary>
        /// Holds the single shield effect; it is null when none exists.
        /// </summary>
        private Transform effectBody = null;
        public static GodMod sharedInstance = null;
        /// <summary>
        /// The static reference points at the most recently constructed instance.
        /// </summary>
        public GodMod() { sharedInstance = this; }

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            // The duration is in milliseconds and defaults to 10000 (10 seconds); validation
            // limits it to 0–500000.
            int time = CommandsArgsReader.ReadInt(enumerator, 10000);
            if (InteractiveMod.Settings.isAllPlayers)
            {
                var zpack = new ZPackage();
                zpack.Write(time);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_GodMod", new object[] { zpack });
            }
            else
                CreateGodModTimer(time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            return CommandsValidator.IsValidInt(enumerator, 0, 500 * 1000, false);
        }

        public static void SetGodMod(Player player, bool isGod)
        {
            try
            {
                if (player == null)
                {
                    LoggerFactory.Logger.Log("TurnOnGodMod error: null player");
                    return;
                }
                player.SetGodMode(isGod);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"TurnOnGodMod error: {ex}");
            }
        }

        void DeleteTransformBody()
        {
            // The effect is destroyed through ZNetScene and the field is cleared, so repeated
            // calls do nothing.
            if (effectBody != null)
            {
                ZNetScene.instance?.Destroy(effectBody.gameObject);
                effectBody = null;
            }
        }

        void CreateNewGodShieldTask(GameObject prefabFx)
        {
            // Any earlier shield is removed first, so only one effect body exists.
            DeleteTransformBody();
            var offset = Vector3.up * 0.85f;
            var go = CustomSpawner.SpawnSingleObject(prefabFx, GameProxy.CurrentPlayer.transform.position + offset);
            // If the spawned object yields no Transform, it is destroyed and no follow task is
            // created.
            effectBody = go?.GetComponent<Transform>();
            if (effectBody == null)
            {
                LoggerFactory.Logger.Log("Missing fx object body vfx_GoblinShield");
                ZNetScene.instance?.Destroy(go);
                return;
            }
            GameProxy.ScheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                id = constID,
                period = 0,
                periodicAction = () =>
                {
                    if (effectBody != null)
                        effectBody.position = GameProxy.CurrentPlayer.transform.position + offset;
                }
            }, false);
        }

        public void CreateGodModTimer(int timer)
        {
            SetGodMod(GameProxy.CurrentPlayer, true);
            var prefabGo = ZNetScene.instance.GetPrefab("vfx_GoblinShield");
            if (prefabGo == null)
                LoggerFactory.Logger.Log("Missing fx object vfx_GoblinShield");
            else if (!GameProxy.ScheduleManager.IsTaskExists(constID))
                CreateNewGodShieldTask(prefabGo);
            GameProxy.ScheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = constID,
                duration = timer / 1000f,
                finishAction = () =>
                {
                    // When the timer ends, god mode is switched off, the follow task is stopped
                    // and the shield is destroyed.
                    SetGodMod(GameProxy.CurrentPlayer, false);
                    GameProxy.ScheduleManager.RemovePeriodicTask(constID);
                    DeleteTransformBody();
                }
            }, false);
        }
    }
}
