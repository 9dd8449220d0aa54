namespace GallaZa.Bean
{
    /// <summary>
    /// The server that ready_to_connect hands out for a line.
    /// </summary>
    public class NodeInfo
    {
        public string Id { get; set; }

        public string Server_address { get; set; }

        public int Server_port { get; set; }

        /// <summary>
        /// Average ping in milliseconds, -1 when every ping was lost.
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// The share of lost pings, from 0 to 1.
        /// </summary>
        public float Lost { get; set; }
    }
}
