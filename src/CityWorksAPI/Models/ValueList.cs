using System;
using System.Web;

namespace CityWorksAPI.Models
{
    public class ValueList
    {
        /// <summary>
        /// Array of values.
        /// </summary>
        //<example>
        //["value","value"]
        //</example>
        public string[] Value { get; set; }
        /// <summary>
        /// Same Status and Message convention as the other response types.
        /// </summary>
        public int Status { get; set; }
        public string Message { get; set; }
    }
}
