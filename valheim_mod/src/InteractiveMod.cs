/*
 * Runs the mod's event loop: it installs the game patches, takes events from a websocket companion
 * app or from a key-triggered file, maps each event ID to a command line, and runs that line
 * through the command console. Awake must come before Start, because Start's InitCommands
 * registers into the console that Awake creates. Update checks IsReadyForCheckEvent before it
 * polls the readers, so events are only taken while the player is in the main scene and able to
 * act. The connection callbacks only set flags, and Update turns those flags into in-game
 * messages. ReinitMod rebuilds the console, the commands and the managers while keeping the same
 * readers.
 */
using System;
using System.IO;
using System.Text;
using EventsIO;
using EventsIO.Interfaces;
using ModHelper;
using ModHelper.Interfaces;
using UnityEngine;
using UnityEngine.SceneManagement;
using valheim_mod.Commands;
using valheim_mod.Patchers;
using WebSocketIO;
using Object = System.Object;

namespace valheim_mod
{
    public class InteractiveMod
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. The static Settings and ReinitMod reach the live
        /// object through it and do nothing with it while it is null.
        /// </summary>
        public static InteractiveMod instance = null;

        /// <summary>
        /// Also the source of Settings, which is why Settings goes through this field.
        /// </summary>
        private WebSocketEventsReader<SettingsData> eventsReader = null;
        /// <summary>
        /// Polled only on Ctrl+Keypad5 in Update, and reads from keyEventsPath.
        /// </summary>
        private IEventsReaderOnKey eventsReaderByKey = null;
        private IEventsDataParser eventsParser = null;
        private string keyEventsPath = null;
        /// <summary>
        /// The companion app's websocket room for this game.
        /// </summary>
        private const string room = "valheim";
        /// <summary>
        /// Cleared after the first ready frame shows the waiting message. Nothing in this class
        /// sets it back to true, so a ReinitMod does not show the message again.
        /// </summary>
        private bool isNeedTriggerOnFirstConnect = true;

        /// <summary>
        /// IsReadyForCheckEvent and Update share this error budget. Fifty logged exceptions from
        /// either of them silence logging in both until InitOthersManagers restores the count.
        /// </summary>
        private const int isReadyForCheckEventErrorsLimitBase = 50;
        private int isReadyForCheckEventErrorsLimit = isReadyForCheckEventErrorsLimitBase;

        private ICommandManager commandManager = null;
        private ITranslation translationManager = null;

        /// <summary>
        /// Static so the rain commands can be reached outside the console. They are replaced by new
        /// objects on every InitCommands call.
        /// </summary>
        public static RainWeather sharedMeteorRain;
        public static RainWeather sharedAcidRain;

        /// <summary>
        /// Set by the socket callbacks and cleared once Update shows them. Each callback clears the
        /// opposite flag, so only the latest connection state is shown.
        /// </summary>
        private bool isNeedShowConnectMessage = false;
        private bool isNeedShowDisconnectMessage = false;
        private static bool isAppConnected = false;
        public static bool IsAppConnected => isAppConnected;

        public static UtilityConsole console;

        /// <summary>
        /// Never null. When there is no instance, no reader or no settings, the caller gets a fresh
        /// SettingsData with its field defaults.
        /// </summary>
        public static SettingsData Settings => instance?.eventsReader?.Settings ?? new SettingsData();

        /// <summary>
        /// The defaults equal SettingsData's isKillSpawnsAfterPlayerDeath, isEnableSpawnDeathTimer
        /// and spawnDeathTimerDuration.
        /// </summary>
        public static bool networkIsKillSpawnsAfterPlayerDeath = true;
        public static bool networkIsEnableSpawnDeathTimer = true;
        public static int networkSpawnDeathTimerDuration = 150;

        public void Awake()
        {
            LoggerFactory.Logger.Log("InteractiveMod Awake");
            // Runs after the patches are applied and before instance is set.
            Game.isModded = true;

            console = new UtilityConsole(LoggerFactory.Logger);

            MainPatcher.InitPatch();

            instance = this;
        }

