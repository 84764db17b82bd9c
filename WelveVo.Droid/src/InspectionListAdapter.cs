/*
 * Adapts a list of inspection view models to RecyclerView rows inflated from one layout. Each bind
 * first recomputes the item's IsMapEnabled flag and passes the item to the holder's HideTextView.
 * It then picks one of three looks: an asset list with a right chevron and no detail panel, an
 * expanded row whose ID is in viewIds, or a collapsed row. Holder taps go through three private
 * relays to the ShowMoreClick, ItemClick and mapClick events. Exceptions during creation or
 * binding are shown in an error dialog instead of being rethrown.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    public class InspectionListAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        /// <summary>
        /// Inspection IDs whose rows bind expanded. It is public so the owner can change it, and it
        /// is checked only when inspectionFromAsset is false.
        /// </summary>
        public List<int> viewIds = new List<int>();
        List<WelveVo.Models.Inspection.InspectionListVM> inspectionList;
        readonly Activity context;
        /// <summary>
        /// When true, every row binds with the right chevron and a hidden detail panel, whatever
        /// viewIds holds.
        /// </summary>
        public bool inspectionFromAsset = false;
        public event EventHandler<int> ShowMoreClick;
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> mapClick;
        /// <summary>
        /// Set only in the constructor. When false, MapEnable sets IsMapEnabled to false on every
        /// bound item.
        /// </summary>
        bool mapEnabled;

        public InspectionListAdapter(Activity _context, List<WelveVo.Models.Inspection.InspectionListVM> _serviceRequest, bool _mapEnabled = false)
        {
            context = _context;
            inspectionList = _serviceRequest;
            mapEnabled = _mapEnabled;
        }

        public override int ItemCount
        {
            get { return inspectionList.Count; }
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var viewholder = holder as InspectionListAdapterViewHolder;
            try
            {
                // MapEnable writes IsMapEnabled into the model object itself, so the caller's list
                // sees the updated flag as well.
                MapEnable(position);
                viewholder.HideTextView(inspectionList[position]);
                if (inspectionFromAsset)
                {
                    viewholder.Txt_More.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Right2, Android.Graphics.Color.Gray, 9);
                    viewholder.Rl_Show_More.Visibility = ViewStates.Gone;
                    // In asset mode only the outer card's padding is cleared. Ll_Card's padding is
                    // left as it was.
                    viewholder.ClearPadding(viewholder.Rl_Card);
                }
                else if (viewIds.Contains(inspectionList[position].InspectionID))
                {
                    viewholder.Txt_More.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Top, Android.Graphics.Color.Gray, 9);
                    viewholder.Rl_Show_More.Visibility = ViewStates.Visible;
                    viewholder.ClearPadding(viewholder.Ll_Card);
                    // Expanded rows move padding from the inner Ll_Card to the outer Rl_Card, the
                    // reverse of the collapsed branch. Switching a recycled holder between these
                    // two states therefore leaves padding on only one card.
                    viewholder.AddPadding(viewholder.Rl_Card);
                }
                else
                {
                    viewholder.Txt_More.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Bottom, Android.Graphics.Color.Gray, 9);
                    viewholder.Rl_Show_More.Visibility = ViewStates.Gone;
                    viewholder.AddPadding(viewholder.Ll_Card);
                    viewholder.ClearPadding(viewholder.Rl_Card);
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sets IsMapEnabled to true only when the adapter has maps enabled and the item has an
        /// Asset with an Address whose Latitude and Longitude are both non-null. Every other case
        /// sets it to false. For example, an asset with Latitude set but Longitude null gets false.
        /// </summary>
        private void MapEnable(int position)
        {
            try
            {
                if (mapEnabled)
                {
                    if (inspectionList[position].Asset != null)
                    {
                        if (inspectionList[position].Asset.Address != null)
                        {
                            if (inspectionList[position].Asset.Address.Latitude != null)
                            {
                                if (inspectionList[position].Asset.Address.Longitude != null)
                                {
                                    inspectionList[position].IsMapEnabled = true;
                                }
                                else
                                {
                                    inspectionList[position].IsMapEnabled = false;
                                }
                            }
                            else
                            {
                                inspectionList[position].IsMapEnabled = false;
                            }
                        }
                        else
                        {
                            inspectionList[position].IsMapEnabled = false;
                        }
                    }
                    else
                    {
                        inspectionList[position].IsMapEnabled = false;
                    }
                }
                else
                {
                    inspectionList[position].IsMapEnabled = false;
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            InspectionListAdapterViewHolder vh = null;
            try
            {
                // attachToRoot is false because the RecyclerView attaches the row view itself.
                var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.InspectionComponentLayout, parent, false);
                // Passes the three relays to the holder as callbacks, in show-more, item and map
                // order.
                vh = new InspectionListAdapterViewHolder(itemView, OnClick, OnItemClick, OnMapClick);
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            // If inflation or holder creation throws, the error dialog is shown and vh is still
            // null when returned.
            return vh;
        }

        /// <summary>
        /// Forwards a show-more tap's position to subscribers. With no subscribers the tap is
        /// ignored, as in the two relays below.
        /// </summary>
        private void OnClick(int obj)
        {
            if (ShowMoreClick != null)
                ShowMoreClick(this, obj);
        }

        private void OnItemClick(int obj)
        {
            if (ItemClick != null)
                ItemClick(this, obj);
        }

        private void OnMapClick(int obj)
        {
            if (mapClick != null)
                mapClick(this, obj);
        }

        /// <summary>
        /// Replaces the list reference rather than copying its items, then redraws every row.
        /// viewIds is not cleared, so IDs stored there still expand matching rows in the new list.
        /// </summary>
        internal void UpdateList(List<WelveVo.Models.Inspection.InspectionListVM> list)
        {
            inspectionList = list;
            NotifyDataSetChanged();
        }
    }
}
