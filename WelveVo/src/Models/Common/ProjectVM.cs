/*
 * Holds one project's number, name, status, type and priority as strings, with an optional parent
 * project ID.
 */
namespace WelveVo.Models.Common
{
    public class ProjectVM
    {
        public int ProjectID { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectName { get; set; }
        public string ProjectStatus { get; set; }
        public string ProjectType { get; set; }
        public string ProjectPriority { get; set; }
        public int DomainID { get; set; }
        public int? ParentProjectID { get; set; }
    }
}
