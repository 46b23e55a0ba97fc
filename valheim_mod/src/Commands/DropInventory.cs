/*
 * Drops every item stack the player carries onto the ground. When the all-players setting is on,
 * Execute sends a routed RPC with no payload to everybody. Otherwise it runs
 * DropLocalPlayerInventory for the local player only.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class DropInventory : IConsoleCommand
    {
        /// <summary>
        /// The constructor sets this, so it holds the most recently constructed instance.
        /// </summary>
        public static DropInventory sharedInstance;

        public string Id => "drop_inventory";

            
        public DropInventory()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_DropInventory");
            }
            else
            {
                DropLocalPlayerInventory();
            }
            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public void DropLocalPlayerInventory()
        {
            var player = GameProxy.CurrentPlayer;
            var inventory = player.GetInventory();
            // The items are copied to an array first, so the loop walks a snapshot while each drop
            // changes the inventory.
            var items = inventory.GetAllItems().ToArray();
            foreach (ItemDrop.ItemData item in items)
            {
                // Passing the full m_stack drops the whole stack in one call.
                player.DropItem(inventory, item, item.m_stack);
            }

        }
    }
}
