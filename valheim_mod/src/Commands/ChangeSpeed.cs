/*
 * Scales the player's walk and run speed by a percentage for a set time, either locally or through
 * an RPC that carries percent and time to every player. SetSpeedForTime saves base speeds only
 * while no speed timer exists, so repeat triggers scale from saved values instead of compounding,
 * and the timer's finish action restores them.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    /// <summary>
    /// Command "change_speed": sets the player's walk and run speed to a percentage of the normal
    /// speed for a time in ms. A new trigger while the speed is changed adds its time.
    /// </summary>
    public class ChangeSpeed : IConsoleCommand
    {
        private const string constID = "change_speed";

        /// <summary>
        /// The speeds before the change, restored when the timer ends.
        /// </summary>
        private static float baseWalkSpeed;
        private static float baseRunSpeed;

        public string Id => constID;

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            // 200 and 10000 are the fallback values handed to the reader, meaning double speed for
            // 10 seconds.
            int percent = CommandsArgsReader.ReadInt(enumerator, 200);
            int time = CommandsArgsReader.ReadInt(enumerator, 10000);
            if (InteractiveMod.Settings.isAllPlayers)
            {
                var zpack = new ZPackage();
                zpack.Write(percent);
                zpack.Write(time);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_ChangeSpeed", zpack);
            }
            else
                SetSpeedForTime(GameProxy.CurrentPlayer, percent, time);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            // Percent must fall between 10 and 500, and time between 0 and 500000 ms, both read in
            // order from one enumerator.
            return CommandsValidator.IsValidInt(enumerator, 10, 500, false)
                   && CommandsValidator.IsValidInt(enumerator, 0, 500 * 1000, false);
        }

        public static void SetSpeedForTime(Player player, int percent, int time)
        {
            if (!GameProxy.ScheduleManager.IsTaskExists(GameProxy.CustomSpeedTriggerId))
            {
                baseWalkSpeed = player.m_walkSpeed;
                baseRunSpeed = player.m_runSpeed;
            }
            // Example: a base walk speed of 4 at 150 percent gives 4 * 150 / 100f = 6.
            player.m_walkSpeed = baseWalkSpeed * percent / 100f;
            player.m_runSpeed = baseRunSpeed * percent / 100f;
            LoggerFactory.Logger.Log($"ChangeSpeed {percent}% for {time} ms");
            // The duration is in seconds, so 10000 ms becomes 10.
            GameProxy.ScheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = GameProxy.CustomSpeedTriggerId,
                duration = time / 1000f,
                finishAction = () =>
                {
                    // The closure reads the static fields when it runs, so it restores whichever
                    // bases were saved last.
                    player.m_walkSpeed = baseWalkSpeed;
                    player.m_runSpeed = baseRunSpeed;
                }
            });
        }
    }
}
