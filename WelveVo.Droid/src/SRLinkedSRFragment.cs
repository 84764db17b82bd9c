/*
 * Shows the chain of service requests linked to one request as a list, and lets a permitted user
 * start a new linked request. The record and edit flag arrive through the constructor or UpdateSR.
 * OnCreateView inflates the layout, InItViews finds the views and wires the link button, and
 * SetData colours the button and fills or refreshes the adapter. The link button opens
 * ServiceRequestAddActivity with request code 450; OnActivityResult takes the returned record,
 * refreshes the list through UpdateLinkedSR and passes the record to the parent detail fragment.
 * Most steps catch their own failures and show them in an error dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Droid
{
    public class SRLinkedSRFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Rows mapped from the record's hierarchical requests. Adapter positions index into this
        /// list, and the click handlers read the field on each tap, so once it is replaced they see
        /// the new rows.
        /// </summary>
        private List<ServiceRequestListVM> linkedSR = new List<ServiceRequestListVM>();

        /// <summary>
        /// Starts true. When false, the link button is greyed and disabled and row taps do nothing.
        /// </summary>
        private bool canEdit = true;
        /// <summary>
        /// Set in InItViews from canEdit and the add permission; it decides whether the link icon
        /// and text are shown and whether the link row can be enabled.
        /// </summary>
        private bool isUserAllowed;

        private RecyclerView recyclerView;
        private LinearLayout linearLinkSR;
        private ImageView imgLinkSR;
        private TextView txtEmpty, txtLinkSR;

        private ServiceRequestService serviceRequestService;
        private LookupService lookupService;

        private ServiceRequestVM serviceRequestVM;
        private SRListAdapter srListAdapter;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public SRLinkedSRFragment()
        {
            lookupService = LookupService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
        }
        /// <summary>
        /// Used to create the fragment with its record; it chains to the parameterless constructor
        /// so both service fields are set as well.
        /// </summary>
        public SRLinkedSRFragment(ServiceRequestVM _serviceRequestVM, bool _canEdit, bool isUserAllowed) : this()
        {
            serviceRequestVM = _serviceRequestVM;
            canEdit = _canEdit;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        /// <summary>
        /// Views are looked up before SetData because SetData reads them. An error in either step
        /// is shown in a dialog, and the inflated view is still returned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            var view = inflater.Inflate(Resource.Layout.fragment_sr_linkedsr, container, false);

            try
            {
                InItViews(view);
                SetData();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        internal void UpdateSR(ServiceRequestVM serviceRequestVM, bool canEdit)
        {
            try
            {
                // Before OnCreateView runs, the view fields are unset, so only the passed request
                // and edit flag are stored; OnCreateView draws them.
                this.canEdit = canEdit;
                this.serviceRequestVM = serviceRequestVM;
                if (View != null)
                {
                    SetData();
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InItViews(View view)
        {
            try
            {
                // Computed only here, from the canEdit value at the time the views are built;
                // UpdateSR changes canEdit but does not recompute this.
                isUserAllowed = canEdit && QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_ADD);

                linearLinkSR = view.FindViewById<LinearLayout>(Resource.Id.linear_linkSR);
                imgLinkSR = view.FindViewById<ImageView>(Resource.Id.imgLinkSR);
                txtEmpty = view.FindViewById<TextView>(Resource.Id.txt_empty);
                txtLinkSR = view.FindViewById<TextView>(Resource.Id.txt_linkSR);

                imgLinkSR.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Quarevik_Link, Android.Graphics.Color.White, 10,"quarevik.ttf"));

                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;

                // Builds a blank request whose number comes from GetNextNumber and whose parent is
                // the last request in this chain, then opens the add screen. The two awaits run
                // one after the other, and the progress loader is dismissed on both success and
                // failure.
                linearLinkSR.Click += async (sender, e) =>
                {
                    var progress = ProgressBarLoader.show(Activity, "Please wait...");
                    try
                    {
                        AutoNumberFormatVM number = await serviceRequestService.GetNextNumber();
                        int parentSRId = await serviceRequestService.GetLastChainedServiceRequest(serviceRequestVM.SRID);
                        ServiceRequestVM serviceRequest = new ServiceRequestVM
                        {
                            SRID = 0,
                            SRStatus = "New",
                            SRDate = DateTime.Now,
                            SRPriority = "Medium",
                            SRNumber = number.NextID,
                            ParentSRID = parentSRId
                        };
                        Intent intent = new Intent(Activity, typeof(ServiceRequestAddActivity));
                        // The new request travels as JSON, with the current request's SRID in a
                        // separate extra; 450 is the code OnActivityResult checks for.
                        intent.PutExtra("serviceRequest", JsonConvert.SerializeObject(serviceRequest));
                        intent.PutExtra("SRID", serviceRequestVM.SRID);
                        StartActivityForResult(intent, 450);
                        ProgressBarLoader.Dismiss(progress);
                    }
                    catch (Exception ex)
                    {
                        ProgressBarLoader.Dismiss(progress);
                        string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                if (recyclerView != null)
                {
                    // HasFixedSize tells the list that its own size does not depend on adapter
                    // content. Rows are stacked vertically with the divider drawable between them.
                    recyclerView.HasFixedSize = true;
                    var layoutManager = new LinearLayoutManager(Activity);
                    DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                    dividerItemDecoration.SetDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider_recyclerview));
                    recyclerView.AddItemDecoration(dividerItemDecoration);
                    recyclerView.SetLayoutManager(layoutManager);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Re-applies the edit and permission state to the link controls and fills the list. It can
        /// run more than once, and reuses the adapter if one is already set.
        /// </summary>
        private void SetData()
        {
            try
            {
                if (canEdit)
                {
                    imgLinkSR.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.RoyalBlue);
                    txtLinkSR.SetTextColor(Android.Graphics.Color.RoyalBlue);
                }
                else
                {
                    imgLinkSR.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.LightGray);
                    txtLinkSR.SetTextColor(Android.Graphics.Color.LightGray);
                }
                imgLinkSR.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                txtLinkSR.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                // Tappable only when editing is on and the user holds the add permission; for
                // example, canEdit true but no permission leaves it disabled and hidden.
                linearLinkSR.Enabled = (canEdit && isUserAllowed) ? true : false;
                // Offline, the link row is Invisible, so it keeps its space in the layout but
                // cannot be seen or tapped.
                linearLinkSR.Visibility = Config.IS_OFFLINE ? ViewStates.Invisible : ViewStates.Visible;
                // A chain of zero or one request counts as empty. For example, one entry shows
                // txtEmpty, while two entries show the list.
                if (serviceRequestVM.HierarchicalServiceRequests.ToList().Count > 1)
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                    recyclerView.Visibility = ViewStates.Visible;
                    linkedSR = serviceRequestVM.HierarchicalServiceRequests.ToList().Select(a => ServiceRequestMapper.Map_LinkedSRListVM_ServiceRequestVM(a)).ToList();
                    // Checked once, so the adapter and both handlers are created together on the
                    // first fill; later calls only pass the new rows to UpdateList.
                    bool isNewAdapter = recyclerView.GetAdapter() == null;
                    if (isNewAdapter)
                    {
                        srListAdapter = new SRListAdapter(Activity, linkedSR, false);
                        recyclerView.SetAdapter(srListAdapter);
                    }
                    else
                    {
                        srListAdapter.UpdateList(linkedSR);
                    }
                    // Set on every call so the adapter always knows the SRID of the request being
                    // shown.
                    srListAdapter.parentSRID = serviceRequestVM.SRID;
                    // This handler is added only when the adapter is created, so a tap runs it
                    // once.
                    if (isNewAdapter)
                    srListAdapter.ShowMoreClick += (sender, e) =>
                    {
                        try
                        {
                            // viewIds works as a toggle set of SRIDs: a tap on row e adds that
                            // row's SRID if it is absent, or removes it if present, and then only
                            // that row is redrawn.
                            if (srListAdapter.viewIds.Contains(linkedSR[e].SRID))
                                srListAdapter.viewIds.Remove(linkedSR[e].SRID);
                            else srListAdapter.viewIds.Add(linkedSR[e].SRID);

                            srListAdapter.NotifyItemChanged(e);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };
                    // Also added only when the adapter is created; tapping the current request
                    // itself, or any row when editing is off, does nothing.
                    if (isNewAdapter)
                    srListAdapter.ItemClick += (sender, e) =>
                    {
                        if(linkedSR[e].SRID != serviceRequestVM.SRID && canEdit)
                        {
                            this.SRDetailNavigation(e);
                        }
                    };
                }
                else
                {
                    txtEmpty.Visibility = ViewStates.Visible;
                    recyclerView.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Replaces the container with a detail fragment for the tapped row's SRID, and adds the
        /// transaction to the back stack under SRListFragmentLink so Back returns to this screen.
        /// </summary>
        public void SRDetailNavigation(int position)
        {
            try
            {
                var srDetailFragment = new SRDetailFragment(linkedSR[position].SRID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("SRListFragmentLink").Replace(Resource.Id.container, srDetailFragment, "SRDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Only a successful return from the add screen started with code 450 is handled.
                // The returned record, read from the servicerequest extra, replaces the current
                // one; a null result changes nothing.
                if (resultCode == (int)Result.Ok && requestCode == 450)
                {
                    var result = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("servicerequest"));
                    if (result != null)
                    {
                        serviceRequestVM = result;
                        this.UpdateLinkedSR();
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// With more than one request in the chain, the rows are rebuilt and sent to the existing
        /// adapter, or SetData creates the adapter when there is none. With one or fewer, the list
        /// is left as it was. In both cases the parent fragment is then refreshed with the new
        /// record.
        /// </summary>
        private void UpdateLinkedSR()
        {
            if(serviceRequestVM.HierarchicalServiceRequests.ToList().Count > 1)
            {
                linkedSR = serviceRequestVM.HierarchicalServiceRequests.ToList().Select(a => ServiceRequestMapper.Map_LinkedSRListVM_ServiceRequestVM(a)).ToList();
                if (srListAdapter != null)
                {
                    srListAdapter.UpdateList(linkedSR);
                }
                else
                {
                    this.SetData();
                }
            }
            // The parent is cast to SRDetailFragment, so this expects the fragment to be hosted
            // inside one; with no parent, the refresh is skipped.
            var fragment = (SRDetailFragment)ParentFragment;
            if (fragment != null)
                fragment.RefreshFragment(serviceRequestVM);
        }
    }
}
