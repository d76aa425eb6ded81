/*
 * Wraps a list of status strings, which the constructor starts empty instead of null.
 */
using System.Collections.Generic;
using System.Web;

namespace CityWorksAPI.Models
{
    public class StatusArrayList
    {
        public StatusArrayList()
        {
            Status = new List<string>();
        }

        public List<string> Status { get; set; }
    }
}
