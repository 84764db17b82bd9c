using WelveVo.Helpers;

namespace WelveVo.Droid
{
    /// <summary>
    /// The icon font's glyphs as the app names them: all of QuarevikAMFont, plus the glyphs of the
    /// main screen's navigation and the attachment image.
    /// </summary>
    public class QuarevikFont : QuarevikAMFont
    {
        public static string
        Quarevik_Dashboard_2 = "\uE911",
        Quarevik_Service_Request_2 = "\uE912",
        Quarevik_Work_Order_2 = "\uE913",
        Quarevik_Assets_2 = "\uE914",
        Quarevik_Image = "\uE915";
    }
}
