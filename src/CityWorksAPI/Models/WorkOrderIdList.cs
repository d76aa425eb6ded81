using System.Collections.Generic;
using System.Web;

namespace CityWorksAPI.Models
{
    // Simply an array of WorkOrderIds that need to be parsed.
    /// <summary>
    /// Gets a list of ids.
    /// </summary>   
    //<p>
    // May be used where listing workOrderIds is in the Body of the request.
    //<pre style="overflow-x:scroll;">
    //{
    //	"workOrderIds": ["MTEST_1489161560627", "MTEST_1489161719099", "MTEST_1489162816125"]
    //}
    //</pre>
    //</p>
    public class WorkOrderIdList
    {
        /// <summary>
        /// Starts empty, so an omitted array gives an empty list.
        /// </summary>
        public WorkOrderIdList()
        {
            WorkOrderIds = new List<string>();
        }

        /// <summary>
        /// The ids are text values, as in the sample body.
        /// </summary>
        public List<string> WorkOrderIds { get; set; }
    }
}
