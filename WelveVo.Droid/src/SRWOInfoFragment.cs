/*
 * Shows the work order linked to a service request, and opens that work order's detail page when
 * its status row is tapped. The record arrives through the constructor or later through UpdateSR.
 * OnCreateView checks whether the user may view work orders: if so, it binds the views and fills
 * them through UpdateWOInfo; if not, it hides the whole view. UpdateWOInfo switches between the
 * info panels and an empty message, depending on whether the record carries a work order ID.
 * UpdateSR redraws only when the view exists and the permission check passed, because only then
 * are the fields bound.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;
using Fragment = Android.Support.V4.App.Fragment;
using Object = Java.Lang.Object;

namespace WelveVo.Droid
{
    // Description  : Service Request Work Order info Fragment

    public class SRWOInfoFragment : Fragment, View.IOnClickListener
    {
        private TextView txtWOStatus, txtWONumber, txtWOTask, txtWODate, txtWOType, txtWOPriority, txtWOAddress, txtWOMap;
        private TextView txtWODeptDiv, txtWOAsset, txtWOSup, txtWOLead, txtWODesc, txtEmptyView, lblDesc;
        /// <summary>
        /// UpdateWOInfo reads this record without a null check, so it must be set before
        /// OnCreateView runs. A fragment built with the parameterless constructor has no record
        /// until UpdateSR supplies one.
        /// </summary>
        private ServiceRequestVM serviceRequestVM;
        private RelativeLayout statusRelativelayout;
        private LinearLayout infoLinearlayout, detailLinearLayout;
        /// <summary>
        /// Set in OnCreateView and read by UpdateSR. When it is false, the view fields were never
        /// bound, so redrawing must be skipped.
        /// </summary>
        private bool isUserAllowedWO;

        // Constructor
        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public SRWOInfoFragment()
        {
        }
        /// <summary>
        /// Keeps the record only in a field for OnCreateView to draw; it is not placed in the
        /// fragment's arguments.
        /// </summary>
        public SRWOInfoFragment(ServiceRequestVM _serviceRequestVM)
        {
            serviceRequestVM = _serviceRequestVM;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.SRWOInfoTemplate, container, false);
            try
            {
                isUserAllowedWO = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW);
                // Without permission no view fields are bound, and the whole view is hidden
                // instead of being shown empty.
                if (isUserAllowedWO)
                {
                    InItViews(view);
                    UpdateWOInfo();
                }
                else { view.Visibility = ViewStates.Gone; }
            }
            catch (Exception e)
            {
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        // Assign values to form controls
        private void InItViews(View view)
        {
            try
            {
                txtWOStatus = view.FindViewById<TextView>(Resource.Id.txtWOStatus);
                txtWONumber = view.FindViewById<TextView>(Resource.Id.txtWONumber);
                txtWOTask = view.FindViewById<TextView>(Resource.Id.txtWOTask);
                txtWODate = view.FindViewById<TextView>(Resource.Id.txtWODate);
                txtWOType = view.FindViewById<TextView>(Resource.Id.txtWOType);
                txtWOPriority = view.FindViewById<TextView>(Resource.Id.txtWOPriority);
                txtWOAddress = view.FindViewById<TextView>(Resource.Id.txtWOAddress);
                txtWOMap = view.FindViewById<TextView>(Resource.Id.txtWOMap);
                txtWODeptDiv = view.FindViewById<TextView>(Resource.Id.txtWODeptDiv);
                txtWOAsset = view.FindViewById<TextView>(Resource.Id.txtWOAsset);
                txtWOSup = view.FindViewById<TextView>(Resource.Id.txtWOSup);
                txtWOLead = view.FindViewById<TextView>(Resource.Id.txtWOLead);
                txtWODesc = view.FindViewById<TextView>(Resource.Id.txtWODesc);
                lblDesc = view.FindViewById<TextView>(Resource.Id.lblDesc);
                txtEmptyView = view.FindViewById<TextView>(Resource.Id.txtEmptyView);
                statusRelativelayout = view.FindViewById<RelativeLayout>(Resource.Id.statusRelativelayout);
                // The status row is the only view that gets this fragment as its click listener,
                // and OnClick relies on that.
                statusRelativelayout.SetOnClickListener(this);
                infoLinearlayout = view.FindViewById<LinearLayout>(Resource.Id.infoLinearlayout);
                detailLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.detailLinearLayout);

                // Assign icon for textviews
                FontIcons.SetDrawableLeftIcon(Activity, txtWODate, Resource.String.font_calendar, Resource.Color.dkgray, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWOType, Resource.String.font_filter, Resource.Color.dkgray, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWOPriority, Resource.String.font_sort_desc, Resource.Color.dkgray, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWOAddress, Resource.String.font_map_marker, Resource.Color.dkgray, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWOMap, Resource.String.font_map_marker, Resource.Color.colorAccent, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWOAsset, Resource.String.font_asset, Resource.Color.dkgray, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWOSup, Resource.String.font_user, Resource.Color.dkgray, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWOLead, Resource.String.font_address_book, Resource.Color.dkgray, 16);
                FontIcons.SetDrawableLeftIcon(Activity, txtWODeptDiv, Resource.String.font_dept_div, Resource.Color.dkgray, 16);

            }
            catch (Exception e)
            {
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        // Update views with data
        private void UpdateWOInfo()
        {
            try
            {
                // A work order ID above zero means one is linked. Zero or a negative ID shows only
                // the empty message and hides all three panels.
                if (serviceRequestVM.WOID > 0)
                {
                    txtEmptyView.Visibility = ViewStates.Gone;
                    infoLinearlayout.Visibility = statusRelativelayout.Visibility = detailLinearLayout.Visibility = ViewStates.Visible;
                    if (!string.IsNullOrEmpty(serviceRequestVM.WOStatus))
                    {
                        // Shows only the first three characters of the status, so "Open" becomes
                        // "Ope". Substring needs at least three characters; a shorter status
                        // throws, and the catch below then shows an error with the remaining
                        // fields unfilled.
                        txtWOStatus.Text = serviceRequestVM.WOStatus.Substring(0, 3);
                        if (!string.IsNullOrEmpty(serviceRequestVM.WOStatusColor))
                        {
                            // ParseColor takes a colour string such as "#RRGGBB". A status colour
                            // tints the badge and makes its text white; without one, the badge is
                            // white with black text.
                            txtWOStatus.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor(serviceRequestVM.WOStatusColor));
                            txtWOStatus.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.White));
                        }
                        else
                        {
                            txtWOStatus.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.White);
                            txtWOStatus.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Black));
                        }
                    }
                    // Number, date, status and priority are written only when present, so an empty
                    // value on a redraw from UpdateSR leaves the earlier text in place. The other
                    // text fields are cleared instead.
                    if (!string.IsNullOrEmpty(serviceRequestVM.WONumber))
                    {
                        txtWONumber.Text = serviceRequestVM.WONumber;
                    }
                    if (!string.IsNullOrEmpty(serviceRequestVM.TaskName))
                    {
                        txtWOTask.Text = serviceRequestVM.TaskName;
                    }
                    else { txtWOTask.Text = string.Empty; }
                    if (serviceRequestVM.WODate != null)
                    {
                        // The date is formatted with the device culture's short date pattern.
                        txtWODate.Text = serviceRequestVM.WODate.Value.ToShortDateString();
                    }
                    // An empty type hides the type row instead of showing blank text.
                    if (!string.IsNullOrEmpty(serviceRequestVM.WOType))
                    {
                        txtWOType.Text = serviceRequestVM.WOType;
                    }
                    else { txtWOType.Visibility = ViewStates.Gone; }
                    if (!string.IsNullOrEmpty(serviceRequestVM.WOPriority))
                    {
                        txtWOPriority.Text = serviceRequestVM.WOPriority;
                        if (!string.IsNullOrEmpty(serviceRequestVM.WOPriorityColor))
                        {
                            // A priority colour replaces the default grey icon, through the
                            // overload that takes the colour string, and also colours the priority
                            // text.
                            FontIcons.SetDrawableLeftIcon(Activity, txtWOPriority, Resource.String.font_sort_desc, serviceRequestVM.WOPriorityColor, 16);
                            txtWOPriority.SetTextColor(Android.Graphics.Color.ParseColor(serviceRequestVM.WOPriorityColor));
                        }
                    }
                    // An empty address clears the text and also hides the map line.
                    if (!string.IsNullOrEmpty(serviceRequestVM.WOAddress))
                    {
                        txtWOAddress.Text = serviceRequestVM.WOAddress;
                    }
                    else { txtWOAddress.Text = string.Empty; txtWOMap.Visibility = ViewStates.Gone; }
                    if (!string.IsNullOrEmpty(serviceRequestVM.WODepartment))
                    {
                        txtWODeptDiv.Text = serviceRequestVM.WODepartment;
                        // The division is appended only when a department exists: "Roads" and
                        // "North" give "Roads->North", while a division alone shows nothing.
                        if (!string.IsNullOrEmpty(serviceRequestVM.WODivision))
                        {
                            txtWODeptDiv.Text = serviceRequestVM.WODepartment + "->" + serviceRequestVM.WODivision;
                        }
                    }
                    else
                    {
                        txtWODeptDiv.Text = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(serviceRequestVM.WOAsset))
                    {
                        txtWOAsset.Text = serviceRequestVM.WOAsset;
                    }
                    else { txtWOAsset.Text = string.Empty; }
                    if (!string.IsNullOrEmpty(serviceRequestVM.WOSupervisor))
                    {
                        txtWOSup.Text = serviceRequestVM.WOSupervisor;
                    }
                    else { txtWOSup.Text = string.Empty; }
                    if (!string.IsNullOrEmpty(serviceRequestVM.WOLead))
                    {
                        txtWOLead.Text = serviceRequestVM.WOLead;
                    }
                    else { txtWOLead.Text = string.Empty; }
                    if (!string.IsNullOrEmpty(serviceRequestVM.WODesc))
                    {
                        txtWODesc.Text = serviceRequestVM.WODesc;
                        // The description label appears only when there is a description to go
                        // under it.
                        lblDesc.Visibility = ViewStates.Visible;
                    }
                    else { txtWODesc.Text = string.Empty; lblDesc.Visibility = ViewStates.Gone; }
                }
                else
                {
                    txtEmptyView.Visibility = ViewStates.Visible;
                    infoLinearlayout.Visibility = statusRelativelayout.Visibility = detailLinearLayout.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception e)
            {
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        // Navigate to work order detail in the backstack
        private void WODetailNavigation()
        {
            // Opens the linked work order's detail page in place of the current page, behind a
            // progress dialog.
            var progressBarDialog = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                Fragment fragment = new WODetailFragment(serviceRequestVM.WOID);
                // AddToBackStack keeps the current page, so Back pops the detail fragment and
                // returns here. The tag is the name the fragment manager can look the detail
                // fragment up by.
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("SRDetailFragment").Replace(Resource.Id.pageContainer, fragment, "WorkOrderDetailFragment").Commit();
                ProgressBarLoader.Dismiss(progressBarDialog);
            }
            catch (Exception e)
            {
                ProgressBarLoader.Dismiss(progressBarDialog);
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        // Service request details updated in the parent and pass a value to the Service request
        internal void UpdateSR(ServiceRequestVM serviceRequestVM)
        {
            // Called when the service request changes elsewhere on the screen, to pass in the new
            // record and redraw.
            try
            {
                // The new data is kept at once; the views are updated only once they exist, and
                // OnCreateView draws it otherwise.
                this.serviceRequestVM = serviceRequestVM;
                // View is null before OnCreateView has run, and then only the stored record
                // changes.
                if (View != null)
                {
                    // When permission was denied, the fields are unbound and the view is hidden,
                    // so there is nothing to redraw.
                    if (isUserAllowedWO)
                    {
                        UpdateWOInfo();
                    }
                }
            }
            catch (Exception e)
            {
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        // Onclick listeners
        public void OnClick(View v)
        {
            // Dispatches by view ID; only the status row is registered, and it opens the work
            // order detail.
            switch (v.Id)
            {
                case Resource.Id.statusRelativelayout:
                    {
                        WODetailNavigation();
                    }
                    break;
            }
        }
    }
}
