/*
 * Stores a service request subtype as a SQLite row keyed by its ID, and maps it to a lookup item.
 */
using SQLite;
using WelveVo.Models.Common;

namespace WelveVo.Entities.MiddleLayerDTO
{
    [Table("ServiceRequestSubTypeDTO")]
    public class ServiceRequestSubTypeDTO
    {
        [PrimaryKey]
        public int ServiceRequestSubTypeID { get; set; }
        public string Name { get; set; }
        public int? DepartmentID { get; set; }
        public int? SortOrder { get; set; }

        /// <summary>
        /// SortOrder is dropped in the mapping, and a null DepartmentID stays null.
        /// </summary>
        public LookupVM Map_ServiceRequestSubTypeDTO_LookupVM()
        {
            return new LookupVM { Id = ServiceRequestSubTypeID, Text = Name, DepartmentId = DepartmentID };
        }
    }
}
