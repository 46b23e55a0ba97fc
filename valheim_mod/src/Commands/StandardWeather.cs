/*
 * Forces a named weather environment for a set time on every client. Execute always broadcasts the
 * name and duration in a ZPackage, whatever the all-players setting says. ChangeWeather overrides
 * the weather through EnvMan's debug environment and schedules a timer task that clears the
 * override. Weather names are checked against a fixed list of environment names.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class StandardWeather : IConsoleCommand
    {
        private const string constID = "weather";
        /// <summary>
        /// Validation uses Contains on this array, so names must match exactly, including case.
        /// </summary>
        private readonly string[] weatherList = new[]
        {
            "Clear", "Twilight_Clear", "Misty", "Darklands_dark", "GDKing",
            "Rain", "LightRain", "ThunderStorm", "Eikthyr", "GoblinKing",
            "nofogts", "SwampRain", "Bonemass", "Snow", "Twilight_Snow", "Twilight_SnowStorm", "SnowStorm",
            "Moder", "Ashrain", "Crypt", "SunkenCrypt"
        };

        public string Id => constID;

        public bool Execute(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            var targetWeather = CommandsArgsReader.ReadString(enumerator);
            // The duration is in milliseconds and defaults to 20000.
            var timer = CommandsArgsReader.ReadInt(enumerator, 20 * 1000);
            var zpack = new ZPackage();
            zpack.Write(targetWeather);
            zpack.Write(timer);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_StandardWeather", new object[] { zpack });
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            var enumerator = args?.GetEnumerator();
            return CommandsValidator.IsValidString(enumerator,
                       name => weatherList.Contains(name),
                       false)
                   && CommandsValidator.IsValidInt(enumerator, 0, 500 * 1000, false);
        }

        public static void ChangeWeather(string weather, int timer)
        {
            // In the Mountain biome, Rain becomes Snow and ThunderStorm becomes SnowStorm,
            // compared case-insensitively. The log line is written whenever the player is in that
            // biome, even when the name is unchanged.
            if (GameProxy.CurrentPlayer.GetCurrentBiome() == Heightmap.Biome.Mountain)
            {
                if (string.Equals(weather, "Rain", StringComparison.InvariantCultureIgnoreCase))
                    weather = "Snow";
                else if (string.Equals(weather, "ThunderStorm", StringComparison.InvariantCultureIgnoreCase))
                    weather = "SnowStorm";
                LoggerFactory.Logger.Log("fixed weather " + weather);
            }
            // A non-empty debug environment takes the place of the normal weather until it is
            // cleared.
            EnvMan.instance.m_debugEnv = weather;
            GameProxy.ScheduleManager.AppendTimerTask(new TimerTaskData
            {
                id = constID,
                duration = timer / 1000f,
                finishAction = () =>
                {
                    // The override is cleared only if neither meteor rain nor acid rain is active,
                    // so those effects keep their weather after this timer ends.
                    if (!InteractiveMod.sharedMeteorRain.isActive && !InteractiveMod.sharedAcidRain.isActive)
                        EnvMan.instance.m_debugEnv = string.Empty;
                }
            }, true);
        }
    }
}
