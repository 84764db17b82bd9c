/*
 * A RecyclerView adapter that shows one row per entry of a name-to-value dictionary, with the name
 * in one TextView and the value in the other. OnCreateViewHolder inflates gis_attribute_row and
 * caches its two TextViews in a GisAttributeViewHolder. OnBindViewHolder then fills them from the
 * dictionary entry at the row's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using WelveVo.Entities;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    public class GisAttributeAdapter : RecyclerView.Adapter
    {

        Activity ctx;
        private Dictionary<string, string> gisAttributes = new Dictionary<string, string>();
        public GisAttributeAdapter(Activity _ctx, Dictionary<string, string> _gisAttributes)
        {
            ctx = _ctx;
            // The caller's dictionary is kept by reference, so ItemCount and the rows follow its
            // contents.
            gisAttributes = _gisAttributes;
        }
        public override int ItemCount
        {
            get
            {
                return gisAttributes.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            GisAttributeViewHolder attributeViewHolder = holder as GisAttributeViewHolder;
            try
            {
                // ElementAt walks the dictionary up to the position, so each bind takes time
                // linear in its size. Both lines depend on the same enumeration order, which holds
                // while the dictionary is unchanged. For example, with {"A":"1","B":"2"}, position
                // 1 shows B and 2.
                attributeViewHolder.lblName.Text = gisAttributes.ElementAt(position).Key;
                attributeViewHolder.txtValue.Text = gisAttributes.ElementAt(position).Value;
            }

            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(ctx,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Stays null if inflation throws, in which case the error dialog is shown and null is
            // returned.
            GisAttributeViewHolder gisAttributeViewHolder = null;
            try
            {
                var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.gis_attribute_row, parent, false);
                gisAttributeViewHolder = new GisAttributeViewHolder(itemView);
            }

            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(ctx,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return gisAttributeViewHolder;

        }
    }

    public class GisAttributeViewHolder : RecyclerView.ViewHolder
    {
        public TextView lblName { get; set; }
        public TextView txtValue { get; set; }
        public GisAttributeViewHolder(View itemview) : base(itemview)
        {
            lblName = itemview.FindViewById<TextView>(Resource.Id.fieldTextView);
            txtValue = itemview.FindViewById<TextView>(Resource.Id.valueTextView);
        }
    }
}
