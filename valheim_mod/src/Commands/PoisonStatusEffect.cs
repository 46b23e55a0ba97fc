/*
 * Console command "status_effect_poison" that spawns the "oozebomb_explosion" prefab at a player's
 * position. With the all-players setting it only broadcasts a routed RPC to every peer; otherwise
 * it hits the current player.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class PoisonStatusEffect : IConsoleCommand
    {
        private const string constID = "status_effect_poison";
        public virtual string Id => constID;

        public virtual bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_PoisonStatusEffect");
            }
            else
            {
                AddPoisonEffect(GameProxy.CurrentPlayer);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public static void AddPoisonEffect(Player player)
        {
            try
            {
                // The spawn result is not used; the effect comes entirely from the prefab itself.
                GameProxy.SpawnProjectile(player.transform.position, "oozebomb_explosion");
                
            }
            catch (Exception e)
            {
                // Errors, such as a null player, are logged and not rethrown.
                LoggerFactory.Logger.Log($"AddPoison error: {e}");
            }
        }
    }
}
