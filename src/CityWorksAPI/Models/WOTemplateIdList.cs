using System.Collections.Generic;
using System.Web;

namespace CityWorksAPI.Models
{
    // Simply an array of WOTemplateIds that need to be parsed.
    /// <summary>
    /// Gets a list of ids.
    /// </summary>   
    //<p>
    // May be used where listing WOTemplateIds is in the Body of the request.
    //<pre style="overflow-x:scroll;">
    //{
    //	"woTemplateIds": ["MTEST_1489161560627", "MTEST_1489161719099", "MTEST_1489162816125"]
    //}
    //</pre>
    //</p>
    /// <param name="WOTemplateIds">List of WOTemplateIds being passed in to lookup.</param>
    /// <param name="Status">List of statuses to use in the search.</param>  
    public class WOTemplateIdList
    {
        /// <summary>
        /// Both lists start empty, so either one may be omitted from the body.
        /// </summary>
        public WOTemplateIdList()
        {
            WOTemplateIds = new List<string>();

            Status = new List<string>();
        }

        /// <summary>
        /// The JSON key is woTemplateIds, plural. WOTemplateIdListNew expects woTemplateId.
        /// </summary>
        public List<string> WOTemplateIds { get; set; }

        public List<string> Status { get; set; }

    }

    // Simply an array of WOTemplateId that need to be parsed.
    /// <summary>
    /// Gets a list of ids.
    /// </summary>   
    //<p>
    // May be used where listing WOTemplateIds is in the Body of the request.
    //<pre style="overflow-x:scroll;">
    //{
    //	"woTemplateId": ["MTEST_1489161560627", "MTEST_1489161719099", "MTEST_1489162816125"]
    //}
    //</pre>
    //</p>
    /// <param name="WOTemplateId">List of WOTemplateIds being passed in to lookup.</param>
    /// <param name="Status">List of statuses to use in the search.</param>  
    public class WOTemplateIdListNew
    {
        /// <summary>
        /// The same shape as WOTemplateIdList, except that its list property is named WOTemplateId.
        /// </summary>
        public WOTemplateIdListNew()
        {
            WOTemplateId = new List<string>();

            Status = new List<string>();
        }

        /// <summary>
        /// A body sending woTemplateIds will not bind to this property, and the list stays empty.
        /// </summary>
        public List<string> WOTemplateId { get; set; }
        public List<string> Status { get; set; }


    }
}
