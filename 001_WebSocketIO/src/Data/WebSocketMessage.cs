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
            // Double quotes in data are escaped by hand, e.g. a"b becomes a\"b. The type is
            // inserted unescaped.
            var preparedData = data.Replace("\"", @"\""");
            return $"{{\"type\":\"{type}\", \"data\":\"{preparedData}\"}}";
        }
    }
}
