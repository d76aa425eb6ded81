using System;

namespace CityWorksAPI.Models
{
    public class ImageInfo
    {
        public int Id { get; set; }              // Image ID  
        public int RequestId { get; set; }                 // Request number
        public DateTime RDate { get; set; }             // Date of picture, DateTime
        public string URL { get; set; }                 // URL of image, String
        public string FileName { get; set; }            // FileName (excluding directory), String 
        public string Comments { get; set; }                // Comments attached to image, String
        /// <summary>
        /// decimal, while DefRequest uses double for coordinates.
        /// </summary>
        public decimal Lat { get; set; }                    // Latitude for image
        public decimal Lon { get; set; }                    // Longitude for image
        public string AttachedBy { get; set; }               // Created logname
    }
}
