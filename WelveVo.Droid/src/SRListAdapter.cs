using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;

namespace WelveVo.Droid
{
    /// <summary>
    /// Binds ServiceRequestListVM items to service request cards (SRListItem, SRViewHolder). It
    /// reads the list by reference, so callers pass changes through UpdateList or a Notify method.
    /// </summary>
    public class SRListAdapter : RecyclerView.Adapter
    {
        List<ServiceRequestListVM> serviceRequests;
        Activity context;
        bool mapEnabled;
        /// <summary>
        /// SRIDs of cards whose detail section is expanded. The owner adds and removes ids and then
        /// rebinds the row; the adapter only reads the set.
        /// </summary>
        public List<int> viewIds = new List<int>();
        /// <summary>
        /// In a linked-request list, the SRID of the request being viewed. Its card is shaded so it
        /// stands apart from the requests linked to it. 0 shades nothing.
        /// </summary>
        public int parentSRID;

        /// <summary>
        /// ShowMoreClick is raised by the chevron, ItemClick by a tap on the card and MapClicked by
        /// the map link; each carries the adapter position.
        /// </summary>
        public event EventHandler<int> ShowMoreClick;
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> MapClicked;

        public SRListAdapter(Activity _context, List<ServiceRequestListVM> _serviceRequests, bool _mapEnabled = false)
        {
            context = _context;
            serviceRequests = _serviceRequests;
            mapEnabled = _mapEnabled;
        }

        public override int ItemCount => serviceRequests.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as SRViewHolder;
            try
            {
                var item = serviceRequests[position];
                // Set before HideTextView, which shows or hides the map link from it.
                item.IsMapEnabled = mapEnabled && item.XCoordinate.HasValue && item.YCoordinate.HasValue;
                viewHolder.HideTextView(item);
                viewHolder.Rl_Card.SetBackgroundResource(parentSRID != 0 && item.SRID == parentSRID ? Resource.Color.VeryLightGray : Resource.Color.common_white);
                if (viewIds.Contains(item.SRID))
                {
                    viewHolder.Txt_More.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Top, Color.Gray, 9);
                    viewHolder.Rl_Show_More.Visibility = ViewStates.Visible;
                    viewHolder.ClearPadding(viewHolder.Ll_Card);
                    viewHolder.AddPadding(viewHolder.Rl_Card);
                }
                else
                {
                    viewHolder.Txt_More.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9);
                    viewHolder.Rl_Show_More.Visibility = ViewStates.Gone;
                    viewHolder.AddPadding(viewHolder.Ll_Card);
                    viewHolder.ClearPadding(viewHolder.Rl_Card);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// If inflation throws, the error is shown and null is returned.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            SRViewHolder viewHolder = null;
            try
            {
                viewHolder = new SRViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.SRListItem, parent, false),
                    OnShowMoreClick, OnItemClick, OnMapClick);
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return viewHolder;
        }

        /// <summary>
        /// Replaces the list reference and rebinds every row; viewIds is kept, so expanded
        /// requests still in the list stay open.
        /// </summary>
        internal void UpdateList(List<ServiceRequestListVM> list)
        {
            serviceRequests = list;
            NotifyDataSetChanged();
        }

        void OnShowMoreClick(int position) => ShowMoreClick?.Invoke(this, position);

        void OnItemClick(int position) => ItemClick?.Invoke(this, position);

        void OnMapClick(int position) => MapClicked?.Invoke(this, position);
    }
}
