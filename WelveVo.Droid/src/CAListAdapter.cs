using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.ConditionAssessment;
using View = Android.Views.View;

namespace WelveVo.Droid
{
    /// <summary>
    /// Binds CAListVM items to condition assessment cards (CAListItem), mirroring
    /// WorkOrderListAdapter: ItemClick comes from the chevron, caClick from a tap on the card and
    /// mapClick from the map pin, each with the adapter position.
    /// </summary>
    public class CAListAdapter : RecyclerView.Adapter
    {
        List<CAListVM> assessments;
        Activity context;
        bool mapViewEnabled;
        /// <summary>
        /// When true (the asset's assessment tab), cards never expand and show a right chevron;
        /// viewIds is ignored.
        /// </summary>
        public bool caFromAsset;
        /// <summary>
        /// AssesmentIDs of expanded cards. The owner toggles ids and rebinds the row.
        /// </summary>
        public List<int> viewIds = new List<int>();

        public event EventHandler<int> ItemClick;
        public event EventHandler<int> caClick;
        public event EventHandler<int> mapClick;

        public CAListAdapter(Activity _context, List<CAListVM> _assessments, bool _mapViewEnabled = false)
        {
            context = _context;
            assessments = _assessments;
            mapViewEnabled = _mapViewEnabled;
        }

        public override int ItemCount => assessments.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as CAListViewHolder;
            try
            {
                var item = assessments[position];
                // Status badge: first three letters of the display text (or the status), upper
                // case, tinted with the status colour when there is one.
                string status = !string.IsNullOrWhiteSpace(item.CAStatusText) ? item.CAStatusText : item.CAStatus;
                vh.txtStatus.Visibility = string.IsNullOrWhiteSpace(status) ? ViewStates.Invisible : ViewStates.Visible;
                vh.txtStatus.Text = string.IsNullOrWhiteSpace(status) ? string.Empty : (status.Length > 3 ? status.Substring(0, 3) : status).ToUpper();
                if (!string.IsNullOrEmpty(item.CAStatusColor))
                {
                    vh.txtStatus.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(item.CAStatusColor));
                    vh.txtStatus.SetTextColor(ColorStateList.ValueOf(Color.White));
                }
                else
                {
                    vh.txtStatus.BackgroundTintList = ColorStateList.ValueOf(Color.White);
                    vh.txtStatus.SetTextColor(ColorStateList.ValueOf(Color.Black));
                }

                vh.txtNumber.Text = item.AssesmentNumber;
                SetText(vh.txtType, item.AssesmentTypeName, ViewStates.Invisible);
                SetText(vh.txtDate, item.AssesmentDate.HasValue ? item.AssesmentDate.Value.ToShortDateString() : null, ViewStates.Invisible);
                SetText(vh.txtAsset, !string.IsNullOrEmpty(item.AssetName) ? item.AssetName : item.Asset?.AssetName, ViewStates.Gone);
                SetText(vh.txtDivision, !string.IsNullOrEmpty(item.Division) ? item.Division : item.ParentDivision, ViewStates.Gone);
                SetText(vh.txtSupervisor, item.SupervisorName, ViewStates.Gone);
                SetText(vh.txtAssigned, !string.IsNullOrEmpty(item.EmployeeName) ? item.EmployeeName : item.Assigned, ViewStates.Gone);
                SetText(vh.txtComment, item.Comments, ViewStates.Gone);
                vh.txtMap.Visibility = IsMapEnabled(item) ? ViewStates.Visible : ViewStates.Gone;

