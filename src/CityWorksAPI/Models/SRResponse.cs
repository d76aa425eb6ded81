using System.Web;

namespace CityWorksAPI.Models
{
    /// <param name="ServiceRequests"> The actual Service Request data, may be null if there was no data or there was an error. </param>
    /// <param name="Status"> Will be 100 for a valid request and 400 for an invalid request. </param>
    /// <param name="Message"> Will be Success, or Failure with the reason.</param>
    
    public class SRResponse
    {
        /// <summary>
        /// May be null when there is no data or when an error occurred.
        /// </summary>
        public ServiceRequest[] ServiceRequests {get; set;}
        /// <summary>
        /// 100 means valid and 400 means invalid, with the reason given in Message.
        /// </summary>
        public int Status { get; set; }
        public string Message { get; set; }

    }
}
