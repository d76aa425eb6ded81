using System;
using System.Collections.Generic;
using System.Web;

namespace CityWorksAPI.Models
{
    // Simply an array of requestIds that need to be parsed.
    //<p>
    // May be used where listing requestIds is in the Body of the request.
    //<pre style="overflow-x:scroll;">
    //{
    //	"requestIds": [161473, 82195, 7487531]
    //}
    //</pre>
    //</p>
    public class RequestIdList
    {
        public RequestIdList()
        {
            // The ids are strings here, although the sample body sends numbers. RequestIdListInt
            // takes them as integers.
            RequestIds = new List<string>();
        }

        public List<String> RequestIds { get; set; }
    }


    public class RequestIdListInt
    {
        public RequestIdListInt()
        {
            // Starts empty, so an omitted array reads as no ids rather than null.
            RequestIds = new List<int>();
        }

        public List<int> RequestIds { get; set; }
    }
}
