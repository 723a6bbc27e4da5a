namespace ElleVel.Common
{
    /// <summary>A client read from the client RAM file.</summary>
    public class Client
    {
        public string ClientNo { get; set; }
        public string ClientName { get; set; }
        public string ClientAddress { get; set; }
    }
}
