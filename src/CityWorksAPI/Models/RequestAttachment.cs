using System;

namespace CityWorksAPI.Models
{
    /// <summary>
    /// A lighter attachment view without the type code or the user sid.
    /// </summary>
    public class RequestAttachment
    {
        /// <summary>
        /// The logname of the user who attaches the file.
        /// </summary>
        public string AttachedBy { get; set; }

        /// <summary>
        /// The filename of the attachment.
        /// </summary>
        public string Attachment { get; set; }

        /// <summary>
        /// Any comments about the attachment.
        /// </summary> 
        public string Comments { get; set; }

        /// <summary>
        /// The time of the upload.
        /// </summary> 
        public DateTime DateTimeAttached { get; set; }

        /// <summary>
        /// The attachment id.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The service request this attachment belongs to.
        /// </summary>
        public int RequestId { get; set; }
    }
}
