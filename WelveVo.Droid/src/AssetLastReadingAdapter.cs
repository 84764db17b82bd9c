/*
 * Fills a ListView with asset meter readings, one row for each reading, showing its short date,
 * its value and its meter type. A null list, passed to the constructor or to UpdateList, is
 * replaced by an empty list, so Count and the indexer need no null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;

namespace WelveVo.Droid
{
    public class AssetLastReadingAdapter : BaseAdapter<AssetReadingVM> {
        Activity context;
        List<AssetReadingVM> items;

        public AssetLastReadingAdapter(Activity _fragment, List<AssetReadingVM> _items)
        {
            context = _fragment;
            items = _items == null ? new List<AssetReadingVM>() : _items; ;
        }


        public override AssetReadingVM this[int position]
        {
            get { return items[position]; }
        }

        public override int Count
        {
            get { return items.Count(); }
        }

        /// <summary>
        /// Row IDs are only positions, so they do not stay tied to a reading after UpdateList.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            try
            {
                // A fresh row is inflated on every call instead of filling convertView. Any
                // exception while filling it is swallowed and the row is returned as far as it
                // got. If inflation itself throws, convertView is returned unchanged.
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_asset_last_reading, parent, false);
                var item = this[position];
                view.FindViewById<TextView>(Resource.Id.tvRowReadingDate).Text = item.ReadingDate.ToShortDateString();
                view.FindViewById<TextView>(Resource.Id.tvRowReading).Text = item.Reading.ToString();
                view.FindViewById<TextView>(Resource.Id.tvRowMeteType).Text = item.MeterType;

            }
            catch (Exception) { }
            return view;
        }

        internal void UpdateList(List<AssetReadingVM> assetReading)
        {
            items = assetReading == null ? new List<AssetReadingVM>() : assetReading;
            NotifyDataSetChanged();
        }
    }
}
