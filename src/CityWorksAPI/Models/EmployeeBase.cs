namespace CityWorksAPI.Models
{
    /// <summary>
    /// A Cityworks employee: the user name (EmployeeId) and its sid.
    /// </summary>
    public class EmployeeBase
    {
        public string EmployeeId { get; set; }
        public int EmployeeSid { get; set; }
    }
}
