namespace JalbeRa.Structures
{
    /// <summary>
    /// One name=value line of the server's Broker.ini.
    /// </summary>
    public class BrokerContent
    {
        public string NameVariable { get; set; }
        public string ValueVariable { get; set; }
    }
}
