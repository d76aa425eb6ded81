/*
 * Carries the projected start date, type and district for a work order; the constructor sets all
 * three, and WorkOrderId stays null until it is assigned.
 */
using System;
using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //<table>
    //    <tr><th>Property Name</th><th>Value</th></tr>
    //    <tr><td>ProjStartDate</td><td>DateTime</td></tr>
    //    <tr><td>WOType</td><td>integer</td></tr>
    //    <tr><td>District</td><td>District</td></tr>
    // </table>
    //</p>  
    public class WORequest
    {

        /// <summary>
        /// Declaring this constructor removes the implicit parameterless one, so code that creates
        /// a WORequest must pass all three values.
        /// </summary>
        public WORequest(DateTime dt, int wot, string dist)
        {
            ProjStartDate = dt;
            WOType = wot;
            District = dist;
        }
        public DateTime ProjStartDate { get; set; }
        public int WOType { get; set; }
        public string District { get; set; }

        public string WorkOrderId { get; set; }
    }
}
