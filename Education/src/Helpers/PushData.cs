namespace Education.Helpers
{
    /// <summary>
    /// Type and Payload are raw strings. Nothing here parses or validates them.
    /// </summary>
    public class PushData
    {
        public string Type { get; set; }
        public string Payload { get; set; }
    }
}
