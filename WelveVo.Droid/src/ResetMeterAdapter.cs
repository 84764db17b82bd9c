/*
 * Fills a ListView with meter types, each row showing a label and a checkbox. The constructor
 * drops the first entry of the list it is given before showing it. Each row's checkbox is ticked
 * when its item is in selectedItems. The checkbox Tag is set to the row position so code reacting
 * to the checkbox can find the item. UpdateList swaps in a new list as given and redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.Lang;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using static Android.Widget.CompoundButton;

namespace WelveVo.Droid
{
    public class ResetMeterAdapter : BaseAdapter<LookupVM>
    {
        Android.Support.V4.App.FragmentActivity fragment;
        List<LookupVM> items;
        ResetMeterAdapterViewHolder viewHolder;
        public event EventHandler<int> ItemClick;
        /// <summary>
        /// Checked state comes only from this list on every bind, so a row's box stays in step with
        /// it when views are reused.
        /// </summary>
        public List<LookupVM> selectedItems = new List<LookupVM>();
        public ResetMeterAdapter(Android.Support.V4.App.FragmentActivity activity, List<LookupVM> _items)
        {
            this.fragment = activity;
            // This changes the caller's own list, and an empty list throws
            // ArgumentOutOfRangeException here.
            _items.RemoveAt(0);
            this.items = _items;
        }

        public override LookupVM this[int position]
        {
            get { return items[position]; }
        }

        public override int Count => items.Count();

        public override long GetItemId(int position) => position;
        /// <summary>
        /// Exceptions are rethrown unchanged, so failures here reach the caller.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            var item = items[position];
            try
            {
                if (view == null)
                {
                    view = fragment.LayoutInflater.Inflate(Resource.Layout.reset_meter_row, parent, false);
                    viewHolder = new ResetMeterAdapterViewHolder();
                    viewHolder.meterType = view.FindViewById<TextView>(Resource.Id.meterType);
                    viewHolder.checkBox = view.FindViewById<CheckBox>(Resource.Id.meterCheckBox);
                    view.Tag = viewHolder;
                    // Also stores each child view under its own id, in addition to the holder set
                    // as the main Tag.
                    view.SetTag(Resource.Id.meterType, viewHolder.meterType);
                    view.SetTag(Resource.Id.meterCheckBox, viewHolder.checkBox);
                }
                else
                {
                    viewHolder = (ResetMeterAdapterViewHolder)view.Tag;
                }

                if (selectedItems.Contains(item))
                {
                    viewHolder.checkBox.Checked = true;
                }
                else
                {
                    viewHolder.checkBox.Checked = false;
                }
                // Set again on every bind, because a reused checkbox would otherwise still carry
                // the position of its earlier row.
                viewHolder.checkBox.Tag = position;
                viewHolder.meterType.Text = item.Text;
            }
            catch (System.Exception)
            {
                throw;
            }

            return view;
        }

        /// <summary>
        /// Unlike the constructor, this does not remove the first entry, and selectedItems is left
        /// as it is.
        /// </summary>
        internal void UpdateList(List<LookupVM> meterType)
        {
            items = meterType;
            NotifyDataSetChanged();
        }

        public class ResetMeterAdapterViewHolder : Java.Lang.Object
        {
            public TextView meterType;
            public CheckBox checkBox;
        }

    }
}
