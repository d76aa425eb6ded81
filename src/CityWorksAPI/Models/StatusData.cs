using System.Collections.Generic;
using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //<table>
    //    <tr><th>Property Name</th><th>Value</th></tr>
    //    <tr><td>RequestId (required)</td><td>The Service Request Number.</td></tr>
    //    <tr><td>Active</td><td>Required if not setting to CLOSED, or CANCELLED, defaults to false when closing.</td></tr>
    //    <tr><td>AttachIds</td><td> Supports attachment object ids.</td></tr>
    //    <tr><td>Comment</td><td> If defs where modified, should be passed in here as they will be lost for the def otherwise.  Also one note is added for all deficiencies, use /api/Comment to add notes for specific issues.</td></tr>
    //    <tr><td>ProbLocation</td><td> ProblemLocation on CityWorks, property passed in status to update the location. </td></tr>
    //    <tr><td>SRX</td><td> ProblemX on CityWorks, update this to change the pointied location. </td></tr>
    //    <tr><td>SRY</td><td> ProblemY on CityWorks, update this to change the pointied location. </td></tr>
    // </table>
    //</p>       
    public class StatusData
    {
        /// <summary>
        /// AttachIds is never null, even when the body omits it.
        /// </summary>
        public StatusData()
        {
            AttachIds = new List<int>();
        }

        public int RequestId { get; set; }
        /// <summary>
        /// Required unless closing or cancelling. Because it is a bool, an omitted value reads as
        /// false.
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Deficiency edits are lost unless they are passed in here. One note covers all
        /// deficiencies.
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        /// SRX and SRY move the pointed location of the request. ProbLocation updates its text.
        /// </summary>
        public decimal SRX { get; set; }
        public decimal SRY { get; set; }
        public string ProbLocation { get; set; }
        public List<int> AttachIds{ get; set; }

    }
}
