/*
 * Uses a WebSocket instead of a file as the event source for the frame-driven reader base class.
 * InitDefaultSocket builds the socket and a ChaosWebSocketHandler: "event" messages are appended
 * to a list under a lock, and "config" messages replace Settings. ReadAll drains that list, and
 * ReadAndProcessAllWithDelayOnFrame adds a periodic reconnect attempt before the base processing.
 * InitDefaultSocket, or assigning Socket, must come before the frame loop; without a socket,
 * OpenSocket and RequestSettings do nothing. Dispose releases the socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EventsIO;
using EventsIO.Interfaces;
using ModHelper;
using WebSocketIO.Data;
using WebSocketSharp;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace WebSocketIO
{
    /// <summary>
    /// If T has no public parameterless constructor, the fallback in ParseSettings fails and
    /// Settings can become null.
    /// </summary>
    public class WebSocketEventsReader<T> : EventsReaderOnFrame, IDisposable where T : class
    {
        // true - settings automatically requested on WebSocket.OnOpen
        public bool isAutoRequestSettingsOnOpen = true;

        /// <summary>
        /// When true, each frame update adds dt to a timer and calls OpenSocket when the timer
        /// passes autoConnectOnReadPeriod.
        /// </summary>
        public bool isAutoConnectOnRead = true;

        /// <summary>
        /// Uses the same units as dt; with 8 and a dt of 0.016, a reconnect attempt happens about
        /// every 500 frames.
        /// </summary>
        public float autoConnectOnReadPeriod = 8f;

        protected bool isDisposed;

        /// <summary>
        /// True while an incoming event is being appended; ReadAll skips the drain in that case and
        /// leaves the events for a later call.
        /// </summary>
        protected bool isSocketMessageProcessing;

        public const int DEFAULT_PORT = 13715;

        protected float autoConnectOnReadPeriodTicks;

        /// <summary>
        /// Set on open and cleared by the first close after it; it gates the connection logs and
        /// the "only after connect" callbacks.
        /// </summary>
        protected bool isNeedLogOnClose;

        /// <summary>
        /// Passed to OpenSocket by the periodic reconnect, so failed retries are silent unless this
        /// is true.
        /// </summary>
        protected bool logOnConnectionError;

        public WebSocketEventsReader(Action<IEventsData> processEvent, IEventsDataParser parser, Action<string> log = null, Action<string> errorLog = null, float checkPeriod = 2f, float delay = 1f, float initDelay = 0.5f, bool logOnConnectionError = false) : base(
            "", processEvent, parser, log, errorLog, checkPeriod, delay, initDelay)
        {
            this.logOnConnectionError = logOnConnectionError;
        }

        public virtual ChaosWebSocketHandler SocketHandler { get; set; }

        public virtual WebSocket Socket { get; set; }

        public virtual T Settings { get; protected set; }

        protected object locker = new object();

        /// <summary>
        /// Filled by the socket's message callback and emptied by ReadAll, both while holding
        /// locker.
        /// </summary>
        protected List<string> eventListFromSocket = new List<string>();

        public virtual int GetPortFromSettingsOrDefault(string settingsDir)
        {
            try
            {
                var path = Path.Combine(settingsDir, "ChaosWebSocketConfig.txt");
                // Only the first line is read as the port; an empty file or a non-numeric line
                // throws and falls through to the default, while a missing file returns the
                // default without a log.
                if (File.Exists(path)) return int.Parse(File.ReadAllLines(path)[0]);
            }
            catch (Exception e)
            {
                ReaderLogError(string.Format("GetPortFromSettingsOrDefault error: {0}. (will be used {1})", e,
                    DEFAULT_PORT));
            }

            return DEFAULT_PORT;
        }

        /// <summary>
        /// Returns the parsed T; if parsing throws, it falls back to a new T from its parameterless
        /// constructor, and if that also fails it returns null.
        /// </summary>
        public virtual T ParseSettings(string data)
        {
            try
            {
                var parsed = ModHelper.UtilityJson.Generate().FromString<T>(data);
                ReaderLog($"settings parsing completed: {data}");
                return parsed;
            }
            catch (Exception e)
            {
                ReaderLogError($"error: {e}.\nCan't parse settings. Using standard.");
            }
            
            T defData = default;
            
            try
            {
                defData = Activator.CreateInstance<T>();
                return defData;
            }
            catch (Exception e)
            {
                ReaderLogError($"error: {e}.\nCan't create default data class.");
            }
            
            return defData;
        }

        public virtual void OpenSocket(bool isLogOnError = true)
        {
            var ws = Socket;
            try
            {
                if (ws != null) {
                    // Does nothing while the socket is alive; ConnectAsync returns at once, and
                    // the outcome arrives later through the open, close and error handlers.
                    if (!ws.IsAlive)
                    {
                        ReaderLog("try to open socket connection");
                        ws.ConnectAsync();
                    }
                }
            }
            catch (Exception e)
            {
                if (isLogOnError)
                    ReaderLogError(string.Format("OpenSocket error: {0}", e));
                // After a failed attempt the socket is closed, and any failure from that close is
                // ignored.
                try { ws.Close(); }
                catch (Exception) {}
            }
        }

        public virtual void CloseSocket()
        {
            try
            {
                Socket?.Close();
            }
            catch (Exception e)
            {
                ReaderLogError(string.Format("CloseSocket error: {0}", e));
            }
        }

        public virtual void RequestSettings()
        {
            try
            {
                // Sends {"type":"config", "data":""}; the reply comes back as a "config" message
                // and replaces Settings.
                Socket?.Send(new WebSocketMessage(ChaosWebSocketHandler.TypeConfigMessage, "").ToString());
            }
            catch (Exception e)
            {
                ReaderLogError(string.Format("RequestSettings error: {0}", e));
            }
        }

        public virtual void InitDefaultSocket(string settingsDir, string room, int port, string ip = "127.0.0.1")
        {
            // init websocket
            var ws = new WebSocket(string.Format("ws://{0}:{1}/{2}", ip, port, room));
            
            var socketHandler = new ChaosWebSocketHandler
            {
                OnEventMessage = (string data) =>
                {
                    // The flag is raised before taking the lock, so ReadAll skips the drain even
                    // while this append waits for the lock.
                    isSocketMessageProcessing = true;
                    lock (locker)
                    {
                        eventListFromSocket.Add(data);
                    }
                    isSocketMessageProcessing = false;
                },
                OnConfigMessage = (string data) =>
                {
                    // Each config message replaces Settings, possibly with the fallback instance
                    // or null.
                    Settings = ParseSettings(data);
                },
                OnWebSocketOpen = () =>
                {
                    isNeedLogOnClose = true;
                    ReaderLog("ChaosTricks connected");
                    // Settings are requested before the user's OnOpen runs.
                    if (isAutoRequestSettingsOnOpen)
                    {
                        RequestSettings();
                    }
                    try { OnOpen?.Invoke(); }
                    catch (Exception e) { ReaderLogError($"ChaosTricks custom OnOpen error: {e}"); }
                },
                OnWebSocketClose = (CloseEventArgs e) => {
                    // Only the first close after an open is logged and passed to
                    // OnCloseOnlyAfterConnect, so repeated failed reconnects stay quiet; OnClose
                    // still runs for every close.
                    if (isNeedLogOnClose) {
                        isNeedLogOnClose = false;
                        ReaderLog($"ChaosTricks disconnected {e.Reason} {e.Code}");
                        try { OnCloseOnlyAfterConnect?.Invoke(e); }
                        catch (Exception err) { ReaderLogError($"ChaosTricks custom OnClose after success connection error: {err}"); }
                    }
                    
                    try { OnClose?.Invoke(e); }
                    catch (Exception err) { ReaderLogError($"ChaosTricks custom OnClose error: {err}"); }
                },
                OnWebSocketError = (ErrorEventArgs e) =>
                {
                    // Unlike close, the flag is not cleared here, so every error between an open
                    // and the next close is logged.
                    if (isNeedLogOnClose)
                    {
                        ReaderLog($"ChaosTricks ws error {e.Message} {e.Exception}");
                        try { OnErrorOnlyAfterConnect?.Invoke(e); }
                        catch (Exception err) { ReaderLogError($"ChaosTricks custom OnError after success connection error: {err}"); }
                    }

                    try { OnError?.Invoke(e); }
                    catch (Exception err) { ReaderLogError($"ChaosTricks custom OnError error: {err}"); }
                },
            };
            
            ws.OnMessage += (sender, e) =>
            {
                // The handler parses and routes the message first; the user's OnMessage then gets
                // every message, binary ones included.
                socketHandler.OnMessage(e);
                try { OnMessage?.Invoke(e); }
                catch (Exception err) { ReaderLogError($"ChaosTricks custom OnMessage error: {err}"); }
            };
            
            ws.OnOpen += (sender, e) =>
            {
                socketHandler.OnOpen();
            };
            
            ws.OnClose += (sender, e) =>
            {
                socketHandler.OnClose(e);
            };

            ws.OnError += (sender, e) =>
            {
                socketHandler.OnError(e);
            };

            // WebSocketSharp's own log output is muted unless a ".debug_websocket" file exists in
            // settingsDir; a null settingsDir checks the working directory.
            if (!File.Exists(Path.Combine(settingsDir ?? "", ".debug_websocket")))
                ws.Log.Output = (data, file) => { };
            
            SocketHandler = socketHandler;
            Socket = ws;
            
            // Lifts the library's connect-retry limit to int.MaxValue so periodic reconnects can
            // keep calling ConnectAsync.
            SetSocketForConnectLimit(ws, int.MaxValue);
        }

        public void SetSocketForConnectLimit(WebSocket ws, int max)
        {
            // The field is looked up as private static, so the new value applies to every
            // WebSocket in the process and not just ws; if the field is not found, only an error
            // is logged.
            var maxRetryField = ws.GetType().GetField("_maxRetryCountForConnect", 
                                                      BindingFlags.Static | BindingFlags.NonPublic);
            if (maxRetryField == null)
            {
                ReaderLogError("FixSocketLimit error, maxRetryField is null");
                return;
            }

            maxRetryField.SetValue(ws, max);
        }
        
        /// <summary>
        /// Ignores path and isClearFile; returns null when the queue is empty or an append is in
        /// progress, and otherwise returns a snapshot and empties the queue.
        /// </summary>
        public override string[] ReadAll(string path, bool isClearFile = true)
        {
            string[] result = null;
            if (!isSocketMessageProcessing)
            {
                lock (locker)
                {
                    if (eventListFromSocket.Count > 0)
                    {
                        result = eventListFromSocket.ToArray();
                        eventListFromSocket.Clear();
                    }
                }
            }

            return result; // NOTE: null == empty
        }

        public override void ReadAndProcessAllWithDelayOnFrame(float dt)
        {
            if (isAutoConnectOnRead)
            {
                autoConnectOnReadPeriodTicks += dt;
                // The check is strict and the timer resets to zero, so any leftover time past the
                // period is dropped.
                if (autoConnectOnReadPeriodTicks > autoConnectOnReadPeriod)
                {
                    autoConnectOnReadPeriodTicks = 0f;
                    OpenSocket(logOnConnectionError);
                }
            }
            base.ReadAndProcessAllWithDelayOnFrame(dt);
        }

        public Action<MessageEventArgs> OnMessage { get; set; }

        // after connect started
        public Action OnOpen { get; set; }

        public Action<CloseEventArgs> OnCloseOnlyAfterConnect { get; set; }

        public Action<ErrorEventArgs> OnErrorOnlyAfterConnect { get; set; }

        /// <summary>
        /// Runs on every close, whether or not a connection was ever opened.
        /// </summary>
        public Action<CloseEventArgs> OnClose { get; set; }

        public Action<ErrorEventArgs> OnError { get; set; }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing; the finalizer path passes false and leaves the socket
            // alone.
            if (!isDisposed)
            {
                isDisposed = true;
                if (disposing)
                {
                    ((IDisposable)Socket)?.Dispose();
                }
            }
        }

        ~WebSocketEventsReader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
