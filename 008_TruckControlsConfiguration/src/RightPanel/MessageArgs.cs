namespace Truck.Controls.Configuration.RightPanel
{
    /// <summary>
    /// Payload for a product model's Message event, tagged with the product name.
    /// </summary>
    internal class MessageArgs
    {
        public string ProductName { get; set; }

        public string Message { get; set; }
        public MessageType MessageType { get; set; }
    }
}
