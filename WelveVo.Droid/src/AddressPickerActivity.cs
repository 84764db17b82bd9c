/*
 * Lets the user search master addresses, pick one and hand it back as a JSON extra to the screen
 * that started this one, chosen by the "entity" string extra. OnCreate builds the toolbar, the
 * views and the recycler layout, then calls FetchAddresses, which loads addresses for the current
 * search filter and either creates the adapter or refreshes it. Submitting a search or tapping
 * reset clears the selection, changes searchFilter and fetches again. The selected address, the
 * filter and the adapter's masterAddressId are state these handlers keep in step, and each setup
 * method and the fetch catch exceptions and show them in an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Android.Support.V7.Widget;
using WelveVo.Services;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Android.Content.PM;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace WelveVo.Droid
{
    [Activity(Label = "AddressPickerActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class AddressPickerActivity : AppCompatActivity
    {
        private LookupService lookupService;
        private TextView txt_Reset;
        private SearchView addressSearchView;
        private RecyclerView addressRecyclerView;
        private TextView emptyView;
        private ProgressBar progressBar;
        AddressPickerAdapter addressListAdapter;
        /// <summary>
        /// Replaced on every fetch; the item click handler indexes into whatever list this field
        /// holds at click time.
        /// </summary>
        public List<MasterAddressVM> masterAddresses = new List<MasterAddressVM>();
        private string searchFilter = string.Empty;
        /// <summary>
        /// Read from the "entity" extra; it decides which activity type the result intent names,
        /// and a missing or unmatched value makes the use-address tap do nothing.
        /// </summary>
        private string entity = string.Empty;
        /// <summary>
        /// Starts as a placeholder with ID -1, the same ID as the blank row put at the top of an
        /// unfiltered list, so "use address" before any tap returns that placeholder.
        /// </summary>
        MasterAddressVM selectedMasterAddressVM = new MasterAddressVM() { MasterAddressID = -1 };
        public AddressPickerActivity()
        {
            lookupService = LookupService.Instance;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_addresspicker);
                // GetStringExtra gives null when the extra is absent, and a null entity matches no
                // case in the switch below.
                entity = Intent.GetStringExtra("entity");
                SetToolBar();
                InItViews();
                SetRecyclerView();
                // Must come after InItViews and SetRecyclerView because FetchAddresses uses the
                // progress bar, the empty view and the recycler view they set up; it runs on the
                // UI thread because it touches those views.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    FetchAddresses();
                });
            }
            catch (Exception exc)
            {
                string message = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void SetToolBar()
        {
            try
            {
                Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar);
                toolbar.SetTitleTextColor(Android.Graphics.Color.White);
                toolbar.Title = QuarevikAMCaption.Get("Common", "LblAddress");
                toolbar.OverflowIcon = Android.Support.V4.Content.ContextCompat.GetDrawable(this, Resource.Drawable.baseline_more_vert_white_48);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // Leaves without calling SetResult, so the caller gets a cancelled result and no
                // address.
                toolbar.NavigationClick += delegate
                {
                    Finish();
                };
                CustomColor.SetToolbarBgColor(this, Resource.Color.headerBackground, toolbar);
                // Does nothing until a fetch has produced a non-empty list, because the adapter is
                // only created then.
                FindViewById<TextView>(Resource.Id.txt_Use_Address).Click += delegate
                {
                    if (addressListAdapter != null)
                    {
                        if (selectedMasterAddressVM != null)
                        {
                            // Each case sends the same JSON extra; they differ only in the
                            // activity type placed on the result intent, and that intent reaches
                            // the caller through onActivityResult.
                            switch (entity)
                            {
                                case "Address":
                                    Intent intentAddress = new Intent(this, typeof(AddresEditActivity));
                                    // The view model is sent as a Json.NET string under
                                    // "masterAddress", so the receiver has to deserialize it into
                                    // the same type.
                                    intentAddress.PutExtra("masterAddress", JsonConvert.SerializeObject(selectedMasterAddressVM));
                                    SetResult(Result.Ok, intentAddress);
                                    Finish();
                                    break;

                                case "Customer":
                                    Intent intentCustomer = new Intent(this, typeof(AddCustomerActivity));
                                    intentCustomer.PutExtra("masterAddress", JsonConvert.SerializeObject(selectedMasterAddressVM));
                                    SetResult(Result.Ok, intentCustomer);
                                    Finish();
                                    break;

                                case "AssetInventory":
                                    Intent intentAsset = new Intent(this, typeof(AddAssetActivity));
                                    intentAsset.PutExtra("masterAddress", JsonConvert.SerializeObject(selectedMasterAddressVM));
                                    SetResult(Result.Ok, intentAsset);
                                    Finish();
                                    break;

                                case "WorkOrder":
                                    Intent intentWorkOrder = new Intent(this, typeof(WorkOrderAddActivity));
                                    intentWorkOrder.PutExtra("masterAddress", JsonConvert.SerializeObject(selectedMasterAddressVM));
                                    SetResult(Result.Ok, intentWorkOrder);
                                    Finish();
                                    break;

                                case "ServiceRequest":
                                    Intent intentSR = new Intent(this, typeof(ServiceRequestAddActivity));
                                    intentSR.PutExtra("masterAddress", JsonConvert.SerializeObject(selectedMasterAddressVM));
                                    SetResult(Result.Ok, intentSR);
                                    Finish();
                                    break;
                            }
                        }
                    }
                };
            }
            catch (Exception exc)
            {
                string message = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void InItViews()
        {
            try
            {
                addressRecyclerView = FindViewById<RecyclerView>(Resource.Id.rv_address);
                txt_Reset = FindViewById<TextView>(Resource.Id.txt_Reset);
                // Hidden until a search is submitted, since there is no filter to clear before
                // then.
                txt_Reset.Visibility = Android.Views.ViewStates.Gone;
                { AndroidHelper.FontIcons.SetDrawableRightIcon(this, txt_Reset, Resource.String.fa_close, Resource.Color.headerBackground, 25); }
                addressSearchView = FindViewById<SearchView>(Resource.Id.search_address);
                // Expanding the search view shows the text field without a tap on the icon, and
                // clearing focus afterwards keeps it from taking focus as soon as the screen
                // opens.
                addressSearchView.DispatchSetActivated(true);
                addressSearchView.OnActionViewExpanded();
                addressSearchView.ClearFocus();
                addressSearchView.QueryHint = QuarevikAMCaption.Get("Common", "LblSearchAddress");
                emptyView = FindViewById<TextView>(Resource.Id.emptyView);
                emptyView.Text = QuarevikAMCaption.Get("Common", "LblNoAddressAvailable");
                progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
                // An empty submitted query is ignored. A real one clears the selection in both the
                // adapter and this activity, because the filtered list has different rows at each
                // position and the old choice would otherwise stay marked or be returned.
                addressSearchView.QueryTextSubmit += delegate (object sender, SearchView.QueryTextSubmitEventArgs e)
                {
                    if (!string.IsNullOrEmpty(e.Query))
                    {
                        if (addressListAdapter != null)
                        {
                            addressListAdapter.masterAddressId = -1;
                        }
                        selectedMasterAddressVM = new MasterAddressVM() { MasterAddressID = -1 };
                        txt_Reset.Visibility = Android.Views.ViewStates.Visible;
                        searchFilter = e.Query;
                        FetchAddresses();
                    }
                };
                // Mirrors the submit handler but goes back to the unfiltered list; SetQuery is
                // passed false so clearing the text does not raise QueryTextSubmit.
                txt_Reset.Click += delegate
                {
                    if (addressListAdapter != null)
                    {
                        addressListAdapter.masterAddressId = -1;
                    }
                    selectedMasterAddressVM = new MasterAddressVM() { MasterAddressID = -1 };
                    addressSearchView.SetQuery(string.Empty, false);
                    txt_Reset.Visibility = Android.Views.ViewStates.Gone;
                    searchFilter = string.Empty;
                    FetchAddresses();
                };
            }
            catch (Exception exc)
            {
                string message = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void SetRecyclerView()
        {
            try
            {
                if (addressRecyclerView != null)
                {
                    // Lets the recycler view skip a full relayout when rows change, since its own
                    // size does not depend on the rows.
                    addressRecyclerView.HasFixedSize = true;
                    RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(this);
                    DividerItemDecoration divider = new DividerItemDecoration(addressRecyclerView.Context, LinearLayoutManager.Vertical);
                    divider.SetDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(addressRecyclerView.Context, Resource.Drawable.divider_lower_grey));
                    addressRecyclerView.AddItemDecoration(divider);
                    addressRecyclerView.SetLayoutManager(layoutManager);
                }
            }
            catch (Exception exc)
            {
                string message = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Async void, so nothing awaits it; the catch block is what keeps a failed lookup from
        /// escaping, and the progress bar is shown for the length of the call.
        /// </summary>
        private async void FetchAddresses()
        {
            try
            {
                progressBar.Visibility = Android.Views.ViewStates.Visible;
                // Passes 100 and the current filter to the lookup service, with an empty filter
                // for the unfiltered list.
                masterAddresses = await lookupService.FetchAddresses(100, searchFilter);
                if (string.IsNullOrEmpty(searchFilter))
                {
                    // Only the unfiltered list gets a blank entry with ID -1 at index 0, so its
                    // first row matches the initial placeholder selection; filtered results have
                    // no such row.
                    masterAddresses.Insert(0, new MasterAddressVM() { MasterAddressID = -1, });
                }
                if (masterAddresses != null && masterAddresses.Any())
                {
                    // The adapter and its click handler are created once; later fetches go through
                    // UpdateList, so the handler is not attached again.
                    if (addressRecyclerView.GetAdapter() == null)
                    {
                        addressListAdapter = new AddressPickerAdapter(this, masterAddresses);
                        addressRecyclerView.SetAdapter(addressListAdapter);
                        addressListAdapter.ItemClick += delegate (object sender, int e)
                        {
                            // Reads the masterAddresses field at click time, so after a search
                            // that returns three rows, tapping position 2 picks the third filtered
                            // address, not a row from the earlier list.
                            selectedMasterAddressVM = masterAddresses[e];
                            // Passes both the ID and the position so the adapter can mark the
                            // tapped row as selected.
                            addressListAdapter.UpdateSelectedAddress(selectedMasterAddressVM.MasterAddressID, e);
                        };
                    }
                    else
                    {
                        addressListAdapter.UpdateList(masterAddresses);
                    }
                    emptyView.Visibility = Android.Views.ViewStates.Gone;
                    addressRecyclerView.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    // Shows the empty-state text in place of the list when the service returns no
                    // addresses.
                    addressRecyclerView.Visibility = Android.Views.ViewStates.Gone;
                    emptyView.Visibility = Android.Views.ViewStates.Visible;
                }
                progressBar.Visibility = Android.Views.ViewStates.Gone;
            }
            catch (Exception exc)
            {
                // Hidden here as well, so a failed fetch does not leave the progress bar spinning
                // behind the error dialog.
                progressBar.Visibility = Android.Views.ViewStates.Gone;
                string message = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
