/*
 * Harmony prefix on WearNTear.RPC_Damage that scales damage to building pieces when the attacker's
 * ZDO has a player name under PlayerNameSpawnId. Pieces whose creator is 0 are excluded; pieces
 * with no Piece component are still scaled. Example: with the default 25, a 40 chop hit becomes
 * 10. Negative modifiers are clamped to 0.
 */
using System;
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;
using valheim_mod.Commands;
using Object = UnityEngine.Object;

namespace valheim_mod.Patchers
{
    [HarmonyPatch(typeof(WearNTear))]
    [HarmonyPatch(nameof(WearNTear.RPC_Damage))]
    public class WearNTearRPC_DamagePatcher
    {
        public static int buildingDamageModifier = 25;

        /// <summary>
        /// The attacker's ZDO is looked up through GameProxy, and its name entry defaults to empty,
        /// which leaves the hit unscaled.
        /// </summary>
        static void Prefix(ref HitData hit, Piece ___m_piece)
        {
            var playerName = GameProxy.GetZDO(hit.GetAttacker()).GetString(GameProxy.PlayerNameSpawnId, String.Empty);
            LoggerFactory.Logger.Log($"EnemiesRemover PlayerName {playerName}");
            var isNotPlayerBuilding = ___m_piece != null && ___m_piece.GetCreator() == 0L;
            if (!string.IsNullOrEmpty(playerName) && !isNotPlayerBuilding)
            {
                var coeff = (float) buildingDamageModifier / 100f;
                MultiplyDamage(hit, coeff);
            }
        }

        private static void MultiplyDamage(HitData hit, float coeff)
        {
            // Multiplies every damage type, zero ones included, by the clamped factor.
            var c = Math.Max(0, coeff);
            hit.m_damage.m_damage *= c;
            hit.m_damage.m_blunt *= c;
            hit.m_damage.m_chop *= c;
            hit.m_damage.m_fire *= c;
            hit.m_damage.m_frost *= c;
            hit.m_damage.m_lightning *= c;
            hit.m_damage.m_pickaxe *= c;
            hit.m_damage.m_pierce *= c;
            hit.m_damage.m_slash *= c;
            hit.m_damage.m_poison *= c;
            hit.m_damage.m_spirit *= c;
        }
    }
}
