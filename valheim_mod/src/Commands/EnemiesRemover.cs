/*
 * Kills every non-player character, either locally or by broadcasting a payload-free routed RPC
 * when the all-players setting is on. Each kill applies one hit carrying the largest float damage,
 * then spawns a ghost death effect half a unit above the character.
 */
using System.Collections.Generic;
using ModHelper.Interfaces;
using UnityEngine;
using ModHelper;

namespace valheim_mod.Commands
{
    public class EnemiesRemover : IConsoleCommand
    {
        public string Id => "kill_all";

        public bool Execute(IEnumerable<string> args)
        {
            if (InteractiveMod.Settings.isAllPlayers)
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "bft_EnemiesRemover", new object[] { });
            else
                KillAll();
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args) => CommandsValidator.IsZeroArgs(args);

        public static void Kill(Character c)
        {
            var hitData = new HitData();
            // The largest float value is used so that a single hit outweighs any realistic health
            // value.
            hitData.m_damage.m_damage = float.MaxValue;
            c.Damage(hitData);
        }

        public static void KillAll()
        {
            foreach (var c in Character.GetAllCharacters())
            {
                // Players are skipped, so only non-player characters are hit.
                if (!c.IsPlayer())
                {
                    Kill(c);
                    FxEffectSpawner.SpawnFXAtCharacter(c, "vfx_ghost_death", offset: new Vector3(0, 0.5f, 0));
                }
            }
        }
    }
}
