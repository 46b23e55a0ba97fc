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
            // Only double quotes in data are escaped, and type is inserted unchanged, so data a"b
            // is sent as "a\"b".
            string editeddata = data.Replace("\"", "\\\"");

            return "{\"type\":\"" + type + "\", \"data\":\"" + editeddata + "\"}";
        }
    }
}
