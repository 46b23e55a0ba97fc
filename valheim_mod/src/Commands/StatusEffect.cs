/*
 * Console command "status_effect" that applies a status effect, named in its argument, to a
 * player. Validation accepts only names ObjectDB can resolve. Execute either broadcasts the name
 * to every peer in a routed RPC package or applies it to the current player through the player's
 * SEMan.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class StatusEffect : IConsoleCommand
    {
        private const string constID = "status_effect";

        public virtual string Id => constID;

        public virtual bool Execute(IEnumerable<string> args)
        {
            // A missing argument gives an empty name, which the validator rejects.
            string statusEffectName = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");

            if (InteractiveMod.Settings.isAllPlayers)
            {
                var zpackage = new ZPackage();
                zpackage.Write(statusEffectName);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_StatusEffect", zpackage);
            }
            else
            {
                AddStatusEffect(GameProxy.CurrentPlayer, statusEffectName);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidString(args?.GetEnumerator(), 
                (name) => ObjectDB.instance?.GetStatusEffect(name), false);
        }

        /// <summary>
        /// The effect is looked up by the hash of its name, computed with Valheim's
        /// GetStableHashCode, which gives the same value in every process.
        /// </summary>
        private static int GetStatusEffectHashByName(string name)
        {
            return name.GetStableHashCode();
        }

        public static void AddStatusEffect(Player player, string name)
        {
            // Any failure, including a null player or an unknown name, is logged and swallowed.
            try
            {
                LoggerFactory.Logger.Log($"try to apply effect to player");
                player.GetSEMan().AddStatusEffect(GetStatusEffectHashByName(name), true);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"AddStatusEffect error: {e}");
            }
        }
    }
}
