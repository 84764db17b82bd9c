/*
 * Carries a parameter type string with parent and warehouse IDs for a tree request; data only.
 */
namespace WelveVo.Models.Common
{
    public class TreeRequestVM
    {
        public string ParamType { get; set; }
        public int ParentID { get; set; }
         public int WarehouseID { get; set; }
    }
}
