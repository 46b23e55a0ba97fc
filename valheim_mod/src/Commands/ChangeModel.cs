/*
 * Toggles a player's body model between the values 0 and 1. It acts on the local player directly,
 * or, when the all-players setting is on, it broadcasts a routed RPC that carries no payload.
 */
using System.Collections.Generic;
using System;
using ModHelper.Interfaces;
using UnityEngine;
using ModHelper;

namespace valheim_mod.Commands
{
    public class ChangeModel : IConsoleCommand
    {
        public string Id => "change_model";
        public static ChangeModel sharedInstance = null;
        /// <summary>
        /// Each construction overwrites the static reference, so it always points at the most
        /// recently created instance.
        /// </summary>
        public ChangeModel() { sharedInstance = this; }

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_ChangeModel", new object[] { });
            else
                SwitchPlayerModel(GameProxy.CurrentPlayer);
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => CommandsValidator.IsZeroArgs(args);

        public static void SwitchPlayerModel(Player player)
        {
            try
            {
                if (player == null)
                {
                    LoggerFactory.Logger.Log("SwitchPlayerModel error: null player");
                    return;
                }
                LoggerFactory.Logger.Log("SwitchPlayerModel target " + player.GetPlayerName());
                // Any model other than 0 becomes 0, and 0 becomes 1, so repeated calls flip back
                // and forth: 0 → 1 → 0.
                int model = player.GetPlayerModel() == 0 ? 1 : 0;
                player.SetPlayerModel(model);
            }
            catch (Exception ex)
            {
                LoggerFactory.Logger.Log($"SwitchPlayerModel error: {ex}");
            }
        }
    }
}
