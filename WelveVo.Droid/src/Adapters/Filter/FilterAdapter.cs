/*
 * Shows a list of filter options in a RecyclerView and reports taps on them. OnCreateViewHolder
 * inflates a card for each row and gives the holder a callback to OnClick, so a tap on a row
 * raises ItemClick with that row's position. AddData fills a card from one LookupVM. For
 * first-level options, it also counts how many custom filters in the shared
 * QuarevikAMFilter.filters collection target that option.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util.Logging;
using WelveVo.Helpers;
using WelveVo.Models.Common;

namespace WelveVo.Droid.Adapters.Filter
{
    public class FilterAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Raised with the adapter position of the tapped row; subscribers index their own list
        /// with it.
        /// </summary>
        public event EventHandler<int> ItemClick;
        private List<LookupVM> filterItems;
        private readonly Context context;

        public override int ItemCount => filterItems.Count;

        public FilterAdapter(Context context, List<LookupVM> filterItems)
        {
            this.context = context;
            this.filterItems = filterItems;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            FilterAdapterViewHolder vh = holder as FilterAdapterViewHolder;
            vh.AddData(filterItems[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cardview_filter_select, parent, false);

            // The holder receives only this callback, not the adapter itself.
            void _OnClick(int obj) => OnClick(obj);

            return new FilterAdapterViewHolder(itemView, _OnClick);
        }

        void OnClick(int obj)
        {
            if (ItemClick != null)
                ItemClick(this, obj);
        }
    }

    public class FilterAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView Txt_Categories { get; set; }
        public TextView Txt_More { get; set; }
        public TextView Txt_count { get; set; }

        public FilterAdapterViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            InitViews(itemView);

            // LayoutPosition is read at click time, so the reported index follows the row's
            // current place even after the row is rebound.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }

        void InitViews(View view)
        {
            Txt_Categories = view.FindViewById<TextView>(Resource.Id.Txt_Categories);
            Txt_count = view.FindViewById<TextView>(Resource.Id.Txt_count);
            Txt_More = view.FindViewById<TextView>(Resource.Id.Txt_More);

            AndroidHelper.FontIcons.SetDrawableRightIcon(view.Context, Txt_More, Resource.String.icon_filter_chevron_down, Resource.Color.primary_dark, 18);
        }

        internal void AddData(LookupVM filterItem)
        {
            // The header line is hidden when FilterName is blank, but when it is shown it displays
            // Text, not FilterName.
            if (string.IsNullOrWhiteSpace(filterItem.FilterName))
                Txt_Categories.Visibility = ViewStates.Gone;
            else
            {
                Txt_Categories.Visibility = ViewStates.Visible;
                Txt_Categories.Text = filterItem.Text;
            }

            Txt_More.Visibility = ViewStates.Visible;

            int num = 0;
            // The count badge is only set for first-level options.
            if (filterItem.IsFirstLevel)
            {

                foreach (WelveVo.Helpers.Filters.EntityFilter entityFilter in QuarevikAMFilter.filters)
                {
                    foreach (WelveVo.Helpers.Paging.EntityFilterItem filterItem2 in entityFilter.CustomFilters)
                    {
                        // A custom filter matches when its Property, joined with dots, equals
                        // OptionName. If two applied custom filters match, the badge shows 2.
                        if (string.Join(".", filterItem2.Property) == filterItem.OptionName)
                        {
                            num++;
                        }
                    }
                }

                // Both spellings of the department option hide the badge, although the count is
                // still written into it below.
                if (filterItem.OptionName == "DepartmentID" || filterItem.OptionName == "DepartmentId")
                {
                    Txt_count.Visibility = ViewStates.Gone;
                }
                else
                {
                    Txt_count.Visibility = ViewStates.Visible;
                }

                Txt_count.Text = num.ToString();
            }
        }
    }
}
