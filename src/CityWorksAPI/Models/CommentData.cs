using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //POST expects a body to look like this:
    //<pre style="overflow-x:scroll;">
    //{
    //  "requestId": "3718612",
    //  "comments": "service"
    //}
    //</pre>
    //</p>
    public class CommentData
    {
        /// <summary>
        /// One comment added to the given service request.
        /// </summary>
        public int RequestId { get; set; }
        public string Comments { get; set; }
    }
}
