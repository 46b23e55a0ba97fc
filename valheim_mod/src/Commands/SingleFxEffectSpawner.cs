/*
 * Plays a named effect at a player. The name must resolve to a network scene prefab. Execute then
 * broadcasts it in a routed RPC when the all-players setting is on, or spawns it at the local
 * player through FxEffectSpawner, offset by Vector3.up.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    public class SingleFxEffectSpawner : IConsoleCommand
    {
        public string Id => "spawn_single_fx";
            
        public bool Execute(IEnumerable<string> args)
        {
            string name = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");

            if (InteractiveMod.Settings.isAllPlayers)
            {
                ZPackage single_fx = new ZPackage();
                // The effect name is the only value in the package.
                single_fx.Write(name);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_SingleFxEffectSpawner", single_fx);
            }
            else
            {
                SpawnFX(GameProxy.CurrentPlayer, name);
            }   
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidString(args?.GetEnumerator(), (string s) => ZNetScene.instance?.GetPrefab(s));
        }

        public static void SpawnFX(Player p, string name)
        {
            FxEffectSpawner.SpawnFXAtCharacter(p, name, Vector3.up);
        }

    }
}
