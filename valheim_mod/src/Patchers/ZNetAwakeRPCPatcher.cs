/*
 * Hooks ZNet.Awake with a Harmony postfix and binds each command's routed RPC name to a lambda
 * once ZRoutedRpc.instance exists. Handlers that carry data pull values from the ZPackage in the
 * sender's write order and mostly act on GameProxy.CurrentPlayer, the receiving peer's own player.
 * Spawn packages go through ReadSpawnData, which also copies some settings into static fields, so
 * the last spawn received decides them for later use.
 */
using HarmonyLib;
using valheim_mod.Commands;

namespace valheim_mod.Patchers
{
    /// <summary>
    /// Registers the handlers of the routed RPCs that the commands send, each time the game makes
    /// its ZRoutedRpc in ZNet.Awake. Every peer, this one too, receives them; each handler reads its
    /// package in the order its sender writes it and does what the sender's local branch does.
    /// </summary>
    [HarmonyPatch(typeof(ZNet), "Awake")]
    public class ZNetAwakeRPCPatcher
    {
        public static void Postfix()
        {
            var rpc = ZRoutedRpc.instance;
            // Without a router at this point nothing is registered, and this postfix does not try
            // again.
            if (rpc == null)
                return;
            LoggerFactory.Logger.Log("register RPC handlers");

            // Both spawn RPCs share one reader, so both senders must write the same layout.
            rpc.Register<ZPackage>("bft_CustomSpawner", (sender, pkg) => CustomSpawner.RPC_SpawnObjects(ReadSpawnData(pkg)));
            rpc.Register<ZPackage>("telvidex_CustomSpawnerWater", (sender, pkg) => WaterEnemiesSpawner.RPC_SpawnObjectsInWater(ReadSpawnData(pkg)));
            // Object initializers run in text order, so the package is read as a uint id, then a
            // long userId, then the name.
            rpc.Register<ZPackage>("bft_ChangeSpawnedMobNames", (sender, pkg) => SummonController.instance.AddPackageCharacter(
                new SummonController.PackageEnemiesData { id = pkg.ReadUInt(), userId = pkg.ReadLong(), name = pkg.ReadString() }));
            // Handlers registered without a type parameter take no package, so their senders
            // invoke them without one.
            rpc.Register("bft_ChangeModel", sender => ChangeModel.SwitchPlayerModel(GameProxy.CurrentPlayer));
            rpc.Register("bft_EnemiesRemover", sender => EnemiesRemover.KillAll());
            rpc.Register<ZPackage>("bft_GodMod", (sender, pkg) => GodMod.sharedInstance.CreateGodModTimer(pkg.ReadInt()));
            rpc.Register<ZPackage>("bft_StandardWeather", (sender, pkg) => StandardWeather.ChangeWeather(pkg.ReadString(), pkg.ReadInt()));
            rpc.Register("telvidex_DropInventory", sender => DropInventory.sharedInstance.DropLocalPlayerInventory());
            rpc.Register("telvidex_Restoring", sender => Restoring.SetFullHealAndStamina(GameProxy.CurrentPlayer));
            rpc.Register<ZPackage>("telvidex_RaiseSkill", (sender, pkg) => RaiseSkill.sharedInstance.SwitchFunc(pkg.ReadString(), pkg.ReadInt()));
            rpc.Register<ZPackage>("telvidex_GiveRandomItem", (sender, pkg) => GiveRandomItem.sharedInstance.SpawnItem(GameProxy.CurrentPlayer, pkg.ReadString(), pkg.ReadInt(), pkg.ReadString()));
            rpc.Register("telvidex_ItemsRepairer", sender => ItemsRepairer.RepairAll());
            rpc.Register<ZPackage>("telvidex_StatusEffect", (sender, pkg) => Commands.StatusEffect.AddStatusEffect(GameProxy.CurrentPlayer, pkg.ReadString()));
            rpc.Register<ZPackage>("telvidex_RoadSpawner", (sender, pkg) => RoadSpawner.SpawnRoad(GameProxy.CurrentPlayer, pkg.ReadInt()));
            rpc.Register("telvidex_BurningStatusEffect", sender => BurningStatusEffect.AddBurningEffect(GameProxy.CurrentPlayer));
            rpc.Register("telvidex_PoisonStatusEffect", sender => PoisonStatusEffect.AddPoisonEffect(GameProxy.CurrentPlayer));
            rpc.Register<ZPackage>("telvidex_SingleFxEffectSpawner", (sender, pkg) => SingleFxEffectSpawner.SpawnFX(GameProxy.CurrentPlayer, pkg.ReadString()));
            rpc.Register<ZPackage>("telvidex_FxEffectSpawner", (sender, pkg) => FxEffectSpawner.SpawnFX(GameProxy.CurrentPlayer, pkg.ReadString()));
            // Same layout as the inventory variant below; here the last argument is left out, so
            // GiveItems' default for it applies.
            rpc.Register<ZPackage>("telvidex_GiveItem", (sender, pkg) => GiveItem.GiveItems(GameProxy.CurrentPlayer, pkg.ReadString(), pkg.ReadInt(), pkg.ReadInt(), pkg.ReadString()));
            rpc.Register<ZPackage>("telvidex_GiveItemInv", (sender, pkg) => GiveItem.GiveItems(GameProxy.CurrentPlayer, pkg.ReadString(), pkg.ReadInt(), pkg.ReadInt(), pkg.ReadString(), false));
            // The package is accepted but never read.
            rpc.Register<ZPackage>("telvidex_RemoveDrops", (sender, pkg) => RemoveDrops.sharedInstance.RemoveAllDrops());
            rpc.Register<ZPackage>("telvidex_ChangePlayerDebugEnv", (sender, pkg) => EnvMan.instance.m_debugEnv = pkg.ReadString());
            rpc.Register("telvidex_ClearStatus", sender => ClearStatus.ClearStatusEffects(GameProxy.CurrentPlayer));
            // Two ints are read in order and passed as SetSpeedForTime's second and third
            // arguments.
            rpc.Register<ZPackage>("telvidex_ChangeSpeed", (sender, pkg) => ChangeSpeed.SetSpeedForTime(GameProxy.CurrentPlayer, pkg.ReadInt(), pkg.ReadInt()));
            // A client broadcasts these to everyone, and the server runs them.
            rpc.Register<ZPackage>("telvidex_Recall", (sender, pkg) =>
            {
                // The broadcast reaches every peer, so this check lets only the server act, once;
                // clients ignore it.
                if (ZNet.instance.IsServer())
                    Recall.sharedInstance.SendRecall();
            });
            rpc.Register<ZPackage>("telvidex_SkipTime", (sender, pkg) =>
            {
                if (ZNet.instance.IsServer())
                    SkipTime.sharedInstance.SkipHalfDay();
            });
        }

