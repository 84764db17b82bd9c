/*
 * Shows the customers attached to one service request and lets the user add one, pick an existing
 * one, edit one, call a number, or mark an address as the incident address. OnCreateView finds the
 * views, then SetData colours and shows the add controls according to canEdit, isUserAllowed and
 * Config.IS_OFFLINE. SetData then either binds the sorted list to an SRCustomerAdapter or shows
 * the empty text. The add, pick and edit screens are started with request code 300, and their
 * returned request JSON is read in OnActivityResult. That result and a server update from
 * UpdateCustomer both go through UpdateSRCustomer, which re-sorts the list, refreshes the adapter
 * and passes the request to the parent SRDetailFragment. A call starts only after the CALL_PHONE
 * permission is granted; phoneNumber holds the number between the request and its result.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using System.Collections.Generic;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;
using WelveVo.Services;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    public class SRCustomerFragment : Fragment
    {
        /// <summary>
        /// When the fragment is re-created through the parameterless constructor, canEdit stays
        /// true while isUserAllowed stays false, so the add icons and labels are hidden.
        /// </summary>
        bool canEdit = true;
        bool isUserAllowed;
        RecyclerView recyclerView;
        LinearLayout linearAddCustLinear;
        LinearLayout linearExistingCustLinear;
        ImageView imgAddCust, imgExistingCust;
        TextView txtEmpty, txtAddNew, txtExisting;
        AlertDialog alertDialog;
        /// <summary>
        /// Sent as the "SRID" extra to each started customer screen; it stays 0 when no request was
        /// supplied.
        /// </summary>
        int SRID;
        ServiceRequestVM serviceRequestVM;
        /// <summary>
        /// Starts empty so that, with no request supplied, SetData shows the empty text.
        /// </summary>
        List<SRCustomerVM> srCustomers = new List<SRCustomerVM>();
        SRCustomerAdapter SRCustomerAdapter;
        ServiceRequestService serviceRequestService;
        /// <summary>
        /// Carries the tapped number from the call handler to OnRequestPermissionsResult, because
        /// the permission answer arrives in a separate callback.
        /// </summary>
        string phoneNumber;
        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public SRCustomerFragment()
        {
            // Both constructors get the service through this shared Instance, since the other
            // constructor chains here.
            serviceRequestService = ServiceRequestService.Instance;
        }
        public SRCustomerFragment(ServiceRequestVM _serviceRequestVM, bool _canEdit, bool isUserAllowed) : this()
        {
            this.isUserAllowed = isUserAllowed;
            // ToList builds a new list, so sorting or replacing srCustomers later does not reorder
            // the request's own collection.
            srCustomers = _serviceRequestVM.SRCustomer.ToList();
            SRID = _serviceRequestVM.SRID;
            canEdit = _canEdit;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SR_customer, container, false);
            try
            {
                InItViews(view);
                // SetData needs the views InItViews has just found. A failure in either only shows
                // an error dialog, and the inflated view is still returned.
                SetData();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        private void InItViews(View view)
        {
            try
            {
                linearAddCustLinear = view.FindViewById<LinearLayout>(Resource.Id.linear_add_cust);
                linearExistingCustLinear = view.FindViewById<LinearLayout>(Resource.Id.linear_existing_cust);
                imgAddCust = view.FindViewById<ImageView>(Resource.Id.img_add_cust);
                imgExistingCust = view.FindViewById<ImageView>(Resource.Id.img_existant_cust);
                txtEmpty = view.FindViewById<TextView>(Resource.Id.tv_empty);
                txtAddNew = view.FindViewById<TextView>(Resource.Id.tv_add_new);
                txtExisting = view.FindViewById<TextView>(Resource.Id.tv_existing);
                imgAddCust.SetImageDrawable(
                new FontDrawable(Activity, QuarevikFont.Quarevik_Plus, Color.White, 10, "quarevik.ttf"));
                imgExistingCust.SetImageDrawable(
                new FontDrawable(Activity, QuarevikFont.Quarevik_Plus, Color.White, 10, "quarevik.ttf"));
                // The item animator is cast to SimpleItemAnimator right after the lookup to turn
                // change animations on.
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_cust);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;

                // Both add buttons and the edit option use request code 300, so OnActivityResult
                // handles all three results the same way.
                linearAddCustLinear.Click += (sender, e) =>
                {
                    try
                    {
                        var addCustIntent = new Intent(Activity, typeof(AddCustomerActivity));
                        addCustIntent.PutExtra("SRID", SRID);
                        StartActivityForResult(addCustIntent, 300);
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                linearExistingCustLinear.Click += (sender, e) =>
                {
                    try
                    {
                        var addCustIntent = new Intent(Activity, typeof(ExistingCustomerActivity));
                        addCustIntent.PutExtra("toolbarTitle", QuarevikAMCaption.Get("ServiceRequest", "TitleSelectCustomer"));
                        addCustIntent.PutExtra("SRID", SRID);
                        StartActivityForResult(addCustIntent, 300);
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }

                };
                SetRecyclerView();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    // Tells RecyclerView that content changes do not change its own size, so it
                    // can skip re-measuring itself on updates.
                    recyclerView.HasFixedSize = true;
                    var layout = new LinearLayoutManager(Activity);
                    recyclerView.SetLayoutManager(layout);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetData()
        {
            try
            {
                // canEdit only chooses the colours here; whether the containers accept clicks is
                // set further down.
                if (canEdit == true)
                {
                    imgAddCust.BackgroundTintList =
               ColorStateList.ValueOf(Color.RoyalBlue);
                    imgExistingCust.BackgroundTintList =
              ColorStateList.ValueOf(Color.RoyalBlue);
                    txtAddNew.SetTextColor(Color.RoyalBlue);
                    txtExisting.SetTextColor(Color.RoyalBlue);
                }
                else
                {
                    imgAddCust.BackgroundTintList =
               ColorStateList.ValueOf(Color.LightGray);
                    imgExistingCust.BackgroundTintList =
              ColorStateList.ValueOf(Color.LightGray);
                    txtAddNew.SetTextColor(Color.LightGray);
                    txtExisting.SetTextColor(Color.LightGray);
                }
                // isUserAllowed decides only whether the icons and labels show. Offline mode makes
                // the containers Invisible, which keeps their space in the layout, unlike Gone.
                imgAddCust.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                imgExistingCust.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                txtAddNew.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                txtExisting.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                linearAddCustLinear.Enabled = canEdit ? true : false;
                linearAddCustLinear.Visibility = Config.IS_OFFLINE == true ? ViewStates.Invisible : ViewStates.Visible;
                linearExistingCustLinear.Enabled = canEdit ? true : false;
                linearExistingCustLinear.Visibility = Config.IS_OFFLINE == true ? ViewStates.Invisible : ViewStates.Visible;
                if (srCustomers.Any())
                {
                    // The sorted list is what the adapter receives, so the option handler's
                    // srCustomers[pos] indexes the same order the rows are drawn in.
                    srCustomers = srCustomers.OrderBy(p => p.SRCustomerID).ToList();
                    txtEmpty.Visibility = ViewStates.Gone;
                    recyclerView.Visibility = ViewStates.Visible;
                    // The adapter is created once, the first time there are customers; later calls
                    // reuse it through UpdateList.
                    if (recyclerView.GetAdapter() == null)
                    {
                        SRCustomerAdapter = new SRCustomerAdapter(Activity, srCustomers);
                        recyclerView.SetAdapter(SRCustomerAdapter);
                    }
                    else
                    {
                        SRCustomerAdapter.UpdateList(srCustomers);
                    }
                    // The handlers are assigned, not added, so a redraw replaces them and one tap
                    // runs each once.
                    SRCustomerAdapter.callHandler = (object sender, string e) =>
                    {
                        {
                            try
                            {
                                // Without edit rights, tapping a number does nothing.
                                if (canEdit == true)
                                {
                                    phoneNumber = e;
                                    // Request code 1 is the one OnRequestPermissionsResult checks
                                    // before placing the call.
                                    RequestPermissions(new string[] { Android.Manifest.Permission.CallPhone }, 1);
                                }
                            }
                            catch (Exception ex)
                            {
                                string message = QuarevikAMExceptionHelper.Handle(ex);
                                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                            }
                        }
                    };
                    SRCustomerAdapter.optionHandler = (object sen, int pos) =>
                        {
                            // The menu opens only when the user can edit, is allowed, and the app
                            // is online; otherwise the tap is ignored.
                            if (canEdit == true && Config.IS_OFFLINE == false && isUserAllowed == true)
                            {
                                SRCustomerVM srCust;
                                string[] options = new string[] { QuarevikAMCaption.Get("Common", "BtnEdit"), QuarevikAMCaption.Get("ServiceRequest", "BtnMakeAddress"), QuarevikAMCaption.Get("Common", "BtnCancel") };
                                try
                                {
                                    // Stops a second tap from opening another menu over one that
                                    // is still showing.
                                    if (alertDialog != null && alertDialog.IsShowing)
                                    {
                                        return;
                                    }
                                    // pos is the holder's LayoutPosition, used as an index into
                                    // srCustomers, the same list the adapter was last given.
                                    srCust = srCustomers[pos];
                                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                                    builder.SetTitle(QuarevikAMCaption.Get("Common", "LblActions"));
                                    builder.SetItems(options, (sender, e) =>
                                    {
                                        try
                                        {
                                            // The chosen item is matched by comparing its caption
                                            // with the same caption lookups used to build options;
                                            // choosing Cancel does nothing.
                                            if (options[e.Which].Equals(QuarevikAMCaption.Get("Common", "BtnEdit")))
                                            {
                                                var addCustIntent = new Intent(Activity, typeof(AddCustomerActivity));
                                                addCustIntent.PutExtra("SRID", SRID);
                                                // The customer goes as JSON in the "customer" extra,
                                                // so the add screen receives the existing record
                                                // together with the request ID.
                                                addCustIntent.PutExtra("customer", JsonConvert.SerializeObject(srCust));
                                                StartActivityForResult(addCustIntent, 300);
                                            }
                                            else if (options[e.Which].Equals(QuarevikAMCaption.Get("ServiceRequest", "BtnMakeAddress")))
                                            {
                                                MakeIncidentAddress(srCust);
                                            }
                                            else if (options[e.Which].Equals(QuarevikAMCaption.Get("Common", "BtnCancel")))
                                            {

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            string message = QuarevikAMExceptionHelper.Handle(ex);
                                            DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                                        }
                                    });
                                    alertDialog = builder.Show();
                                }
                                catch (Exception ex)
                                {
                                    string message = QuarevikAMExceptionHelper.Handle(ex);
                                    DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                                }
                            }
                        };
                }
                else
                {
                    recyclerView.Visibility = ViewStates.Gone;
                    txtEmpty.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == 1)
            {
                // An empty grantResults array counts as a denial and shows the toast instead of
                // calling.
                if (grantResults.Length > 0 && grantResults[ 0 ] == Android.Content.PM.Permission.Granted)
                {
                    var intent = new Intent(Intent.ActionCall);
                    intent.SetData(Android.Net.Uri.Parse("tel:" + phoneNumber));
                    StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(Activity, QuarevikAMCaption.Get("Common", "MsgPermissionDenied"), ToastLength.Short).Show();
                }
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The loader is shown for every result, including cancelled ones and other request
            // codes, and is dismissed on both the normal and the error path.
            var dialog = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                if (resultCode == (int)Android.App.Result.Ok && requestCode == 300)
                {
                    // Expects the started screen to return the whole service request as JSON under
                    // "serviceRequest"; only an Ok result with code 300 gets here.
                    serviceRequestVM = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("serviceRequest"));
                    UpdateSRCustomer();
                }
                ProgressBarLoader.Dismiss(dialog);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(dialog);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void MakeIncidentAddress(SRCustomerVM srCustomer)
        {
            AlertDialog.Builder alertDiag = new AlertDialog.Builder(Activity);
            alertDiag.SetMessage(QuarevikAMCaption.Get("ServiceRequest", "MsgIncidentAddressConfirm"));
            alertDiag.SetTitle(QuarevikAMCaption.Get("ServiceRequest", "TitleIncidentAddressConfirm"));
            alertDiag.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async delegate
            {
                // The flag is set on the same object the row shows, and that object is what
                // UpdateCustomer sends.
                srCustomer.IncidentAddress = true;
                await UpdateCustomer(srCustomer);
                Toast.MakeText(Activity, QuarevikAMExceptionHelper.Success("Update", "Incident Address"), ToastLength.Short).Show();
            });
            alertDiag.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), delegate { });
            Android.App.Dialog diag = alertDiag.Create();
            // Gives the confirmation dialog rounded corners with radius 30 and the two given
            // colours before it is shown.
            CustomColor.SetRoundedDialog(Activity, diag, ShapeType.Rectangle, 30, Resource.Color.VeryLightGray, Resource.Color.Gray);
            diag.Show();
        }

        public async Task UpdateCustomer(SRCustomerVM srCustomer)
        {
            var progressBar = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                // The service returns the whole updated request, which replaces serviceRequestVM
                // and then drives the refresh.
                serviceRequestVM = await serviceRequestService.UpdateSRCustomer(srCustomer.SRCustomerID, srCustomer);
                UpdateSRCustomer();
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void UpdateSRCustomer()
        {
            // Uses the same SRCustomerID order as SetData, so row positions and option indexes
            // line up after either path.
            srCustomers = serviceRequestVM.SRCustomer.OrderBy(p => p.SRCustomerID).ToList();
            // The adapter is null if the list was empty when SetData last ran, so only the list
            // and the parent are refreshed then.
            if (SRCustomerAdapter != null)
            {
                SRCustomerAdapter.UpdateList(srCustomers);
            }
            // The C# cast throws if the parent is another fragment type; with no parent, the
            // parent refresh is skipped.
            SRDetailFragment _parent = (SRDetailFragment)ParentFragment;
            if (_parent != null)
            {
                _parent.RefreshFragment(serviceRequestVM);
            }
        }

        /// <summary>
        /// The request and canEdit are stored at once, and drawn when the view exists. The list
        /// is not refreshed from serviceRequestVM here, so SetData keeps drawing the current
        /// srCustomers.
        /// </summary>
        internal void UpdateSR(ServiceRequestVM serviceRequestVM, bool canEdit)
        {
            try
            {
                this.canEdit = canEdit;
                this.serviceRequestVM = serviceRequestVM;
                // View is null before OnCreateView and after the view is destroyed. In that case
                // the stored canEdit is applied when OnCreateView next calls SetData.
                if (View != null)
                {
                    SetData();

                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
