using System.Web;

namespace CityWorksAPI.Models
{
    //<p>
    //POST expects a body to look like this:
    //<pre style="overflow-x:scroll;">
    //{
    //  "requestId": "7186112",
    //  "x":"89.7078076200002",
    //  "y": "34.6833068959999",
    //  "probLocation" : "100 Main St"
    //}
    //</pre>
    //</p>
    public class ChangeData
    {
        public int RequestId { get; set; }
        /// <summary>
        /// decimal keeps the coordinate digits exact. The sample sends them as strings.
        /// </summary>
        public decimal X { get; set; }
        public decimal Y { get; set; }
        /// <summary>
        /// Replaces the stored problem location text.
        /// </summary>
        public string ProbLocation { get; set; }
    }
}
