/*
 * Caches the three views of one asset-layer row and sends a tap to the adapter's listener as the
 * row's current layout position. Before any bind, it gives the accessory the green check style.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Support.V7.Widget;
using WelveVo.Droid.AndroidHelper;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content;
using WelveVo.Models.GIS;

namespace WelveVo.Droid
{
    public class GisAssetLayerViewHolder : RecyclerView.ViewHolder
    {
        public TextView imgCellAcessory { get; set; }
        public TextView txtlayer { get; set; }
        public RelativeLayout rlRowIrem;
        public GisAssetLayerViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            txtlayer = itemview.FindViewById<TextView>(Resource.Id.txtlayer);
            imgCellAcessory = itemview.FindViewById<TextView>(Resource.Id.imgCellAcessory);
            rlRowIrem = itemview.FindViewById<RelativeLayout>(Resource.Id.rlRowIrem);
            // The adapter's bind later replaces this styling based on group and selection state.
            FontIcons.SetDrawableLeftIcon(itemview.Context, imgCellAcessory, Resource.String.font_awesome_check, Resource.Color.white, 20, "quarevik.ttf");
            CustomColor.SetRoundedTextView(itemview.Context, imgCellAcessory, ShapeType.Oval, 1.0f, Resource.Color.natGreen, Resource.Color.stroke, 0);
            // LayoutPosition is read when the tap happens, not when the holder is built, so it
            // matches the row's place in the latest layout.
            itemview.Click += (sender, e) => listener(base.LayoutPosition);

        }
    }
}