        /// <summary>
        /// Creates the events parser, the key reader and the websocket reader with ProcessEvent as
        /// their handler, registers the commands and makes the socket, which the reader connects by
        /// its own retries on the ready frames.
        /// </summary>
        public void Start()
        {
            var logger = LoggerFactory.Logger;
            logger.Log("InteractiveMod Start");
            eventsParser = new EventsDataParser();
            eventsReaderByKey = new EventsReaderOnKey(ProcessEvent, eventsParser, logger.Log, logger.LogDebugError);
            eventsReader = new WebSocketEventsReader<SettingsData>(ProcessEvent, eventsParser, logger.Log, logger.LogDebugError)
            {
                OnOpen = OnConnected,
                OnCloseOnlyAfterConnect = OnDisconnected
            };
            // The file that Ctrl+Keypad5 feeds to eventsReaderByKey in Update.
            keyEventsPath = Path.Combine(UtilitySettings.BaseFolder, "key_events.txt");

            // Passing true checks every line of commands.data against the commands just
            // registered. Those lines are only logged when invalid, not removed.
            InitCommands(true);
            InitOthersManagers();

            var folder = UtilitySettings.BaseFolder;
            // The port comes from the settings in the base folder when present, and otherwise a
            // default is used.
            eventsReader.InitDefaultSocket(folder, room, eventsReader.GetPortFromSettingsOrDefault(folder));
        }

        public void OnDestroy()
        {
            instance = null;
            LoggerFactory.Logger.Log("InteractiveMod destroy");
        }

        private void OnConnected()
        {
            isNeedShowConnectMessage = true;
            isNeedShowDisconnectMessage = false;
            isAppConnected = true;
        }

        /// <summary>
        /// The close arguments are ignored; only the flags change.
        /// </summary>
        private void OnDisconnected(WebSocketSharp.CloseEventArgs e)
        {
            isNeedShowDisconnectMessage = true;
            isNeedShowConnectMessage = false;
            isAppConnected = false;
        }

        /// <summary>
        /// Handed to console.RunCommand as its callback and run at once through GameProxy.
        /// </summary>
        public static void ProcessStandardCommand(string command)
        {
            LoggerFactory.Logger.Log($"InteractiveMod add standard command '{command}' to queue");
            GameProxy.RunGameConsoleCommand(command);
        }

        /// <summary>
        /// Each time it runs, it flushes the logger only when that logger is a BufferedLogger. For
        /// any other logger the task does nothing.
        /// </summary>
        public void InitLogFlushTask()
        {
            GameProxy.ScheduleManager.NewPeriodicTask(new PeriodicTaskData
            {
                periodicAction = () =>
                {
                    if (LoggerFactory.Logger is BufferedLogger bufferedLogger)
                        bufferedLogger.Flush();
                },
                period = 5
            });
        }

        /// <summary>
        /// Called from Start and from ReinitMod. It reloads translations from langs.data, recreates
        /// the schedule manager, then adds the flush task to it, and refills the shared error
        /// budget.
        /// </summary>
        public void InitOthersManagers()
        {
            LoggerFactory.Logger.Log("init HelperLanguages");
            translationManager = new HelperLanguagesFormatted(null);
            translationManager.InitFromFile(Path.Combine(UtilitySettings.BaseFolder, "langs.data"));

            LoggerFactory.Logger.Log("init ScheduleManager");
            GameProxy.ReinitScheduleManager();
            InitLogFlushTask();

            isReadyForCheckEventErrorsLimit = isReadyForCheckEventErrorsLimitBase;
        }

