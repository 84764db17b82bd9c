/*
 * Loads an asset's user-defined attribute zones and shows them as a list, with an edit row that
 * opens a separate editing screen. OnCreateView finds the views and wires the edit row, then
 * OnActivityCreated, and later UpdateAssetAsync, call RefreshAssetUDF to fetch the zones for the
 * asset's class. SetData stores the zones on the asset and calls SetAssetAttributeZones to flatten
 * them into rows. When there are rows, it replaces the child CustomAttributeFragment in
 * udfFrameLayout with a new one built from them. Every step catches its own exceptions and shows
 * them in an error dialog rather than letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Services;
using static Android.Views.View;

namespace WelveVo.Droid
{
    public class AssetUDFFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Rebuilt on every SetAssetAttributeZones run, so it only holds validations for the fields
        /// of the latest load.
        /// </summary>
        public CustomFieldValidator customFieldValidator = new CustomFieldValidator();
        /// <summary>
        /// The zones returned by the last fetch; null means the service returned none, which
        /// SetData shows as the empty state.
        /// </summary>
        List<ClassAttributeZoneVM> assetUDFList = new List<ClassAttributeZoneVM>();
        bool canEdit = true;
        bool isUserAllowed;
        ProgressBar progressBar;
        /// <summary>
        /// The flattened zone and field rows handed to CustomAttributeFragment; left null when the
        /// asset has no zones.
        /// </summary>
        List<AssetAttributesVM> attributeCells;
        LinearLayout linearassetUDF;
        TextView txtEdit;
        TextView txtEmpty;
        NestedScrollView udf_layout;
        AssetVM assetVM;
        AssetInventoryService assetInvService;
        FrameLayout udfFrameLayout;

        public AssetUDFFragment()
        {
        }

        /// <summary>
        /// canEdit only picks the edit icon colour at view creation. isUserAllowed hides the edit
        /// label when false, and the row's click handler then ignores taps.
        /// </summary>
        public AssetUDFFragment(AssetVM _assetVM, bool _canEdit, bool isUserAllowed)
        {
            canEdit = _canEdit;
            assetVM = _assetVM;
            assetInvService = AssetInventoryService.Instance;
            this.isUserAllowed = isUserAllowed;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Loading starts here instead of in OnCreateView because it is awaited; async void means
        /// errors must be caught inside, which the try block does.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // RefreshAssetUDF uses views found in InItViews, so it only runs once the layout
                // has been inflated.
                if (View != null)
                    await RefreshAssetUDF();
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.AssetUDFFragment, container, false);
            try
            {
                    InItViews(view);
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        async Task RefreshAssetUDF()
        {
            try
            {
                // The edit row stays disabled while loading, and SetData only enables it again
                // when rows exist.
                linearassetUDF.Clickable = false;
                progressBar.Visibility = ViewStates.Visible;
                // The content stays hidden during the fetch; if the fetch throws, only the
                // progress bar is hidden again and the content stays hidden.
                udf_layout.Visibility = ViewStates.Gone;
                // The asset is passed along with its class ID; the result replaces the previous
                // list, including with null.
                assetUDFList = await assetInvService.GetClassAttributes(assetVM.ClassID, assetVM);
                progressBar.Visibility = ViewStates.Gone;
                SetData();
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Skipped when there is no view, so an asset passed before the view exists is not stored
        /// and is not loaded.
        /// </summary>
        internal async void UpdateAssetAsync(AssetVM asset)
        {
            try
            {
                if (View != null)
                {
                    assetVM = asset;
                    await RefreshAssetUDF();
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void InItViews(View view)
        {
            try
            {
                this.udfFrameLayout = view.FindViewById<FrameLayout>(Resource.Id.udfFrameLayout);
                this.progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressbar_assetDetailUDF);
                this.udf_layout = view.FindViewById<NestedScrollView>(Resource.Id.udf_layout);
                this.linearassetUDF = view.FindViewById<LinearLayout>(Resource.Id.lin_assetAssetUDF);
                this.txtEdit = view.FindViewById<TextView>(Resource.Id.txtEdt);
                this.txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmptyUDF);
                linearassetUDF.Clickable = false;

                // SetData repaints this icon and text colour after every successful load based on
                // whether rows exist, so this colour only lasts until the first load finishes.
                if (canEdit == true)
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtEdit,
                              Resource.String.icon_edit, Resource.Color.navigationIconColor, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.RoyalBlue);
                }
                else
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtEdit,
                                  Resource.String.icon_edit, Resource.Color.lightgrey, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
                }
                txtEdit.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                // Attached once per created view. The handler reads assetVM when the row is
                // tapped, so it sends the asset most recently set by UpdateAssetAsync.
                linearassetUDF.Click += (sender, e) =>
                {
                    try
                    {
                        if (!isUserAllowed)
                            return;
                        Intent intent = new Intent(Activity, typeof(EditUDFActivity));
                        // The asset travels as JSON, including the AttributeZones that SetData
                        // assigned from the last fetch.
                        intent.PutExtra("Assetmodel", JsonConvert.SerializeObject(assetVM));
                        // The result comes back to this fragment under request code 233.
                        StartActivityForResult(intent, 233);
                    }
                    catch (Exception ex)
                    {
                        var msgError = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// A null list shows the empty label. A non-empty list swaps in a fresh
        /// CustomAttributeFragment and enables editing. An empty list leaves attributeCells null;
        /// in that case no new fragment is added.
        /// </summary>
        void SetData()
        {
            try
            {
                if (assetUDFList != null)
                {
                    // The flattening step reads the zones from the asset, so they must be assigned
                    // before SetAssetAttributeZones is called.
                    assetVM.AttributeZones = assetUDFList;
                    txtEmpty.Visibility = ViewStates.Gone;
                    udf_layout.Visibility = ViewStates.Visible;
                    SetAssetAttributeZones();
                    // Activity and udfFrameLayout are checked because the fetch can finish after
                    // the fragment has lost its host or view.
                    if (attributeCells != null && Activity != null && udfFrameLayout != null)
                    {
                        AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtEdit,
                                  Resource.String.icon_edit, Resource.Color.navigationIconColor, 12, "quarevik.ttf");
                        udf_layout.Visibility = ViewStates.Visible;
                        linearassetUDF.Clickable = true;
                        txtEdit.SetTextColor(Color.RoyalBlue);
                        txtEmpty.Visibility = ViewStates.Gone;
                        var fragmentTransactionType = ChildFragmentManager.BeginTransaction();
                        // Replacing the fragment under the "CustomAttributes" tag removes the one
                        // shown for the previous load, so rows never stack up across refreshes.
                        fragmentTransactionType.Replace(Resource.Id.udfFrameLayout, new CustomAttributeFragment(attributeCells, false), "CustomAttributes");
                        // The commit follows an awaited fetch that may finish after the activity
                        // has saved its state. A plain Commit would throw then, while this one
                        // goes ahead and may be lost on restore.
                        fragmentTransactionType.CommitAllowingStateLoss();
                    }
                    else
                    {
                        AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtEdit,
                                  Resource.String.icon_edit, Resource.Color.lightgrey, 12, "quarevik.ttf");
                        txtEdit.SetTextColor(Color.LightGray);
                        txtEmpty.Visibility = ViewStates.Visible;
                        linearassetUDF.Clickable = false;
                        udf_layout.Visibility = ViewStates.Gone;
                    }

                }
                else
                {
                    // The row keeps the non-clickable state set at the start of RefreshAssetUDF,
                    // and assetVM.AttributeZones keeps whatever it held before.
                    udf_layout.Visibility = ViewStates.Gone;
                    txtEmpty.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void SetAssetAttributeZones()
        {
            try
            {
                // Reset first so an asset without zones does not keep the rows built for a
                // previous asset.
                attributeCells = null;
                if (assetVM.AttributeZones.Any())
                {
                    customFieldValidator = new CustomFieldValidator();
                    attributeCells = new List<AssetAttributesVM>();
                    // Each zone adds one header row and then one row per field. For example, zones
                    // with 3 fields and 0 fields give 1+3+1+0 = 5 rows. A zone with no fields
                    // still adds a header, so rows exist whenever at least one zone exists.
                    for (int i = 0; i < assetVM.AttributeZones.Count(); i++)
                    {
                        attributeCells.Add(new AssetAttributesVM
                        {
                            IsZone = true,
                            Name = assetVM.AttributeZones.ElementAt(i).ZoneLabel,
                            ZoneIndex = i
                        });

                        foreach (CustomFieldVM field in assetVM.AttributeZones.ElementAt(i).CustomFields)
                        {
                            // The validation is keyed to the FieldValue of the field's first
                            // CustomFieldData entry.
                            customFieldValidator.AddCustomFieldValidations(s => s.CustomFieldData[0].FieldValue, field);

                            // Field rows carry their zone's label and the same ZoneIndex as their
                            // header row, which links each field to its zone.
                            attributeCells.Add(new AssetAttributesVM()
                            {
                                IsZone = false,
                                Name = assetVM.AttributeZones.ElementAt(i).ZoneLabel,
                                Field = field,
                                ZoneIndex = i
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
