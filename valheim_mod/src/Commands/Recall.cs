/*
 * Runs the game's "recall" console command. When this peer is not the server, Execute sends a
 * routed RPC with an empty package to everybody. On the server it runs the command directly. Here
 * the choice depends on the server role, not on the all-players setting.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    public class Recall : IConsoleCommand
    {
        public static Recall sharedInstance;

        public string Id => "player_recall";

        public Recall()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (!ZNet.instance.IsServer())
            {
                ZPackage recall = new ZPackage();
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_Recall", recall);
            }
            else
            {
                SendRecall();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }
        public void SendRecall()
        {
            GameProxy.RunGameConsoleCommand("recall");
        }

    }
}
