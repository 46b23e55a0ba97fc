/*
 * Harmony prefix on Character.RPC_Damage that replaces the damage of hits on players when the
 * attacker's ZDO carries custom damage values. ProcessHit rolls physical and elemental damage from
 * those ranges, and ApplyArmor scales both by ApplyAC's ratio. SetupHitData then writes them into
 * the hit's non-zero damage types. Hits from attackers without min_attack_damage pass through
 * unchanged.
 */
using System;
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;
using valheim_mod.Commands;

namespace valheim_mod.Patchers
{
    [HarmonyPatch(typeof(Character))]
    [HarmonyPatch(nameof(Character.RPC_Damage))]
    public class CharacterRPC_DamagePatcher
    {
        /// <summary>
        /// Read from the attacker's ZDO. These four keys hold the damage ranges that ProcessHit
        /// rolls between.
        /// </summary>
        public static readonly string CustomMinDamageId = "min_attack_damage";

        public static readonly string CustomMaxDamageId = "max_attack_damage";

        public static readonly string CustomMinElemDamageId = "min_attack_elem_damage";

        public static readonly string CustomMaxElemDamageId = "max_attack_elem_damage";

        /// <summary>
        /// A damage type that is zero stays zero. Each non-zero physical type (damage, blunt, chop,
        /// pickaxe, pierce, slash) receives the full damage value, and each non-zero elemental type
        /// (fire, frost, lightning, poison, spirit) receives elemDamage.
        /// </summary>
        public static void SetupHitData(HitData hit, float damage, float elemDamage)
        {
            if (hit.m_damage.m_damage != 0)
                hit.m_damage.m_damage = damage;

            if (hit.m_damage.m_blunt != 0)
                hit.m_damage.m_blunt = damage;

            if (hit.m_damage.m_chop != 0)
                hit.m_damage.m_chop = damage;

            if (hit.m_damage.m_fire != 0)
                hit.m_damage.m_fire = elemDamage;

            if (hit.m_damage.m_frost != 0)
                hit.m_damage.m_frost = elemDamage;

            if (hit.m_damage.m_lightning != 0)
                hit.m_damage.m_lightning = elemDamage;

            if (hit.m_damage.m_pickaxe != 0)
                hit.m_damage.m_pickaxe = damage;

            if (hit.m_damage.m_pierce != 0)
                hit.m_damage.m_pierce = damage;

            if (hit.m_damage.m_poison != 0)
                hit.m_damage.m_poison = elemDamage;

            if (hit.m_damage.m_spirit != 0)
                hit.m_damage.m_spirit = elemDamage;

            if (hit.m_damage.m_slash != 0)
                hit.m_damage.m_slash = damage;
        }

        /// <summary>
        /// Piecewise armour curve. Example: ac 10 with damage 30 gives 40, since 10 ≤ 20. With ac
        /// 10 and damage 4 the minimum is sqrt(160) ≈ 12.6, which is above 4, so 12.6 is returned.
        /// It inverts the game's own armour step, which RPC_Damage runs after this prefix, so the
        /// player takes the given damage.
        /// </summary>
        private static float ApplyAC(float ac, float damage)
        {
            // With zero damage it returns 0 before the armour branches, whatever the armour is.
            if (damage == 0f)
                return 0f;
            
            if (ac <= (ac + damage) * 0.5f)
                return ac + damage;

            // Example: ac 30 and damage 20 fail the first test, since 30 > 25. The result is then
            // sqrt(20·30·4) = sqrt(2400) ≈ 49, which is above 20, so 49 is returned.
            var min = Mathf.Sqrt(damage * ac * 4f);
            if (damage <= min)
                return min;

            return damage;
        }

        private static void ProcessHit(Character player, ZDO zdo, HitData hit)
        {
            // -1 marks an attacker without custom damage.
            var min = zdo.GetFloat(CustomMinDamageId, -1f);
            if (min == -1f)
            {
                LoggerFactory.Logger.Log("CharacterPatcher catch hit from default enemy");
                return;
            }

            // Without a stored maximum the range is min to min+2; for example, min 10 rolls within
            // 10–12.
            var max = zdo.GetFloat(CustomMaxDamageId, min + 2f);
            var baseDamage = UnityEngine.Random.Range(min, max);

            var minElem = zdo.GetFloat(CustomMinElemDamageId, 0f);
            var maxElem = zdo.GetFloat(CustomMaxElemDamageId, 0f);
            var baseElemDamage = UnityEngine.Random.Range(minElem, maxElem);

            // Hits with no elemental part get no elemental roll, so it does not enter the armour
            // ratio.
            if (hit.m_damage.GetTotalElementalDamage() == 0)
                baseElemDamage = 0;

            ApplyArmor(player.GetBodyArmor(), hit, baseDamage, baseElemDamage);
        }

        private static void ApplyArmor(float ac, HitData hit, float baseDamage, float baseElemDamage)
        {
            var ratio = 1f;
            // Poison hits, and rolls that sum to zero, keep a ratio of 1 and get the raw rolled
            // values. Example: ac 10, base 25 and elemental 5 sum to 30, ApplyAC gives 40, and the
            // ratio of 1.33 yields about 33.3 and 6.7.
            if (hit.m_damage.m_poison == 0 && (baseDamage != 0f || baseElemDamage != 0f))
            {
                var sumBaseDmg = baseElemDamage + baseDamage;
                ratio = ApplyAC(ac, sumBaseDmg) / sumBaseDmg;
            }
            else
            {
                LoggerFactory.Logger.Log($"poison damage fixed");
            }

            var dmgResult = baseDamage * ratio;
            var elemDmgResult = baseElemDamage * ratio;
            SetupHitData(hit, dmgResult, elemDmgResult);

            LoggerFactory.Logger.Log($"CharacterPatcher catch hit {dmgResult} with armor {ac} for base {baseDamage}. " +
                $"Elem damage {elemDmgResult} for base {baseElemDamage}");
        }
        
        /// <summary>
        /// Reads Character's private m_nview field.
        /// </summary>
        static readonly AccessTools.FieldRef<Character, ZNetView> m_nviewRef = AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");
        static bool isNeedTestPatchingLog = true;
        
        /// <summary>
        /// Skips hits on non-players and on players who are debug-flying, dead, teleporting or in a
        /// cutscene. Because the prefix returns void, the game's RPC_Damage still runs afterwards,
        /// even when this code throws.
        /// </summary>
        public static void Prefix(Character __instance, long sender, HitData hit)
        {
            var character = __instance;

            if (character == null || !character.IsPlayer() || hit == null)
                return;

            if (character.IsDebugFlying() || character.IsDead()
                                          || character.IsTeleporting() || character.InCutscene())
                return;

            try
            {
                if (isNeedTestPatchingLog)
                {
                    isNeedTestPatchingLog = false;
                    LoggerFactory.Logger.Log("CharacterPatcher ApplyDamage Prefix debug");
                }

                var nview = m_nviewRef(character);
                if (nview == null || !nview.IsValid())
                    return;
                
                // Finds the attacker's network object by the hit's attacker ID. If none is found,
                // the hit is left unchanged.
                var zdo = ZDOMan.instance.GetZDO(hit.m_attacker);
                if (zdo == null)
                    return;

                ProcessHit(character, zdo, hit);
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"CharacterPatcher FixedUpdate Prefix error: {e}");
            }
        }
    }
}
