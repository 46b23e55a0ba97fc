/*
 * Applies every Harmony-annotated patch class in this assembly under one Harmony ID. A failure is
 * logged and the mod carries on without the patches.
 */
using System;
using HarmonyLib;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;
using valheim_mod.Commands;
using valheim_mod.Patchers;

namespace valheim_mod.Patchers
{
    public class MainPatcher
    {
        public static void InitPatch()
        {
            try
            {
                LoggerFactory.Logger.Log("HelperPatcher init");
                
                var harmony = new Harmony("com.Loki.patch");
                harmony.PatchAll();
            }
            catch (Exception e)
            {
                LoggerFactory.Logger.Log($"HelperPatcher error: {e}");
            }
        }
    }
}
