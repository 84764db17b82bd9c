using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

namespace WelveVo.Droid.AndroidHelper
{
    /// <summary>
    /// Puts icon-font glyphs on views: as a text view's compound drawable, a button's or image's
    /// image, or a menu item's icon. The icon is a string resource holding the glyph (or any
    /// drawable id), the colour a colour resource unless given as a Color or "#RRGGBB", the size in dp.
    /// </summary>
    public static class FontIcons
    {
        public const int DefaultSize = 16;

        public static void SetDrawableLeftIcon(this Context context, TextView view, int iconResId, int colorResId, int size = DefaultSize, string fontName = FontDrawable.DefaultFont) =>
            SetDrawableLeftIcon(context, view, iconResId, CustomColor.GetColor(context, colorResId), size, fontName);

        public static void SetDrawableLeftIcon(this Context context, TextView view, int iconResId, string colorHex, int size = DefaultSize, string fontName = FontDrawable.DefaultFont) =>
            SetDrawableLeftIcon(context, view, iconResId, CustomColor.Parse(colorHex), size, fontName);

        public static void SetDrawableLeftIcon(this Context context, TextView view, int iconResId, Color color, int size = DefaultSize, string fontName = FontDrawable.DefaultFont) =>
            view.SetCompoundDrawablesWithIntrinsicBounds(new FontDrawable(context, iconResId, color, size, fontName), null, null, null);

        public static void SetDrawableRightIcon(this Context context, TextView view, int iconResId, int colorResId, int size = DefaultSize, string fontName = FontDrawable.DefaultFont) =>
            view.SetCompoundDrawablesWithIntrinsicBounds(null, null, Icon(context, iconResId, colorResId, size, fontName), null);

        public static void SetFabImageDrawable(this Context context, FloatingActionButton fab, int iconResId, int colorResId, int size = 20, string fontName = FontDrawable.DefaultFont) =>
            fab.SetImageDrawable(Icon(context, iconResId, colorResId, size, fontName));

        public static void SetIconForImageView(this Context context, ImageView view, int iconResId, int colorResId, int size = DefaultSize, string fontName = FontDrawable.DefaultFont) =>
            view.SetImageDrawable(Icon(context, iconResId, colorResId, size, fontName));

        /// <summary>glyph is the character itself (a QuarevikFont constant).</summary>
        public static void SetIconForImageView(this Context context, ImageView view, string glyph, int colorResId, int size = DefaultSize, string fontName = FontDrawable.DefaultFont) =>
            view.SetImageDrawable(new FontDrawable(context, glyph, CustomColor.GetColor(context, colorResId), size, fontName));

        public static void SetImageButtonIcon(this Context context, ImageButton button, int iconResId, int colorResId, int size = DefaultSize, string fontName = FontDrawable.DefaultFont) =>
            button.SetImageDrawable(Icon(context, iconResId, colorResId, size, fontName));

        public static void SetMenuIcon(this Context context, IMenuItem item, int iconResId, int colorResId, int size = 24, string fontName = FontDrawable.DefaultFont) =>
            item?.SetIcon(Icon(context, iconResId, colorResId, size, fontName));

        public static void SetTVTextColor(this Context context, TextView view, int colorResId) => view.SetTextColor(CustomColor.GetColor(context, colorResId));

        static FontDrawable Icon(Context context, int iconResId, int colorResId, int size, string fontName) =>
            new FontDrawable(context, iconResId, CustomColor.GetColor(context, colorResId), size, fontName);
    }
}
