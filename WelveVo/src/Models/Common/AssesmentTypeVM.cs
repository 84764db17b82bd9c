/*
 * Assessment type lookup row; IsActive is nullable, so unset differs from false.
 */
namespace WelveVo.Models.Common
{
    public class AssesmentTypeVM
    {
        public int AssesmentTypeID { get; set; }

        public string AssesmentType { get; set; }

        public int DomainID { get; set; }

        public bool? IsActive { get; set; }

        public int MaxFileSize { get; set; }

    }
}
