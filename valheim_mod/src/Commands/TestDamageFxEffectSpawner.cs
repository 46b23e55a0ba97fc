/*
 * Plays a named damage effect at the local player only, with no network broadcast. The name must
 * resolve to a network scene prefab, and FxEffectSpawner spawns it offset by Vector3.up.
 */
namespace valheim_mod.Commands
{
    using System.Collections.Generic;
    using ModHelper.Interfaces;
    using UnityEngine;

    public class TestDamageFxEffectSpawner : IConsoleCommand
    {
        public string Id => "spawn_damage_fx";
        public bool Execute(IEnumerable<string> args)
        {
            SpawnFX(CommandsArgsReader.ReadString(args?.GetEnumerator(), ""));
            return true;
        }
        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidString(args?.GetEnumerator(), (string s) => ZNetScene.instance?.GetPrefab(s));
        }

        public static void SpawnFX(string name)
        {
            FxEffectSpawner.SpawnDamageFXAtCharacter(GameProxy.CurrentPlayer, name, Vector3.up);
        }
    }
}
