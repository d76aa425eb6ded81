/*
 * Holds one API call's result as any JSON token in Value, an integer Status where ResponseOK (0)
 * means success, and a Message.
 */
using System.Web;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace CityWorksAPI.Models
{
    public class APIResponse
    {
        /// <summary>
        /// The Status of a call that succeeded.
        /// </summary>
        public const int ResponseOK = 0;

        /// <summary>
        /// JToken lets one response type carry an object, an array or a scalar.
        /// </summary>
        public JToken Value
        {
            get;
            set;
        }
        public int Status
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }
}
