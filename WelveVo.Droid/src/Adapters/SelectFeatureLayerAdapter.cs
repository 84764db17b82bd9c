/*
 * Lists map features in a RecyclerView so one can be picked. Each row shows the feature's layer
 * name, its geometry type and one attribute as "key : value". The features list and the attributes
 * list are read at the same position, so entry i of each must describe the same feature, and
 * ItemCount follows the attributes list. Taps go from the holder's click handler through OnClick
 * to ItemClick with the row position. Errors while creating or binding a row go to the exception
 * helper, and its message is shown in an alert dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using WelveVo.Helpers;

namespace WelveVo.Droid.Adapters
{
    public class SelectFeatureLayerAdapter : RecyclerView.Adapter
    {
        private List<Dictionary<string, string>> attributes;
        private List<Feature> features;
        private Activity ctx;
        public event EventHandler<int> ItemClick;

        public SelectFeatureLayerAdapter(Activity _ctx, List<Feature> _features, List<Dictionary<string, string>> attributesList)
        {
            this.ctx = _ctx;
            this.features = _features;
            this.attributes = attributesList;
        }

        public override int ItemCount
        {
            get
            {
                // The row count comes from the attributes list only. The features list must hold
                // at least as many entries, or binding throws and the error dialog appears.
                return attributes.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            FeatureLayerViewHolder vh = holder as FeatureLayerViewHolder;

            try
            {
                vh.txtLayerName.Text = features[position].FeatureTable.DisplayName;
                vh.txtGeometryType.Text = features[position].Geometry.GeometryType.ToString();

                if (!attributes.Any())
                {
                    vh.txtAttributes.Text = QuarevikAMCaption.Get("Common", "MsgNoAttributes");
                }
                else if (attributes.ElementAtOrDefault(position).Any(t => t.Value != null && !string.IsNullOrEmpty(t.Value.ToString().Trim())))
                {
                    vh.txtAttributes.Text = attributes.ElementAtOrDefault(position).FirstOrDefault(t => t.Value != null && !string.IsNullOrEmpty(t.Value.ToString().Trim())).Key + " : " + attributes.ElementAtOrDefault(position).FirstOrDefault(t => t.Value != null && !string.IsNullOrEmpty(t.Value.ToString().Trim())).Value;
                }
                else
                {
                    // No attribute has a usable value, so the first entry is shown, with an empty
                    // string in place of a null value. For an empty dictionary both key and value
                    // are missing and the text is just " : ".
                    vh.txtAttributes.Text = attributes[position].FirstOrDefault().Key + " : " + (attributes.ElementAtOrDefault(position).FirstOrDefault().Value == null ? string.Empty : attributes.ElementAtOrDefault(position).FirstOrDefault().Value);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, error, QuarevikAMCaption.Get("Common", "TitleError"), null);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Stays null and is returned as null when inflating the row or creating the holder
            // throws.
            FeatureLayerViewHolder vh = null;

            try
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.snippet_select_featurelayer, parent, false);

                void _OnClick(int obj) => OnClick(obj);

                vh = new FeatureLayerViewHolder(itemView, _OnClick);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, error, QuarevikAMCaption.Get("Common", "TitleError"), null);
            }

            return vh;
        }

        private void OnClick(int obj)
        {
            if (ItemClick != null)
                ItemClick(this, obj);
        }
    }

    public class FeatureLayerViewHolder : RecyclerView.ViewHolder
    {
        public TextView txtGeometryType;
        public TextView txtLayerName;
        public TextView txtAttributes;

        public FeatureLayerViewHolder(View itemview, Action<int> listener) : base(itemview)
        {

            txtLayerName = itemview.FindViewById<TextView>(Resource.Id.txtLayerName);
            txtGeometryType = itemview.FindViewById<TextView>(Resource.Id.txtGeometryType);
            txtAttributes = itemview.FindViewById<TextView>(Resource.Id.txtAttributes);

            // LayoutPosition is read when the tap happens, so the index matches the row's current
            // place in the list.
            itemview.Click += (sender, e) => listener(LayoutPosition);
        }
    }
}
