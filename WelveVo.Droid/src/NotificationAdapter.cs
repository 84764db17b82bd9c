using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models;

namespace WelveVo.Droid
{
    /// <summary>
    /// Lists the user's alerts (row_notification): an icon for the kind of record the alert is
    /// about, its text and date. Unread alerts are shaded with dark bold text, read ones plain and
    /// grey. ItemClick carries the tapped position.
    /// </summary>
    public class NotificationAdapter : RecyclerView.Adapter
    {
        Activity activity;
        List<NotificationAlertVM> alerts;
        public event EventHandler<int> ItemClick;

        public NotificationAdapter(Activity _activity, List<NotificationAlertVM> _alerts)
        {
            activity = _activity;
            alerts = _alerts ?? new List<NotificationAlertVM>();
        }

        public override int ItemCount => alerts.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as NotificationViewHolder;
            try
            {
                var item = alerts[position];
                vh.txtText.Text = item.Text ?? string.Empty;
                vh.txtDate.Text = item.CreatedDate.HasValue ? item.CreatedDate.Value.ToDateTimeString() : string.Empty;
                vh.txtDate.Visibility = item.CreatedDate.HasValue ? ViewStates.Visible : ViewStates.Gone;
                AndroidHelper.FontIcons.SetDrawableLeftIcon(activity, vh.txtIcon, IconFor(item.EntityType), item.Read ? Resource.Color.common_grey : Resource.Color.colorPrimary, 20, "quarevik.ttf");
                // Both states are set on every bind because holders are recycled.
                vh.llRow.SetBackgroundResource(item.Read ? Resource.Color.common_white : Resource.Color.VeryLightGray);
                vh.txtText.SetTypeface(null, item.Read ? TypefaceStyle.Normal : TypefaceStyle.Bold);
                vh.txtText.SetTextColor(item.Read ? Color.Gray : Color.Black);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Entity types as the alerts carry them: AI asset, WO work order, SR service request, IN
        /// inspection, CA condition assessment; anything else gets the bell.
        /// </summary>
        static int IconFor(string entityType)
        {
            switch (entityType)
            {
                case "AI": return Resource.String.md_assets;
                case "WO": return Resource.String.work_order;
                case "SR": return Resource.String.service_request;
                case "IN": return Resource.String.material_list_text_check;
                case "CA": return Resource.String.quarevik_clipboard;
                default: return Resource.String.Bell;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            NotificationViewHolder vh = null;
            try
            {
                vh = new NotificationViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_notification, parent, false),
                    p => ItemClick?.Invoke(this, p));
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return vh;
        }

        /// <summary>
        /// Takes the caller's list as is (a new page appended, or a reloaded tab) and redraws every
        /// row.
        /// </summary>
        internal void UpdateList(List<NotificationAlertVM> list)
        {
            alerts = list ?? new List<NotificationAlertVM>();
            NotifyDataSetChanged();
        }
    }

    public class NotificationViewHolder : RecyclerView.ViewHolder
    {
        public LinearLayout llRow;
        public TextView txtIcon, txtText, txtDate;

        public NotificationViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            llRow = itemview.FindViewById<LinearLayout>(Resource.Id.ll_notification_row);
            txtIcon = itemview.FindViewById<TextView>(Resource.Id.txt_notification_icon);
            txtText = itemview.FindViewById<TextView>(Resource.Id.txt_notification_text);
            txtDate = itemview.FindViewById<TextView>(Resource.Id.txt_notification_date);
            itemview.Click += (sender, e) => listener(LayoutPosition);
        }
    }
}
