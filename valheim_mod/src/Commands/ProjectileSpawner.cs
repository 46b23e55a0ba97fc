/*
 * Execute passes the first argument, or an empty name when there is none, to TestSpawnProjectile,
 * which spawns one projectile per target player. IsValidCommandArgs checks the name against the
 * prefabs ZNetScene can look up.
 */
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using EventsIO.Interfaces;
using UnityEngine;

namespace valheim_mod.Commands
{
    /// <summary>
    /// Test command: spawns the named projectile one unit above each target player, owned by that
    /// player.
    /// </summary>
    public class ProjectileSpawner : IConsoleCommand
    {
        private const string constID = "test_spawn_projectile";

        public virtual string Id => constID;

        public virtual bool Execute(IEnumerable<string> args)
        {
            TestSpawnProjectile(CommandsArgsReader.ReadString(args?.GetEnumerator(), ""));
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            return CommandsValidator.IsValidString(args?.GetEnumerator(),
                    (name) => ZNetScene.instance?.GetPrefab(name), false);
        }

        public static void TestSpawnProjectile(string name)
        {
            // Each target player gets a separate projectile, and with no target players nothing
            // spawns.
            foreach (var player in GameProxy.TargetPlayers)
            {
                Vector3 offset = Vector3.up;
                Vector3 playerPos = player.transform.position;
                GameObject gameObject = GameProxy.SpawnProjectile(playerPos + offset, name);

                // A prefab with no IProjectile is left as spawned.
                var iP = gameObject.GetComponent<IProjectile>();
                if (iP != null)
                {
                    // Same setup values as FxEffectSpawner.SpawnFXAtCharacter, but owned by the
                    // player the projectile spawned above.
                    iP.Setup(player, Vector3.one, 0.5f, null, null, null);
                }
            }
        }
    }
}
