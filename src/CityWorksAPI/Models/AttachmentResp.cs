using System;
using System.Web;

namespace CityWorksAPI.Models
{
    /// <summary>
    /// The attachment record returned to callers. It mirrors AttachmentDataNew and adds the upload
    /// time.
    /// </summary>
    public class AttachmentResp
    {
        /// <summary>
        /// The id of the attachment.
        /// </summary>
        public int Id
        {
            get; 
            set;
        }
        /// <summary>
        /// The requestId for the Service Request this is attached to.
        /// </summary> 
        public int RequestId
        {
            get; 
            set;
        }
        /// <summary>
        /// The logname of the user attach the file.
        /// </summary> 
        public string AttachedBy
        {
            get; 
            set;
        }
        /// <summary>
        /// The sid of the user attach the file.
        /// </summary> 
        public int AttachedBySid
        {
            get;
            set;
        }
        /// <summary>
        /// The filename of the attachment.
        /// </summary> 
        public string Attachment
        { 
            get;
            set;
        }
        /// <summary>
        /// Contains an integer for the type of the attachment.
        /// </summary> 
        public int AttachmentType
        {
            get; 
            set;
        }
        /// <summary>
        /// Any comments about the attachment.<br/>
        /// </summary> 
        public string Comments
        {
            get;
            set;
        }
        /// <summary>
        /// The time of the upload.
        /// </summary> 
        public DateTime DateTimeAttached
        {
            // Set when the file is uploaded, not supplied by the caller.
            get; 
            set;
        }
    }
}
