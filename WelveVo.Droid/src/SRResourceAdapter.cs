/*
 * Binds a list of service request resource records to the rows of a RecyclerView. The adapter
 * keeps the list, and for each position it has the row's ViewHolder fill its views from that
 * record. It also hides the rate cards when the Employee show-rates permission is not granted. A
 * tap on a row travels from the holder's click handler, as the row's layout position, through
 * ItemClick to any subscriber of itemHandler. UpdateList swaps in a new list and redraws the rows.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;

namespace WelveVo.Droid
{
    public class SRResourceAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Used only as the owner of error dialogs.
        /// </summary>
        Activity activity;
        /// <summary>
        /// Subscribers receive the tapped row's layout position; when none is attached, taps are
        /// ignored.
        /// </summary>
        public EventHandler<int> itemHandler;
        /// <summary>
        /// Holds the holder bound most recently; it is reassigned on every bind.
        /// </summary>
        ViewHolder viewHolder;
        private List<ServiceRequestResourceVM> srResources = new List<ServiceRequestResourceVM>();

        public SRResourceAdapter(Activity _activity, List<ServiceRequestResourceVM> _srResources)
        {
            activity = _activity;
            srResources = _srResources;
        }

        public override int ItemCount
        {
            get { return srResources.Count; }
        }

        /// <summary>
        /// The permission check runs on every bind, so each recycled row has its rate cards shown
        /// or hidden afresh. Any exception, such as a position outside the list, becomes an error
        /// dialog instead of propagating.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            viewHolder = holder as ViewHolder;
            try
            {
                viewHolder.ItemView.FindViewById<CardView>(Resource.Id.morecard).Visibility = QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES) ? ViewStates.Visible : ViewStates.Gone;
                viewHolder.ItemView.FindViewById<CardView>(Resource.Id.txtUnitCostcard).Visibility = QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES) ? ViewStates.Visible : ViewStates.Gone;
                viewHolder.SetRowView(srResources[position]);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        /// <summary>
        /// If inflating the row or building the holder throws, an error dialog is shown and null is
        /// returned.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            ViewHolder viewholder = null;
            try
            {
                // ItemClick is passed as the holder's listener, so that row taps reach
                // itemHandler.
                viewholder = new ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.srresource_adapter, parent, false), ItemClick);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return viewholder;
        }

        /// <summary>
        /// Only the list reference is swapped; NotifyDataSetChanged then rebinds the visible rows
        /// from the new list.
        /// </summary>
        public void UpdateList(List<ServiceRequestResourceVM> _srResources)
        {
            srResources = _srResources;
            NotifyDataSetChanged();
        }

        private void ItemClick(int obj)
        {
            itemHandler?.Invoke(this, obj);
        }

        public class ViewHolder : RecyclerView.ViewHolder
        {
            public ImageView imgResc;
            public TextView txtRescName;
            public TextView txtRescDate;
            public TextView txtUnits;
            public TextView txtUnitCost;
            public TextView txtCost;
            public TextView txtShowMore;

            Context ctx;
            Action<string> phoneListener;
            Action<int> optionListener;

            /// <summary>
            /// InitViews must run first and ctx must be set before SetDrawableIcon, which draws
            /// icons into txtRescDate and txtShowMore using that context.
            /// </summary>
            public ViewHolder(View view, Action<int> _itemListener) : base(view)
            {
                InitViews(view);
                ctx = view.Context;
                SetDrawableIcon();

                view.Click += (sender, e) =>
                {
                    // LayoutPosition is read when the tap happens, so it gives the row's place in
                    // the current layout rather than the position the holder was created for.
                    _itemListener(LayoutPosition);
                };
            }

            /// <summary>
            /// Set Font icons
            /// </summary>
            void SetDrawableIcon()
            {
                AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtRescDate, Resource.String.awesome_clock_o, Resource.Color.awesome_color, 14, "quarevik.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtShowMore, Resource.String.awesome_plus_square, Resource.Color.awesome_color, 15, "quarevik.ttf");
            }


            void InitViews(View view)
            {
                imgResc = view.FindViewById<ImageView>(Resource.Id.img_resc);
                txtRescName = view.FindViewById<TextView>(Resource.Id.txt_resc_name);
                txtRescDate = view.FindViewById<TextView>(Resource.Id.txt_resc_date);
                txtUnits = view.FindViewById<TextView>(Resource.Id.txt_resc_units);
                txtUnitCost = view.FindViewById<TextView>(Resource.Id.txt_resc_unit_cost);
                txtCost = view.FindViewById<TextView>(Resource.Id.txt_resc_cost);
                txtShowMore = view.FindViewById<TextView>(Resource.Id.txt_showmore);
            }

            /// <summary>
            /// Fills the row from one record; null numbers show as zero and a null date shows as
            /// empty text.
            /// </summary>
            public void SetRowView(ServiceRequestResourceVM item)
            {
                txtRescName.Text = item.ResourceName;

                // Any other resource type leaves the image as it was, which on a recycled holder
                // is the previous record's icon.
                switch (item.ResourceType)
                {
                    case "Labor":
                        imgResc.SetImageDrawable(new FontDrawable(ctx, QuarevikFont.Quarevik_Labor, Color.White, 22, "quarevik.ttf"));
                        break;
                    case "Equipment":
                        imgResc.SetImageDrawable(new FontDrawable(ctx, QuarevikFont.Quarevik_Equipment, Color.White, 22, "quarevik.ttf"));
                        break;
                    case "Contractor":
                        imgResc.SetImageDrawable(new FontDrawable(ctx, QuarevikFont.Quarevik_Vendor_Contractor, Color.White, 22, "quarevik.ttf"));
                        break;
                    default:
                        break;
                }

                txtRescDate.Text = item.ResourceDate.HasValue ? item.ResourceDate.Value.ToDateTimeString() : string.Empty;
                // The n2 format gives two decimals with group separators in the current culture,
                // e.g. 1234.5 becomes 1,234.50 under en-US; the two cost fields put a dollar sign
                // in front.
                txtUnits.Text = item.Units.HasValue ? item.Units.Value.ToString("n2") : "0.00";
                txtUnitCost.Text = (item.UnitCost.HasValue ? "$" + item.UnitCost.Value.ToString("n2") : "$0.00");
                txtCost.Text = item.TotalCost.HasValue ? "$" + item.TotalCost.Value.ToString("n2") : "$0.00";

            }
        }
    }
}
