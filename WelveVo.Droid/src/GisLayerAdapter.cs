/*
 * Shows one row per GISSublayerVM with its name and a round accessory that holds a check icon when
 * the sublayer is in the selected list. The host supplies both lists and replaces them through
 * UpdateList, which redraws every row. Taps come back from the view holder through OnClick and are
 * raised as ItemClick with the row's position, so the host can change the selection itself.
 */
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    /// <summary>
    /// Lists the GIS layers a feature can be added to (FeatureLayerSelectionActivity), one row_gis_map_layer row
    /// each, with a tick on the selected ones. A row tap reports its position through ItemClick.
    /// </summary>
    public class GisLayerAdapter : RecyclerView.Adapter
    {
        readonly Android.App.Activity ctx;
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Public and replaceable: whatever list is assigned here is what ItemCount and every bind
        /// read, so it must stay in step with the positions ItemClick reports.
        /// </summary>
        public List<GISSublayerVM> hierarchySublayers = new List<GISSublayerVM>();
        /// <summary>
        /// Membership is tested with List.Contains, so GISSublayerVM's own equality decides whether
        /// a row shows as ticked.
        /// </summary>
        public List<GISSublayerVM> selectedLayers = new List<GISSublayerVM>();

        /// <summary>The lists are held, not copied, so the caller's changes show on the next bind.</summary>
        public GisLayerAdapter(Android.App.Activity ctx, List<GISSublayerVM> list, List<GISSublayerVM> selectedLayers)
        {
            this.ctx = ctx;
            hierarchySublayers = list ?? new List<GISSublayerVM>();
            this.selectedLayers = selectedLayers ?? new List<GISSublayerVM>();
        }

        public override int ItemCount => hierarchySublayers.Count;

        /// <summary>
        /// The id is only the position, so a row's id changes whenever rows move.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast needs OnCreateViewHolder to have made a GisMapViewHolder; any failure while
            // binding is shown in an error dialog.
            var viewHolder = holder as GisMapViewHolder;
            try
            {
                var layer = hierarchySublayers[position];
                viewHolder.txtlayer.Text = layer.Name;
                if (selectedLayers.Contains(layer))
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, viewHolder.imgCellAcessory, Resource.String.font_awesome_check, Resource.Color.white, 20, "quarevik.ttf");
                    CustomColor.SetRoundedTextView(ctx, viewHolder.imgCellAcessory, ShapeType.Oval, 1, Resource.Color.natGreen, Resource.Color.stroke, 0);
                }
                else
                {
                    // Clearing the compound drawables removes a check left over from a reused row
                    // that was ticked.
                    viewHolder.imgCellAcessory.SetCompoundDrawables(null, null, null, null);
                    CustomColor.SetRoundedTextView(ctx, viewHolder.imgCellAcessory, ShapeType.Oval, 1, Resource.Color.natGreen, Resource.Color.stroke, 1);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(ctx, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_gis_map_layer, parent, false);
            // OnClick is handed to the holder, which calls it back with the tapped row's position.
            return new GisMapViewHolder(itemView, OnClick);
        }

        void OnClick(int position) => ItemClick?.Invoke(this, position);

        /// <summary>Replaces both lists and redraws every row.</summary>
        public void UpdateList(List<GISSublayerVM> _hierarchySublayers, List<GISSublayerVM> _selectedLayers)
        {
            hierarchySublayers = _hierarchySublayers ?? new List<GISSublayerVM>();
            selectedLayers = _selectedLayers ?? new List<GISSublayerVM>();
            NotifyDataSetChanged();
        }
    }
}
