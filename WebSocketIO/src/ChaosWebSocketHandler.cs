/*
 * Routes WebSocketSharp socket events to optional callbacks. Text messages are parsed as JSON with
 * a type and a data field, then sent to the event, config or custom callback according to the
 * type. Exceptions thrown by any callback are caught here and only logged, and only when debug
 * logging is on and a logger was given. A flag set on open lets the first failing close callback
 * after a successful open be logged once, even while close logging is off.
 */
using System;
using ModHelper;
using ModHelper.Interfaces;
using WebSocketIO.Data;
using WebSocketSharp;

namespace WebSocketIO
{
    public class ChaosWebSocketHandler
    {
        public const string TypeEventMessage = "event";
        public const string TypeConfigMessage = "config";

        /// <summary>
        /// Master switch for both logging helpers: when false, or when no logger was passed in,
        /// nothing is written, error messages included.
        /// </summary>
        public bool isEnableDebugLog = true;

        public bool isEnableDebugLogOnClose;

        /// <summary>
        /// When true, OnOpen arms a single log of a close-callback failure; that log is used only
        /// while isEnableDebugLogOnClose is false.
        /// </summary>
        public bool isEnableDebugLogOnCloseValidConnect = true;

        public bool isEnableDebugLogOnOpen;

        /// <summary>
        /// Set by OnOpen and cleared by OnClose after one failure is logged, so later close
        /// failures stay silent until the next open.
        /// </summary>
        protected bool isNeedLogOnCloseValidConnect;

        protected ILogger logger;

        /// <summary>
        /// The logger may be null, in which case the handler works but never logs.
        /// </summary>
        public ChaosWebSocketHandler(ILogger logger = null)
        {
            this.logger = logger;
        }

        protected void DebugWebSocketLog(string s)
        {
            if (isEnableDebugLog && logger != null) logger.Log($"[DEBUG] ChaosTricks WebSocketHandler: {s}");
        }

        protected void DebugWebSocketLogError(string s)
        {
            if (isEnableDebugLog && logger != null) logger.Log($"[DEBUG] ChaosTricks WebSocketHandler: {s}");
        }

        /// <summary>
        /// Gets the type and data of every text message whose type is neither "event" nor "config",
        /// including the empty type produced for an unparsable message.
        /// </summary>
        public Action<string, string> OnCustomMessage { get; set; }

        public Action<string> OnEventMessage { get; set; }

        public Action<string> OnConfigMessage { get; set; }

        public Action OnWebSocketOpen { get; set; }

        public Action<CloseEventArgs> OnWebSocketClose { get; set; }

        public Action<ErrorEventArgs> OnWebSocketError { get; set; }

        public void OnOpen()
        {
            if (isEnableDebugLogOnOpen) DebugWebSocketLog("OnOpen");
            try
            {
                // The flag is set before the callback runs, so it stays armed even if
                // OnWebSocketOpen throws.
                if (isEnableDebugLogOnCloseValidConnect)
                    isNeedLogOnCloseValidConnect = true;
                OnWebSocketOpen?.Invoke();
            }
            catch (Exception e)
            {
                if (isEnableDebugLogOnOpen) DebugWebSocketLogError(string.Format("OnOpen {0}", e));
            }
        }

        public void OnClose(CloseEventArgs e)
        {
            if (isEnableDebugLogOnClose) DebugWebSocketLog("OnClose " + e.Reason);
            try
            {
                OnWebSocketClose?.Invoke(e);
            }
            catch (Exception e2)
            {
                // Example: close logging off, connect logging on, one open followed by two failing
                // closes; the first failure is logged and clears the flag, and the second is
                // silent.
                if (isEnableDebugLogOnClose)
                    DebugWebSocketLogError(string.Format("OnClose {0}", e2));
                else if (isEnableDebugLogOnCloseValidConnect && isNeedLogOnCloseValidConnect)
                {
                    isNeedLogOnCloseValidConnect = false;
                    DebugWebSocketLogError(string.Format("OnClose {0}", e2));
                }
            }
        }

        public void OnError(ErrorEventArgs e)
        {
            // Errors always go to the logging helper but still need isEnableDebugLog and a
            // non-null logger to appear.
            DebugWebSocketLogError("Error " + e.Message);
            try
            {
                OnWebSocketError?.Invoke(e);
            }
            catch (Exception e2)
            {
                DebugWebSocketLogError(string.Format("OnError inner error {0}", e2));
            }
        }

        /// <summary>
        /// Never throws and never returns null: a parse exception or a null result gives a message
        /// with empty type and data, which OnMessage then routes to OnCustomMessage.
        /// </summary>
        public WebSocketMessage ParseWebSocketMessage(string data)
        {
            try
            {
                return ModHelper.UtilityJson.Generate().FromString<WebSocketMessage>(data) ?? new WebSocketMessage();
            }
            catch (Exception e)
            {
                DebugWebSocketLogError(string.Format("ParseWebSocketMessage {0}", e));
                return new WebSocketMessage();
            }
        }

        public void OnMessage(MessageEventArgs e)
        {
            // Binary frames are dropped without reaching any callback.
            if (!e.IsText) return;

            try
            {
                var msg = ParseWebSocketMessage(e.Data);
                var type = msg.type;
                var data = msg.data;

                // A JSON null type also lands in the default branch, because a null string matches
                // no case.
                switch (type)
                {
                    case TypeEventMessage:
                        DebugWebSocketLog("OnMessage - event");
                        OnEventMessage?.Invoke(data);
                        break;
                    case TypeConfigMessage:
                        DebugWebSocketLog("OnMessage - config");
                        OnConfigMessage?.Invoke(data);
                        break;
                    default:
                        DebugWebSocketLog("OnMessage - custom msg");
                        OnCustomMessage?.Invoke(type, data);
                        break;
                }
            }
            catch (Exception e2)
            {
                // Exceptions from the callbacks end here, so they never propagate back into the
                // socket's event dispatch.
                DebugWebSocketLogError(string.Format("OnMessage {0}", e2));
            }
        }
    }
}