                if (caFromAsset)
                {
                    vh.txtMore.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Right2, Color.Gray, 9);
                    vh.llShowMore.Visibility = ViewStates.Gone;
                    ClearPadding(vh.llShowMore);
                }
                else if (viewIds.Contains(item.AssesmentID))
                {
                    vh.txtMore.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Top, Color.Gray, 9);
                    vh.llShowMore.Visibility = ViewStates.Visible;
                    ClearPadding(vh.llShowMore);
                }
                else
                {
                    vh.txtMore.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9);
                    vh.llShowMore.Visibility = ViewStates.Gone;
                    AddPadding(vh.llShowMore);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Shows the text, or gives the view the hidden state when the text is empty; both branches
        /// are set because holders are recycled.
        /// </summary>
        static void SetText(TextView view, string text, ViewStates hidden)
        {
            view.Text = text ?? string.Empty;
            view.Visibility = string.IsNullOrEmpty(text) ? hidden : ViewStates.Visible;
        }

        /// <summary>
        /// The pin shows only when map use is on and the assessment can be placed: by its asset's
        /// shape and unique value, by the asset's coordinates, or by its own coordinates.
        /// </summary>
        bool IsMapEnabled(CAListVM item)
        {
            if (!mapViewEnabled) return false;
            if (item.ShapeFileId != null && !string.IsNullOrEmpty(item.UniqueValue)) return true;
            if (item.Asset != null && item.Asset.ShapeFileId != null && !string.IsNullOrEmpty(item.Asset.UniqueValue)) return true;
            if (item.Asset?.Address?.Latitude != null && item.Asset.Address.Longitude != null) return true;
            return item.Address?.Latitude != null && item.Address.Longitude != null;
        }

        public void ClearPadding(View view) => view.SetPadding(0, 0, 0, 0);

        public void AddPadding(View view) => view.SetPadding(0, 20, 0, 0);

        /// <summary>
        /// Replaces the list reference and rebinds every row; viewIds is kept.
        /// </summary>
        internal void UpdateList(List<CAListVM> list)
        {
            assessments = list;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            CAListViewHolder vh = null;
            try
            {
                vh = new CAListViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CAListItem, parent, false),
                    p => ItemClick?.Invoke(this, p), p => caClick?.Invoke(this, p), p => mapClick?.Invoke(this, p));
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return vh;
        }
    }

    /// <summary>
    /// Holds the views of one condition assessment card; the fixed icons are set once per holder.
    /// </summary>
    public class CAListViewHolder : RecyclerView.ViewHolder
    {
        public TextView txtStatus, txtNumber, txtType, txtDate, txtAsset, txtDivision, txtSupervisor, txtAssigned, txtComment, txtMap, txtMore;
        public LinearLayout llShowMore;

        public CAListViewHolder(View itemview, Action<int> moreListener, Action<int> caListener, Action<int> mapListener) : base(itemview)
        {
            txtStatus = itemview.FindViewById<TextView>(Resource.Id.ca_txt_status);
            txtNumber = itemview.FindViewById<TextView>(Resource.Id.ca_txt_number);
            txtType = itemview.FindViewById<TextView>(Resource.Id.ca_txt_type);
            txtDate = itemview.FindViewById<TextView>(Resource.Id.ca_txt_date);
            txtAsset = itemview.FindViewById<TextView>(Resource.Id.ca_txt_asset);
            txtDivision = itemview.FindViewById<TextView>(Resource.Id.ca_txt_division);
            txtSupervisor = itemview.FindViewById<TextView>(Resource.Id.ca_txt_supervisor);
            txtAssigned = itemview.FindViewById<TextView>(Resource.Id.ca_txt_assigned);
            txtComment = itemview.FindViewById<TextView>(Resource.Id.ca_txt_comment);
            txtMap = itemview.FindViewById<TextView>(Resource.Id.ca_txt_map);
            txtMore = itemview.FindViewById<TextView>(Resource.Id.ca_txt_more);
            llShowMore = itemview.FindViewById<LinearLayout>(Resource.Id.ca_ll_show_more);

            Context ctx = itemview.Context;
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtType, Resource.String.md_type, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtDate, Resource.String.icon_date, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtAsset, Resource.String.md_assets, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtDivision, Resource.String.icon_division, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtSupervisor, Resource.String.icon_user_profile, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtAssigned, Resource.String.icon_user_profile, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtComment, Resource.String.md_comments, Resource.Color.common_grey, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtMap, Resource.String.icon_fa_map_marker, Resource.Color.colorPrimary, 16, "quarevik.ttf");

            // LayoutPosition is read at tap time, so a recycled holder reports its current row.
            itemview.Click += (sender, e) => caListener(LayoutPosition);
            txtMore.Click += (sender, e) => moreListener(LayoutPosition);
            txtMap.Click += (sender, e) => mapListener(LayoutPosition);
        }
    }
}
