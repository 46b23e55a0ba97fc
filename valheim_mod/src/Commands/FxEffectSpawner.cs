/*
 * Console command "spawn_fx" that spawns a named prefab one unit above a player. Execute reads the
 * prefab name and either broadcasts it to every peer in a routed RPC package or spawns it for the
 * current player through SpawnFX. The two static helpers both spawn at a character's position plus
 * an offset. If the prefab has an IProjectile component, they initialise it: one passes the
 * character, the other passes null and a smaller value.
 */
using System;
using System.Collections.Generic;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;
using EventsIO.Interfaces;

namespace valheim_mod.Commands
{
    public class FxEffectSpawner : IConsoleCommand
    {
        public virtual string Id => "spawn_fx";

        public virtual bool Execute(IEnumerable<string> args)
        {
            // A missing argument gives an empty name, which the validator below rejects.
            string fxName = CommandsArgsReader.ReadString(args?.GetEnumerator(), "");

            if (InteractiveMod.Settings.isAllPlayers)
            {
                var zpackage = new ZPackage();
                zpackage.Write(fxName);
                // The name is the only payload, so receivers read back a single string.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_FxEffectSpawner", zpackage);
            }
            else
            {
                SpawnFX(GameProxy.CurrentPlayer, fxName);
            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // The argument is valid only if ZNetScene can resolve it to a prefab.
            return CommandsValidator.IsValidString(args?.GetEnumerator(),
                (s) => ZNetScene.instance?.GetPrefab(s), false);
        }

        /// <summary>
        /// Prefabs without an IProjectile component are spawned and left untouched. Any exception,
        /// including a null character, is logged rather than thrown.
        /// </summary>
        public static void SpawnFXAtCharacter(Character ch, string nameFX, Vector3 offset)
        {
            try
            {
                var projectile = GameProxy.SpawnProjectile(ch.transform.position + offset, nameFX);

                var iP = projectile.GetComponent<IProjectile>();
                if (iP != null)
                {
                    iP.Setup(ch, Vector3.one, 0.5f, null, null, null);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"SpawnFXAtCharacter error: {e}");
            }
        }

        /// <summary>
        /// Same as SpawnFXAtCharacter, except that Setup gets null where the character would go and
        /// 0.2 instead of 0.5.
        /// </summary>
        public static void SpawnDamageFXAtCharacter(Character ch, string nameFX, Vector3 offset)
        {
            try
            {
                var projectile = GameProxy.SpawnProjectile(ch.transform.position + offset, nameFX);

                var iP = projectile.GetComponent<IProjectile>();
                if (iP != null)
                {
                    iP.Setup(null, Vector3.one, 0.2f, null, null, null);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"SpawnDamageFXAtCharacter error: {e}");
            }
        }

        /// <summary>
        /// Vector3.up puts the effect one unit above the player's position.
        /// </summary>
        public static void SpawnFX(Player p, string name)
        {
            SpawnFXAtCharacter(p, name, Vector3.up);
        }

    }
}
