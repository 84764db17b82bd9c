using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// Colours from the colour resources, and the rounded shape backgrounds the screens give their
    /// badges, dialogs and popups. The shapes are kept on the views (the stand-in draws nothing).
    /// A shape has a stroke of strokeColor; type 0 fills it with strokeColor too (a solid badge),
    /// type 1 fills it with solidColor (a ring around solidColor). A colour id of 0 is transparent.
    /// </summary>
    public static class CustomColor
    {
        public static Color GetColor(Context context, int colorResId)
        {
            return colorResId == 0 ? new Color(0) : (context?.Resources ?? Application.Context.Resources).GetColor(colorResId);
        }

        /// <summary>The list divider: a one-pixel light grey line.</summary>
        public static Drawable CustomDrawable()
        {
            var divider = new GradientDrawable();
            divider.SetShape(ShapeType.Rectangle);
            divider.SetColor(Color.LightGray);
            divider.SetStroke(1, Color.LightGray);
            return divider;
        }

        public static void SetBackgroundColor(Context context, View view, int colorResId) => view.SetBackgroundColor(GetColor(context, colorResId));

        public static void SetToolbarBgColor(Context context, int colorResId, Toolbar toolbar) => toolbar.SetBackgroundColor(GetColor(context, colorResId));

        public static void SetRoundedTextView(Context context, TextView view, ShapeType shape, float radius, int strokeColor, int solidColor = 0, int type = 0) =>
            view.Background = Shape(shape, radius, GetColor(context, strokeColor), GetColor(context, solidColor), type);

        /// <summary>strokeColor as "#RRGGBB" (the colours lookups carry, such as a status colour).</summary>
        public static void SetRoundedTextView(Context context, TextView view, ShapeType shape, float radius, string strokeColor, int solidColor = 0, int type = 0) =>
            view.Background = Shape(shape, radius, Parse(strokeColor), GetColor(context, solidColor), type);

        public static void SetRoundedImageView(Context context, ImageView view, ShapeType shape, float radius, int strokeColor, int solidColor = 0, int type = 0) =>
            view.Background = Shape(shape, radius, GetColor(context, strokeColor), GetColor(context, solidColor), type);

        public static void SetLLBackground(Context context, LinearLayout layout, ShapeType shape, float radius, int strokeColor, int solidColor = 0, int type = 0) =>
            layout.Background = Shape(shape, radius, GetColor(context, strokeColor), GetColor(context, solidColor), type);

        public static void SetRoundedDialog(Context context, Dialog dialog, ShapeType shape, float radius, int strokeColor, int solidColor = 0, int type = 0) =>
            dialog.Window.SetBackgroundDrawable(Shape(shape, radius, GetColor(context, strokeColor), GetColor(context, solidColor), type));

        public static void SpinnerPopupBg(Context context, Spinner spinner, ShapeType shape, float radius, int strokeColor, int solidColor = 0, int type = 0) =>
            spinner.SetPopupBackgroundDrawable(Shape(shape, radius, GetColor(context, strokeColor), GetColor(context, solidColor), type));

        static GradientDrawable Shape(ShapeType shape, float radius, Color strokeColor, Color solidColor, int type)
        {
            var drawable = new GradientDrawable();
            drawable.SetShape(shape);
            drawable.SetCornerRadius(radius);
            drawable.SetColor(type == 0 ? strokeColor : solidColor);
            drawable.SetStroke(2, strokeColor);
            return drawable;
        }

        internal static Color Parse(string color)
        {
            try { return string.IsNullOrWhiteSpace(color) ? Color.Gray : Color.ParseColor(color.Trim()); }
            catch (System.Exception) { return Color.Gray; }
        }
    }
}
