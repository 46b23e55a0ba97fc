/*
 * Restores a player by healing their maximum health and adding their maximum stamina. Execute
 * broadcasts a routed RPC with no payload when the all-players setting is on, and otherwise
 * applies it to the local player.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class Restoring : IConsoleCommand
    {
        public static void SetFullHealAndStamina(Player p)
        {
            p.Heal(p.GetMaxHealth());
            p.AddStamina(p.GetMaxStamina());
        }

        public string Id => "full_heal_and_stamina";
            
        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_Restoring");
            }
            else
            {
                SetFullHealAndStamina(GameProxy.CurrentPlayer);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }
    }
}
