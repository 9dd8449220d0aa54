namespace GallaZa.Bean
{
    /// <summary>
    /// The data of a login reply.
    /// </summary>
    public class APILoginResponse
    {
        public string email { get; set; }

        public string session_id { get; set; }

        public string name { get; set; }

        /// <summary>
        /// The account's expiry, as a date text.
        /// </summary>
        public string expiration_time { get; set; }

        public string addition_ip { get; set; }
    }
}
