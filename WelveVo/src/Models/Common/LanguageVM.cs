/*
 * Language option pairing a code with a display name.
 */
namespace WelveVo.Models.Common
{
    public class LanguageVM
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }
}
