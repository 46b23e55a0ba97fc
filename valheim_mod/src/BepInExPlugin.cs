/*
 * Plugin entry point that the BepInEx loader starts inside the game. Awake stores the plugin
 * logger in a static field, resolves the plugin folder, clears the log, then creates the one
 * InteractiveMod instance. Unity's Start, Update and OnDestroy calls are forwarded to that
 * instance.
 */
using BepInEx;
using System;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;

namespace valheim_mod
{
	[BepInPlugin(pluginGuid, pluginName, pluginVersion)]
	public class BepInExPlugin : BaseUnityPlugin
	{
		public const string pluginGuid = "telvidex.chaostricks";
		public const string pluginName = "Chaos Tricks";
		public const string pluginVersion = "2.1.0";
		public static ManualLogSource loggerHook;

		public void Awake()
		{
			// Set first, so the catch below can report a failure even when BaseFolder or LogClear
			// throws.
			loggerHook = Logger;
			try
			{
				// BaseFolder becomes the directory of this plugin's assembly; IsDebugMode later
				// looks for its ".debug" file there, so this must run before InteractiveMod
				// starts.
				ModHelper.UtilitySettings.BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				LoggerFactory.Logger.LogClear();
			}
			catch (Exception ex)
			{
				loggerHook?.LogError(ex);
			}
			// A failure in the block above is only logged, so the mod still starts; if this
			// constructor throws, instance stays null and the forwarding calls below do nothing.
			InteractiveMod.instance = new InteractiveMod();
			InteractiveMod.instance.Awake();
			Logger.LogInfo($"plugin init finished");
		}

		public void OnDestroy()
		{
			InteractiveMod.instance?.OnDestroy();
		}

		public void Start()
		{
			InteractiveMod.instance?.Start();
		}

		public void Update()
		{
			InteractiveMod.instance?.Update();
		}
	}
}
