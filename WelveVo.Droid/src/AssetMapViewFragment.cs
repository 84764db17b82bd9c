/*
 * Shows one asset's details in a bottom sheet dialog, using one of two layouts chosen by the
 * isAssetOnWO flag passed to the constructor. For a work-order asset, OnCreateView inflates a
 * compact layout through InitAssetViews, and OnActivityCreated fills it from the WorkOrderAssetVM
 * through SetView; its detail link closes the sheet and hands the asset to the EsriMapFragment
 * found by tag. Otherwise a fuller layout is inflated through InitViews and SetDrawableLeftIcon,
 * and SetViewAsync fills it from the AssetListVM, loads the image through AssetInventoryService,
 * caches the bytes per asset ID and wires an expand/collapse toggle. The view fields are set in
 * OnCreateView and read in OnActivityCreated, so the fill methods depend on that order. Most
 * methods catch exceptions, pass them to QuarevikAMExceptionHelper and show an error dialog
 * instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// The view fields are public and are set only by the init method that matches the inflated
    /// layout, so fields that belong only to the other layout stay null.
    /// </summary>
    public class AssetMapViewFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Data source for the full layout; when it is null and isAssetOnWO is false,
        /// OnActivityCreated fills nothing.
        /// </summary>
        private AssetListVM selectedAsset;
        private GisService gisService;
        public ImageView img_asset { get; private set; }
        public TextView txt_number, txt_name, txt_class,txt_show_more, txt_inactive, txt_dept,
                        txt_location, txt_map, txt_purch_cost,txt_purch_date, txt_insall_date, txt_warranty_date, txt_qr_code, txt_desc, TxtCheck,lblDesc;
        public LinearLayout viewLocation, viewPurchCost, viewPurchDate, viewInstallDate, viewWarrentyDate, viewScanner, viewDesc, viewMain,srRowView;
        public RelativeLayout rel_card, rel_show_more;
        /// <summary>
        /// Image bytes keyed by AssetID for this fragment instance; a null result from the service
        /// is stored as well, so a later fill for the same asset reuses null instead of loading
        /// again.
        /// </summary>
        private Dictionary<int, byte[]> _imageDictionary = new Dictionary<int, byte[]>();

        /// <summary>
        /// False for the default constructor, so a recreated fragment takes the full-layout branch
        /// until OnCreate dismisses it.
        /// </summary>
        bool isAssetOnWO;
        AppCompatActivity activity;
        /// <summary>
        /// Data source for the compact work-order layout, read by SetView and handed on by the
        /// detail link.
        /// </summary>
        WorkOrderAssetVM asset;
        TextView txtAssetDetail, txtClose;
        public static string location = string.Empty;
        AssetInventoryService assetInventoryService;

        /// <summary>
        /// State is passed through constructor fields rather than arguments; when the system
        /// recreates the fragment with its default constructor, the sheet closes itself.
        /// </summary>
        public AssetMapViewFragment(WorkOrderAssetVM asset, bool isAssetOnWO, AssetListVM selectedAsset)
        {
            gisService = GisService.Instance;
            this.isAssetOnWO = isAssetOnWO;
            this.asset = asset;
            assetInventoryService = AssetInventoryService.Instance;
            this.selectedAsset = selectedAsset;
        }

        // Used by the system when it recreates the fragment; the asset is then not known.
        public AssetMapViewFragment()
        {
        }

        /// <summary>
        /// Setting HasOptionsMenu is what makes the system call OnCreateOptionsMenu and
        /// OnPrepareOptionsMenu for this fragment.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            // Both sources are null only when the default constructor was used;
            // DismissAllowingStateLoss closes the sheet without throwing even if the host's state
            // has already been saved.
            if (asset == null && selectedAsset == null)
                DismissAllowingStateLoss();
        }

        /// <summary>
        /// Returns null when inflation or view lookup throws, after the error dialog has been
        /// shown.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;
            try
            {
                // Each branch inflates a different layout, and only its own init method may run,
                // because the other method looks up IDs that the layout may not have.
                if (isAssetOnWO)
                {
                    view = inflater.Inflate(Resource.Layout.WOAssetDetailBottomLayoutView, container, false);
                    InitAssetViews(view);
                }
                else
                {
                    view = inflater.Inflate(Resource.Layout.BottomMenuLayoutView, container, false);
                    InitViews(view);
                    // Must follow InitViews, because it sets drawables on the text views that
                    // InitViews has just looked up.
                    SetDrawableLeftIcon(this.Activity);
                }

            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// Puts 16-size font icons beside the date, status, class, location, cost, code, department
        /// and map labels, mostly in white. The chevron on txt_show_more points down to match the
        /// collapsed state that InitViews sets up.
        /// </summary>
        private void SetDrawableLeftIcon(Context ctx)
        {
            try
            {
                FontIcons.SetDrawableLeftIcon(ctx, txt_purch_date, Resource.String.fa_file_text, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_insall_date, Resource.String.fa_file_text, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_warranty_date, Resource.String.fa_file_text, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_inactive, Resource.String.Bell, Resource.Color.colorGray4, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_class, Resource.String.fa_user, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_location, Resource.String.fa_map_marker, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_purch_cost, Resource.String.fa_dollar, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_qr_code, Resource.String.fa_qrcode, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_dept, Resource.String.fa_user_secret, Resource.Color.colorWhite, 16);
                FontIcons.SetDrawableLeftIcon(ctx, txt_map, Resource.String.fa_map_marker, Resource.Color.colorMediumBlue, 16);

                // The FontDrawable is set as the background rather than a compound drawable, so
                // the toggle in SetViewAsync replaces it by swapping Background between the bottom
                // and top chevrons.
                txt_show_more.Background = new FontDrawable((Context)this.Activity, QuarevikFont.Quarevik_Chevron_Bottom, Android.Graphics.Color.Gray, 9);

            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Looks up every view of the full layout and starts it collapsed, with the extra-detail
        /// panel hidden, which is the state the show-more toggle checks first.
        /// </summary>
        private void InitViews(View itemView)
        {
            try
            {
                // Throws InvalidCastException if the host is not an AppCompatActivity; the catch
                // below shows that as an error dialog.
                activity = (AppCompatActivity)this.Activity;

                TxtCheck = itemView.FindViewById<TextView>(Resource.Id.txt_show);
                viewMain = itemView.FindViewById<LinearLayout>(Resource.Id.viewMain);
                viewLocation = itemView.FindViewById<LinearLayout>(Resource.Id.viewLocation);
                viewPurchCost = itemView.FindViewById<LinearLayout>(Resource.Id.viewPurchCost);
                viewPurchDate = itemView.FindViewById<LinearLayout>(Resource.Id.viewPurchDate);
                viewInstallDate = itemView.FindViewById<LinearLayout>(Resource.Id.viewInstallDate);
                viewWarrentyDate = itemView.FindViewById<LinearLayout>(Resource.Id.viewWarrentyDate);
                viewScanner = itemView.FindViewById<LinearLayout>(Resource.Id.viewScanner);
                srRowView = itemView.FindViewById<LinearLayout>(Resource.Id.srRowView);
                viewDesc = itemView.FindViewById<LinearLayout>(Resource.Id.viewDesc);
                rel_card = itemView.FindViewById<RelativeLayout>(Resource.Id.rel_card);
                img_asset = itemView.FindViewById<ImageView>(Resource.Id.img_asset);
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
                lblDesc = itemView.FindViewById<TextView>(Resource.Id.lbl_desc);
                txt_desc = itemView.FindViewById<TextView>(Resource.Id.txt_desc);

                rel_show_more.SetBackgroundResource(Resource.Drawable.list_divider);
                // Gone rather than Invisible, so the hidden panel takes no space until the toggle
                // shows it.
                rel_show_more.Visibility = ViewStates.Gone;
                rel_card.SetBackgroundResource(Resource.Drawable.list_divider);
            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Builds a toolbar with an empty title, inserts it at the top of the top_layout panel and
        /// makes it the host activity's support action bar. It also adds an end-aligned caption
        /// TextView, which is hidden straight away.
        /// </summary>
        private void AddToolBar(View view)
        {
            try
            {
                Android.Support.V7.Widget.Toolbar toolbar = new Android.Support.V7.Widget.Toolbar(this.Activity);

                // The height is given in raw pixels, because LayoutParams takes pixel values, so
                // its size on screen changes with display density.
                Android.Widget.LinearLayout.LayoutParams layoutParams = new Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 168);

                toolbar.LayoutParameters = layoutParams;
                toolbar.PopupTheme = Resource.Style.ThemeOverlay_AppCompat_Light;
                toolbar.Visibility = ViewStates.Visible;
                toolbar.Title = string.Empty;


                // Uses the stored activity field, so InitViews or InitAssetViews must have run
                // first, or the TextView gets a null context.
                var addAsset = new TextView(activity);
                addAsset.SetTextAppearance(Resource.Style.toolbar_title);
                addAsset.Text = QuarevikAMCaption.Get("WorkOrder", "TitleWOAssetEdit");
                Android.Widget.LinearLayout.LayoutParams logoutParams = new Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                logoutParams.Gravity = GravityFlags.End;
                addAsset.LayoutParameters = logoutParams;
                toolbar.AddView(addAsset);

                LinearLayout topPanelView = view.FindViewById<LinearLayout>(Resource.Id.top_layout);
                // Index 0 places the toolbar above the panel's existing children.
                topPanelView.AddView(toolbar, 0);
                // Once this is set, the options-menu callbacks below decide which action items
                // appear on this toolbar.
                activity.SetSupportActionBar(toolbar);

                addAsset.Visibility = ViewStates.Gone;
                addAsset.Click += (object sender, EventArgs e) =>
                {
                };
            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Runs after OnCreateView, so the view fields that the fill methods read are already set.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                
                if (isAssetOnWO)
                {
                    SetView();
                }
                else if (selectedAsset != null)
                {
                    // SetViewAsync is not awaited; its own try/catch handles failures, including
                    // those after the image load resumes.
                    SetViewAsync();
                }
            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Looks up the compact layout's views and wires its two links; both links close the sheet
        /// first.
        /// </summary>
        private void InitAssetViews(View itemView)
        {
            try
            {
                activity = (AppCompatActivity)this.Activity;
                
                txt_number = itemView.FindViewById<TextView>(Resource.Id.txt_number);
                txt_name = itemView.FindViewById<TextView>(Resource.Id.txt_name);
                txt_class = itemView.FindViewById<TextView>(Resource.Id.txt_class);
                txt_location = itemView.FindViewById<TextView>(Resource.Id.txt_location);
                txt_dept = itemView.FindViewById<TextView>(Resource.Id.txt_dept);
                txtAssetDetail = itemView.FindViewById<TextView>(Resource.Id.txtAssetDetail);
                txtClose = itemView.FindViewById<TextView>(Resource.Id.txtAssetClose);

                // The sheet is dismissed before the map fragment is looked up, and if no fragment
                // is registered under the EsriMapFragment tag, the click only closes the sheet.
                txtAssetDetail.Click += async (object sender, EventArgs e) =>
                {
                    this.Dialog.Dismiss();
                    if (isAssetOnWO)
                    {
                        // This local copies the field's value at click time, and that object is
                        // what is handed to the map fragment.
                        var asset = this.asset;
                        EsriMapFragment esriMapFragment = (EsriMapFragment)Activity.SupportFragmentManager.FindFragmentByTag("EsriMapFragment");
                        if (esriMapFragment != null)
                            //just navigate to the EditAsset Form from EsriMap Fragment
                            esriMapFragment.WOEditAssetNav(true, asset);
                    }
                };
                txtClose.Click += (object sender, EventArgs e) =>
                {
                    this.Dialog.Dismiss();
                };
            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Fills the compact layout from the work-order asset. Empty rows are made Invisible rather
        /// than Gone, so they keep their space and the other rows do not shift. Class uses
        /// IsNullOrWhiteSpace, while department and category use IsNullOrEmpty, so a value of only
        /// spaces is shown for those two.
        /// </summary>
        private void SetView()
        {
            try
            {
                txt_name.Text = asset.AssetName;
                txt_number.Text = asset.AssetNumber;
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
                // The category is shown in the location text view, which in this layout holds the
                // category label.
                if (!string.IsNullOrEmpty(asset.AMCategory))
                {
                    txt_location.Text = asset.AMCategory;
                    txt_location.Visibility = ViewStates.Visible;
                }
                else
                {
                    txt_location.Visibility = ViewStates.Invisible;
                }
            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Inflates the shared asset search menu and hides seven of its items. FindItem returns
        /// null for an ID the menu lacks, so the SetVisible call then throws, and every later item
        /// stays visible.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                inflater.Inflate(Resource.Menu.asset_search_menu, menu);
                menu.FindItem(Resource.Id.action_back).SetVisible(false);
                menu.FindItem(Resource.Id.action_menu).SetVisible(false);
                menu.FindItem(Resource.Id.action_add).SetVisible(false);
                menu.FindItem(Resource.Id.action_signout).SetVisible(false);
                menu.FindItem(Resource.Id.action_project).SetVisible(false);
                menu.FindItem(Resource.Id.action_settings).SetVisible(false);
                menu.FindItem(Resource.Id.action_edit).SetVisible(false);
            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            // The base call runs after the catch, so it happens even when hiding an item failed.
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Runs before each display of the menu and hides items again, including location and
        /// tracking, which OnCreateOptionsMenu does not touch.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                menu.FindItem(Resource.Id.action_project).SetVisible(false);
                menu.FindItem(Resource.Id.action_settings).SetVisible(false);
                menu.FindItem(Resource.Id.action_location).SetVisible(false);
                menu.FindItem(Resource.Id.action_tracking).SetVisible(false);
                menu.FindItem(Resource.Id.action_edit).SetVisible(false);
            }
            catch (Exception ex)
            {
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            base.OnPrepareOptionsMenu(menu);
        }
        /// <summary>
        /// Used when the panel expands: all padding on the main view is set to zero.
        /// </summary>
        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }
        /// <summary>
        /// Used when the panel collapses: a 20-pixel bottom padding is restored and any left, top
        /// or right padding is reset to zero.
        /// </summary>
        public void AddPadding(View view)
        {
            view.SetPadding(0, 0, 0, 20);
        }
        /// <summary>
        /// Fills the full layout from selectedAsset. Optional rows are set to Gone when their value
        /// is missing, so the card shrinks. The image may need a network or storage load, which is
        /// why this method is async.
        /// </summary>
        private async void SetViewAsync()
        {
            try
            {
                
                txt_name.Text = selectedAsset.AssetName;
                txt_number.Text = selectedAsset.AssetNumber;

                if (!string.IsNullOrWhiteSpace(selectedAsset.AMClass))
                {
                    txt_class.Visibility = ViewStates.Visible;
                    txt_class.Text = selectedAsset.AMClass;
                }
                else
                {
                    txt_class.Visibility = ViewStates.Invisible;
                }
                if (!string.IsNullOrEmpty(selectedAsset.Department))
                {
                    txt_dept.Text = selectedAsset.Department;
                    txt_dept.Visibility = ViewStates.Visible;
                }
                else
                {
                    txt_dept.Visibility = ViewStates.Invisible;
                }
                // Shows the inactive caption only for an asset that is not active, and removes
                // that row for an active one.
                if (selectedAsset.IsActive)
                {
                    txt_inactive.Visibility = ViewStates.Gone;
                }
                else
                {
                    txt_inactive.Visibility = ViewStates.Visible;
                    txt_inactive.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblInActive");
                }
                // Address is checked for null before its text is read, so a missing address object
                // hides the row instead of throwing.
                if (selectedAsset.Address != null && !string.IsNullOrEmpty(selectedAsset.Address.Address))
                {
                    txt_location.Text = selectedAsset.Address.Address;
                    viewLocation.Visibility = ViewStates.Visible;
                }
                else
                {
                    viewLocation.Visibility = ViewStates.Gone;
                }

                if (selectedAsset.PurchaseCost.HasValue)
                {
                    viewPurchCost.Visibility = ViewStates.Visible;
                    // The n2 format adds group separators and two decimals; under an en-US
                    // culture, 1234.5 becomes "1,234.50", shown as the caption followed by "
                    // $1,234.50".
                    txt_purch_cost.Text = QuarevikAMCaption.Get("WarehouseInventory", "PLblAssetPurchaseCost") + " $" + selectedAsset.PurchaseCost.Value.ToString("n2");
                }
                else
                {
                    viewPurchCost.Visibility = ViewStates.Gone;
                }

                if (selectedAsset.PurchaseDate.HasValue)
                {
                    viewPurchDate.Visibility = ViewStates.Visible;
                    // The dd/MM/yyyy pattern gives a two-digit day and month and a four-digit
                    // year; the slash is replaced by the current culture's date separator.
                    txt_purch_date.Text = QuarevikAMCaption.Get("AssetInventory", "LblPurchasedOn") + selectedAsset.PurchaseDate.Value.ToString("dd/MM/yyyy");
                }
                else
                {
                    viewPurchDate.Visibility = ViewStates.Gone;
                }

                if (selectedAsset.InstallDate.HasValue)
                {
                    viewInstallDate.Visibility = ViewStates.Visible;
                    txt_insall_date.Text = QuarevikAMCaption.Get("AssetInventory", "LblInstalledOn") + " " + selectedAsset.InstallDate.Value.ToString("dd/MM/yyyy");
                }
                else
                {
                    viewInstallDate.Visibility = ViewStates.Gone;
                }

                if (selectedAsset.WarrantyExpiryDate.HasValue)
                {
                    viewWarrentyDate.Visibility = ViewStates.Visible;
                    txt_warranty_date.Text = QuarevikAMCaption.Get("AssetInventory", "LblExpiresOn") + selectedAsset.WarrantyExpiryDate.Value.ToString("dd/MM/yyyy");
                }
                else
                {
                    viewWarrentyDate.Visibility = ViewStates.Gone;
                }

                // ScanCodeNo is checked for null and then through its string form, so a code that
                // prints as blank hides the scanner row.
                if (selectedAsset.ScanCodeNo != null && !string.IsNullOrWhiteSpace(selectedAsset.ScanCodeNo.ToString()))
                {
                    viewScanner.Visibility = ViewStates.Visible;
                    txt_qr_code.Text = selectedAsset.ScanCodeNo.ToString();
                }
                else
                {
                    viewScanner.Visibility = ViewStates.Gone;
                }

                if (!string.IsNullOrWhiteSpace(selectedAsset.SecondaryName))
                {
                    viewDesc.Visibility = ViewStates.Visible;
                    txt_desc.Text = selectedAsset.SecondaryName;
                }
                else
                {
                    viewDesc.Visibility = ViewStates.Gone;
                }

                // An ImageId of 0 means the asset has no image, and the default icon is shown
                // without calling the service.
                if (selectedAsset.ImageId != 0)
                {
                    // A hit reuses the bytes stored by an earlier fill of the same asset, even
                    // when those bytes are null.
                    if (_imageDictionary.ContainsKey(selectedAsset.AssetID))
                    {
                        selectedAsset.Image = _imageDictionary[selectedAsset.AssetID];
                    }
                    else
                    {
                        // The result is stored whether or not it is null, so a failed or empty
                        // load is not retried by this fragment instance.
                        selectedAsset.Image = await assetInventoryService.LoadImageAsync(selectedAsset.AssetID, selectedAsset.ImageId);
                        _imageDictionary[selectedAsset.AssetID] = selectedAsset.Image;
                    }
                    // Null bytes from the cache or the service fall back to the same placeholder
                    // used when there is no image.
                    if (selectedAsset.Image != null)
                    {
                        Bitmap bitmap = BitmapFactory.DecodeByteArray(selectedAsset.Image, 0, selectedAsset.Image.Length);
                        img_asset.SetImageBitmap(bitmap);
                        // FitXy stretches the bitmap to fill the view on both axes, without
                        // keeping its aspect ratio.
                        img_asset.SetScaleType(ImageView.ScaleType.FitXy);
                    }
                    else
                    {
                        img_asset.SetImageDrawable(new FontDrawable((Context)this.Activity, QuarevikFont.Quarevik_Assets, Android.Graphics.Color.White, 30));
                        // The placeholder is a font glyph centred on a light gray background, so
                        // Center keeps it at its drawn size of 30.
                        img_asset.SetScaleType(ImageView.ScaleType.Center);
                        img_asset.SetBackgroundColor(Android.Graphics.Color.LightGray);
                    }
                }
                else
                {
                    //set default image
                    img_asset.SetImageDrawable(new FontDrawable((Context)this.Activity, QuarevikFont.Quarevik_Assets, Android.Graphics.Color.White, 30));
                    img_asset.SetScaleType(ImageView.ScaleType.Center);
                    img_asset.SetBackgroundColor(Android.Graphics.Color.LightGray);
                }

                // The toggle works out its state from the panel's visibility, not from a separate
                // flag, so it stays in step with InitViews, which starts the panel as Gone.
                txt_show_more.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // Expanding shows the panel, turns the chevron to point up and clears the
                        // main view's padding; collapsing reverses all three.
                        if (rel_show_more.Visibility == ViewStates.Gone)
                        {
                            txt_show_more.Background = new FontDrawable((Context)this.Activity, QuarevikFont.Quarevik_Chevron_Top, Android.Graphics.Color.Gray, 9);
                            rel_show_more.Visibility = ViewStates.Visible;

                            // Change margin and padding view
                            ClearPadding(viewMain);

                        }
                        else
                        {
                            txt_show_more.Background = new FontDrawable((Context)this.Activity, QuarevikFont.Quarevik_Chevron_Bottom, Android.Graphics.Color.Gray, 9);
                            rel_show_more.Visibility = ViewStates.Gone;
                            AddPadding(viewMain);
                        }
                    }
                    catch (Exception ex)
                    {
                        var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

            }
            catch (Exception ex)
            {
                // Catches failures from the field filling and from the awaited image load, and
                // shows them in the same error dialog as the other methods.
                var discriminator = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, discriminator, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
