using System;
using System.Collections.Generic;
using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //<table>
    //    <tr><th>Property Name</th><th>Value</th></tr>
    //    <tr><td>ActivitySids</td><td> array of Int64</td></tr>
    //    <tr><td>ActivityType</td><td> integer (lusTIMSProb.Value)</td></tr>
    //    
    //</table>
    //</p>           
    public class ActivityLinkSearch
    {
        /// <summary>
        /// The sids of the activities to find links for. All of them share the one ActivityType.
        /// </summary>
        public List<Int64> ActivitySids { get; set; }
        public int ActivityType { get; set; }
    }
}
