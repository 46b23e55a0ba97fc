/*
 * Tracks characters spawned by the mod and runs periodic work on them from OnUpdate(dt). Every
 * second it applies pending network names to matching characters and refreshes enemy HUD names.
 * About every second it also removes a player's spawns when that player has died or is 80 units or
 * more away. When the death timer is enabled, every 1.8 s it deals damage sized to empty each
 * tracked enemy's maximum health over the configured duration. AddCharacter and
 * AddPackageCharacter feed the two lists that this work reads.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace valheim_mod
{
	public class SummonController
	{
		/// <summary>
		/// Single shared instance used by the rest of the mod.
		/// </summary>
		public static readonly SummonController instance = new SummonController();

		/// <summary>
		/// Characters that receive the periodic damage; OnUpdate drops dead, destroyed or inactive
		/// ones.
		/// </summary>
		private readonly List<Character> summonedEnemies = new List<Character>();
		/// <summary>
		/// Names waiting to be applied; set to null when nothing is pending, so FixHudNames can
		/// skip matching.
		/// </summary>
		private List<PackageEnemiesData> zpackageEnemies;

		/// <summary>
		/// Interval of the damage tick, and also a factor in the per-tick damage.
		/// </summary>
		private const float initTimer = 1.8f;
		private const float initTimerFixCharacters = 1f;
		private float dotTimer = initTimer;
		private float timerFixCharacters = initTimerFixCharacters;
		private float killEnemiesTimer = 1.0f;

		/// <summary>
		/// Prefab names spared by the on-death removal; the out-of-range removal does not check
		/// this list.
		/// </summary>
		public readonly string[] animalList = new string[] { "Deer", "Neck", "Boar", "Hare", "Hen", "Lox" };

		/// <summary>
		/// Identifies a character by its ZDO uid ID and UserID, and holds the name to give it.
		/// </summary>
		public class PackageEnemiesData
		{
			public string name;
			public uint id;
			public long userId;
		}

		/// <summary>
		/// Null is ignored and duplicates are not checked, so a character added twice is damaged
		/// twice per tick.
		/// </summary>
		public void AddCharacter(Character enemy)
		{
			if (enemy is null)
				return;
			summonedEnemies.Add(enemy);
		}

		public void AddCharacter(GameObject enemy)
		{
			AddCharacter(enemy?.GetComponentInChildren<Character>());
		}

		public void AddPackageCharacter(PackageEnemiesData character)
		{
			if (character is null)
				return;
			if (zpackageEnemies == null)
				zpackageEnemies = new List<PackageEnemiesData>();
			zpackageEnemies.Add(character);
		}

		/// <summary>
		/// Clears only the damage list; pending names are kept.
		/// </summary>
		public void ClearEnemies()
		{
			summonedEnemies.Clear();
		}

		/// <summary>
		/// Calls EnemyHud's non-public ShowHud(c, false) through Harmony's Traverse so a HUD entry
		/// exists for the renamed character.
		/// </summary>
		private static void InitCharacterHud(Character c)
		{
			try
			{
				Traverse.Create(EnemyHud.instance).Method("ShowHud", new object[] { c, false }).GetValue();
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.LogDebugError($"InitCharacterHud {ex}");
			}
		}

		/// <summary>
		/// Linear search returning the first entry matching both IDs; callers must ensure the list
		/// is not null.
		/// </summary>
		private PackageEnemiesData GetPackageEnemyName(uint id, long userId)
		{
			foreach (PackageEnemiesData z in zpackageEnemies)
			{
				if (z.id == id && z.userId == userId)
					return z;
			}
			return null;
		}

		private void FixHudNames()
		{
			// Matches each non-player character's ZDO uid against the pending list. On a match it
			// sets the character's name, shows its HUD and writes the name to the ZDO. It then
			// removes all matched entries and refreshes HUD text from the ZDO names.
			try
			{
				var targets = Character.GetAllCharacters();
				if (zpackageEnemies != null)
				{
					List<PackageEnemiesData> garbage = new List<PackageEnemiesData>();
					foreach (Character c in targets)
					{
						if (c == null)
							continue;
						if (c.IsPlayer())
							continue;
						ZDO zDO = GameProxy.GetZDO(c);
						if (zDO == null)
							continue;
						uint zdoID = zDO.m_uid.ID;
						long zdoUserID = zDO.m_uid.UserID;
						PackageEnemiesData z = GetPackageEnemyName(zdoID, zdoUserID);
						if (z == null)
							continue;
						string text = z.name;
						c.m_name = text;
						InitCharacterHud(c);
						// Stored in the ZDO so UpdateEnemyHudNames can write the name back into
						// the HUD on every later pass.
						zDO.Set(GameProxy.CustomNameId, text);
						garbage.Add(z);
					}
					if (garbage.Count > 0)
					{
						// Except compares entries by reference, which is how they were collected
						// into garbage.
						var updatedEnemies = zpackageEnemies.Except(garbage).ToList();
						zpackageEnemies = updatedEnemies.Count == 0 ? null : updatedEnemies;
					}
				}
				GameProxy.UpdateEnemyHudNames();
			}
			catch (Exception ex)
			{
				LoggerFactory.Logger.Log($"SummonController error: {ex}");
			}
		}

		/// <summary>
		/// Does nothing unless the network kill-on-death setting is on. For each target player at
		/// zero health or less, it destroys every non-player character whose ZDO spawn-owner string
		/// equals that player's name, except animals in animalList.
		/// </summary>
		public void KillSpawnedEnemyOnDeath()
		{
			if (!InteractiveMod.networkIsKillSpawnsAfterPlayerDeath)
				return;
			var players = GameProxy.TargetPlayers;
			foreach (Player player in players)
			{
				if (player.GetHealth() <= 0f)
				{
					var text = player.GetPlayerName();
					foreach (Character c in Character.GetAllCharacters())
					{
						if (!c.IsPlayer())
						{
							ZDO zDO = GameProxy.GetZDO(c);
							if (zDO == null)
								continue;
							var prefabGO = ZNetScene.instance.GetPrefab(zDO.GetPrefab());
							string zdoPlayerText = zDO.GetString(GameProxy.PlayerNameSpawnId);
							if (!string.IsNullOrEmpty(zdoPlayerText) && zdoPlayerText == text && !animalList.Contains(prefabGO.name))
							{
								GameProxy.GetZNetView(c).Destroy();
								LoggerFactory.Logger.Log($"EnemiesRemover {zdoPlayerText}");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the on-death removal, this runs regardless of settings and also removes animals.
		/// A spawn is destroyed once its owner, matched by player name, is 80 units or more away.
		/// </summary>
		public void KillOutRangeEnemy()
		{
			var players = GameProxy.TargetPlayers;
			foreach (Player player in players)
			{
				foreach (Character c in Character.GetAllCharacters())
				{
					if (!c.IsPlayer())
					{
						ZDO zDO = GameProxy.GetZDO(c);
						if (zDO == null)
							continue;
						var zdoPlayerText = zDO.GetString(GameProxy.PlayerNameSpawnId);
						var text = player.GetPlayerName();
						if (!string.IsNullOrEmpty(zdoPlayerText) && zdoPlayerText == text && Vector3.Distance(player.transform.position, c.transform.position) >= 80)
						{
							GameProxy.GetZNetView(c).Destroy();
							LoggerFactory.Logger.Log($"EnemiesRemover KillOutRangeEnemy");
						}
					}
				}
			}
		}

		public void OnUpdate(float dt)
		{
			// The name fix runs every 1 s, and the despawn checks run when their own 1 s timer
			// drops below zero.
			timerFixCharacters -= dt;
			if (timerFixCharacters <= 0.0f)
			{
				timerFixCharacters = initTimerFixCharacters;
				FixHudNames();
			}

			killEnemiesTimer -= dt;
			if (killEnemiesTimer < 0.0f)
			{
				killEnemiesTimer = 1.0f;
				KillSpawnedEnemyOnDeath();
				KillOutRangeEnemy();
			}

			// Without the death timer, summoned enemies are not damaged but are still pruned only
			// on later enabled ticks.
			if (!InteractiveMod.networkIsEnableSpawnDeathTimer)
				return;

			dotTimer -= dt;
			if (dotTimer > 0.0f)
				return;
			dotTimer = initTimer;

			// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
			for (int i = summonedEnemies.Count - 1; i >= 0; i--)
			{
				try
				{
					Character enemy = summonedEnemies[i];
					if (enemy == null || enemy.IsDead() || enemy.gameObject == null || !enemy.gameObject.activeInHierarchy)
					{
						summonedEnemies.RemoveAt(i);
						LoggerFactory.Logger.Log("SummonController enemy removed");
						continue;
					}
					HitData hitData = new HitData();
					// Per-tick damage is max health / duration * 1.8. For example, 300 health with
					// a duration of 150 gives 3.6 damage every 1.8 s, so the health runs out after
					// about 150 s.
					float num = enemy.GetMaxHealth() / InteractiveMod.networkSpawnDeathTimerDuration * initTimer;
					// Floor of 0.12 damage per tick, so very low values still do harm.
					hitData.m_damage.m_damage = Math.Max(num, 0.12f);
					enemy.Damage(hitData);
				}
				catch (Exception ex)
				{
					LoggerFactory.Logger.Log($"SummonController error: {ex}");
				}
			}
		}
	}
}
