// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Symbology namespace, not the real thing:
// symbols keep their style, colour, size and outline (nothing is drawn).
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Symbology
{
    public enum SimpleMarkerSymbolStyle { Circle = 0, Cross = 1, Diamond = 2, Square = 3, Triangle = 4, X = 5 }

    public enum SimpleLineSymbolStyle { Dash = 0, DashDot = 1, DashDotDot = 2, Dot = 3, None = 4, Solid = 5 }

    public enum SimpleFillSymbolStyle { BackwardDiagonal = 0, Cross = 1, DiagonalCross = 2, ForwardDiagonal = 3, Horizontal = 4, None = 5, Solid = 6, Vertical = 7 }

    public abstract class Symbol { }

    public abstract class MarkerSymbol : Symbol { }

    public class SimpleMarkerSymbol : MarkerSymbol
    {
        public SimpleMarkerSymbolStyle Style { get; set; } = SimpleMarkerSymbolStyle.Circle;
        public Color Color { get; set; } = Color.LightGray;
        public double Size { get; set; } = 8;
        public SimpleLineSymbol Outline { get; set; }
    }

    public class PictureMarkerSymbol : MarkerSymbol
    {
        PictureMarkerSymbol(byte[] image) { Image = image; }

        /// <summary>The image's bytes as they were read.</summary>
        internal byte[] Image { get; }
        public double Width { get; set; }
        public double Height { get; set; }

        public static async Task<PictureMarkerSymbol> CreateAsync(Stream imageStream)
        {
            var copy = new MemoryStream();
            if (imageStream != null) await imageStream.CopyToAsync(copy).ConfigureAwait(false);
            return new PictureMarkerSymbol(copy.ToArray());
        }
    }

    public class SimpleLineSymbol : Symbol
    {
        public SimpleLineSymbolStyle Style { get; set; } = SimpleLineSymbolStyle.Solid;
        public Color Color { get; set; } = Color.LightGray;
        public double Width { get; set; } = 1;
    }

    public class SimpleFillSymbol : Symbol
    {
        public SimpleFillSymbolStyle Style { get; set; } = SimpleFillSymbolStyle.Solid;
        public Color Color { get; set; } = Color.LightGray;
        public SimpleLineSymbol Outline { get; set; }
    }
}
