/*
 * Connection settings; Url is prefixed to each well's upper-case uid to build requests.
 */
namespace smb2crs
{
    public class EraIntegrationConfig
    {
        public string Url { get; set; }
        public string Days { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
