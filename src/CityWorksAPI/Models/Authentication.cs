using System.Web;
using System.Xml.Serialization;

namespace CityWorksAPI.Models
{
    /// <param name="LoginName"> LoginName with the password. (See api logon)</param>
    /// <param name="Password"> Password for the LoginName specified for login.(See api logon)</param>
    public class Authentication
    {

        /// <summary>
        /// Credentials for the API logon, sent in plain properties.
        /// </summary>
        public string LoginName { get; set; }
        public string Password { get; set; }

    }
}
