/*
 * Binds a RecyclerView to a list of feature types or, when that list is empty, to a list of
 * feature templates. Rows found in the matching selection list get a check badge. The lists are
 * kept by reference and the selection lists are public, so the owning activity changes them and
 * then asks for a rebind. Each view holder reports taps by layout position through OnClick to the
 * ItemClick event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using WelveVo.Droid.AndroidHelper;
using Android.Graphics.Drawables;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    public class GisFeatureAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        List<Esri.ArcGISRuntime.Data.FeatureType> featureTypes;
        List<FeatureTemplate> featureTemplates;
        Activity ctx;


        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Multi-select lists read by OnBindViewHolder. The adapter itself never changes them;
        /// callers add and remove entries and then rebind.
        /// </summary>
        public List<Esri.ArcGISRuntime.Data.FeatureType> selectedFeatureType = new List<Esri.ArcGISRuntime.Data.FeatureType>();
        public List<Esri.ArcGISRuntime.Data.FeatureTemplate> selectedFeatureTemplate = new List<FeatureTemplate>();

        /// <summary>
        /// Types win whenever there is at least one. With 3 types and 5 templates the list shows 3
        /// rows, all of them types; with 0 types it shows the 5 templates.
        /// </summary>
        public override int ItemCount {
            get
            {
                if (featureTypes.Count != 0)
                {
                    return featureTypes.Count;
                }
                return featureTemplates.Count;
            }
        }


        /// <summary>
        /// Keeps the passed lists themselves, so later changes the caller makes to them show up on
        /// the next rebind without a new adapter.
        /// </summary>
        public GisFeatureAdapter(Activity _ctx, List<Esri.ArcGISRuntime.Data.FeatureType> _featureTypes, List<FeatureTemplate> _featureTemplates)
        {

            featureTypes = _featureTypes;
            featureTemplates = _featureTemplates;
            ctx = _ctx;
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            GisFeatureViewHolder vh = holder as GisFeatureViewHolder;
            try
            {
                // The row text comes from the same list that ItemCount used, so position stays
                // within that list's range.
                vh.txtFeature.Text = featureTypes.Count == 0 ? featureTemplates.ElementAt(position).Name : featureTypes.ElementAt(position).Name;
                if (featureTypes.Any())
                {
                    if (selectedFeatureType.Contains(featureTypes.ElementAt(position)))
                    {
                        FontIcons.SetDrawableLeftIcon(ctx, vh.imgCellAcessory, Resource.String.icon_check_solid, Resource.Color.white, 20, "quarevik.ttf");
                        CustomColor.SetRoundedTextView(ctx, vh.imgCellAcessory, ShapeType.Oval, 1f, Resource.Color.reddish_orange, Resource.Color.white, 0);
                    }
                    else
                    {
                        // Holders are recycled, so an unselected row must clear any check drawable
                        // a previous row left on it. The two branches also pass different final
                        // values to SetRoundedTextView.
                        vh.imgCellAcessory.SetCompoundDrawables(null, null, null, null);
                        CustomColor.SetRoundedTextView(ctx, vh.imgCellAcessory, ShapeType.Oval, 1f, Resource.Color.reddish_orange, Resource.Color.white, 1);
                    }
                }
                // Templates are only used when the types list is empty, matching ItemCount and
                // the row text.
                else if(featureTemplates.Any())
                {
                    if (selectedFeatureTemplate.Contains(featureTemplates.ElementAt(position)))
                    {
                        FontIcons.SetDrawableLeftIcon(ctx, vh.imgCellAcessory, Resource.String.icon_check_solid, Resource.Color.white, 20, "quarevik.ttf");
                        CustomColor.SetRoundedTextView(ctx, vh.imgCellAcessory, ShapeType.Oval, 1f, Resource.Color.reddish_orange, Resource.Color.white, 0);
                    }
                    else
                    {
                        vh.imgCellAcessory.SetCompoundDrawables(null, null, null, null);
                        CustomColor.SetRoundedTextView(ctx, vh.imgCellAcessory, ShapeType.Oval, 1f, Resource.Color.reddish_orange, Resource.Color.white, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }
        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            GisFeatureViewHolder vh = null;
            try
            {
                // On failure the error is shown, and null is returned to the RecyclerView.
                vh = new GisFeatureViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_GISFeature, parent, false), OnClick);
            
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return vh;
        }

        void OnClick(int obj)
        {
            // With no subscribers, a tap does nothing.
            if (ItemClick != null)
                ItemClick(this, obj);
        }

        public class GisFeatureViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
        {
            public TextView imgCellAcessory { get; set; }
            public TextView txtFeature { get; set; }

         

            public GisFeatureViewHolder(View itemview, Action<int> listener) : base(itemview)
            {

                txtFeature = itemview.FindViewById<TextView>(Resource.Id.txtFeature);
                imgCellAcessory = itemview.FindViewById<TextView>(Resource.Id.imgCellAcessory);
                // Every new holder starts with the check badge. OnBindViewHolder then keeps or
                // clears it for each row.
                FontIcons.SetDrawableLeftIcon(itemview.Context, imgCellAcessory, Resource.String.icon_check_solid, Resource.Color.white, 20, "quarevik.ttf");
                CustomColor.SetRoundedTextView(itemview.Context, imgCellAcessory, ShapeType.Oval, 1f, Resource.Color.reddish_orange, Resource.Color.white, 0);


                // LayoutPosition is read when the tap happens, so a recycled holder reports the
                // row it shows now, not the one it was created for.
                itemview.Click += (sender, e) => { listener(base.LayoutPosition); };
            }

        }
    }
}
