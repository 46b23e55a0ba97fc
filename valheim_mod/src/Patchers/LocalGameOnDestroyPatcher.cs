/*
 * Harmony prefixes on destroy methods. Game.OnDestroy triggers InteractiveMod.ReinitMod, so
 * summons, notices, the console and the managers are reset when the game object goes away, and
 * errors there are logged rather than thrown. The Player prefix only logs, and only for the local
 * player.
 */
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;

namespace valheim_mod.Patchers
{
    [HarmonyPatch(typeof(Game))]
    [HarmonyPatch(nameof(Game.OnDestroy))]
    public class LocalGameOnDestroyPatcher
    {
        public static void Prefix(Game __instance)
        {
            if (__instance == null)
                return;
            
            try
            {
                LoggerFactory.Logger.Log("Game OnDestroy prefix");
                InteractiveMod.ReinitMod();
            }
            catch (System.Exception e)
            {
                LoggerFactory.Logger.Log($"Game OnDestroy prefix error: {e}");
            }
        }
    }    
    
    [HarmonyPatch(typeof(Player))]
    [HarmonyPatch(nameof(Player.OnDestroy))]
    public class LocalPlayerOnDestroyPatcher
    {
        public static void Prefix(Player __instance)
        {
            var player = __instance;
            if (player == null || Player.m_localPlayer != player)
                return;
            
            LoggerFactory.Logger.Log("Player OnDestroy prefix");
        }
    }
}
