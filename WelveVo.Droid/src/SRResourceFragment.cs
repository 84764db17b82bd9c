/*
 * Shows the resources attached to one service request as a list, with an add control, an
 * empty-state label and a total cost. OnCreateView finds the views and then runs SetData, which
 * styles the add control from the edit and permission flags and either fills the list or shows the
 * empty label. UpdateSR runs SetData again when a new record arrives while the view exists.
 * Tapping add or a row opens AddResourceActivity with request code 350. OnActivityResult then
 * reads back the changed service request, passes it to the parent SRDetailFragment and recomputes
 * the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using WelveVo.Models.Common;
using Newtonsoft.Json;
using Android.Support.V7.Widget;
using WelveVo.Services;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers.Extensions;
using Android.Graphics;
using Color = Android.Graphics.Color;

namespace WelveVo.Droid
{
    public class SRResourceFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Decides whether the add icon and label are shown; opening a row for editing also needs
        /// it.
        /// </summary>
        bool isUserAllowed;
        private RecyclerView recyclerView;
        private LinearLayout linearAddResLinear;
        private ImageView imgAddRes;
        private TextView lblTotalcost;
        private TextView txtTotalCost;
        private TextView txtEmpty;
        private TextView txtAddNew;

        private ServiceRequestService serviceRequestService;
        private LookupService lookupService;
        /// <summary>
        /// Set by the three-argument constructor, by UpdateSR or by OnActivityResult. SetData and
        /// the click handlers read its SRResource list and division IDs when they run, so they act
        /// on the latest record.
        /// </summary>
        private ServiceRequestVM serviceRequestVM;
        private SRResourceAdapter resourceAdapter;
        public List<ServiceRequestResourceVM> srResources = new List<ServiceRequestResourceVM>();
        /// <summary>
        /// Defaults to true. It sets the enabled state and colour of the add control, and together
        /// with isUserAllowed it decides whether rows open for editing.
        /// </summary>
        bool canEdit = true;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public SRResourceFragment()
        {
            lookupService = LookupService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
        }
        public SRResourceFragment(ServiceRequestVM _serviceRequestVM, bool _canEdit, bool isUserAllowed) : this()
        {
            serviceRequestVM = _serviceRequestVM;
            canEdit = _canEdit;
            this.isUserAllowed = isUserAllowed;
        }
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.srresourceframent_layout, container, false);

            try
            {
                // The views must be found before SetData, which writes to them.
                InItViews(view);
                SetData();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// The request and edit state are kept at once; the view shows them now if it exists, or
        /// when OnCreateView runs.
        /// </summary>
        internal void UpdateSR(ServiceRequestVM serviceRequestVM, bool canEdit)
        {
            try
            {
                this.canEdit = canEdit;
                this.serviceRequestVM = serviceRequestVM;
                if (View != null)
                {
                    SetData();
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void InItViews(View view)
        {
            try
            {
                linearAddResLinear = view.FindViewById<LinearLayout>(Resource.Id.linear_addresc);
                imgAddRes = view.FindViewById<ImageView>(Resource.Id.imgAdd);
                txtEmpty = view.FindViewById<TextView>(Resource.Id.empty_view);
                txtAddNew = view.FindViewById<TextView>(Resource.Id.label_add_resource);
                lblTotalcost = view.FindViewById<TextView>(Resource.Id.lblTotalcost);
                txtTotalCost = view.FindViewById<TextView>(Resource.Id.txtTotalCost);
                imgAddRes.SetImageDrawable(new FontDrawable(this.Activity, QuarevikFont.Quarevik_Plus, Color.White, 10, "quarevik.ttf"));

                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.rcl);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;

                linearAddResLinear.Click += (sender, e) =>
                {
                    try
                    {
                        // Picks DivisionID when it is above zero, else ParentDivisionID when that
                        // is above zero, else 0. E.g. a null DivisionID with ParentDivisionID 7
                        // gives 7, and DivisionID 3 gives 3.
                        var departmentID = serviceRequestVM.DivisionID.GetValueOrDefault() > 0 ? serviceRequestVM.DivisionID : serviceRequestVM.ParentDivisionID.GetValueOrDefault() > 0 ? serviceRequestVM.ParentDivisionID : 0;

                        Intent intent = new Intent(this.Activity, typeof(AddResourceActivity));
                        // Unlike the row-tap path, no resource extra is passed here, only the
                        // module, the request ID and the department.
                        intent.PutExtra("module", "ServiceRequest");
                        intent.PutExtra("entityID", serviceRequestVM.SRID);
                        intent.PutExtra("departmentID", departmentID.Value);
                        // Code 350 is the one OnActivityResult checks before it reads the returned
                        // request.
                        StartActivityForResult(intent, 350);
                    }
                    catch (Exception ex)
                    {
                        string msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                if (recyclerView != null)
                {
                    // Tells RecyclerView that changes to its items do not alter its own size.
                    recyclerView.HasFixedSize = true;
                    LinearLayoutManager layoutManager = new LinearLayoutManager(this.Activity);
                    recyclerView.SetLayoutManager(layoutManager);
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        void SetData()
        {
            try
            {
                // When editing is off, the add control is greyed out rather than hidden; its
                // visibility depends on isUserAllowed instead.
                if (canEdit)
                {
                    imgAddRes.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Color.RoyalBlue);
                    txtAddNew.SetTextColor(Color.RoyalBlue);
                }
                else
                {
                    imgAddRes.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Color.LightGray);
                    txtAddNew.SetTextColor(Color.LightGray);
                }

                imgAddRes.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                txtAddNew.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                linearAddResLinear.Enabled = canEdit;

                // An empty resource list hides the list and shows the empty label. It also skips
                // SetTotalCost, so the total keeps whatever it showed before.
                if (serviceRequestVM.SRResource.ToList().Any())
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                    recyclerView.Visibility = ViewStates.Visible;
                    // The adapter and its tap handler are created once per view. Later calls
                    // refresh that same adapter through UpdateList, so the handler is not attached
                    // a second time.
                    if (recyclerView.GetAdapter() == null)
                    {
                        resourceAdapter = new SRResourceAdapter(this.Activity, serviceRequestVM.SRResource.ToList());
                        recyclerView.SetAdapter(resourceAdapter);


                        resourceAdapter.itemHandler += (sender, e) =>
                        {
                            try
                            {
                                // Rows open for editing only when both flags are true; otherwise a
                                // tap does nothing.
                                if (isUserAllowed && canEdit)
                                {
                                    // e is the row's layout position and indexes the request's
                                    // current list, which is the list the adapter shows after
                                    // UpdateList. The chosen record is copied into a ResourceVM
                                    // and sent as JSON in the resource extra.
                                    ServiceRequestResourceVM temp = serviceRequestVM.SRResource.ToList()[e];
                                    ResourceVM resourceVM = new ResourceVM
                                    {
                                        EntityID = temp.SRID,
                                        EntityResourceID = temp.SRResourceID,
                                        ResourceType = temp.ResourceType,
                                        UnitCost = temp.UnitCost,
                                        ResourceDate = temp.ResourceDate,
                                        Units = temp.Units,
                                        TotalCost = temp.TotalCost,
                                        PayType = temp.PayType,
                                        ResourceName = temp.ResourceName,
                                        ResourceID = temp.ResourceID
                                    };

                                    var departmentID = serviceRequestVM.DivisionID.GetValueOrDefault() > 0 ? serviceRequestVM.DivisionID : serviceRequestVM.ParentDivisionID.GetValueOrDefault() > 0 ? serviceRequestVM.ParentDivisionID : 0;

                                    Intent intent = new Intent(this.Activity, typeof(AddResourceActivity));
                                    intent.PutExtra("module", "ServiceRequest");
                                    intent.PutExtra("resource", JsonConvert.SerializeObject(resourceVM));
                                    intent.PutExtra("entityID", serviceRequestVM.SRID);
                                    // GetValueOrDefault turns the chosen ID into an int for the
                                    // extra; the 0 fallback keeps it non-null.
                                    intent.PutExtra("departmentID", departmentID.GetValueOrDefault());
                                    StartActivityForResult(intent, 350);
                                }
                            }
                            catch (Exception ex)
                            {
                                string msg = QuarevikAMExceptionHelper.Handle(ex);
                                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                            }
                        };

                    }
                    else
                    {
                        resourceAdapter.UpdateList(serviceRequestVM.SRResource.ToList());
                    }
                    SetTotalCost();
                }
                else
                {
                    txtEmpty.Visibility = ViewStates.Visible;
                    recyclerView.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The running sum is kept in the label text. Each pass strips the dollar sign, parses the
        /// rest and adds the resource's TotalCost, with null counting as zero. E.g. costs of 10.5,
        /// null and 4 give " $ 10.50", " $ 10.50", then " $ 14.50". Without the show-rates
        /// permission the label is hidden and stays at $0.00.
        /// </summary>
        void SetTotalCost()
        {
            lblTotalcost.Visibility = txtTotalCost.Visibility = QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES) ? ViewStates.Visible : ViewStates.Gone;
            txtTotalCost.Text = "$0.00";
            if (QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES))
            {
                foreach (ServiceRequestResourceVM resource in serviceRequestVM.SRResource.ToList())
                {
                    string existCost = txtTotalCost.Text.Replace("$", "").Trim();
                    double cost = resource.TotalCost.HasValue ? (Convert.ToDouble(existCost) + resource.TotalCost.Value) : (Convert.ToDouble(existCost) + 0);
                    txtTotalCost.Text = " $ " + cost.ToString("n2");
                }
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The loader is shown for any result, and it is dismissed on both the success path and
            // the failure path.
            var progress = ProgressBarLoader.show(this.Activity, "Please wait...");

            try
            {
                // Only an OK result for request 350 is read. The serviceRequest extra holds the
                // whole request as JSON, and it replaces the local copy.
                if (resultCode == (int)Result.Ok && requestCode == 350)
                {
                    serviceRequestVM = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("serviceRequest"));
                    UpdateSRResouce();
                    SetTotalCost();
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void UpdateSRResouce()
        {
            // A parent of any other type makes this cast throw, and OnActivityResult's handler
            // turns that into an error dialog. When there is no parent, the refresh is skipped.
            var srDetailFragment = (SRDetailFragment)ParentFragment;
            if (srDetailFragment != null)
            {
                srDetailFragment.RefreshFragment(serviceRequestVM);
            }
        }
    }
}
