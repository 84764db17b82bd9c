using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace WelveVo.Droid
{
    /// <summary>
    /// An icon drawn from the icon font: keeps the glyph, its colour, size and font (the stand-in
    /// draws nothing). A glyph given as a resource id keeps the id as well.
    /// </summary>
    public class FontDrawable : Drawable
    {
        public const string DefaultFont = "quarevik.ttf";

        public FontDrawable(Context context, string text, Color color, int size, string fontName = DefaultFont)
        {
            Context = context;
            Text = text ?? string.Empty;
            Color = color;
            Size = size;
            FontName = string.IsNullOrEmpty(fontName) ? DefaultFont : fontName;
            Typeface = Typeface.CreateFromAsset(context?.Assets, "fonts/" + FontName);
        }

        public FontDrawable(Context context, string text, int size, string fontName) : this(context, text, Color.Black, size, fontName) { }

        /// <summary>The glyph of a string resource; a drawable id keeps only the id.</summary>
        public FontDrawable(Context context, int iconResId, Color color, int size, string fontName = DefaultFont)
            : this(context, ResourceTable.GetKind(iconResId) == "string" ? context.GetString(iconResId) : string.Empty, color, size, fontName)
        {
            ResourceId = iconResId;
        }

        public Context Context { get; }
        public string Text { get; }
        public Color Color { get; }
        /// <summary>The icon size in dp.</summary>
        public int Size { get; }
        public string FontName { get; }
        public Typeface Typeface { get; }

        /// <summary>Gives the view a rounded background of colorResId with a one-pixel border of borderColorResId.</summary>
        public static void SetViewBgColorWithBorder(Context context, View view, int colorResId, int borderColorResId)
        {
            var background = new GradientDrawable();
            background.SetShape(ShapeType.Rectangle);
            background.SetCornerRadius(8);
            background.SetColor(CustomColor.GetColor(context, colorResId));
            background.SetStroke(1, CustomColor.GetColor(context, borderColorResId));
            view.Background = background;
        }
    }
}
