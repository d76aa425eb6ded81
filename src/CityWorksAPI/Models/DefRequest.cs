using System;
using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //<table>
    //    <tr><th>Property Name</th><th>Value</th></tr>
    //    <tr><td>Details</td><td>Issue details.</td></tr>
    //    <tr><td>DefId</td><td> </td></tr>
    //    <tr><td>District</td><td> </td></tr>
    //    <tr><td>DefType</td><td> </td></tr>
    //    <tr><td>Finished</td><td> </td></tr>
    //    <tr><td>Lat</td><td> </td></tr>
    //    <tr><td>Lon</td><td> </td></tr>
    //    <tr><td>ProblemSid</td><td> </td></tr>
    //    <tr><td>ProbLocation</td><td> </td></tr>
    //    <tr><td>DateTimeInit</td><td>OpenDate</td></tr>
    //    <tr><td>WODistrict</td><td> </td></tr>
    //    <tr><td>WorkOrderId</td><td> </td></tr>

    //</table>
    //</p>       

    public class DefRequest
    {
        /// <summary>
        /// Looked up through customForms.GetDetails and FindFormByDeficiencyId.
        /// </summary>
        public int DefId { get; set; }
        public int DefType { get; set; }
        /// <summary>
        /// Matches form.problemSid in the deficiency layouts.
        /// </summary>
        public int ProblemSid { get; set; }
        public string ProbLocation { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        /// <summary>
        /// Holds the open date of the request.
        /// </summary>
        public DateTime DateTimeInit { get; set; }
        /// <summary>
        /// Holds the issue text, as produced from the form answers.
        /// </summary>
        public string Details { get; set; }
        /// <summary>
        /// Stays null until a work order is created.
        /// </summary>
        public string WorkOrderId { get; set; }
        public string WODistrict { get; set; }
        public string District { get; set; }
        public bool Finished { get; set; }
    }
}
