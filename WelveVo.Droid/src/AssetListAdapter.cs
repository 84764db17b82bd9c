/*
 * Shows a scrolling list of asset cards, each bound from an AssetListVM by a view holder that
 * finds and styles its child views once, when it is created. On every bind the adapter fills the
 * card's text, expands or collapses its extra-details section, loads the asset image (cached by
 * asset ID), and picks a background. In add-asset mode (either constructor flag set), the card
 * shows a selection check and highlights assets already in assetIds. In the other mode, it
 * highlights the card whose AssetID equals parentSRID. Taps are passed back to callers as row
 * positions through the ShowMoreClick and ItemClick events.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Java.Interop;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;
using WelveVo.Services;
using System;
using System.Collections.Generic;

namespace WelveVo.Droid
{
    public class AssetListAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        /// <summary>
        /// Compared with each row's AssetID only when neither add-asset flag is set; the matching
        /// card gets the highlight color.
        /// </summary>
        public int parentSRID;
        private bool isWOaddAsset;
        private bool isInspectionAssetAdd;
        /// <summary>
        /// Raised with the tapped row's layout position when the show-more toggle is tapped.
        /// </summary>
        public event EventHandler<int> ShowMoreClick;
        /// <summary>
        /// Raised with the tapped row's layout position when anywhere on the card is tapped.
        /// </summary>
        public event EventHandler<int> ItemClick;

        /// <summary>
        /// Asset IDs treated as already added in add-asset mode. It is replaced wholesale by
        /// UpdateDisableItem, and an empty list means no card is highlighted.
        /// </summary>
        private List<int> assetIds = new List<int>();
        private List<AssetListVM> assetLists;
        private readonly Activity context;
        private AssetInventoryService assetInventoryService;
        /// <summary>
        /// Asset IDs whose extra-details section is expanded; bind checks membership by AssetID, so
        /// expansion follows the asset rather than the row position.
        /// </summary>
        public List<int> viewIds = new List<int>();
        /// <summary>
        /// Image bytes keyed by AssetID. A load that returns null is stored as null too, so that
        /// asset is shown with the placeholder later without another load.
        /// </summary>
        Dictionary<int, byte[]> _imageDictionary = new Dictionary<int, byte[]>();


        public AssetListAdapter(Android.Support.V4.App.FragmentActivity activity, List<AssetListVM> _assetLists, bool isWOaddAsset, bool isInspectionAssetAdd)
        {
            this.isInspectionAssetAdd = isInspectionAssetAdd;
            this.isWOaddAsset = isWOaddAsset;
            context = activity;
            assetLists = _assetLists;
            assetInventoryService = AssetInventoryService.Instance;
        }


        /// <summary>
        /// Reads the current list reference, so it reflects whatever UpdateList last assigned.
        /// </summary>
        public override int ItemCount => assetLists.Count;

        /// <summary>
        /// Declared async void so the image can load without blocking the bind. The steps before
        /// the await take effect at once, and the image is set later. Any exception, including one
        /// from the load, is shown in an error dialog instead of propagating.
        /// </summary>
        public override async void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as AssetViewHolder;
            try
            {
                vh.HideTextView(assetLists[position]);

                // An expanded card uses the up chevron, shows the details section, and moves the
                // bottom padding from the main view onto the whole card. A collapsed card does the
                // reverse, so exactly one of the two views carries the padding.
                if (viewIds.Contains(assetLists[position].AssetID))
                {
                    vh.txt_show_more.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Top, Color.Gray, 9);
                    vh.rel_show_more.Visibility = ViewStates.Visible;
                    vh.ClearPadding(vh.viewMain);
                    vh.AddPadding(vh.rel_card);
                }
                else
                {
                    vh.txt_show_more.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9);
                    vh.rel_show_more.Visibility = ViewStates.Gone;
                    vh.AddPadding(vh.viewMain);
                    vh.ClearPadding(vh.rel_card);
                }

                // An ImageId of zero means there is no image to fetch, so the placeholder icon is
                // shown without calling the service.
                if (assetLists[position].ImageId != 0)
                {
                    if (_imageDictionary.ContainsKey(assetLists[position].AssetID))
                        assetLists[position].Image = _imageDictionary[assetLists[position].AssetID];
                    else
                    {
                        // The row is captured before the await, so the later check can compare the
                        // object instance that was loaded against whatever now sits at that
                        // position.
                        var asset = assetLists[position];
                        asset.Image = await this.assetInventoryService.LoadImageAsync(asset.AssetID, asset.ImageId);
                        _imageDictionary[asset.AssetID] = asset.Image;

                        // The holder may have been rebound to another row while the image loaded.
                        if (vh.AdapterPosition != position || position >= assetLists.Count || assetLists[position] != asset)
                            return;
                    }

                    // Reached either from the cache or after a load that still matches this
                    // holder. Null bytes fall through to the same placeholder that is used when
                    // there is no ImageId.
                    if (assetLists[position].Image != null)
                    {
                        // The whole byte array is decoded into a bitmap, which is stretched to
                        // fill the view with FitXy.
                        var bitmap = BitmapFactory.DecodeByteArray(assetLists[position].Image, 0, assetLists[position].Image.Length);
                        vh.img_asset.SetImageBitmap(bitmap);
                        vh.img_asset.SetScaleType(ImageView.ScaleType.FitXy);
                    }
                    else
                    {
                        vh.img_asset.SetImageDrawable(new FontDrawable(context, QuarevikFont.Quarevik_Assets, Color.White, 30));
                        vh.img_asset.SetScaleType(ImageView.ScaleType.Center);
                        vh.img_asset.SetBackgroundColor(Color.LightGray);
                    }
                }
                else
                {
                    vh.img_asset.SetImageDrawable(new FontDrawable(context, QuarevikFont.Quarevik_Assets, Color.White, 30));
                    vh.img_asset.SetScaleType(ImageView.ScaleType.Center);
                    vh.img_asset.SetBackgroundColor(Color.LightGray);
                }

                // Add-asset mode is on when either constructor flag is true; otherwise the
                // parentSRID highlight below applies.
                if (isWOaddAsset || isInspectionAssetAdd)
                {
                    /*background for selected icon*/
                    if (assetLists[position].IsSelected)
                    {
                        // Selected rows get a white check icon inside a filled blue oval.
                        // Unselected rows lose the icon and keep only the outlined oval, with the
                        // fourth argument changed from 1 to 0.
                        FontIcons.SetDrawableLeftIcon(context, vh.TxtCheck, Resource.String.icon_ok, Resource.Color.colorWhite, 20);
                        CustomColor.SetRoundedTextView(context, vh.TxtCheck, Android.Graphics.Drawables.ShapeType.Oval, 1, Resource.Color.colorText_blue, Resource.Color.colorWhite);
                    }
                    else
                    {
                        vh.TxtCheck.SetCompoundDrawables(null, null, null, null);
                        CustomColor.SetRoundedTextView(context, vh.TxtCheck, Android.Graphics.Drawables.ShapeType.Oval, 0, Resource.Color.colorText_blue, Resource.Color.colorWhite);
                    }

                    // When assetIds is empty every card is shown as not added, with its check
                    // visible and a white background.
                    if (assetIds.Count > 0)
                    {
                        // An already-added asset hides its check so it cannot be chosen again, and
                        // colors all three container views with the highlight. Others reset the
                        // same three views to white so that a recycled holder does not keep the
                        // highlight.
                        if (assetIds.Contains(assetLists[position].AssetID))
                        {
                            vh.TxtCheck.Visibility = ViewStates.Gone;
                            vh.rel_card.SetBackgroundColor(Color.ParseColor("#FAE9C9"));
                            vh.ItemView.SetBackgroundColor(Color.ParseColor("#FAE9C9"));
                            vh.rel_show_more.SetBackgroundColor(Color.ParseColor("#FAE9C9"));
                        }
                        else
                        {
                            vh.TxtCheck.Visibility = ViewStates.Visible;
                            vh.rel_card.SetBackgroundResource(Resource.Color.colorWhite);
                            vh.ItemView.SetBackgroundColor(Color.White);
                            vh.rel_show_more.SetBackgroundColor(Color.White);
                        }
                    }
                    else
                    {
                        vh.TxtCheck.Visibility = ViewStates.Visible;
                        vh.rel_card.SetBackgroundResource(Resource.Color.colorWhite);
                        vh.ItemView.SetBackgroundColor(Color.White);
                        vh.rel_show_more.SetBackgroundColor(Color.White);
                    }
                }
                else
                {
                    // Only the card and item view are recolored in this mode; the show-more
                    // section keeps whatever background it already has.
                    if (this.parentSRID == assetLists[position].AssetID)
                    {
                        vh.rel_card.SetBackgroundColor(Color.ParseColor("#FAE9C9"));
                        vh.ItemView.SetBackgroundColor(Color.ParseColor("#FAE9C9"));
                    }
                    else
                    {
                        vh.rel_card.SetBackgroundResource(Resource.Color.colorWhite);
                        vh.ItemView.SetBackgroundColor(Color.White);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are turned into a message by the exception helper and shown in a dialog
                // on the adapter's activity.
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Inflates the row layout without attaching it to the parent, because RecyclerView
        /// attaches it itself. The holder is wired to the two private relays that raise the public
        /// events. If inflation throws, the error is shown and null is returned.
        /// </summary>
        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            AssetViewHolder vh = null;

            try
            {
                vh = new AssetViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.rowview_asset_item, parent, false), OnClick, OnItemClick);
            }
            catch (Exception ex)
            {
                var err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return vh;
        }

        /// <summary>
        /// Relays a show-more tap to subscribers; nothing happens when no handler is attached.
        /// </summary>
        private void OnClick(int obj)
        {
            ShowMoreClick?.Invoke(this, obj);
        }

        private void OnItemClick(int obj)
        {
            this.ItemClick?.Invoke(this, obj);
        }

        /// <summary>
        /// Swaps the list reference and rebinds everything; changes made to the old list afterwards
        /// are not seen.
        /// </summary>
        internal void UpdateList(List<AssetListVM> list)
        {
            this.assetLists = list;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Replaces the row at index e and rebinds only that row. e must be a valid index in the
        /// current list, or the assignment throws.
        /// </summary>
        internal void UpdateItem(AssetListVM assetListVM, int e)
        {
            this.assetLists[e] = assetListVM;
            NotifyItemChanged(e);
        }

        /// <summary>
        /// Replaces the added-asset set and rebinds every row, since any card's highlight and check
        /// visibility may change.
        /// </summary>
        internal void UpdateDisableItem(List<int> _assetIds)
        {
            this.assetIds = _assetIds;
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Holds references to one card's child views so binding does not search the layout again. It
    /// also turns the two kinds of tap into position callbacks.
    /// </summary>
    public class AssetViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public TextView txt_number { get; private set; }
        public TextView txt_name { get; private set; }
        public TextView txt_class { get; private set; }
        public TextView txt_show_more { get; private set; }
        public ImageView img_asset { get; private set; }
        public TextView txt_inactive { get; private set; }
        public TextView txt_dept { get; private set; }
        public RelativeLayout rel_show_more { get; private set; }
        public LinearLayout viewLocation { get; private set; }
        public LinearLayout viewPurchCost { get; private set; }
        public LinearLayout viewPurchDate { get; private set; }
        public LinearLayout viewInstallDate { get; private set; }
        public LinearLayout viewWarrentyDate { get; private set; }
        public LinearLayout viewScanner { get; private set; }
        public LinearLayout viewDesc { get; private set; }
        public LinearLayout viewMain { get; private set; }
        public RelativeLayout rel_card { get; private set; }
        public TextView txt_location { get; private set; }
        public TextView txt_map { get; private set; }
        public TextView txt_purch_cost { get; private set; }
        public TextView txt_purch_date { get; private set; }
        public TextView txt_insall_date { get; private set; }
        public TextView txt_warranty_date { get; private set; }
        public TextView txt_qr_code { get; private set; }
        public TextView txt_desc { get; private set; }
        public TextView TxtCheck { get; set; }
        public LinearLayout srRowView;
        private readonly Context ctx;
        public TextView lblDesc { get; private set; }

        /// <summary>
        /// InitViews must run before SetDrawableLeftIcon, because the icons are applied to the
        /// views it finds. Both handlers read the layout position at tap time, not at construction,
        /// so they stay correct after the holder is recycled to another row.
        /// </summary>
        public AssetViewHolder(View itemview, Action<int> listener, Action<int> itemListener) : base(itemview)
        {
            InitViews(itemview);
            this.ctx = itemview.Context;
            this.SetDrawableLeftIcon(ctx);
            txt_show_more.Click += ((sender, e) =>
            {
                listener(base.LayoutPosition);
            });
            itemview.Click += ((sender, e) =>
            {
                itemListener(this.LayoutPosition);
            });
        }

        /// <summary>
        /// Finds every child view by its resource ID in the row layout. The last two lines start
        /// the card and the show-more section on white before any bind recolors them.
        /// </summary>
        private void InitViews(View itemView)
        {
            TxtCheck = itemView.FindViewById<TextView>(Resource.Id.txtCheck);

            viewMain = (LinearLayout)itemView.FindViewById(Resource.Id.viewMain);
            viewLocation = (LinearLayout)itemView.FindViewById(Resource.Id.viewLocation);
            viewPurchCost = (LinearLayout)itemView.FindViewById(Resource.Id.viewPurchCost);
            viewPurchDate = (LinearLayout)itemView.FindViewById(Resource.Id.viewPurchDate);
            viewInstallDate = (LinearLayout)itemView.FindViewById(Resource.Id.viewInstallDate);
            viewWarrentyDate = (LinearLayout)itemView.FindViewById(Resource.Id.viewWarrentyDate);
            viewScanner = (LinearLayout)itemView.FindViewById(Resource.Id.viewScanner);
            this.srRowView = (LinearLayout)itemView.FindViewById(Resource.Id.srRowView);
            viewDesc = (LinearLayout)itemView.FindViewById(Resource.Id.viewDesc);
            rel_card = itemView.FindViewById<RelativeLayout>(Resource.Id.rel_card);
            this.img_asset = itemView.FindViewById<ImageView>(Resource.Id.img_asset);

            txt_show_more = itemView.FindViewById<TextView>(Resource.Id.txt_show_more);
            txt_number = itemView.FindViewById<TextView>(Resource.Id.txt_number);
            txt_name = itemView.FindViewById<TextView>(Resource.Id.txt_name);
            txt_class = itemView.FindViewById<TextView>(Resource.Id.txt_class);
            txt_dept = itemView.FindViewById<TextView>(Resource.Id.txt_dept);
            txt_inactive = itemView.FindViewById<TextView>(Resource.Id.txt_inactive);

            rel_show_more = itemView.FindViewById<RelativeLayout>(Resource.Id.rel_show_more);

            txt_location = itemView.FindViewById<TextView>(Resource.Id.txt_location);
            txt_map = itemView.FindViewById<TextView>(Resource.Id.txt_map);
            txt_purch_cost = itemView.FindViewById<TextView>(Resource.Id.txt_purch_cost);
            txt_purch_date = itemView.FindViewById<TextView>(Resource.Id.txt_purch_date);
            txt_insall_date = itemView.FindViewById<TextView>(Resource.Id.txt_insall_date);
            txt_warranty_date = itemView.FindViewById<TextView>(Resource.Id.txt_warranty_date);
            txt_qr_code = itemView.FindViewById<TextView>(Resource.Id.txt_qr_code);
            lblDesc = itemView.FindViewById<TextView>(Resource.Id.lblDesc);
            txt_desc = itemView.FindViewById<TextView>(Resource.Id.txt_desc);

            rel_show_more.SetBackgroundResource(Resource.Color.colorWhite);
            rel_card.SetBackgroundResource(Resource.Color.colorWhite);
        }

        /// <summary>
        /// Adds a 16-size font icon to the left of each detail field, once per holder, because
        /// these icons do not depend on the bound asset.
        /// </summary>
        private void SetDrawableLeftIcon(Context ctx)
        {
            FontIcons.SetDrawableLeftIcon(ctx, txt_purch_date, Resource.String.quarevik_Calendar, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_insall_date, Resource.String.quarevik_Calendar, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_warranty_date, Resource.String.quarevik_Calendar, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_inactive, Resource.String.quarevik_Icon_Warning, Resource.Color.colorNegative, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_class, Resource.String.quarevik_Asset_Class, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_location, Resource.String.quarevik_Icon_Location, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_purch_cost, Resource.String.quarevik_Dollar, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_qr_code, Resource.String.quarevik_Icon_Scanner, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_dept, Resource.String.quarevik_Dept, Resource.Color.colorGrayDarken, 16);
            FontIcons.SetDrawableLeftIcon(ctx, txt_map, Resource.String.quarevik_Icon_Location, Resource.Color.colorNeutral, 16);
        }

        /// <summary>
        /// Fills all text for one asset and sets each optional field's visibility. Class and
        /// department use Invisible, so they keep their space when empty. The other optional rows
        /// use Gone and collapse, and every field is set in both branches so recycled holders show
        /// no stale values.
        /// </summary>
        public void HideTextView(AssetListVM asset)
        {
            txt_name.Text = asset.AssetName;
            txt_number.Text = asset.AssetNumber;

            // Whitespace-only class names count as empty here; department below uses
            // IsNullOrEmpty, so a department of spaces is still shown.
            if (!string.IsNullOrWhiteSpace(asset.AMClass))
            {
                txt_class.Visibility = ViewStates.Visible;
                txt_class.Text = asset.AMClass;
            }
            else
            {
                txt_class.Visibility = ViewStates.Invisible;
            }

            if (!string.IsNullOrEmpty(asset.Department))
            {
                txt_dept.Text = asset.Department;
                txt_dept.Visibility = ViewStates.Visible;
            }
            else
            {
                txt_dept.Visibility = ViewStates.Invisible;
            }

            if (asset.IsActive)
                txt_inactive.Visibility = ViewStates.Gone;
            else
            {
                txt_inactive.Visibility = ViewStates.Visible;
                txt_inactive.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblInActive");
            }

            // Both the address object and its text must be present for the location row to appear.
            if (asset.Address != null && !string.IsNullOrEmpty(asset.Address.Address))
            {
                txt_location.Text = asset.Address.Address;
                viewLocation.Visibility = ViewStates.Visible;
            }
            else
                viewLocation.Visibility = ViewStates.Gone;

            if (asset.PurchaseCost != null)
            {
                viewPurchCost.Visibility = ViewStates.Visible;
                // n2 formats with group separators and two decimals for the current culture, so a
                // cost of 1234.5 becomes "$1,234.50" in en-US after the caption.
                txt_purch_cost.Text = QuarevikAMCaption.Get("WarehouseInventory", "PLblAssetPurchaseCost") + " $" + asset.PurchaseCost.Value.ToString("n2");
            }
            else
                viewPurchCost.Visibility = ViewStates.Gone;

            if (asset.PurchaseDate != null)
            {
                viewPurchDate.Visibility = ViewStates.Visible;
                // The caption is joined directly to the date, which is written as two-digit day,
                // two-digit month, then four-digit year.
                txt_purch_date.Text = QuarevikAMCaption.Get("AssetInventory", "LblPurchasedOn") + asset.PurchaseDate.Value.ToString("dd/MM/yyyy");
            }
            else
                viewPurchDate.Visibility = ViewStates.Gone;

            if (asset.InstallDate != null)
            {
                viewInstallDate.Visibility = ViewStates.Visible;
                txt_insall_date.Text = QuarevikAMCaption.Get("AssetInventory", "LblInstalledOn") + asset.InstallDate.Value.ToString("dd/MM/yyyy");
            }
            else
                viewInstallDate.Visibility = ViewStates.Gone;

            if (asset.WarrantyExpiryDate != null)
            {
                viewWarrentyDate.Visibility = ViewStates.Visible;
                txt_warranty_date.Text = QuarevikAMCaption.Get("AssetInventory", "LblExpiresOn") + asset.WarrantyExpiryDate.Value.ToString("dd/MM/yyyy");
            }
            else
                viewWarrentyDate.Visibility = ViewStates.Gone;

            // ScanCodeNo is checked through ToString, so a value whose text is blank hides the
            // scanner row just as null does.
            if (asset.ScanCodeNo != null && !string.IsNullOrWhiteSpace(asset.ScanCodeNo.ToString()))
            {
                viewScanner.Visibility = ViewStates.Visible;
                txt_qr_code.Text = asset.ScanCodeNo.ToString();
            }
            else
                viewScanner.Visibility = ViewStates.Gone;

            if (!string.IsNullOrWhiteSpace(asset.SecondaryName))
            {
                viewDesc.Visibility = ViewStates.Visible;
                txt_desc.Text = asset.SecondaryName;
            }
            else
                viewDesc.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// SetPadding takes pixels; this clears all four sides.
        /// </summary>
        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }

        /// <summary>
        /// Sets 20 pixels of bottom padding only and zero on the other sides, replacing any padding
        /// set before.
        /// </summary>
        public void AddPadding(View view)
        {
            view.SetPadding(0, 0, 0, 20);
        }
    }
}
