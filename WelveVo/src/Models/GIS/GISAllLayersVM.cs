/*
 * Holds a tree of layers, where each layer lists its sub-layers, plus a token with a numeric
 * expiry value.
 */
using System.Collections.Generic;

namespace WelveVo.Models.GIS
{
    public class GISAllLayersVM
    {
        public GISAllLayersVM()
        {
            // Starting with an empty list lets callers add layers at once without a null check;
            // GISLayersVM does the same for subLayers.
            layers = new List<GISLayersVM>();
        }

        public List<GISLayersVM> layers { get; set; }
    }

    public class GISLayersVM
    {
        public GISLayersVM()
        {
            subLayers = new List<GISLayersVM>();
        }
        public double currentVersion { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public int parentLayerId { get; set; }
        public bool hasAttachments { get; set; }
        public List<GISLayersVM> subLayers { get; set; }
    }

    public class GISTokenVM
    {
        public string token { get; set; }
        public long expires { get; set; }
    }
}