        /// <summary>
        /// Registers into whatever console is current, so ReinitMod must create the new console
        /// before calling this. It reloads commands.data on every call. With isNeedValidate false
        /// it skips the tier check and the per-line validation.
        /// </summary>
        public void InitCommands(bool isNeedValidate)
        {
            console.RegisterCommand(new CustomSpawner());
            console.RegisterCommand(new ChangeModel());
            console.RegisterCommand(new EnemiesRemover());
            console.RegisterCommand(new GodMod());
            console.RegisterCommand(new StandardWeather());
            console.RegisterCommand(new Commands.StatusEffect());
            console.RegisterCommand(new PoisonStatusEffect());
            console.RegisterCommand(new BurningStatusEffect());
            console.RegisterCommand(new ProjectileSpawner());
            console.RegisterCommand(new MeteorSpawner());
            console.RegisterCommand(new ItemsRepairer());
            console.RegisterCommand(new GiveItem());
            console.RegisterCommand(new RoadSpawner());
            console.RegisterCommand(new DropInventory());
            sharedAcidRain = new RainWeather("acid_rain", "bonemass_throw_projectile", "oozebomb_explosion", "Bonemass");
            console.RegisterCommand(sharedAcidRain);
            sharedMeteorRain = new RainWeather("meteor_rain", "projectile_meteor", "", "Ashrain",
                new MeteorSpawner.MeteorProjectileParameters
                {
                    aoe = 5, damage = new DamageRanges
                    {
                        MinPhysicalDamage = 10,
                        MaxPhysicalDamage = 12,
                        MinElementalDamage = 10,
                        MaxElementalDamage = 15,
                    }
                });
            console.RegisterCommand(sharedMeteorRain);
            console.RegisterCommand(new GiveRandomItem());
            console.RegisterCommand(new RootsWeather());
            console.RegisterCommand(new FxEffectSpawner());
            console.RegisterCommand(new SingleFxEffectSpawner());
            console.RegisterCommand(new TestDamageFxEffectSpawner());
            console.RegisterCommand(new Restoring());
            console.RegisterCommand(new WaterEnemiesSpawner());
            console.RegisterCommand(new ClearStatus());
            console.RegisterCommand(new Recall());
            console.RegisterCommand(new RemoveDrops());
            console.RegisterCommand(new RaiseSkill());
            console.RegisterCommand(new ChangeSpeed());
            console.RegisterCommand(new GiveItemInv());
            console.RegisterCommand(new ItemsRain());
            console.RegisterCommand(new SkipTime());
            console.RegisterCommand(new CustomSpawnerAnimal());

            var tierCommand = new TierCommand();
            console.RegisterCommand(tierCommand);

            commandManager = new HelperCommandManagerFormatted(LoggerFactory.Logger);
            commandManager.InitFromFile(Path.Combine(UtilitySettings.BaseFolder, "commands.data"));

            if (!isNeedValidate)
                return;

            // The tier command checks its own lines with the console's validator.
            tierCommand.IsValidPostCheck(command => console.IsValidCommandLine(command));

            LoggerFactory.Logger.Log("init HelperCommandManager");
            foreach (var command in commandManager.GetCommands())
            {
                // A null entry stays null after ?.Trim and is passed to IsValidCommandLine as
                // null.
                if (!console.IsValidCommandLine(command?.Trim()))
                    LoggerFactory.Logger.LogDebugInfo($"command line '{command}' invalid");
            }
        }

        /// <summary>
        /// Events with a null or empty ID are dropped silently. An ID missing from commands.data
        /// gives a null command line, which is still passed to ProcessCommands.
        /// </summary>
        private void ProcessEvent(IEventsData data)
        {
            var eventID = data.EventID;
            if (string.IsNullOrEmpty(eventID))
                return;

            LoggerFactory.Logger.Log($"try to execute event: '{eventID}'");
            var commandLine = commandManager.GetCommandData(eventID)?.Trim();
            ProcessCommands(commandLine, data);
        }

        /// <summary>
        /// Only a successful run queues a notice. The notice is the translation for the event ID in
        /// the event's language, with %name% replaced by the username; for example, "%name% called
        /// rain" from user viewer42 becomes "viewer42 called rain".
        /// </summary>
        private void ProcessCommands(string commandLine, IEventsData data)
        {
            LoggerFactory.Logger.Log($"command: {commandLine}");
            if (console.RunCommand(commandLine, data, ProcessStandardCommand))
            {
                LoggerFactory.Logger.Log($"event '{data.EventID}' executing is completed");
                var notifyMessage = translationManager.GetTrans(data.EventID, data.Lang);
                notifyMessage = notifyMessage.Replace("%name%", data.Username);
                NotifyController.instance.AddNotifyToQueue(notifyMessage);
            }
            else
            {
                LoggerFactory.Logger.Log($"event '{data.EventID}' executing is failed");
            }
        }

