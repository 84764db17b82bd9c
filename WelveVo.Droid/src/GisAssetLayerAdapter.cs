/*
 * Shows a hierarchy of GIS shape-file layers in a RecyclerView, one row per entry in
 * hierarchySublayers. Group rows get a light grey background and no accessory. Other rows get a
 * round accessory that shows a check icon when the entry is in selectedLayers. Child rows are
 * indented further than top-level rows. Row taps come from GisAssetLayerViewHolder as a layout
 * position, which OnClick passes on through ItemClick. UpdateList replaces both lists together and
 * redraws every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.GIS;

namespace WelveVo.Droid
{
    /// <summary>
    /// Holds no selection logic of its own; the owner changes the lists and calls UpdateList to
    /// show the result.
    /// </summary>
    public class GisAssetLayerAdapter : RecyclerView.Adapter
    {
        Android.App.Activity ctx;
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Entries in display order; a row's position is its index here.
        /// </summary>
        public List<AssetShapeFileVM> hierarchySublayers = new List<AssetShapeFileVM>();
        /// <summary>
        /// Membership is tested with List.Contains, so it uses the element type's equality.
        /// </summary>
        public List<AssetShapeFileVM> selectedLayers = new List<AssetShapeFileVM>();
        public GisAssetLayerAdapter(Android.App.Activity ctx, List<AssetShapeFileVM> list, List<AssetShapeFileVM> selectedLayers)
        {
            this.ctx = ctx;
            hierarchySublayers = list;
            this.selectedLayers = selectedLayers;
        }
        /// <summary>
        /// Sized only by hierarchySublayers, so selectedLayers may hold entries that are not in it.
        /// </summary>
        public override int ItemCount
        {
            get { return hierarchySublayers.Count; }
        }
        /// <summary>
        /// The id is the index, so it is not stable across UpdateList calls that reorder or resize
        /// the list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// Any exception, including an out-of-range position, is caught and shown in an error
        /// dialog instead of being rethrown.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as GisAssetLayerViewHolder;
            try
            {
                viewHolder.txtlayer.Text = hierarchySublayers[position].ShapeFileName;
                if (hierarchySublayers.Any())
                {
                    if (hierarchySublayers[position].IsGroup)
                    {
                        viewHolder.imgCellAcessory.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        // Both branches style the same oval and differ only in the icon and the
                        // final argument to SetRoundedTextView.
                        if (selectedLayers.Contains(hierarchySublayers[position]))
                        {
                            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, viewHolder.imgCellAcessory, Resource.String.font_awesome_check, Resource.Color.white, 20, "quarevik.ttf");
                            CustomColor.SetRoundedTextView(ctx, viewHolder.imgCellAcessory, ShapeType.Oval, 1.0f, Resource.Color.natGreen, Resource.Color.stroke, 0);
                        }
                        else
                        {
                            // Removes the check drawable so an unselected row shows the oval
                            // alone.
                            viewHolder.imgCellAcessory.SetCompoundDrawables(null, null, null, null);
                            CustomColor.SetRoundedTextView(ctx, viewHolder.imgCellAcessory, ShapeType.Oval, 1.0f, Resource.Color.natGreen, Resource.Color.stroke, 1);

                        }
                    }

                }

                // A fresh LayoutParams is built on every bind, so margins from an earlier bind
                // never carry over.
                var par = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // For example, ParentID 3 gives a left margin of 50 and ParentID 0 gives 25, so
                // child layers sit one step deeper than roots.
                if (hierarchySublayers[position].ParentID > 0)
                {
                    ((ViewGroup.MarginLayoutParams)par).SetMargins(50, 15, 15, 15);

                }
                else
                {
                    ((ViewGroup.MarginLayoutParams)par).SetMargins(25, 15, 15, 15);
                }
                viewHolder.txtlayer.LayoutParameters = par;
                viewHolder.rlRowIrem.SetBackgroundColor(hierarchySublayers[position].IsGroup?Color.LightGray:Color.White);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// If inflation throws, the error is shown and null is returned to RecyclerView.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            GisAssetLayerViewHolder itemView = null;
            try
            {
                itemView = new GisAssetLayerViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.asset_layer_row_item, parent, false), OnClick);
                // Marks the holder as not recyclable, so RecyclerView does not put it in its
                // recycled pool for reuse at another position.
                itemView.IsRecyclable = false;
                return itemView;
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return itemView;
        }

        void OnClick(int obj)
        { 
            if (ItemClick != null)
                ItemClick(this, obj);
        }

        /// <summary>
        /// Both lists are taken by reference and not copied, so later changes the caller makes to
        /// them show up on the next bind.
        /// </summary>
        internal void UpdateList(List<AssetShapeFileVM> _hierarchySublayers, List<AssetShapeFileVM> _selectedLayers)
        {
            hierarchySublayers = _hierarchySublayers;
            selectedLayers = _selectedLayers;
            NotifyDataSetChanged();
        }
    }
}
