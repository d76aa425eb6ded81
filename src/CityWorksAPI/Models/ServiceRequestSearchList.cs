using System;
using System.Collections.Generic;
using System.Web;
namespace CityWorksAPI.Models
{
    //<p>
    //POST expects a body to look like this:
    //<pre style="overflow-x:scroll;">
    //{
    //  "dateTimeInitBegin": "3/14/2017",
    //  "dateTimeInitEnd": "12/31/2017",
    //  "status": ["ON_HOLD", "OPEN", "CLOSED", "CANCELLED"],
    //  "problemSid": [1029,1091]
    //
    //}
    //</pre>
    //</p>
    internal class ServiceRequestSearchList
    {
        /// <summary>
        /// Both filters start as empty lists, so an omitted array gives an empty list instead of
        /// null.
        /// </summary>
        public ServiceRequestSearchList()
        {
            ProblemSid = new List<int>();

            Status = new List<string>();
        }

        /// <summary>
        /// Left at 0 when the caller does not set it.
        /// </summary>
        public int MaxResults { get; set; }
        /// <summary>
        /// Without values, both dates default to DateTime.MinValue.
        /// </summary>
        public DateTime DateTimeInitBegin { get; set; }
        public DateTime DateTimeInitEnd { get; set; }
        public List<System.String> Status {get; set;}
        public List<int> ProblemSid { get; set; }

    }

}
