/*
 * Moves the world clock forward by a fixed 1020 seconds. Off the server, Execute broadcasts a
 * routed RPC with an empty package. On the server it sets the network time directly, whatever the
 * all-players setting says.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    public class SkipTime : IConsoleCommand
    {
        public static SkipTime sharedInstance;

        public string Id => "player_skiptime";
            
        public SkipTime()
        {
            sharedInstance = this;
        }

        public bool Execute(IEnumerable<string> args)
        {
            if (!ZNet.instance.IsServer())
            {
                ZPackage skip_time = new ZPackage();
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_SkipTime", skip_time);
            }
            else
            {
                SkipHalfDay();
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public void SkipHalfDay()
        {
            var timeSec = ZNet.instance.GetTimeSeconds();
            var toSkip = 1020f;
            // For example, a current time of 5000 seconds becomes 6020.
            timeSec += toSkip;
            ZNet.instance.SetNetTime(timeSec);
        }

    }
}
