/*
 * Removes every status effect, either on the local player or by broadcasting a routed RPC with no
 * package whose handler calls the same static ClearStatusEffects on each peer's own current
 * player, so both paths end in one method.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    /// <summary>
    /// Command "status_effect_clear": takes every status effect away from the local player, or from
    /// every player through an RPC; the counterpart of StatusEffect.
    /// </summary>
    public class ClearStatus : IConsoleCommand
    {
        private const string constID = "status_effect_clear";

        public virtual string Id => constID;

        public virtual bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
            {
                // No ZPackage is sent, matching the parameterless handler registered for this
                // name.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_ClearStatus");
            }
            else
            {
                ClearStatusEffects(GameProxy.CurrentPlayer);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsZeroArgs(args);
        }

        public static void ClearStatusEffects(Player player)
        {
            try
            {
                LoggerFactory.Logger.Log($"try to clear player effects");
                // Any exception, including one from a null player, is only logged, so Execute
                // still returns true.
                player.GetSEMan().RemoveAllStatusEffects();
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"ClearStatusEffects error: {e}");
            }
        }
    }
}
