/*
 * Gives a random item from a named group. The constructor loads the groups once from "items" files
 * into a map from group name to item names, and validation requires the group to exist. Execute
 * broadcasts the group, count and user name, or calls SpawnItem locally. SpawnItem picks one item
 * and hands it to GiveItem.GiveItems at level 1.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    public class GiveRandomItem : IConsoleCommandWithData
    {
        private readonly Dictionary<string, List<string>> itemGroups;
        public static GiveRandomItem sharedInstance;

        public GiveRandomItem()
        {
            sharedInstance = this;
            // Groups are built only here, so every later lookup uses this one dictionary.
            itemGroups = HelperGroups.GenerateGroupsFromFiles("items", null, LoggerFactory.Logger);
        }

        public string Id => "give_random_item";

        public bool Execute(IEnumerable<string> args)
        {
            return false;
        }
        public bool Execute(IEnumerable<string> args, EventsIO.Interfaces.IEventsData data)
        {
            var strIter = args?.GetEnumerator();

            string groupName = CommandsArgsReader.ReadString(strIter, "");
            int count = CommandsArgsReader.ReadInt(strIter, 1);
            string playerName = data.Username;


            if (InteractiveMod.Settings.isAllPlayers)
            {
                // The write order is group name, count, user name, and the receiving handler must
                // read them in that order.
                var package = new ZPackage();
                package.Write(groupName);
                package.Write(count);
                package.Write(playerName);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_GiveRandomItem", package);
            }
            else
            {
                SpawnItem(GameProxy.CurrentPlayer, groupName, count, playerName);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {

            var strIter = args?.GetEnumerator();
            return CommandsValidator.IsValidString(strIter, name => itemGroups.ContainsKey(name)) &&
                CommandsValidator.IsValidInt(strIter, 1, 500);
        }

        public void SpawnItem(Player p, string groupName, int count, string username)
        {
            // Indexing throws for an unknown group, so this relies on the name having passed
            // IsValidCommandArgs.
            var itemsList = itemGroups[groupName];
            LoggerFactory.Logger.Log($"group size {itemsList.Count}");
            if (itemsList.Count == 0)
            {
                LoggerFactory.Logger.Log($"error: group {groupName} is empty");
                return;
            }

            string itemName = UtilityRandom.GetRandomItemFromList(itemsList);
            LoggerFactory.Logger.Log($"item name {itemName}");
            // The level is fixed at 1, and the GiveItems default places the items in front of the
            // player.
            GiveItem.GiveItems(p, itemName, count, 1, username);

        }
    }
}
