using System;
using System.Collections.Generic;
using System.Linq;

using System.IO; // Для чтения файлов

using Path = System.IO.Path; // Для того, чтобы не конфликтовать с ModHelper


using EventsIO;
using EventsIO.Interfaces;

using WebSocketSharp;

using WebSocketIO.Data;


namespace WebSocketIO
{
    // Class usage
    // - InitDefaultSocket
    // - CloseSocket
    // - RequestSettings

    public class WebSocketEventsReader<T> : EventsReaderOnFrame, IDisposable where T : class
    {
        protected bool isDisposed;

        /// <summary>
        /// Set while an event is being appended. While it is true, ReadAll skips its pass instead
        /// of waiting on the lock.
        /// </summary>
        protected bool isSocketMessageProcessing = false;

        virtual public ChaosWebSocketHandler SocketHandler
        {
            get; set;
        }

        virtual public WebSocket Socket
        {
            get; set;
        }

        public bool isAutoRequestSettingsOnOpen = true;

        public bool isAutoConnectOnRead = true;

        protected float autoConnectOnReadPeriodTicks = 0f;
        public float autoConnectOnReadPeriod = 8f;

        protected bool isNeedLogOnClose = false;

        /// <summary>
        /// Passes an empty path because events come from the socket queue through the ReadAll
        /// override, which ignores the path.
        /// </summary>
        public WebSocketEventsReader(Action<IEventsData> processEvent, IEventsDataParser parser, Action<string> log = null, float checkPeriod = 2f, float delay = 1f, float initDelay = 0.5f) :
            base("", processEvent, parser, log, checkPeriod, delay, initDelay)
        { }

        /// <summary>
        /// Reads the port from the first line of ChaosWebSocketConfig.txt in the base folder. A
        /// missing file falls back to 13715 silently, while an empty file or a non-integer line
        /// logs the error first.
        /// </summary>
        virtual public int GetDefaultPort()
        {
            try
            {
                string portStoragePath = Path.Combine(ModHelper.UtilitySettings.BaseFolder, "ChaosWebSocketConfig.txt");

                // Стандартный сокет порт, который работает в паре с сервером ChaosTricksSocketServer,
                // можно переназначить в файле ChaosWebSocketConfig.txt
                if (File.Exists(portStoragePath))
                {
                    return int.Parse(File.ReadAllLines(portStoragePath)[0]);
                }
            }
            catch (Exception err)
            {
                log?.Invoke(string.Format("GetDefaultPort error: {0}. (will be used 13715)", err));
            }

            return 13715;
        }

        protected object locker = new object();

        /// <summary>
        /// Guarded by locker. It is appended from the socket's message callback and drained by
        /// ReadAll on the frame pass.
        /// </summary>
        protected List<string> eventListFromSocket = new List<string>();

        virtual public T Settings
        {
            get; protected set;
        }

        /// <summary>
        /// If parsing throws, this falls back to a new default T instead of propagating the
        /// exception.
        /// </summary>
        virtual public T ParseSettings(string data)
        {
            try
            {
                // При успешном парсинге выводить сообщение в debug log (неплохо, чтобы каждый шаг
                // дебажить)
                T resSett = ModHelper.UtilityJson.Generate().FromString<T>(data);

                log?.Invoke("settings parsing completed: " + data);
                return resSett;
            }
            catch (Exception e)
            {
                log?.Invoke(string.Format("error: {0}.\nCan't parse settings. Using standard.", e));
            }

            // При неуспешном парсинге выводить лог об ошибке + сохдавать новый класс конфига,
            // который и будет вернут в конечном итоге.
            T newInstDefSett = default(T);
            try
            {
                // This needs a public parameterless constructor, which the class constraint does
                // not guarantee. If creation fails, null is returned.
                newInstDefSett = Activator.CreateInstance<T>();
                return newInstDefSett;
            } catch(Exception e2)
            {
                log?.Invoke(string.Format("error: {0}.\nCan't create default data class.", e2));
                return newInstDefSett;
            }
        }

        /*  WebSocket events  */

