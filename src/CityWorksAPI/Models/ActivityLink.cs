/*
 * Describes a directed link from one activity to another, each named by a sid and an integer type
 * code, plus the link's own id and link type.
 */
using System;
using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //<table>
    //    <tr><th>Property Name</th><th>Value</th></tr>
    //    <tr><td>ActivityLinkId</td><td>integer</td></tr>
    //    <tr><td>SourceSid</td><td>integer</td></tr>
    //    <tr><td>SourceType</td><td>integer</td></tr>
    //    <tr><td>DestSid</td><td>integer</td></tr>
    //    <tr><td>DestType</td><td>integer</td></tr>    
    //    <tr><td>LinkType</td><td>integer</td></tr>
    //    
    //</table>
    //</p>       
    public class ActivityLink
    {
        public int ActivityLinkId { get; set; }
        /// <summary>
        /// Both sids are Int64, the same width as ActivityLinkSearch.ActivitySids, while the id and
        /// every type code stay int.
        /// </summary>
        public Int64 DestSid { get; set; }
        public int DestType { get; set; }
        public int LinkType { get; set; }            
        public Int64 SourceSid { get; set; }
        public int SourceType { get; set; }
    }
}
