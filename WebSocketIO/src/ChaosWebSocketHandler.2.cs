/*
 * Turns WebSocketSharp socket callbacks into calls of settable delegates. OnOpen, OnClose and
 * OnError forward to the matching actions. OnMessage parses each text frame as a WebSocketMessage
 * and routes it by its type field. Each forwarded call is wrapped in a try, so an exception thrown
 * by a subscriber is caught and logged here. The isNeedLogOnCloseValidConnect flag links the
 * calls: OnOpen sets it, and the first close error it lets through clears it.
 */
using System;

using WebSocketSharp;

using WebSocketIO.Data;

namespace WebSocketIO
{
    public class ChaosWebSocketHandler
    {
        /// <summary>
        /// Message types OnMessage matches exactly; any other type string, including "", goes to
        /// OnCustomMessage.
        /// </summary>
        public const string TypeEventMessage = "event";
        public const string TypeConfigMessage = "config";

        public bool isEnableDebugLog = true; // Для отладки IO-RW подсистемы - сообщения вывода дублируются в консоль

        public bool isEnableDebugLogOnOpen;
        public bool isEnableDebugLogOnClose;

        /// <summary>
        /// Lets one close error be logged after a successful open even while
        /// isEnableDebugLogOnClose is off.
        /// </summary>
        public bool isEnableDebugLogOnCloseValidConnect = true; // Отладка выводить только если при подключении clOnOpen не было исключений
        protected bool isNeedLogOnCloseValidConnect = false;


        // Для дебага Log с сокетом
        protected void DebugWebSocketLog(string s)
        {
            if (isEnableDebugLog)
            {
                Console.WriteLine("[DEBUG] ChaosTricks WebSocketHandler: " + s);
            }
        }

        public Action<string, string> OnCustomMessage
        {
            get; set;
        }

        public Action<string> OnEventMessage
        {
            get; set;
        }

        public Action<string> OnConfigMessage
        {
            get; set;
        }


        public Action OnWebSocketOpen
        {
            get; set;
        }

        public Action<CloseEventArgs> OnWebSocketClose
        {
            get; set;
        }

        public Action<ErrorEventArgs> OnWebSocketError
        {
            get; set;
        }

        public void OnOpen()
        {
            if (isEnableDebugLogOnOpen)
            {
                DebugWebSocketLog("OnOpen");
            }

            try
            {
                if (isEnableDebugLogOnCloseValidConnect)
                {
                    // Armed before the subscriber runs, so it stays set even if OnWebSocketOpen
                    // throws.
                    isNeedLogOnCloseValidConnect = true;
                }

                OnWebSocketOpen?.Invoke();
            } catch(Exception e)
            {
                if (isEnableDebugLogOnOpen)
                {
                    DebugWebSocketLog(string.Format("OnOpen error {0}", e));
                }
            }
        }

        public void OnClose(CloseEventArgs e)
        {
            if (isEnableDebugLogOnClose)
            {
                DebugWebSocketLog("OnClose " + e.Reason);
            }

            try
            {
                OnWebSocketClose?.Invoke(e);
            } catch(Exception err)
            {
                if (isEnableDebugLogOnClose)
                {
                    DebugWebSocketLog(string.Format("OnClose error {0}", err));
                } else if (isEnableDebugLogOnCloseValidConnect && isNeedLogOnCloseValidConnect) 
                {
                    isNeedLogOnCloseValidConnect = false;
                    DebugWebSocketLog(string.Format("OnClose error {0}", err));
                }
            }
        }

        public void OnError(ErrorEventArgs e)
        {
            // Errors are always logged when isEnableDebugLog is on, with no separate per-event
            // switch.
            DebugWebSocketLog("Error " + e.Message);

            try
            {
                OnWebSocketError?.Invoke(e);
            } catch(Exception err)
            {
                DebugWebSocketLog(string.Format("OnError inner error {0}", err));
            }
        }

        public WebSocketMessage ParseWebSocketMessage(string data)
        {
            try
            {
	            // A null parse result and a parse exception both yield an empty message whose type
	            // and data are "", so callers never get null.
	            return ModHelper.UtilityJson.Generate().FromString<WebSocketMessage>(data)
                   ?? new WebSocketMessage();
            }
            catch (Exception e)
            {
                DebugWebSocketLog( string.Format("ParseWebSocketMessage error {0}", e) );

                return new WebSocketMessage();
            }
        }

        public void OnMessage(MessageEventArgs e)
        {
            // Binary frames are ignored without any log.
            if (!e.IsText)
                return;

            try
            {
                // Предполагается, что все сообщения - маленькие json объекты в которых всегда 2 поля
                // type - вроде как тип эвента
                // data - чаще всего сам эвент или json или что-то еще, по контексту

                WebSocketMessage msgData = ParseWebSocketMessage(e.Data);

                string type = msgData.type;
                string data = msgData.data;

                // For example, {"type":"event","data":"x"} calls OnEventMessage("x"), while
                // {"type":"ping","data":"x"} calls OnCustomMessage("ping", "x"). Unparseable text
                // arrives with type "" and takes the default branch.
                switch (type)
                {
                    case TypeConfigMessage:
                        DebugWebSocketLog( "OnMessage - config");

                        OnConfigMessage?.Invoke(data);
                        break;
                    case TypeEventMessage:
                        DebugWebSocketLog("OnMessage - event");

                        OnEventMessage?.Invoke(data);
                        break;
                    default:
                        DebugWebSocketLog("OnMessage - custom msg");

                        OnCustomMessage?.Invoke(type, data);
                        break;
                }
            }
            catch (Exception err)
            {
                // Also catches exceptions thrown by the subscribed actions, so they never reach
                // the socket's event loop.
                DebugWebSocketLog(string.Format("OnMessage error {0}", err));
            }
        }   
    }
}