        virtual public void OpenSocket(bool isLogOnError = true)
        {
            try
            {
                // Надежный способ проверки сокета, чтобы возможны были рестарты

                WebSocket s = Socket;

                // Only a socket that exists and is not alive gets connected, so periodic calls
                // leave a live connection untouched. ConnectAsync returns at once, and the outcome
                // arrives through the open, error or close callbacks.
                if (s != null && !s.IsAlive)
                {
                    log?.Invoke("try to open socket connection");

                    s.ConnectAsync();
                }
            }
            catch(Exception e)
            {
                if (isLogOnError)
                {
                    log?.Invoke(string.Format("OpenSocket error: {0}", e));
                }
            }
        }

        virtual public void CloseSocket()
        {
            try
            {
                Socket?.Close();
            }
            catch (Exception e)
            {
                log?.Invoke(string.Format("CloseSocket error: {0}", e));
            }
        }

        virtual public void RequestSettings()
        {
            try
            {
                // Нужно, иначе будет Empty data Exception на стороне сервера
                var wsMsg = new WebSocketMessage(ChaosWebSocketHandler.TypeConfigMessage, "");

                Socket?.Send( wsMsg.ToString() );
            }
            catch(Exception e)
            {
                log?.Invoke(string.Format("RequestSettings error: {0}", e));
            }
        }

        virtual public void InitDefaultSocket(string room)
        {
            WebSocket newSocket = new WebSocket($"ws://127.0.0.1:{GetDefaultPort()}/{room}");

            var socketHandler = new ChaosWebSocketHandler()
            {
                OnEventMessage = (data) =>
                {
                    isSocketMessageProcessing = true;

                    lock (locker)
                    {
                        eventListFromSocket.Add(data);
                    }

                    isSocketMessageProcessing = false;
                },

                OnConfigMessage = (data) =>
                {
                    // Replaced on every config message, not only the first.
                    Settings = ParseSettings(data);
                },

                OnWebSocketOpen = () =>
                {
                    // Arms one-shot reporting, so only the first close after a successful open is
                    // logged. Connect attempts that fail before ever opening stay silent on every
                    // autoconnect cycle.
                    isNeedLogOnClose = true;

                    log?.Invoke("ChaosTricks connected");

                    if (isAutoRequestSettingsOnOpen)
                    {
                        // Requested on every open, so settings are refreshed after each reconnect.
                        RequestSettings();
                    }

                    // Вызов заранее установленного события, позполяет что-либо сделать при случае успешного соединения
                    // с сервером и обмена данными через сокет
                    // 
                    // Можно даже вызывать исключения после того, как все ок выведено
                    try
                    {
                        OnOpen?.Invoke();
                    }
                    catch(Exception e)
                    {
                        log?.Invoke(string.Format("ChaosTricks custom OnOpen error: {0}", e));
                    }
                },

                OnWebSocketClose = (e) =>
                {
                    if (isNeedLogOnClose) {
						// Cleared here so failed reconnects stay quiet until the next successful
						// open.
						isNeedLogOnClose = false;
						
						log?.Invoke(string.Format("ChaosTricks disconnected {0} {1}", e.Reason, e.Code));

						try
						{
							OnCloseOnlyAfterConnect?.Invoke(e);
						}
						catch (Exception err)
						{
							log?.Invoke(string.Format("ChaosTricks custom OnClose after success connection error: {0}", err));
						}
					}

                    // Можно даже вызывать исключения после того, как все ок выведено
                    try
                    {
                        OnClose?.Invoke(e);
                    }
                    catch (Exception err)
                    {
                        log?.Invoke(string.Format("ChaosTricks custom OnClose error: {0}", err));
                    }
                },

                OnWebSocketError = (e) =>
                {
                    // Errors are reported only between a successful open and the next close.
                    // Unlike close, an error does not clear the flag.
                    if (isNeedLogOnClose)
                    {
                        log?.Invoke(string.Format("ChaosTricks ws error {0} {1}", e.Message, e.Exception));

                        try
                        {
                            OnErrorOnlyAfterConnect?.Invoke(e);
                        }
                        catch (Exception err)
                        {
                            log?.Invoke(string.Format("ChaosTricks custom OnError after success connection error: {0}", err));
                        }
                    }

                    // Можно даже вызывать исключения после того, как все ок выведено
                    try
                    {
                        OnError?.Invoke(e);
                    }
                    catch (Exception err)
                    {
                        log?.Invoke(string.Format("ChaosTricks custom OnError error: {0}", err));
                    }
                },
            };

            WebSocket s = newSocket;

            s.OnMessage += (sender, e) =>
            {
                socketHandler.OnMessage(e);

                // Вызов заранее установленного события, позполяет что-либо сделать при возникнавении сообщения
                // процессинг которого не удалось реализовать в методе OnMessage
                try
                {
                    OnMessage?.Invoke(e);
                }
                catch (Exception err)
                {
                    log?.Invoke(string.Format("ChaosTricks custom OnMessage error: {0}", err));
                }
            };


            s.OnOpen += (sender, e) => socketHandler.OnOpen();
            s.OnClose += (sender, e) => socketHandler.OnClose(e);
            s.OnError += (sender, e) => socketHandler.OnError(e);

            // Debug log
            if ( !File.Exists( Path.Combine(ModHelper.UtilitySettings.BaseFolder ?? "", ".debug_websocket") ) )
            {
                // Without a .debug_websocket file, websocket-sharp's own logger reports only fatal
                // messages. A null BaseFolder makes the check relative to the working directory.
                s.Log.Level = LogLevel.Fatal;
            }

            SocketHandler = socketHandler;
            Socket = s;
        }

