using System.Linq;
using System.Web;

namespace CityWorksAPI.Models
{
    /// <param name="Id">trs_attachments.attachment_id - For a POST, pass in 0, if passing in for a PUT, pass in current ID. </param>
    /// <param name="RequestId">The requestId for the Service Request.</param>
    /// <param name="AttachedBy">(Optional, will use AttachedBySid if sent in.).  The logname of the user attach the file.</param>
    /// <param name="AttachedBySid">(Optional, if not passed in AttachedBy will be used to find the matching sid).  The sid of the user attach the file.</param>
    /// <param name="Attachment">Filename of the file to be attached.</param>
    /// <param name="AttachmentType">Value from lusTIMSProb.</param>
    /// <param name="Comments">The comments about the attachment.</param>

    public class AttachmentDataNew
    {
        /// <summary>
        /// Used only when AttachedBySid is not sent, to look the user up.
        /// </summary>
        public string AttachedBy;
        /// <summary>
        /// 0 on a POST. On a PUT it carries the existing attachment id.
        /// </summary>
        public int Id;
        public int RequestId;
        /// <summary>
        /// Takes precedence over AttachedBy when it is supplied.
        /// </summary>
        public int AttachedBySid; 
        public string Attachment;
        /// <summary>
        /// A code value from lusTIMSProb.
        /// </summary>
        public int AttachmentType;
        public string Comments;
    }
}
