namespace Backend.Models.JmeterDTO
{
    /// <summary>
    /// Request body for starting the JMeter server on a load generator: its address and the
    /// account used to log in to it.
    /// </summary>
    public class StartAgentSerever
    {
        public string IpAddr { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
