using System.Web;
using System.Xml.Serialization;

namespace CityWorksAPI.Models
{
    /// <param name="LoginName"> LoginName with the password. (See api logon)</param>
    /// <param name="Password"> Password for the LoginName specified for login.(See api logon)</param>
    public class AuthenticationNew
    {
        /// <summary>
        /// A long value for the requested token lifetime. Its unit is not defined here.
        /// </summary>
        public long Expires{ get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }

    }
}
