using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //POST expects a body to look like this:
    //<pre style="overflow-x:scroll;">
    //{
    //  "requestId": "7330874",
    //  "status": "OPEN"
    //}
    //</pre>
    //</p>
    public class ServiceStatus
    {
        public int RequestId { get; set; }
        /// <summary>
        /// A status name such as OPEN, sent as text.
        /// </summary>
        public string Status { get; set; }
    }
}