        /// <summary>
        /// Returns true only in the scene named "main", with a living local player who is not
        /// teleporting, in a cutscene or sleeping, and while ZNet, ObjectDB and ZNetScene all
        /// exist. Any exception counts as not ready and uses up the shared error budget.
        /// </summary>
        public bool IsReadyForCheckEvent()
        {
            try
            {
                if (SceneManager.GetActiveScene().name != "main")
                    return false;

                var player = GameProxy.CurrentPlayer;

                return player != null
                       && !player.IsDead()
                       && !player.IsTeleporting()
                       && !player.InCutscene()
                       && !player.IsSleeping()
                       && ZNet.instance != null
                       && ObjectDB.instance != null
                       && ZNetScene.instance != null;
            }
            catch (Exception e)
            {
                if (isReadyForCheckEventErrorsLimit > 0)
                {
                    LoggerFactory.Logger.Log($"IsReadyForCheckEvent error: {e}");
                    isReadyForCheckEventErrorsLimit--;
                }

                return false;
            }
        }

        /// <summary>
        /// Event reading, the status messages and the debug hotkeys run only on ready frames. The
        /// four controller updates below run on every call, so queued console commands, notices,
        /// summons and scheduled tasks keep advancing when the player is not ready.
        /// </summary>
        public void Update()
        {
            try
            {
                if (IsReadyForCheckEvent())
                {
                    if (isNeedTriggerOnFirstConnect)
                    {
                        GameProxy.RunGameConsoleCommand(
                            "s Waiting until an integration will be started in the PC application Chaos Tricks");
                        isNeedTriggerOnFirstConnect = false;
                    }

                    if (isNeedShowConnectMessage)
                    {
                        isNeedShowConnectMessage = false;
                        GameProxy.RunGameConsoleCommand("s Chaos Tricks connected!");
                    }

                    if (isNeedShowDisconnectMessage)
                    {
                        isNeedShowDisconnectMessage = false;
                        GameProxy.RunGameConsoleCommand("s Chaos Tricks disconnected!");
                        GameProxy.RunGameConsoleCommand("nonono");
                    }

                    // Gets the frame's delta time; while not ready, the reader is not polled at
                    // all.
                    eventsReader.ReadAndProcessAllWithDelayOnFrame(Time.deltaTime);

                    // Ctrl+Keypad5 reads and runs the events in keyEventsPath.
                    if (Input.GetKey(KeyCode.LeftControl) && (Input.GetKeyDown(KeyCode.Keypad5)))
                        eventsReaderByKey.ReadAndProcessAllOnKey(keyEventsPath);

                    DebugHotkeysOnUpdate();
                }


                // A throw here skips the remaining updates for this call, and it is logged only
                // while the error budget lasts.
                StandardConsoleManager.instance.Update();
                NotifyController.instance.Update();
                SummonController.instance.OnUpdate(Time.deltaTime);
                GameProxy.ScheduleManager.OnUpdate(Time.deltaTime);
            }
            catch (Exception e)
            {
                if (isReadyForCheckEventErrorsLimit > 0)
                {
                    LoggerFactory.Logger.Log($"onUpdate error: {e}");
                    isReadyForCheckEventErrorsLimit--;
                }
            }
        }

