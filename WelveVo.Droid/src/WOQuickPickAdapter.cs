/*
 * Shows work order quick-pick entries by FilterName in a RecyclerView, with a check mark on rows
 * whose QuickPickPreferenceID is in selectedIDS. A tap on the row or on its check view reports the
 * layout position through ItemClick. The adapter never changes selectedIDS itself, so the handler
 * has to update that list and ask for the row to be redrawn.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Droid
{
    public class WOQuickPickAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        Activity activity;
        List<WOQuickPickVM> woQuickPickList;
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Public, and changed from outside the adapter. A change shows only after the affected
        /// rows are bound again.
        /// </summary>
        public List<int> selectedIDS = new List<int>();

        public WOQuickPickAdapter(Activity _activity, List<WOQuickPickVM> _woQuickPickList)
        {
            woQuickPickList = _woQuickPickList;
            activity = _activity;
        }

        public override int ItemCount
        {
            get { return woQuickPickList.Count; }
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            WOQuickPickViewHolder view = holder as WOQuickPickViewHolder;
            view.txtFilterName.Text = woQuickPickList[position].FilterName;

            if (selectedIDS.Contains(woQuickPickList[position].QuickPickPreferenceID))
            {
                FontIcons.SetDrawableLeftIcon(activity, view.txtCheck, Resource.String.checked_, Resource.Color.orange, 20);
                CustomColor.SetRoundedTextView(activity, view.txtCheck, ShapeType.Oval, 1f, Resource.Color.fab1, Resource.Color.orange);
            }
            else
            {
                // Clearing the drawables matters because holders are reused, and a row that was
                // checked would otherwise keep the icon. The oval is still drawn, with an extra
                // final argument of 1.
                view.txtCheck.SetCompoundDrawables(null, null, null, null);
                CustomColor.SetRoundedTextView(activity, view.txtCheck, ShapeType.Oval, 1f, Resource.Color.fab1, Resource.Color.orange, 1);
            }
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_wo_quick_pick, parent, false);
            return new WOQuickPickViewHolder(view, OnClick);
        }

        void OnClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }
    }
    public class WOQuickPickViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public TextView txtFilterName { get; set; }
        public TextView txtCheck { get; set; }

        public WOQuickPickViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            InitViews(itemView);
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
            // The check view reports the same position as the row, so tapping either one raises
            // ItemClick with the same index.
            txtCheck.Click += (sender, e) => listener(base.LayoutPosition);
        }

        private void InitViews(View view)
        {
            txtFilterName = view.FindViewById<TextView>(Resource.Id.RowWopickName);
            txtCheck = view.FindViewById<TextView>(Resource.Id.RowWopickChecked);
        }
    }
}
