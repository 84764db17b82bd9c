/*
 * Lists work-order tasks for one fragment, identified by a caption string, and fills only the rows
 * whose task completion matches that fragment. OnCreateViewHolder inflates the row and gives the
 * holder three callbacks: checkbox taps raise ShowOnChecked, taps on the check-mark image raise
 * ShowOnUnChecked and row taps raise ItemClick, each with the row's position. OnBindViewHolder
 * passes every row to ScheduledTask, which decides visibility and content. UpdateList replaces the
 * tasks and rebinds all rows.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;


using WelveVo.Models.WorkOrder;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    public class ScheduledAdapter : RecyclerView.Adapter
    {
        private Context context;
        private List<WorkOrderTaskVM> wotask;
        public List<int> viewIds = new List<int>();
        /// <summary>
        /// Compared with the localized Scheduled and Completed captions on every bind; it must be
        /// non-null because Equals is called on it.
        /// </summary>
        private string fragmentName;
        public event EventHandler<int> ShowOnChecked;
        public event EventHandler<int> ShowOnUnChecked;
        public event EventHandler<int> ItemClick;


        /// <summary>
        /// Counts every task, including those whose rows ScheduledTask collapses by hiding all
        /// their views.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                return wotask.Count;
            }
        }
        public ScheduledAdapter(Context _context, List<WorkOrderTaskVM> _wotask, string _fragmentName)
        {
            this.wotask = _wotask;
            this.context = _context;
            this.fragmentName = _fragmentName;
        }

        /// <summary>
        /// A row is filled only when the task is incomplete in the Scheduled fragment or complete
        /// in the Completed fragment; for example, a task whose IsComplete is null reads as false,
        /// so in the Completed fragment all its views are hidden.
        /// </summary>
        private void ScheduledTask(ScheduledAdapterViewHolder holder, int position)
        {
            bool isWOComplete = wotask[position].IsComplete.GetValueOrDefault();

            if ((!isWOComplete && fragmentName.Equals(QuarevikAMCaption.Get("WorkOrder", "LblScheduled"))) ||
                (isWOComplete && fragmentName.Equals(QuarevikAMCaption.Get("WorkOrder", "LblCompleted"))))
            {
                // Completed rows show a green check-mark image instead of a usable checkbox: the
                // checkbox loses its button drawable and is disabled, so it cannot be ticked.
                if (fragmentName.Equals(QuarevikAMCaption.Get("WorkOrder", "LblCompleted")))
                {
                    AndroidHelper.FontIcons.SetIconForImageView(this.context, holder.Img_check_mark,
                                                   Resource.String.quarevik_check,
                                                   Resource.Color.color_primary,
                                                   16);
                    CustomColor.SetRoundedImageView(this.context, holder.Img_check_mark, Android.Graphics.Drawables.ShapeType.Oval, 0,
                                                     Resource.Color.color_task_order_complete_green, Resource.Color.color_task_order_complete_green, 0);
                    holder.chkboxtask.SetButtonDrawable(null);
                    holder.Img_check_mark.Visibility = ViewStates.Visible;
                    holder.chkboxtask.Enabled = false;
                }
                else
                {
                    holder.Img_check_mark.Visibility = ViewStates.Gone;
                    holder.chkboxtask.Enabled = true;
                }


                holder.label_due.Text = QuarevikAMCaption.Get("Common", "LblDue");

                // The due label and the date are shown or hidden together; the date uses a
                // two-digit day followed by the culture's abbreviated month name.
                if (wotask[position].TaskEndDate != null)
                {
                    holder.task_end_date.Text = wotask[position].TaskEndDate.Value.ToString("dd MMM");
                    holder.task_end_date.Visibility = ViewStates.Visible;
                    holder.label_due.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.task_end_date.Visibility = ViewStates.Gone;
                    holder.label_due.Visibility = ViewStates.Gone;
                }

                // Names and descriptions made only of whitespace count as empty and hide their
                // views.
                if (!string.IsNullOrWhiteSpace(wotask[position].TaskName))
                {
                    holder.task_name.Text = wotask[position].TaskName;
                    holder.task_name.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.task_name.Visibility = ViewStates.Gone;
                }

                if (!string.IsNullOrWhiteSpace(wotask[position].Description))
                {
                    holder.task_description.Text = wotask[position].Description;
                    holder.task_description.Visibility = ViewStates.Visible;
                }
                else
                {
                    holder.task_description.Visibility = ViewStates.Gone;
                }

                holder.chkboxtask.Visibility = ViewStates.Visible;
            }
            else
            {
                holder.chkboxtask.Visibility = ViewStates.Gone;
                holder.Img_check_mark.Visibility = ViewStates.Gone;
                holder.task_name.Visibility = ViewStates.Gone;
                holder.task_description.Visibility = ViewStates.Gone;
                holder.label_due.Visibility = ViewStates.Gone;
                holder.task_end_date.Visibility = ViewStates.Gone;
            }
            // Every bind unticks the checkbox, so a tick lasts only until the row is rebound or
            // recycled.
            holder.chkboxtask.Checked = false;

        }

        internal void UpdateList(List<WorkOrderTaskVM> tasks)
        {
            this.wotask = tasks;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            ScheduledAdapterViewHolder viewHolder = null;
            try
            {
                var itemView = LayoutInflater.From(parent.Context).
                       Inflate(Resource.Layout.repair_works_items, parent, false);

                viewHolder = new ScheduledAdapterViewHolder(itemView, ChkBoxClick,
                                              TaskClick, ChkBoxUnChecked);
            }
            catch (Exception ex)
            {
                var messageError = QuarevikAMExceptionHelper.Handle(ex);
                // The cast expects the constructor's context to be an Activity so that the error
                // dialog can be shown.
                DialogAlert.Show((global::Android.App.Activity)this.context, messageError, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as ScheduledAdapterViewHolder;
            this.ScheduledTask(vh, position);
        }
        /// <summary>
        /// Raised on each checkbox tap, whether that tap ticks the box or unticks it.
        /// </summary>
        void ChkBoxClick(int obj)
        {
            if (ShowOnChecked != null)
                ShowOnChecked(this, obj);
        }
        void TaskClick(int obj)
        {
            if (ItemClick != null)
                ItemClick(this, obj);
        }
        void ChkBoxUnChecked(int obj)
        {
            if (ShowOnUnChecked != null)
                ShowOnUnChecked(this, obj);
        }
    }

    public class ScheduledAdapterViewHolder : RecyclerView.ViewHolder
    {
        public CheckBox chkboxtask;
        public TextView task_name;
        public TextView task_description;
        public TextView label_due;        
        public TextView task_end_date;
        public ImageView Img_check_mark;
        public ScheduledAdapterViewHolder(View view, Action<int> chkboxclick,
                                        Action<int> itemclick, Action<int> showonunchecked) : base(view)
        {
            chkboxtask = view.FindViewById<CheckBox>(Resource.Id.chkboxtask);
            this.Img_check_mark = view.FindViewById<ImageView>(Resource.Id.img_checkMark);
            task_name = view.FindViewById<TextView>(Resource.Id.txtnameofroute);
            task_description = view.FindViewById<TextView>(Resource.Id.txt_description);
            label_due = view.FindViewById<TextView>(Resource.Id.lbl_due);
            task_end_date = view.FindViewById<TextView>(Resource.Id.storecode);
            // The handlers read LayoutPosition at tap time, so a recycled holder reports its
            // current row.
            chkboxtask.Click += (sender, e) => chkboxclick(base.LayoutPosition);
            view.Click += (sender, e) => itemclick(base.LayoutPosition);
            Img_check_mark.Click += (sender, e) => showonunchecked(base.LayoutPosition);


        }
    }
}
