/*
 * Document attachment row; ModifiedDate is held as a string, not a DateTime, and IsLink is
 * nullable while IsImage is not.
 */
namespace WelveVo.Models.Common
{
    public class AttachmentVM
    {
        public AttachmentVM()
        {
        }

        public int DocID { get; set; }
        public int? DocModuleID { get; set; }
        public string DocPath { get; set; }
        public string FileName { get; set; }
        public string DocDesc { get; set; }
        public int EntityId { get; set; }
        public int DocDetailID { get; set; }
        public int? ObjectId { get; set; }
        public bool? IsLink { get; set; }
        public bool IsImage { get; set; }
        public string ModifiedDate { get; set; }

        /// <summary>
        /// UI selection flag, independent of the stored document fields.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
