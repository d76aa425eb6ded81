using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //POST expects a body to look like this:
    //<pre style="overflow-x:scroll;">
    //{
    //	"requestId": "10001",
    //  "comments": "service",
    //	"fileName" : "test.jpg"
    //}
    //</pre>
    //</p>
    public class AttachmentData
    {
        /// <summary>
        /// The sample body sends requestId as a string. It binds only if the deserializer converts
        /// numeric strings.
        /// </summary>
        public int RequestId { get; set; }
        public string Comments { get; set; }
        public string Filename { get; set; }
    }
}
