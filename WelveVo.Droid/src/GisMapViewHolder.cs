/*
 * Holds the views of one layer row: a title and a label drawn as a rounded oval. Taps on the row
 * go to the caller's callback.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Support.V7.Widget;
using Android.Widget;
using System;

namespace WelveVo.Droid
{
    public class GisMapViewHolder : RecyclerView.ViewHolder
    {
        public TextView imgCellAcessory { get; set; }
        public TextView txtlayer { get; set; }

        public GisMapViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            txtlayer = itemview.FindViewById<TextView>(Resource.Id.tv_layer_title);
            imgCellAcessory = itemview.FindViewById<TextView>(Resource.Id.imgLayerFeatureLabel);
            imgCellAcessory.SetCompoundDrawables(null, null, null, null);
            CustomColor.SetRoundedTextView(itemview.Context, imgCellAcessory, ShapeType.Oval, 1, Resource.Color.light_green, Resource.Color.dark_grey, 1);
            // LayoutPosition is read when the click happens, so the callback gets the row's
            // current position even after the holder has been recycled and rebound.
            itemview.Click += (sender, e) => listener(LayoutPosition);
        }
    }
}
