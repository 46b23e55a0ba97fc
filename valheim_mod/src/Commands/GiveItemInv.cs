/*
 * Reads an item name, count and level from the arguments and the requester's username from the
 * event data, then either packs them into a routed RPC or calls the inherited GiveItems directly
 * with false as its last argument.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    /// <summary>
    /// Command "give_item_inv": GiveItem into the inventory; the items are dropped in front of the
    /// player only when they don't fit.
    /// </summary>
    public class GiveItemInv : GiveItem, IConsoleCommandWithData
    {
        /// <summary>
        /// Declared with new rather than override, so code holding a GiveItem-typed reference still
        /// sees the base Id and Execute.
        /// </summary>
        public new string Id => "give_item_inv";

        public new bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data)
        {
            var strIter = args?.GetEnumerator();

            // Missing arguments fall back to an empty name, count 1 and level 1.
            string name = CommandsArgsReader.ReadString(strIter, "");
            int count = CommandsArgsReader.ReadInt(strIter, 1);
            int level = CommandsArgsReader.ReadInt(strIter, 1);
            var username = data?.Username ?? "name_error";

            if (InteractiveMod.Settings.isAllPlayers)
            {
                // The write order name, count, level, username must match the reads in the
                // telvidex_GiveItemInv handler, which also passes false as the local branch does.
                ZPackage give_item = new ZPackage();
                give_item.Write(name);
                give_item.Write(count);
                give_item.Write(level);
                give_item.Write(username);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_GiveItemInv", give_item);
            }
            else
            {
                GiveItems(GameProxy.CurrentPlayer, name, count, level, username, false);
            }
            return true;
        }
    }
}
