/*
 * Shared helpers for the rest of the mod. The helpers provide a lazily created logger and access
 * to the game: local or all players, the schedule manager, console commands, enemy HUD names set
 * through reflection, projectile spawning and aiming, and the armor tier. They also validate and
 * read command arguments. Each validator or reader pulls its argument with MoveNext on the
 * enumerator it is given, so calls must follow argument order, and a validation pass leaves that
 * enumerator advanced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using ModHelper;
using UnityEngine.UI;
using HarmonyLib;
using System.Collections;

namespace valheim_mod
{
	/// <summary>
	/// Creates one ExtendedLogger on the first Logger access and returns that same object after
	/// that.
	/// </summary>
	public static class LoggerFactory
	{
		static ModHelper.Interfaces.IDebugLogger logger = null;
		public static ModHelper.Interfaces.IDebugLogger Logger
		{
			get
			{
				logger = logger == null ? new ExtendedLogger() : logger;
				return logger;
			}
		}

		/// <summary>
		/// Always writes to the log; the on-screen top-left message appears only while a local
		/// player exists.
		/// </summary>
		public static void LogWithUI(string msg)
		{
			Logger.Log(msg);
			Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, msg);
		}
	}

    public static class GameProxy
	{
		/// <summary>
		/// ZDO keys. FixHudNames in SummonController writes CustomNameId and UpdateEnemyHudNames
		/// reads it; the despawn routines read PlayerNameSpawnId to find spawns tied to a player
		/// name.
		/// </summary>
		public static readonly string CustomNameId = "custom_name";
		public static readonly string PlayerNameSpawnId = "PlayerNameSpawn";
		public static readonly string CustomSpeedTriggerId = "CustomSpeedTrigger";

		private static ScheduleManager scheduleManager;
		public static Player CurrentPlayer { get { return Player.m_localPlayer; } }
		/// <summary>
		/// Unless the all-players setting is on, this returns a one-element array holding
		/// m_localPlayer as it is, null included.
		/// </summary>
		public static Player[] TargetPlayers { 
			get
			{
				if (!InteractiveMod.Settings.isAllPlayers)
					return new Player[] { CurrentPlayer };
				return Player.GetAllPlayers().ToArray();
			}
		}
		/// <summary>
		/// Created lazily with the shared logger; ReinitScheduleManager replaces it.
		/// </summary>
		public static ScheduleManager ScheduleManager { get 
			{
				scheduleManager = scheduleManager == null ? new ScheduleManager(LoggerFactory.Logger) : scheduleManager;
				return scheduleManager;
			} 
		}

		/// <summary>
		/// Asks the old manager, if any, to finish everything at once before it is dropped; with no
		/// old manager this just creates one.
		/// </summary>
		public static void ReinitScheduleManager()
		{
			scheduleManager?.FinishAllImmediatly();
			scheduleManager = new ScheduleManager(LoggerFactory.Logger);
		}

		public static void RunGameConsoleCommand(string command)
		{
			try
			{
				// Dev commands are run instantly, so they take effect before the queued command is
				// processed.
				if (!IsCheater())
				{
					LoggerFactory.Logger.Log("Standard command try to enable cheats");
					StandardConsoleManager.instance.InstantlyRunCommand("devcommands");
				}
				StandardConsoleManager.instance.AddCommandToQueue(command);
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed, so callers get no signal that the command was
				// not queued.
				LoggerFactory.Logger.Log($"Standard command error: {e}");
			}
		}

		public static bool IsCheater()
		{
			try
			{
				// Returns false when the console does not exist yet, and also when the check
				// throws.
				return Console.instance != null && Console.instance.IsCheatsEnabled();
			}
			catch (Exception e)
			{
				LoggerFactory.Logger.Log($"IsCheater error: {e}");
				return false;
			}
		}

		private static void DebugLogReflection(string msg)
		{
			LoggerFactory.Logger.Log(msg);
		}

		private static void VerboseDebugLogReflection(string msg, bool isVerboseDebugLog)
		{
			if (isVerboseDebugLog)
				LoggerFactory.Logger.LogDebugInfo(msg);
		}

		/// <summary>
		/// UpdateEnemyHudNames runs each second from SummonController.FixHudNames, so only the
		/// first exception is logged and later ones are dropped silently.
		/// </summary>
		private static bool isNeedHudsErrorLog = true;

		/// <summary>
		/// Reads EnemyHud's private m_huds dictionary, whose keys are characters. For each
		/// non-player key whose ZDO holds a custom name, it writes that name into the HUD entry's
		/// public m_name Text. Characters without a custom name keep their HUD text.
		/// </summary>
		public static void UpdateEnemyHudNames(bool isVerboseDebugLog = false)
		{
			var enemyHud = EnemyHud.instance;
			if (enemyHud == null)
				return;
			try
			{
				FieldInfo fieldInfo = typeof(EnemyHud).GetField("m_huds", BindingFlags.Instance | BindingFlags.NonPublic);
				if (fieldInfo == null)
				{
					DebugLogReflection("UpdateEnemyHudNames info null");
					return;
				}

				var hudDataObject = fieldInfo.GetValue(enemyHud);
				if (hudDataObject == null)
				{
					DebugLogReflection("UpdateEnemyHudNames dictHudData null");
					return;
				}

				// Treated as a non-generic IDictionary, so the HUD value type never has to be
				// named.
				IDictionary dictHudData = hudDataObject as IDictionary;
				if (dictHudData == null)
				{
					DebugLogReflection("UpdateEnemyHudNames m_huds null");
					return;
				}
				VerboseDebugLogReflection($"UpdateEnemyHudNames m_huds {dictHudData.Count}", isVerboseDebugLog);

				var keys = dictHudData.Keys;
				foreach (var key in keys)
				{
					// Only the Text inside each value is changed, never the dictionary itself, so
					// enumerating Keys stays valid.
					var hudData = dictHudData[key];
					if (hudData == null)
					{
						VerboseDebugLogReflection($"UpdateEnemyHudNames objData null", isVerboseDebugLog);
						continue;
					}

					var charObj = key as Character;
					if (charObj == null || charObj.IsPlayer())
					{
						VerboseDebugLogReflection($"UpdateEnemyHudNames char skipped {charObj == null}", isVerboseDebugLog);
						continue;
					}

					// GetZDO returns null on error; that character is skipped.
					var zDO = GetZDO(charObj);
					if (zDO == null)
						continue;
					var id = charObj.GetInstanceID();
					var zDOID = zDO.m_uid.ID;
					var name = zDO.GetString(CustomNameId);
					VerboseDebugLogReflection($"UpdateEnemyHudNames: {name}, id {id}, idZDO {zDOID}, zdoid {zDO.GetZDOID(CustomNameId).ID}", isVerboseDebugLog);

					// An empty or missing custom name leaves the game's own name on the HUD.
					if (string.IsNullOrEmpty(name))
						continue;

					// The field is looked up on the runtime type of each HUD entry.
					FieldInfo textFieldInfo = hudData.GetType().GetField("m_name", BindingFlags.Instance | BindingFlags.Public);
					if (textFieldInfo == null)
					{
						DebugLogReflection("UpdateEnemyHudNames textField null");
						continue;
					}

					UnityEngine.UI.Text textField = textFieldInfo.GetValue(hudData) as UnityEngine.UI.Text;
					if (textField == null)
						continue;

					textField.text = name;
					VerboseDebugLogReflection("UpdateEnemyHudNames name is set", isVerboseDebugLog);
				}
			}
			catch (Exception e)
			{
				if (isNeedHudsErrorLog)
				{
					isNeedHudsErrorLog = false;
					LoggerFactory.Logger.Log($"UpdateEnemyHudNames error: {e}");
				}
			}
		}

		/// <summary>
		/// Reads the non-public instance field m_nview from the object's runtime type. A null
		/// object, a missing field or a wrong type ends in the catch, which logs and returns null.
		/// </summary>
		public static ZNetView GetZNetView(object obj)
		{
			try
			{
				return (ZNetView)obj.GetType().GetField("m_nview", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
			}
			catch (Exception e)
			{
				DebugLogReflection($"GetZNetView error: {e}");
				return null;
			}
		}

		/// <summary>
		/// Resolves the character's ZDOID through ZDOMan; any exception, for example ZDOMan not
		/// existing yet, yields null.
		/// </summary>
		public static ZDO GetZDO(Character obj)
		{
			try
			{
				return ZDOMan.instance.GetZDO(obj.GetZDOID());
			}
			catch (Exception e)
			{
				DebugLogReflection($"GetZDO error: {e}");
				return null;
			}
		}

		/// <summary>
		/// Uses the first ZNetView found on the object or its children; none found gives null
		/// without an error.
		/// </summary>
		public static ZDO GetZDO(GameObject obj)
		{
			try
			{
				return obj.GetComponentInChildren<ZNetView>()?.GetZDO();
			}
			catch (Exception e)
			{
				DebugLogReflection($"gameObject GetZDO error: {e}");
				return null;
			}
		}

		/// <summary>
		/// Calls the console's non-public InputText method through reflection; a failure is only
		/// logged.
		/// </summary>
		public static void TriggerConsoleInputText()
		{
			try
			{
				MethodInfo method = typeof(Console).GetMethod("InputText", BindingFlags.Instance | BindingFlags.NonPublic);
				method.Invoke(Console.instance, null);
			}
			catch (Exception e)
			{
				DebugLogReflection($"TriggerConsoleInputText error: {e}");
			}
		}

		/// <summary>
		/// Instantiates the named prefab from ZNetScene at pos with no rotation. A missing scene, a
		/// missing prefab or an exception shows a message and returns null.
		/// </summary>
		public static GameObject SpawnProjectile(Vector3 pos, string name)
		{
			try
			{
				if (ZNetScene.instance == null)
				{
					LoggerFactory.LogWithUI("SpawnProjectile ZNetScene null");
					return null;
				}
					

				GameObject gameObject = ZNetScene.instance.GetPrefab(name);
				if (gameObject == null)
				{
					LoggerFactory.LogWithUI("Missing projectile prefab" + name);
					return null;
				}
				return UnityEngine.Object.Instantiate(gameObject, pos, Quaternion.identity);
			}
			catch (Exception e)
			{
				LoggerFactory.LogWithUI($"SpawnProjectile error: {e}");
			}
			return null;
		}

		/// <summary>
		/// Aims the projectile at target and then scatters the shot. The direction is turned by a
		/// random angle within plus or minus accuracy degrees about the horizontal axis
		/// perpendicular to it, then by another such angle about the vertical axis. With the
		/// defaults the shot leaves at speed 10, up to 5 degrees off in each plane. Returns null
		/// when the object has no Projectile.
		/// </summary>
		public static Projectile SetupProjectilePhysics(Character owner, GameObject gameObject, Vector3 target, float velocity = 10f, float accuracy = 5f)
		{
			try
			{
				var projectile = gameObject?.GetComponent<Projectile>();
				if (projectile == null)
				{
					LoggerFactory.LogWithUI($"SetupProjectile null error");
					return null;
				}
				var dir = (target - projectile.transform.position).normalized;
				var axis = Vector3.Cross(dir, Vector3.up);
				dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-accuracy, accuracy), axis) * dir;
				dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-accuracy, accuracy), Vector3.up) * dir;
				projectile.Setup(owner, dir * velocity, -1f, null, null, null);
				return projectile;
			}
			catch (Exception e)
			{
				LoggerFactory.LogWithUI($"SetupProjectile error: {e}");
			}
			return null;
		}

		/// <summary>
		/// Logs the type name of each component on the object, skipping null entries.
		/// </summary>
		public static void DebugComponents(GameObject gameObject)
		{
			var components = gameObject.GetComponents<Component>();
			if (components == null)
			{
				LoggerFactory.Logger.Log("components not found");
				return;
			}
			var strBuilder = new StringBuilder();
			foreach (var component in components)
			{
				if (component == null)
					continue;
				strBuilder.AppendLine(component.GetType().Name);
			}
			LoggerFactory.Logger.Log($"components list:\n{strBuilder}");
		}

		/// <summary>
		/// Same labels that GetCurrentTier returns.
		/// </summary>
		public static string[] GetTierNames()
		{
			return new string[] { "1", "2", "3", "4", "5" };
		}

		/// <summary>
		/// Maps the local player's body armor to a tier: below 10 gives "1", below 21 gives "2",
		/// below 41 gives "3", below 61 gives "4", else "5". For example, armor 15 gives "2" and
		/// exactly 61 gives "5". A local player must exist.
		/// </summary>
		public static string GetCurrentTier()
		{
			float armor = CurrentPlayer.GetBodyArmor();
			if (armor < 10f)
				return "1";
			if (armor < 21f)
				return "2";
			if (armor < 41f)
				return "3";
			if (armor < 61f)
				return "4";
			return "5";
		}

		/// <summary>
		/// False for a null player or a null or empty list. A range of zero or less counts as
		/// always close. Otherwise it is true as soon as one other player is within range, the
		/// boundary included.
		/// </summary>
		public static bool IsPlayerCloseToOthers(Player p, ICollection<Player> others, float range)
		{
			if (p == null || others == null || others.Count == 0)
				return false;
			if (range <= 0f)
				return true;
			Vector3 position = p.transform.position;
			foreach (Player o in others)
			{
				if (Vector3.Distance(o.transform.position, position) <= range)
					return true;
			}
			return false;
		}

		public static void DebugDamage(HitData.DamageTypes damage)
		{
			LoggerFactory.Logger.Log($"m_damage: {damage.m_damage}");
			LoggerFactory.Logger.Log($"m_blunt: {damage.m_blunt}");
			LoggerFactory.Logger.Log($"m_chop: {damage.m_chop}");
			LoggerFactory.Logger.Log($"m_fire: {damage.m_fire}");
			LoggerFactory.Logger.Log($"m_frost: {damage.m_frost}");
			LoggerFactory.Logger.Log($"m_lightning: {damage.m_lightning}");
			LoggerFactory.Logger.Log($"m_pickaxe: {damage.m_pickaxe}");
			LoggerFactory.Logger.Log($"m_pierce: {damage.m_pierce}");
			LoggerFactory.Logger.Log($"m_poison: {damage.m_poison}");
			LoggerFactory.Logger.Log($"m_slash: {damage.m_slash}");
			LoggerFactory.Logger.Log($"m_spirit: {damage.m_spirit}");
		}

		/// <summary>
		/// Cache for IsDebugMode: the file check runs once, so adding or removing the file later
		/// has no effect until restart.
		/// </summary>
		private static bool isDebugInited = false;
		private static bool isDebug = false;

		public static bool IsDebugMode()
		{
			if (isDebugInited)
				return isDebug;
			
			isDebugInited = true;
			// Relies on BaseFolder, which the plugin's Awake sets before this can run.
			var path = Path.Combine(ModHelper.UtilitySettings.BaseFolder, ".debug");
			isDebug = File.Exists(path);
			return isDebug;
		}
	}

	public static class CommandsValidator
	{
		/// <summary>
		/// Enumerates the whole sequence to count it; null counts as zero.
		/// </summary>
		public static bool IsZeroArgs(IEnumerable<string> args)
		{
			int c = args != null ? args.Count() : 0;
			if (c != 0)
			{
				LoggerFactory.Logger.LogDebugError($"wrong args count {c} (must be 0)");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Consumes one element when one is present, so the enumerator moves on even when the
		/// result is false.
		/// </summary>
		public static bool IsZeroArgs(IEnumerator<string> args)
		{
			if (args == null || !args.MoveNext())
				return true;
			LoggerFactory.Logger.LogDebugError($"wrong args count (more than needed)");
			return false;
		}

		/// <summary>
		/// True when no argument is left. Otherwise the enumerator has advanced and Current is the
		/// argument to check.
		/// </summary>
		private static bool IsInvalidArgsCount(IEnumerator<string> args)
		{
			if (args == null || !args.MoveNext())
				return true;
			return false;
		}

		/// <summary>
		/// Both bounds are inclusive: with 1 and 10, "10" passes while "0" and "abc" fail. A
		/// missing argument passes only when isSkippable is set.
		/// </summary>
		public static bool IsValidInt(IEnumerator<string> args, int minValue, int maxValue, bool isSkippable = false)
		{
			if (IsInvalidArgsCount(args))
			{
				if (isSkippable)
					return true;
				LoggerFactory.Logger.LogDebugError($"wrong args count");
				return false;
			}
			try
			{
				int num = int.Parse(args.Current);
				if (num < minValue || num > maxValue)
				{
					string format = $"wrong integer value {num} (must be in range from {minValue} to {maxValue})";
					LoggerFactory.Logger.LogDebugError(format);
					return false;
				}
			}
			catch (Exception)
			{
				LoggerFactory.Logger.LogDebugError("can't parse integer value from '" + args.Current + "'");
				return false;
			}
			return true;
		}

		public static bool IsValidFloat(IEnumerator<string> args, float minValue, float maxValue, bool isSkippable = false)
		{
			if (IsInvalidArgsCount(args))
			{
				if (isSkippable)
					return true;
				LoggerFactory.Logger.LogDebugError($"wrong args count");
				return false;
			}
			try
			{
				// Parsed with the invariant culture, so the decimal separator is always '.'
				// whatever the system locale.
				float num = float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
				if (num < minValue || num > maxValue)
				{
					string format = $"wrong float value {num} (must be in range from {minValue} to {maxValue})";
					LoggerFactory.Logger.LogDebugError(format);
					return false;
				}
			}
			catch (Exception)
			{
				LoggerFactory.Logger.LogDebugError("can't parse float value from '" + args.Current + "'");
				return false;
			}
			return true;
		}

		public static bool IsValidString(IEnumerator<string> args, Func<string, bool> validator, bool isSkippable = false)
		{
			if (IsInvalidArgsCount(args))
			{
				if (isSkippable)
					return true;
				LoggerFactory.Logger.LogDebugError($"wrong args count");
				return false;
			}
			// With no validator, any present argument is accepted.
			if (validator == null)
				return true;
			if (validator.Invoke(args.Current))
				return true;
			LoggerFactory.Logger.LogDebugError($"wrong string value " + args.Current);
			return false;
		}

		public static bool IsValidBool(IEnumerator<string> args, bool isSkippable = true)
		{
			if (IsInvalidArgsCount(args))
			{
				if (isSkippable)
					return true;
				LoggerFactory.Logger.LogDebugError($"wrong args count");
				return false;
			}
			LoggerFactory.Logger.LogDebugError($"wrong bool value " + args.Current);
			return false;
		}
	}

	/// <summary>
	/// Minimum and maximum damage for the physical and elemental groups; arguments come in the
	/// order physical min, physical max, elemental min, elemental max.
	/// </summary>
	public class DamageRanges
	{
		public float MinPhysicalDamage { get; set; } = 0f;
		public float MaxPhysicalDamage { get; set; } = 0f;

		public float MinElementalDamage { get; set; } = 0.0f;
		public float MaxElementalDamage { get; set; } = 0.0f;

		public void ReadFromArgs(IEnumerator<string> argsEnumerator)
		{
			ReadPhysicalDamageFromArgs(argsEnumerator);
			ReadElementalDamageFromArgs(argsEnumerator);
		}

		public void ReadPhysicalDamageFromArgs(IEnumerator<string> argsEnumerator)
		{
			// A missing physical value becomes 1 and a missing elemental value becomes 0. The pair
			// is reordered, so the input "5 2" gives min 2 and max 5.
			float min = CommandsArgsReader.ReadFloat(argsEnumerator, 1.0f);
			float max = CommandsArgsReader.ReadFloat(argsEnumerator, 1.0f);
			MinPhysicalDamage = Math.Min(min, max);
			MaxPhysicalDamage = Math.Max(min, max);
		}

		public void ReadElementalDamageFromArgs(IEnumerator<string> argsEnumerator)
		{
			float min = CommandsArgsReader.ReadFloat(argsEnumerator, 0.0f);
			float max = CommandsArgsReader.ReadFloat(argsEnumerator, 0.0f);
			MinElementalDamage = Math.Min(min, max);
			MaxElementalDamage = Math.Max(min, max);
		}

		/// <summary>
		/// Both values must lie in 0 to 200. The second is checked only if the first passed, so
		/// after a failure on the first value only one argument has been consumed.
		/// </summary>
		private static bool IsValidPair(IEnumerator<string> argsEnumerator, bool isSkippable)
		{
			bool isMin = CommandsValidator.IsValidFloat(argsEnumerator, 0f, 200, isSkippable);
			bool isMax = isMin && CommandsValidator.IsValidFloat(argsEnumerator, 0f, 200, isSkippable);
			return isMin && isMax;
		}

		/// <summary>
		/// The physical and elemental checks apply the same rule; they differ only in which
		/// arguments they consume.
		/// </summary>
		public static bool IsValidPhysicalDamage(IEnumerator<string> argsEnumerator, bool isSkippable)
		{
			return IsValidPair(argsEnumerator, isSkippable);
		}

		public static bool IsValidElementalDamage(IEnumerator<string> argsEnumerator, bool isSkippable)
		{
			return IsValidPair(argsEnumerator, isSkippable);
		}

		/// <summary>
		/// Checks all four values in reading order and stops after the first failing pair.
		/// </summary>
		public static bool IsValidDamage(IEnumerator<string> argsEnumerator, bool isSkippable)
		{
			bool isPhysical = IsValidPhysicalDamage(argsEnumerator, isSkippable);
			bool isElemental = isPhysical && IsValidElementalDamage(argsEnumerator, isSkippable);
			return isPhysical && isElemental;
		}
	}

	public static class CommandsArgsReader
	{
		/// <summary>
		/// A missing argument returns defaultValue; an unparsable one is logged and also returns
		/// defaultValue.
		/// </summary>
		public static int ReadInt(IEnumerator<string> args, int defaultValue = 0)
		{
			if (args == null || !args.MoveNext())
				return defaultValue;
			int num = defaultValue;
			try
			{
				num = int.Parse(args.Current);
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.Log($"CommandsArgsReader error: {ex}");
			}

			return num;
		}

		public static float ReadFloat(IEnumerator<string> args, float defaultValue)
		{
			if (args == null || !args.MoveNext())
				return defaultValue;
			float num = defaultValue;
			try
			{
				num = float.Parse(args.Current, CultureInfo.InvariantCulture.NumberFormat);
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.Log($"CommandsArgsReader error: {ex}");
			}

			return num;
		}

		/// <summary>
		/// Returns the raw argument text, or defaultValue when none is left.
		/// </summary>
		public static string ReadString(IEnumerator<string> args, string defaultValue = "")
		{
			if (args == null || !args.MoveNext())
				return defaultValue;
			return args.Current;
		}

		/// <summary>
		/// An argument that is not true or false, such as "yes", is logged and gives defaultValue.
		/// </summary>
		public static bool ReadBool(IEnumerator<string> args, bool defaultValue = false)
		{
			if (args == null || !args.MoveNext())
				return defaultValue;
			try
			{
				return bool.Parse(args.Current.ToLower());
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.Log($"CommandArgsReader: {ex}");
			}
			return defaultValue;
		}
	}
}