        /// <summary>
        /// Called from the Game.OnDestroy prefix and from the Home debug key. It clears summoned
        /// enemies and pending notices, builds a new console and re-registers commands without
        /// validation. It also replaces StandardConsoleManager, which drops any commands still
        /// queued there.
        /// </summary>
        public static void ReinitMod()
        {
            LoggerFactory.Logger.Log($"ReinitMod");
            MeteorSpawner.RemoveMeteorOwner();
            SummonController.instance?.ClearEnemies();
            NotifyController.instance?.ClearQueue();
            console = new UtilityConsole(LoggerFactory.Logger);
            instance?.InitCommands(false);
            instance?.InitOthersManagers();
            StandardConsoleManager.instance = new StandardConsoleManager();
        }

        /// <summary>
        /// Works only in debug mode. Home and Keypad9 work without Ctrl. With Ctrl held, Keypad4
        /// and Keypad7 return early, so only one of the Ctrl actions runs per frame.
        /// </summary>
        public void DebugHotkeysOnUpdate()
        {
            if (!GameProxy.IsDebugMode())
                return;

            if (Input.GetKeyDown(KeyCode.Home))
                ReinitMod();

            if (Input.GetKeyDown(KeyCode.Keypad9))
                EnemiesRemover.KillAll();

            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.Keypad4))
                {
                    DebugInfo();
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Keypad7))
                {
                    DebugInfoItemPrefabs();
                    DebugInfoObjectPrefabs();
                    DebugInfoStatusEffects();
                    return;
                }

                if (Input.GetKeyDown(KeyCode.Keypad8))
                {
                    DebugPosInfo();
                }
            }
        }

        public void DebugInfo()
        {
            var sb = new StringBuilder();
            foreach (var env in EnvMan.instance.m_environments)
            {
                sb.Append(env.m_name + "\n");
            }

            LoggerFactory.Logger.Log($"env list:\n{sb}");
        }

        public void DebugPosInfo()
        {
            // Checks the current player against the target players with a distance of 30.
            var isClose = GameProxy.IsPlayerCloseToOthers(GameProxy.CurrentPlayer,
                GameProxy.TargetPlayers, 30);
            LoggerFactory.Logger.Log($"Close to others: {isClose}");
        }

        public void DebugInfoItemPrefabs()
        {
            var sb = new StringBuilder();
            foreach (var prefab in ObjectDB.instance.m_items)
            {
                sb.Append(prefab.name + "\n");
            }

            LoggerFactory.Logger.Log($"\n\nprefab names list:\n{sb}");
        }

        public void DebugInfoObjectPrefabs()
        {
            var sb = new StringBuilder();
            foreach (var prefab in ZNetScene.instance.m_prefabs)
            {
                sb.Append(prefab?.name + "\n");
            }

            LoggerFactory.Logger.Log($"\n\nnet prefab names list:\n{sb}");

            // The net-prefab list is logged first, and the non-net list only when that array
            // exists.
            if (ZNetScene.instance.m_nonNetViewPrefabs != null)
            {
                sb = new StringBuilder();
                foreach (var prefab in ZNetScene.instance.m_nonNetViewPrefabs)
                {
                    sb.Append(prefab?.name + "\n");
                }

                LoggerFactory.Logger.Log($"\n\nnon net prefab names list:\n{sb}");
            }
        }

        public void DebugInfoStatusEffects()
        {
            var sb = new StringBuilder();
            foreach (var prefab in ObjectDB.instance.m_StatusEffects)
            {
                sb.Append(prefab?.name + "\n");
            }

            LoggerFactory.Logger.Log($"\n\nnet status effect names list:\n{sb}");
        }
    }

    /// <summary>
    /// Used as-is when the reader has no settings. The default buildingDamageModifier of 25 equals
    /// WearNTearRPC_DamagePatcher's static field, which treats it as a percentage.
    /// </summary>
    public class SettingsData
    {
        public bool isSpawnsHaveDrop;
        public bool isAllPlayers = true;
        public int hitpointsModifier = 100;
        public int spawnDamageModifier = 100;
        public int buildingDamageModifier = 25;
        public bool isKillSpawnsAfterPlayerDeath = true;
        public bool isEnableSpawnDeathTimer = true;
        public int spawnDeathTimerDuration = 150;
        public string meteorSpawnerType = "Ghost";
    }
}
