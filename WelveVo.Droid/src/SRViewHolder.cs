/*
 * Holds the views of one service-request card and fills them from a ServiceRequestListVM. The
 * constructor finds every view through InitViews, keeps the item's Context and adds fixed left
 * icons. It also wires three click targets, the More text, the card itself and the map text, to
 * callbacks that receive the holder's LayoutPosition. The caller then calls HideTextView for each
 * request it binds, which sets each field's text and decides whether the field, and often its
 * enclosing layout, is shown, hidden but keeping its space, or removed from the layout.
 * ClearPadding and AddPadding let the caller change a view's padding.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Models.ServiceRequest;

namespace WelveVo.Droid
{
    public class SRViewHolder : RecyclerView.ViewHolder
    {
        #region ViewHolder declarations

        public TextView Txt_Priority { get; private set; }
        public TextView Txt_More { get; private set; }
        public TextView Txt_SrId { get; private set; }
        public RelativeLayout Rl_Show_More { get; private set; }
        public LinearLayout Ll_Sr_Address { get; private set; }
        public LinearLayout Ll_Card { get; private set; }
        public LinearLayout Ll_Division { get; private set; }
        public LinearLayout Ll_Sr_Lead { get; private set; }
        public LinearLayout Ll_Sr_Sup { get; private set; }
        public LinearLayout Ll_Sr_Description { get; private set; }
        public RelativeLayout Rl_Card { get; private set; }

        /// <summary>
        /// Outer row layout found under sr_row_view. Unlike the other views it is a public field,
        /// so code outside the holder can also assign it.
        /// </summary>
        public LinearLayout srRowView;

        public TextView Txt_Sr_Type { get; private set; }
        public TextView Txt_Sr_Date { get; private set; }

        public TextView Txt_Sr_Priority { get; private set; }

        public TextView Txt_Address { get; private set; }


        public TextView Txt_Sr_Div { get; private set; }
        public TextView Txt_Map { get; private set; }
        public TextView Txt_Sr_Lead { get; private set; }
        public TextView Txt_Sr_Sup { get; private set; }
        public TextView Txt_Cname { get; private set; }

        public TextView Txt_Sr_Status { get; private set; }
        public TextView Txt_Sr_Description { get; private set; }
        public TextView TxtDescription { get; private set; }

        /// <summary>
        /// Context of the item view, stored by the constructor and used later by HideTextView for
        /// the priority icon and grey colour.
        /// </summary>
        Context ctx;
        #endregion

        #region "Constructors"
        /// <summary>
        /// InitViews must run before SetDrawableLeftIcon and before the click handlers are
        /// attached, because both use the views it finds. listener gets taps on Txt_More,
        /// itemListener gets taps on the card itself, and mapListener gets taps on Txt_Map; each
        /// receives the layout position at the time of the tap.
        /// </summary>
        public SRViewHolder(View itemview, Action<int> listener, Action<int> itemListener, Action<int> mapListener) : base(itemview)
        {
            InitViews(itemview);
            ctx = itemview.Context;
            SetDrawableLeftIcon(ctx);
            Txt_More.Click += (sender, e) => listener(LayoutPosition);
            itemview.Click += (sender, e) => itemListener(LayoutPosition);
            Txt_Map.Click += (sender, e) => mapListener(LayoutPosition);
        }
        #endregion

        #region "Methods for Init"
        /// <summary>
        /// Looks up every child view by id, once per holder. Txt_More and the card's RelativeLayout
        /// are given a white background here, so HideTextView does not need to set it for each
        /// request.
        /// </summary>
        private void InitViews(View itemView)
        {
            Ll_Card = (LinearLayout)itemView.FindViewById(Resource.Id.cardLL);
            Ll_Division = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Division);
            Ll_Sr_Lead = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Sr_Lead);
            Ll_Sr_Sup = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Sr_Sup);
            srRowView = (LinearLayout)itemView.FindViewById(Resource.Id.sr_row_view);
            Ll_Sr_Description = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Sr_Description);
            Txt_Cname = itemView.FindViewById<TextView>(Resource.Id.txt_cname);
            Txt_Priority = itemView.FindViewById<TextView>(Resource.Id.txt_cname);
            Txt_More = itemView.FindViewById<TextView>(Resource.Id.txtMore);
            Txt_SrId = itemView.FindViewById<TextView>(Resource.Id.txt_sr_id);

            Ll_Sr_Address = itemView.FindViewById<LinearLayout>(Resource.Id.Ll_Sr_Address);

            Rl_Show_More = itemView.FindViewById<RelativeLayout>(Resource.Id.RlShowMore);
            Rl_Card = itemView.FindViewById<RelativeLayout>(Resource.Id.Rlcard);


            Txt_Sr_Type = itemView.FindViewById<TextView>(Resource.Id.txt_sr_type);
            Txt_Sr_Date = itemView.FindViewById<TextView>(Resource.Id.txt_sr_date);
            Txt_Sr_Priority = itemView.FindViewById<TextView>(Resource.Id.txt_sr_priority);
            Txt_Address = itemView.FindViewById<TextView>(Resource.Id.txt_Address);
            Txt_Sr_Div = itemView.FindViewById<TextView>(Resource.Id.txt_sr_div);
            Txt_Map = itemView.FindViewById<TextView>(Resource.Id.txt_map);

            Txt_Sr_Lead = itemView.FindViewById<TextView>(Resource.Id.txt_sr_lead);
            Txt_Sr_Sup = itemView.FindViewById<TextView>(Resource.Id.txt_sr_sup);


            Txt_Sr_Status = itemView.FindViewById<TextView>(Resource.Id.txt_sr_status);
            Txt_Sr_Description = itemView.FindViewById<TextView>(Resource.Id.txt_sr_description);
            TxtDescription = itemView.FindViewById<TextView>(Resource.Id.TxtDescription);
            Txt_More.SetBackgroundResource(Resource.Color.common_white);

            Rl_Card.SetBackgroundResource(Resource.Color.common_white);
        }

        /// <summary>
        /// Adds the fixed icons drawn to the left of each text, all grey except the map link, which
        /// uses the primary colour. The priority icon is not set here, because its colour depends
        /// on each request and is set in HideTextView.
        /// </summary>
        void SetDrawableLeftIcon(Context ctx)
        {
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Sr_Date, Resource.String.icon_date, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Cname, Resource.String.icon_user_profile, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Address, Resource.String.icon_fa_map_marker, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Sr_Lead, Resource.String.icon_user_profile, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Sr_Sup, Resource.String.icon_user_profile, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Sr_Div, Resource.String.icon_division, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Map, Resource.String.icon_fa_map_marker, Resource.Color.colorPrimary, 16, "quarevik.ttf");
        }
        #endregion

        #region "Methods for Operation"

        /// <summary>
        /// Binds one request, setting each field in both branches so a recycled holder never keeps
        /// an earlier request's values. Gone removes a view from the layout, while Invisible keeps
        /// its space. Status, date, customer, type and priority use Invisible, so the card's layout
        /// keeps its shape when they are empty.
        /// </summary>
        public void HideTextView(ServiceRequestListVM srrequest)
        {

            #region Txt_Sr_Status
            // Status shows at most three characters, upper-cased: "Completed" becomes "COM", and
            // "ab" becomes "AB".
            if (!string.IsNullOrEmpty(srrequest.StatusInitial))
            {
                Txt_Sr_Status.Visibility = ViewStates.Visible;
                Txt_Sr_Status.Text = srrequest.StatusInitial.Length > 3 ? srrequest.StatusInitial.Substring(0, 3).ToUpper() : srrequest.StatusInitial.ToUpper();
            }
            else
            {
                Txt_Sr_Status.Text = string.Empty;
                Txt_Sr_Status.Visibility = ViewStates.Invisible;
            }

            // StatusColor is read by Color.ParseColor, which accepts forms such as "#RRGGBB" and
            // throws on text it cannot read; this method does not catch that. With a colour, the
            // badge gets that tint and white text; without one, it gets a white tint and black
            // text.
            if (!string.IsNullOrEmpty(srrequest.StatusColor))
            {
                Txt_Sr_Status.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(srrequest.StatusColor));
                Txt_Sr_Status.SetTextColor(ColorStateList.ValueOf(Color.White));

            }
            else
            {
                Txt_Sr_Status.BackgroundTintList = ColorStateList.ValueOf(Color.White);
                Txt_Sr_Status.SetTextColor(ColorStateList.ValueOf(Color.Black));
            }

            #endregion

            #region Txt_Sr_Div
            // Division shows or hides both its container and its text, so an empty division leaves
            // no gap.
            if (string.IsNullOrEmpty(srrequest.Division))
            {
                Ll_Division.Visibility = ViewStates.Gone;
                Txt_Sr_Div.Visibility = ViewStates.Gone;
            }
            else
            {
                Ll_Division.Visibility = ViewStates.Visible;
                Txt_Sr_Div.Text = srrequest.Division;
                Txt_Sr_Div.Visibility = ViewStates.Visible;
            }
            #endregion

            #region Txt_Sr_Date
            // The date is tested through its string form. A null nullable date gives an empty
            // string and hides the date; any other value is written day first as dd/MM/yyyy, with
            // two-digit day and month.
            if (string.IsNullOrEmpty(srrequest.SRDate.ToString()))
            {
                Txt_Sr_Date.Visibility = ViewStates.Invisible;
            }
            else
            {
                Txt_Sr_Date.Visibility = ViewStates.Visible;
                Txt_Sr_Date.Text = srrequest.SRDate.Value.ToString("dd/MM/yyyy");
            }

            #endregion

            #region Txt_SrId
            // Uses the same string test as the date, so the number is hidden only when its string
            // form is empty, as for a null nullable value. Any other value, including 0, is shown.
            if (string.IsNullOrEmpty(srrequest.SRNumber.ToString()))
            {
                Txt_SrId.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_SrId.Visibility = ViewStates.Visible;
                Txt_SrId.Text = srrequest.SRNumber.ToString();
            }

            #endregion

            #region Txt_Cname
            if (string.IsNullOrEmpty(srrequest.CustomerName))
            {
                Txt_Cname.Visibility = ViewStates.Invisible;
            }
            else
            {
                Txt_Cname.Visibility = ViewStates.Visible;
                Txt_Cname.Text = srrequest.CustomerName;
            }

            #endregion

            #region Txt_Sr_Type
            if (string.IsNullOrEmpty(srrequest.SRType))
            {
                Txt_Sr_Type.Visibility = ViewStates.Invisible;
            }
            else
            {
                Txt_Sr_Type.Visibility = ViewStates.Visible;
                Txt_Sr_Type.Text = srrequest.SRType;
            }

            #endregion

            #region Txt_Sr_Priority
            // With no PriorityColor, the flag icon and the text are grey. Otherwise the colour
            // string drives both, through the icon overload that takes a colour string and through
            // Color.ParseColor, which throws on unreadable text. The colour is set even when the
            // priority text below ends up hidden.
            if (string.IsNullOrEmpty(srrequest.PriorityColor))
            {
                AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Sr_Priority, Resource.String.icon_flag, Resource.Color.common_grey, 16, "quarevik.ttf");
                Txt_Sr_Priority.SetTextColor(CustomColor.GetColor(ctx, Resource.Color.common_grey_dark));

            }
            else
            {
                AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, Txt_Sr_Priority, Resource.String.icon_flag, srrequest.PriorityColor, 16);
                Txt_Sr_Priority.SetTextColor(Color.ParseColor(srrequest.PriorityColor.ToString()));
            }
            if (string.IsNullOrEmpty(srrequest.PriorityText))
            {
                Txt_Sr_Priority.Visibility = ViewStates.Invisible;
            }
            else
            {
                Txt_Sr_Priority.Visibility = ViewStates.Visible;
                Txt_Sr_Priority.Text = srrequest.PriorityText;
            }


            #endregion

            #region Description
            // The container and both text views are toggled together. Only Txt_Sr_Description
            // receives the text; TxtDescription is simply shown or hidden with it.
            if (string.IsNullOrEmpty(srrequest.Description))
            {
                Ll_Sr_Description.Visibility = ViewStates.Gone;
                TxtDescription.Visibility = ViewStates.Gone;
                Txt_Sr_Description.Visibility = ViewStates.Gone;
            }
            else
            {
                Ll_Sr_Description.Visibility = ViewStates.Visible;
                TxtDescription.Visibility = ViewStates.Visible;
                Txt_Sr_Description.Visibility = ViewStates.Visible;
                Txt_Sr_Description.Text = srrequest.Description;
            }

            #endregion

            #region Label Lead
            // Lead worker, and supervisor below, each show or remove their container along with
            // their text, so an empty name leaves no blank line.
            if (string.IsNullOrEmpty(srrequest.LeadWorker))
            {
                Ll_Sr_Lead.Visibility = ViewStates.Gone;
                Txt_Sr_Lead.Visibility = ViewStates.Gone;
            }
            else
            {
                Ll_Sr_Lead.Visibility = ViewStates.Visible;
                Txt_Sr_Lead.Text = srrequest.LeadWorker;
                Txt_Sr_Lead.Visibility = ViewStates.Visible;
            }
            #endregion

            #region Label Supervisor
            if (string.IsNullOrEmpty(srrequest.Supervisor))
            {
                Ll_Sr_Sup.Visibility = ViewStates.Gone;
                Txt_Sr_Sup.Visibility = ViewStates.Gone;
            }
            else
            {
                Ll_Sr_Sup.Visibility = ViewStates.Visible;
                Txt_Sr_Sup.Text = srrequest.Supervisor;
                Txt_Sr_Sup.Visibility = ViewStates.Visible;
            }
            #endregion

            #region Label Address
            // Only the container is toggled for the address; Txt_Address inside it is never hidden
            // by itself. An empty address therefore removes the whole line, including its icon.
            if (string.IsNullOrEmpty(srrequest.IncidentAddress))
            {
                Ll_Sr_Address.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Address.Text = srrequest.IncidentAddress.ToString();
                Ll_Sr_Address.Visibility = ViewStates.Visible;
            }

            #endregion

            // The map link depends only on IsMapEnabled, not on whether an address is present.
            Txt_Map.Visibility = srrequest.IsMapEnabled ? ViewStates.Visible : ViewStates.Gone;

        }

        #endregion

        #region ClearPadding and AddPadding
        /// <summary>
        /// Sets all four sides to zero. View.SetPadding takes pixels and replaces every side at
        /// once.
        /// </summary>
        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }

        /// <summary>
        /// Sets a bottom padding of 20 pixels, so the visible gap depends on screen density.
        /// Because all four sides are passed, this also clears any left, top or right padding.
        /// </summary>
        public void AddPadding(View view)
        {
            view.SetPadding(0, 0, 0, 20);
        }
        #endregion
    }
}
