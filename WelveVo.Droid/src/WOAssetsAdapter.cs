/*
 * Shows work-order assets in a RecyclerView, one row per asset with number, name, class, category
 * and a completion marker. OnCreateViewHolder inflates the row and gives the holder two callbacks
 * that raise ItemClick and ItemLongClick with the row's position; OnBindViewHolder fills the
 * holder from the asset at that position. UpdateItem replaces one asset and redraws only its row,
 * while UpdateList swaps the whole list. Exceptions during creation or binding are shown in an
 * alert dialog instead of being thrown.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.WorkOrder;
using System;
using System.Collections.Generic;

namespace WelveVo.Droid
{
    public class WOAssetsAdapter : RecyclerView.Adapter
    {
        private List<WorkOrderAssetVM> assetlist;
        FragmentActivity activity;
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> ItemLongClick;

        public WOAssetsAdapter(FragmentActivity activity, List<WorkOrderAssetVM> list)
        {
            this.activity = activity;
            this.assetlist = list;
        }

        /// <summary>
        /// Ids equal positions, so an asset's id changes whenever it moves within the list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            WOAssetsAdapterViewHolder vh = holder as WOAssetsAdapterViewHolder;

            try
            {
                // Each text view is set to Visible or Gone in both branches because a recycled
                // holder may still carry a previous asset's state; a null or empty string hides
                // the view.
                if (string.IsNullOrEmpty(assetlist[position].AssetNumber))
                    vh.AssetNumber.Visibility = ViewStates.Gone;
                else
                {
                    vh.AssetNumber.Text = assetlist[position].AssetNumber;
                    vh.AssetNumber.Visibility = ViewStates.Visible;
                }

                if (string.IsNullOrEmpty(assetlist[position].AssetName))
                    vh.AssetName.Visibility = ViewStates.Gone;
                else
                {
                    vh.AssetName.Text = assetlist[position].AssetName;
                    vh.AssetName.Visibility = ViewStates.Visible;
                }

                if (string.IsNullOrEmpty(assetlist[position].AMClass))
                    vh.AssetClass.Visibility = ViewStates.Gone;
                else
                {
                    vh.AssetClass.Text = assetlist[position].AMClass;
                    vh.AssetClass.Visibility = ViewStates.Visible;
                }

                // The category value is displayed in the holder's AssetLocation view.
                if (string.IsNullOrEmpty(assetlist[position].AMCategory))
                    vh.AssetLocation.Visibility = ViewStates.Gone;
                else
                {
                    vh.AssetLocation.Text = assetlist[position].AMCategory;
                    vh.AssetLocation.Visibility = ViewStates.Visible;
                }

                // A null IsComplete counts as not complete: null and false both take the else
                // branch, and only true shows the green icon.
                if (assetlist[position].IsComplete.HasValue && assetlist[position].IsComplete.Value)
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(activity, vh.TxtCheck,
                                                               Resource.String.quarevik_location2,
                                                               Resource.Color.color_task_order_complete_green, 20, "quarevik.ttf");
                    CustomColor.SetRoundedTextView(activity, vh.TxtCheck, ShapeType.Oval, 1,
                                                    Resource.Color.color_primary, Resource.Color.color_task_order_pending_orange, 0);
                }
                else
                {
                    // Clearing the compound drawables removes an icon left by an earlier complete
                    // asset bound to this recycled holder; the rounded background differs from the
                    // complete case only in its last argument.
                    vh.TxtCheck.SetCompoundDrawables(null, null, null, null);
                    CustomColor.SetRoundedTextView(activity, vh.TxtCheck, ShapeType.Oval, 1,
                                                    Resource.Color.color_primary, Resource.Color.color_task_order_pending_orange, 1);
                }

                vh.AssetImage.SetImageDrawable(new FontDrawable(activity, QuarevikFont.Quarevik_Assets,
                                                               Color.White, 30,
                                                               "quarevik.ttf"));
            }
            catch (Exception ex)
            {
                var messageError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, messageError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            WOAssetsAdapterViewHolder vh = null;

            try
            {
                View itemView = LayoutInflater.From(parent.Context).
                   Inflate(Resource.Layout.ChecksheetList_Maintenance_item, parent, false);

                vh = new WOAssetsAdapterViewHolder(itemView, OnItemClick, OnItemLongClick);
            }
            catch (Exception ex)
            {
                var messageError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, messageError, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return vh;
        }
        void OnItemClick(int obj)
        {
            if (ItemClick != null)
                ItemClick(this, obj);
        }
        void OnItemLongClick(int obj)
        {
            if (ItemLongClick != null)
                ItemLongClick(this, obj);
        }

        public override int ItemCount
        {
            get { return assetlist.Count; }
        }

        /// <summary>
        /// Writes the new asset at index e and rebinds only that row; e must lie between 0 and
        /// Count - 1, or the list indexer throws ArgumentOutOfRangeException outside any catch.
        /// </summary>
        internal void UpdateItem(WorkOrderAssetVM workOrderAssetVM, int e)
        {
            this.assetlist[e] = workOrderAssetVM;
            this.NotifyItemChanged(e);
        }

        /// <summary>
        /// Swaps the list reference and rebinds every row; ItemCount follows the new list.
        /// </summary>
        public void UpdateList(List<WorkOrderAssetVM> list)
        {
            this.assetlist = list;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Looks up the row's views once and wires its taps; a tap on TxtCheck raises the same
        /// callback as a tap on the row, so subscribers cannot tell the two apart.
        /// </summary>
        public class WOAssetsAdapterViewHolder : RecyclerView.ViewHolder
        {
            public ImageView AssetImage;
            public TextView AssetNumber { get; set; }
            public TextView AssetName { get; set; }
            public TextView AssetClass { get; set; }
            public TextView AssetLocation { get; set; }
            public TextView TxtCheck { get; set; }

            public WOAssetsAdapterViewHolder(View itemview, Action<int> itemlistener, Action<int> itemLongClickListener)
               : base(itemview)
            {
                AssetImage = itemview.FindViewById<ImageView>(Resource.Id.svg_assets);
                AssetNumber = itemview.FindViewById<TextView>(Resource.Id.txt_asset_id);
                AssetName = itemview.FindViewById<TextView>(Resource.Id.txt_assetname);
                AssetClass = itemview.FindViewById<TextView>(Resource.Id.txt_assettype);
                AssetLocation = itemview.FindViewById<TextView>(Resource.Id.txt_assetlocation);
                TxtCheck = itemview.FindViewById<TextView>(Resource.Id.txt_check);
                SetDrawableLeftIcon(itemview.Context);
                TxtCheck.Click += (sender, e) => itemlistener(base.LayoutPosition);
                itemview.Click += (sender, e) => itemlistener(base.LayoutPosition);
                itemview.LongClick += (sender, e) => itemLongClickListener(base.LayoutPosition);
            }

            /// <summary>
            /// These icons and the rounded image background do not depend on the asset, so they are
            /// set once per holder here rather than on each bind.
            /// </summary>
            private void SetDrawableLeftIcon(Android.Content.Context context)
            {
                AndroidHelper.FontIcons.SetDrawableLeftIcon(context, AssetClass, Resource.String.quarevik_clipboard, Resource.Color.color_on_background, 16, "quarevik.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(context, AssetLocation, Resource.String.quarevik_Location, Resource.Color.color_on_background, 16, "quarevik.ttf");
                CustomColor.SetRoundedImageView(context, AssetImage, ShapeType.Rectangle, 45,
                                              Resource.Color.color_background_header_image, Resource.Color.color_primary, 0);
            }
        }

    }
}
