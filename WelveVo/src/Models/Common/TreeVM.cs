/*
 * Holds one node of a recursive tree, with child nodes kept in lists of the same type, attached
 * NodeVM entries, a parent id, a level and flags.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class TreeVM
    {
        /// <summary>
        /// Only Items and Node start as empty lists, so children can be added at once; items stays
        /// null until set.
        /// </summary>
        public TreeVM()
        {
            Items = new List<TreeVM>();
            Node = new List<NodeVM>();
        }
        public int id { get; set; }
        public string text { get; set; }
        public string Name { get; set; }
        public int? ParentId { get; set; }
        public int Level { get; set; }
        public string NodeType { get; set; }
        public string Category { get; set; }
        public bool IsMultiselect { get; set; }
        public bool HasChildren { get; set; }
        public bool IsParentDepartment { get; set; }
        public double? RoleRate { get; set; }
        public List<TreeVM> Items { get; set; }
        public List<TreeVM> items { get; set; }
        public List<NodeVM> Node { get; set; }
        public bool IsSelected { get; set; }
        public bool PMRequired { get; set; }
    
    }
}