        /// <summary>
        /// Reads CustomSpawner.GenerateSpawnPackage's order. The settings the package carries go to
        /// the fields that SummonController and the building damage patch read.
        /// </summary>
        private static NetworkSpawnData ReadSpawnData(ZPackage pkg)
        {
            // Initializers run top to bottom, so this list is the wire order: three ints, three
            // bools, an int, the name, count and level, five floats, then the username. A new
            // field needs its read at the same position where the writer puts it.
            var data = new NetworkSpawnData
            {
                hitpointsModifier = pkg.ReadInt(),
                spawnDamageModifier = pkg.ReadInt(),
                buildingDamageModifier = pkg.ReadInt(),
                isSpawnsHaveDrop = pkg.ReadBool(),
                isKillSpawnsAfterPlayerDeath = pkg.ReadBool(),
                isEnableSpawnDeathTimer = pkg.ReadBool(),
                spawnDeathTimerDuration = pkg.ReadInt(),
                argName = pkg.ReadString(),
                argCount = pkg.ReadInt(),
                argLevel = pkg.ReadInt(),
                argHitsPercent = pkg.ReadSingle(),
                argMinPhysicalDamage = pkg.ReadSingle(),
                argMaxPhysicalDamage = pkg.ReadSingle(),
                argMinElementalDamage = pkg.ReadSingle(),
                argMaxElementalDamage = pkg.ReadSingle(),
                username = pkg.ReadString()
            };
            // These statics are overwritten by every spawn package received on this peer, so the
            // most recent spawn's settings are the ones that the death handling and the building
            // damage patch read.
            InteractiveMod.networkIsKillSpawnsAfterPlayerDeath = data.isKillSpawnsAfterPlayerDeath;
            InteractiveMod.networkIsEnableSpawnDeathTimer = data.isEnableSpawnDeathTimer;
            InteractiveMod.networkSpawnDeathTimerDuration = data.spawnDeathTimerDuration;
            WearNTearRPC_DamagePatcher.buildingDamageModifier = data.buildingDamageModifier;
            return data;
        }
    }
}
