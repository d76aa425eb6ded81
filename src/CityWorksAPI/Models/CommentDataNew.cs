using System;

namespace CityWorksAPI.Models
{
    //<p>
    //POST also expects a body to look like this:
    //<pre style="overflow-x:scroll;">
    //{
    //	"ActivitySid": 0,
    //	"DateCreated": "2016-06-27T16:34:18.6804108-04:00",
    //	"Comments": "string",
    //	"ActivityType": 0,
    //  "AuthorName": ""
    //}
    //</pre>
    //</p>
    //<param name="ActivityType">The lusTIMSProb value typically to link to. 37 = Service Request</param>
    //<param name="ActivitySid">The typical RequestId (Service Request)</param>
    //<param name="Comments">Your comments about the activity.</param>
    //<param name="DateCreated">The date the comment was created.</param>
    //<param name="AuthorName">The name of the author.</param>
    public class CommentDataNew
    {
        /// <summary>
        /// Int64 so that it can also hold sids of activities other than service requests.
        /// </summary>
        public Int64 ActivitySid { get; set; }
        /// <summary>
        /// A lusTIMSProb code. 37 selects a service request.
        /// </summary>
        public int ActivityType { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// A missing value in the body leaves DateTime.MinValue.
        /// </summary>
        public System.DateTime DateCreated { get; set; }
        public string AuthorName { get; set; }
    }
}
