/*
 * Console command "repair_all" that sets every item in the current player's inventory to its
 * maximum durability. With the all-players setting it only broadcasts a routed RPC to every peer;
 * otherwise it repairs locally through RepairAll.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;

namespace valheim_mod.Commands
{
    public class ItemsRepairer : IConsoleCommand
    {
        public virtual string Id => "repair_all";

        public virtual bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_ItemsRepairer");
            }
            else
            {
                RepairAll();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public static void RepairAll()
        {
            // The null-conditional chain makes a missing player or inventory a silent no-op.
            var inventory = GameProxy.CurrentPlayer?.GetInventory()?.GetAllItems();

            if (inventory != null)
            {
                foreach (var item in inventory)
                {
                    // The try sits inside the loop, so an item that throws is logged and the rest
                    // are still repaired.
                    try
                    {
                        item.m_durability = item.GetMaxDurability();
                    }
                    catch (Exception e)
                    {
                        // The log shows the item's runtime type name, not the item's in-game name.
                        LoggerFactory.Logger.Log($"RepairAll item {item?.GetType()?.Name} error: {e}");
                    }
                }
            }
        }
    }
}
