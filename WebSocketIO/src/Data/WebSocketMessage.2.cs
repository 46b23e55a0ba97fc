using System;


namespace WebSocketIO.Data
{
    public class WebSocketMessage
    {
        public string type = "";

        public string data = "";

        public WebSocketMessage()
        {

        }

        public WebSocketMessage(string type, string data)
        {
            this.type = type;
            this.data = data;
        }

        public override string ToString()
        {
            // Both are written as JSON strings, so data a"b is sent as "a\"b" and a backslash or
            // newline is escaped too.
            string editeddata = Newtonsoft.Json.JsonConvert.ToString(data);

            return "{\"type\":" + Newtonsoft.Json.JsonConvert.ToString(type) + ", \"data\":" + editeddata + "}";
        }
    }
}
