/*
 * Removes item drops lying in the world. Execute broadcasts an empty routed RPC when the
 * all-players setting is on. Otherwise it calls RemoveAllDrops locally, which scans every loaded
 * ItemDrop.
 */
using System;
using System.Collections.Generic;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class RemoveDrops : IConsoleCommand
    {
        public static RemoveDrops sharedInstance;


        public string Id => "items_removedrops";
            
        public RemoveDrops()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZPackage remove_drops = new ZPackage();
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_RemoveDrops", remove_drops);
            }
            else
            {
                RemoveAllDrops();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public void RemoveAllDrops()
        {
            foreach (var item in UnityEngine.Object.FindObjectsOfType<ItemDrop>())
            {
                var fishComponent = item.gameObject.GetComponent<Fish>();
                // A fish counts as a drop only once it is out of water, so fish still in water are
                // kept.
                if (fishComponent == null || fishComponent.IsOutOfWater())
                {
                    var nview = item.GetComponent<ZNetView>();
                    // Only drops whose network view is valid and owned by this peer are destroyed.
                    // Drops owned by other peers are skipped.
                    if (nview != null && nview.IsValid() && nview.IsOwner())
                    {
                        nview.Destroy();
                    }
                }
            }
            
        }

    }
}
