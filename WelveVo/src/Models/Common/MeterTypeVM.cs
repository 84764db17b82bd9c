/*
 * Holds one meter type record.
 */
namespace WelveVo.Models.Common
{
    public class MeterTypeVM
    {
        /// <summary>
        /// Empty constructor; every property keeps its default value, so the nullable ones start as
        /// null.
        /// </summary>
        public MeterTypeVM()
        {

        }
        public int MeterTypeID { get; set; }
        public string MeterType { get; set; }
        public bool? IsHigher { get; set; }
        public int? SortOrder { get; set; }
        public bool? IsActive { get; set; }
        public int DomainID { get; set; }
    }
}
