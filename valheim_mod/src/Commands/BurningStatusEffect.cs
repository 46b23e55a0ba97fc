/*
 * Console command "status_effect_burning" that sets fire around a player by spawning the
 * "aoe_nova" projectile prefab at their feet. When the all-players setting is on, it only
 * broadcasts a routed RPC to every peer and does nothing locally; otherwise it applies the effect
 * to the current player.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using static ItemDrop;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class BurningStatusEffect : IConsoleCommand
    {
        private const string constID = "status_effect_burning";
        public virtual string Id => constID;

        public virtual bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_BurningStatusEffect");
            }
            else
            {
                AddBurningEffect(GameProxy.CurrentPlayer);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public static void AddBurningEffect(Player player)
        {
            // A failed spawn, such as one for a null player, is logged and swallowed, so Execute
            // still returns true.
            try
            {
                GameProxy.SpawnProjectile(player.transform.position, "aoe_nova");
                
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"AddBurning error: {e}");
            }
        }
    }
}
