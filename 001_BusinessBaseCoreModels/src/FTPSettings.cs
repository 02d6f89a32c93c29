/*
 * Stores one named file-transfer server connection: server, user name, password and a numeric
 * setting id. Transfer type, connection type, protocol and port are nullable and stay null when
 * unset.
 */
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class FTPSettings
    {
        public int FTPSettingID { get; set; }
        public string FTPSettingName { get; set; }
        public string FTPServer { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int? TransferType { get; set; }
        public int? ConnectionType { get; set; }
        public int? Protocol { get; set; }
        public int? Port { get; set; }
    }

}
