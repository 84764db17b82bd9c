/*
 * Draws the offline layer rows purely from each item's flags: header rows (isParent or IsGroup)
 * get a grey background and no accessory, child layers (ParentID above 0) are indented, and other
 * layers show a tick when a selected entry matches on two fields. The host owns both lists; taps
 * return as ItemClick positions, and the host redraws through UpdateList. Rows are built fresh
 * rather than reused, so every bind sets visibility, margins and background from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.GIS;

namespace WelveVo.Droid
{
    /// <summary>
    /// Lists the feature layers that can be taken offline (DownloadOfflineMapLayersActivity), one
    /// asset_layer_row_item row each: a group header (isParent) on grey with no tick, its layers indented under
    /// it, and a tick on the selected layers (matched by ShapeFileID and ResourceDefinition, as the screen
    /// matches them). A row tap reports its position through ItemClick.
    /// </summary>
    public class GisOfflineLayersAdapter : RecyclerView.Adapter
    {
        readonly Android.App.Activity ctx;
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Public and replaceable; the positions ItemClick reports index this list.
        /// </summary>
        public List<AssetShapeFileVM> hierarchySublayers = new List<AssetShapeFileVM>();
        /// <summary>
        /// Compared by field values rather than by reference, so entries from another list can tick
        /// rows built from different objects.
        /// </summary>
        public List<AssetShapeFileVM> selectedLayers = new List<AssetShapeFileVM>();

        /// <summary>The lists are held, not copied, so the caller's changes show on the next bind.</summary>
        public GisOfflineLayersAdapter(Android.App.Activity ctx, List<AssetShapeFileVM> list, List<AssetShapeFileVM> selectedLayers)
        {
            this.ctx = ctx;
            hierarchySublayers = list ?? new List<AssetShapeFileVM>();
            this.selectedLayers = selectedLayers ?? new List<AssetShapeFileVM>();
        }

        public override int ItemCount => hierarchySublayers.Count;

        public override long GetItemId(int position) => position;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as GisAssetLayerViewHolder;
            try
            {
                var layer = hierarchySublayers[position];
                viewHolder.txtlayer.Text = layer.ShapeFileName;
                // Headers lose the accessory entirely rather than showing an empty circle.
                if (layer.isParent || layer.IsGroup)
                {
                    viewHolder.imgCellAcessory.Visibility = ViewStates.Gone;
                }
                else
                {
                    viewHolder.imgCellAcessory.Visibility = ViewStates.Visible;
                    // Both fields must match: a layer with the same ShapeFileID but another
                    // ResourceDefinition stays unticked.
                    if (selectedLayers.Any(s => s.ShapeFileID == layer.ShapeFileID && s.ResourceDefinition == layer.ResourceDefinition))
                    {
                        AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, viewHolder.imgCellAcessory, Resource.String.font_awesome_check, Resource.Color.white, 20, "quarevik.ttf");
                        CustomColor.SetRoundedTextView(ctx, viewHolder.imgCellAcessory, ShapeType.Oval, 1.0f, Resource.Color.natGreen, Resource.Color.stroke, 0);
                    }
                    else
                    {
                        // Clearing the compound drawables leaves only the empty outlined circle
                        // for an unticked layer.
                        viewHolder.imgCellAcessory.SetCompoundDrawables(null, null, null, null);
                        CustomColor.SetRoundedTextView(ctx, viewHolder.imgCellAcessory, ShapeType.Oval, 1.0f, Resource.Color.natGreen, Resource.Color.stroke, 1);
                    }
                }

                // A fresh LayoutParams is set on every bind, so margins never carry over from one
                // row to another.
                var par = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                // Child layers sit at a left margin of 50 against 25 for headers and ungrouped
                // layers; a header stays at 25 even when it has a ParentID.
                if (layer.ParentID > 0 && !layer.isParent)
                {
                    ((ViewGroup.MarginLayoutParams)par).SetMargins(50, 15, 15, 15);
                }
                else
                {
                    ((ViewGroup.MarginLayoutParams)par).SetMargins(25, 15, 15, 15);
                }
                viewHolder.txtlayer.LayoutParameters = par;
                // The row background follows the same header test as the accessory, so header rows
                // are grey and every other row is white.
                viewHolder.rlRowIrem.SetBackgroundColor(layer.isParent || layer.IsGroup ? Color.LightGray : Color.White);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.asset_layer_row_item, parent, false);
            // The holder gets OnClick so it can report the tapped row's position.
            var viewHolder = new GisAssetLayerViewHolder(itemView, OnClick);
            // Rows are never reused, so each starts clean.
            viewHolder.IsRecyclable = false;
            return viewHolder;
        }

        /// <summary>
        /// With no subscriber the tap is dropped.
        /// </summary>
        void OnClick(int position) => ItemClick?.Invoke(this, position);

        /// <summary>Replaces both lists and redraws every row.</summary>
        public void UpdateList(List<AssetShapeFileVM> _hierarchySublayers, List<AssetShapeFileVM> _selectedLayers)
        {
            hierarchySublayers = _hierarchySublayers ?? new List<AssetShapeFileVM>();
            selectedLayers = _selectedLayers ?? new List<AssetShapeFileVM>();
            NotifyDataSetChanged();
        }
    }
}