        /*  Overrided events reader methods  */

        public override string[] ReadAll(string path, bool isClearFile = true)
        {
            // Returns null, not an empty array, when nothing is queued or an append is in
            // progress. Queued events then wait for the next call.
            string[] result = null;

            // ReadAll on locker:
            // 1. Предотвращает добавление новых эвентов в eventListFromSocket
            // 2. Позволяет получить последние эвенты при mod deinit без вреда для eventListFromSocket

            // !isSocketMessageProcessing - Optimisation: не ждать, если в момент ReadAll идет добавление эвента
            if ( !isSocketMessageProcessing )
            {
                lock (locker)
                {
                    if (eventListFromSocket.Count > 0)
                    {
                        // Copying and clearing under one lock means no event is returned twice or
                        // lost between the two steps.
                        result = eventListFromSocket.ToArray();

                        eventListFromSocket.Clear();
                    }
                }
            }

            return result;
        }

        // Autoconnect
        public override void ReadAndProcessAllWithDelayOnFrame(float dt)
        {
            // Автоконнект на сервер проверяет сокет, какой условие для этого: сокет != null && !IsAlive,
            // само закрытие сокета в WebSocketEventsReader.CloseSocket

            if ( isAutoConnectOnRead )
            {
                autoConnectOnReadPeriodTicks += dt;

                // Strictly greater: with a period of 8 and dt steps of 1, the attempt happens on
                // the ninth frame, when ticks reach 9.
                if (autoConnectOnReadPeriodTicks > autoConnectOnReadPeriod) {
                    autoConnectOnReadPeriodTicks = 0f;

                    // Passing false keeps errors out of the log, since a failing attempt repeats
                    // every period.
                    OpenSocket(false);
                }
            }

            base.ReadAndProcessAllWithDelayOnFrame(dt);
        }


        // Дополнительные события, которые получены фактически через слияние с основным классом ChaosWebSocketHandler (в процессе дизайна)

        public Action<MessageEventArgs> OnMessage
        {
            get; set;
        }


        // OnOpen - на случай, если мод хочет делать что-то после открытия сокета
        public Action OnOpen
        {
            get; set;
        }

        /// <summary>
        /// Fires only for a close that follows a successful open, whereas OnClose fires for every
        /// close.
        /// </summary>
        public Action<CloseEventArgs> OnCloseOnlyAfterConnect
        {
            get; set;
        }

        public Action<ErrorEventArgs> OnErrorOnlyAfterConnect
        {
            get; set;
        }

        public Action<CloseEventArgs> OnClose
        {
            get; set;
        }

        public Action<ErrorEventArgs> OnError
        {
            get; set;
        }

        // Dispose

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                // Set first, so a repeated Dispose or a later finalizer does nothing.
                isDisposed = true;

                // The socket is disposed only on an explicit Dispose and never from the finalizer.
                if (disposing)
                {
                    // Закрытие сокета, т.к. на Unity срабатывает Dispose только при закрытии игры
                    (Socket as IDisposable)?.Dispose();
                }
            }
        }

        ~WebSocketEventsReader()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
