/*
 * Plain field container for one spawn request: argument count, name, level, modifiers, damage
 * ranges, drop and death-timer options and a username. Any field the sender leaves unset keeps the
 * default shown here.
 */
namespace valheim_mod
{
	public class NetworkSpawnData
	{
		public int argCount = 1;
		public bool isSpawnsHaveDrop;
		public string argName;
		public int argLevel;
		public int hitpointsModifier = 100;
		public int spawnDamageModifier = 100;
		public int buildingDamageModifier = 25;
		public float argMinPhysicalDamage;
		public float argMaxPhysicalDamage;
		public float argMinElementalDamage;
		public float argMaxElementalDamage;
		public float argHitsPercent = 0.5f;
		public bool isKillSpawnsAfterPlayerDeath = true;
		public bool isEnableSpawnDeathTimer = true;
		public int spawnDeathTimerDuration = 150;
		public string username = "agent007";
	}
}
