namespace CityWorksAPI.Models
{
    /// <summary>
    /// A Cityworks service request, as the API hands it out and the portal takes it.
    /// </summary>
    public class ServiceRequest
    {
        public int RequestId { get; set; }
        public string OtherSystemId { get; set; }
        public string WorkOrderId { get; set; }
        public decimal? SRX { get; set; }
        public decimal? SRY { get; set; }
        public string ProbLocation { get; set; }
    }
}
