
/*
 * Carries one auto-number setting as plain properties: prefix, value and suffix strings, an
 * integer step, lock and auto-generate flags, and a next-ID string.
 */
namespace WelveVo.Models.Common
{
    public class AutoNumberFormatVM
    {
        public string IdentityPrefix { get; set; }
        public string IdentityValue { get; set; }
        public int IncrementBy { get; set; }
        public string IdentitySuffix { get; set; }
        public bool IsLocked { get; set; }
        public bool AutoGenerate { get; set; }
        public string NextID { get; set; }
        public string ClassID { get; set; }
    }
}
