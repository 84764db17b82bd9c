/*
 * Shows one service request's address, department, division, supervisor, completed-by employee and
 * description, with labels taken from caption lookups, and offers links to edit them. OnCreateView
 * loads the captions, then InItViews binds the views and wires the click handlers, and then
 * UpdateSRInfo fills the views from serviceRequestVM and the canEdit and isUserAllowed flags.
 * Edits open other activities with the record serialized as JSON, and OnActivityResult reads their
 * results back. Address edits are saved through ServiceRequestService before the view is redrawn
 * and the parent SRDetailFragment is refreshed. UpdateSR and RefreshSRInfo let other code swap in
 * a new record, and each step catches its own exceptions and shows an error dialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Android.Graphics.Drawables;
using Android.Graphics;

using WelveVo.Helpers;
using WelveVo.Services;

using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.CustomValidator;

namespace WelveVo.Droid
{
    /// <summary>
    /// Lives inside SRDetailFragment, which it calls back through RefreshFragment whenever an edit
    /// result changes the record.
    /// </summary>
    public class SRInfoFragment : Android.Support.V4.App.Fragment
    {
        
        /// <summary>
        /// Defaults to false, so a fragment re-created through the parameterless constructor hides
        /// the edit label and the edit links.
        /// </summary>
        bool isUserAllowed = false;
        private LinearLayout linearSREdit;

        /// <summary>
        /// Built in OnCreateView with a single rule on SRDescription, tied to that field's caption
        /// entry.
        /// </summary>
        QuarevikValidator<ServiceRequestVM> srValidator;

        /// <summary>
        /// Caption entries of the "ServiceRequest" group. Lookups use FirstOrDefault and then
        /// .Caption, so a missing Field throws a NullReferenceException, and the enclosing catch
        /// turns it into the error dialog.
        /// </summary>
        List<EntityCaptionVM> entityCaptions;
        LookupService lookupService;
        ServiceRequestService serviceRequestService;
        /// <summary>
        /// The record on screen, replaced wholesale by UpdateSR, RefreshSRInfo and
        /// OnActivityResult. After the parameterless constructor it stays null, so the first
        /// property read in UpdateSRInfo throws and is caught.
        /// </summary>
        ServiceRequestVM serviceRequestVM;

        /// <summary>
        /// Assigned only in the address-edit branch of OnActivityResult, and dismissed on success
        /// or in the catch blocks.
        /// </summary>
        ProgressDialog progress;

        TextView srAddress, srDepartment, srSupervisor, srLead, srDescription, srDivision, txtAddress, txtDept, txtSup, txtLead, txtDesc, txtDivision, txtMap, editAdress, editdesc, editSR;
        /// <summary>
        /// Defaults to true. Alone it picks the colour of the edit label, and together with
        /// isUserAllowed it gates every edit action.
        /// </summary>
        bool canEdit = true;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public SRInfoFragment()
        {
            // Both constructors reach this body, because the second one chains through this(), so
            // the services are always set.
            lookupService = LookupService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
        }
        /// <summary>
        /// Only stores state and touches no views; OnCreateView later draws these values.
        /// </summary>
        public SRInfoFragment( ServiceRequestVM _serviceRequestVM, bool _canEdit, bool isUserAllowed) : this()
        {
            this.isUserAllowed = isUserAllowed;
            serviceRequestVM = _serviceRequestVM;
            canEdit = _canEdit;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // Passing attachToRoot false lets the fragment manager add the view to the container
            // itself.
            View serviceRequestInfoView = inflater.Inflate(Resource.Layout.Fragment_ServiceRequest_Info, container, false);
            try
            {
                // The captions must be loaded before InItViews and UpdateSRInfo, because both look
                // up labels in this list.
                entityCaptions = lookupService.FetchEntityCaptions("ServiceRequest");

                srValidator = new QuarevikValidator<ServiceRequestVM>();
                // The rule's caption is found with FirstOrDefault, so it may be null if the
                // captions have no SRDescription entry.
                srValidator.AddValidations(s => s.SRDescription, entityCaptions.FirstOrDefault(s => s.Field == "SRDescription"));

                // InItViews must run first, because UpdateSRInfo writes into the TextViews that it
                // finds.
                InItViews(serviceRequestInfoView);
                UpdateSRInfo();

            }
            catch (Exception ex)
            {
                // After a failure the inflated view is still returned, possibly with only some of
                // its fields filled.
                var messag = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
            }

           

            return serviceRequestInfoView;
        }

        /// <summary>
        /// Unlike RefreshSRInfo, this also updates canEdit and skips the redraw when no view exists
        /// yet.
        /// </summary>
        internal void UpdateSR(ServiceRequestVM serviceRequestVM, bool canEdit) {
            try
            {
                // The values are kept at once and shown once the view exists; OnCreateView
                // draws them otherwise.
                this.canEdit = canEdit;
                this.serviceRequestVM = serviceRequestVM;
                // View is null before OnCreateView and after the view is destroyed.
                if (this.View != null)
                {
                    this.UpdateSRInfo();
                }
            }
            catch (Exception ex)
            {
                var messag = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        private void InItViews(View view)
        {
            try
            {
                // Made visible here, but UpdateSRInfo hides it whenever Activity is set, so after
                // OnCreateView it normally ends up hidden.
                txtMap = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSR_ViewMap);
                txtMap.Visibility = ViewStates.Visible;


                txtAddress = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_AddressCaption);
                // Captions are upper-cased for headings. Department and division labels come from
                // the "Common" group through GetEntityCaption, not from entityCaptions.
                txtAddress.Text = entityCaptions.FirstOrDefault(s => s.Field == "IncidentAddress").Caption.ToUpper();

                
                txtDept = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_ParentDivisionIDCaption);
                txtDept.Text = lookupService.GetEntityCaption("Common", "ParentDivisionID").Caption.ToUpper();

                txtSup = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_SupervisorCaption);
                txtSup.Text = entityCaptions.FirstOrDefault(s => s.Field == "Supervisor").Caption.ToUpper();

                txtLead = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_CompletedByCaption);
                txtLead.Text = entityCaptions.FirstOrDefault(s => s.Field == "CompletedBy").Caption.ToUpper();

                txtDesc = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_SRDescriptionCaption);
                txtDesc.Text = entityCaptions.FirstOrDefault(s => s.Field == "SRDescription").Caption.ToUpper();

                txtDivision = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_DivisionIDCaption);
                txtDivision.Text = lookupService.GetEntityCaption("Common", "DivisionID").Caption.ToUpper();

                srAddress = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_Address);
                srDepartment = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_ParentDivisionID);
                srDivision = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_DivisionID);
                srSupervisor = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_Supervisor);
                srLead = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_CompletedBy);
                srDescription = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_SRDescription);

                editAdress = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_EditAddress);
                editdesc = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_EditDesc);

                linearSREdit = view.FindViewById<LinearLayout>(Resource.Id.linearlayout_servicerequestSRInfo_UpdateSR);
                editSR = view.FindViewById<TextView>(Resource.Id.txt_servicerequestSRInfo_EditSR);
                // The flags are read when the user taps, not when the handler is attached, so
                // values set later by UpdateSR take effect.
                linearSREdit.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        if (canEdit && isUserAllowed)
                        {
                            // Edit service request info
                            Intent intent = new Intent(base.Activity, typeof(ServiceRequestAddActivity));
                            // The whole record goes in as JSON under "serviceRequest", and the
                            // result returns with request code SREdit.
                            intent.PutExtra("serviceRequest", JsonConvert.SerializeObject(serviceRequestVM));
                            StartActivityForResult(intent, (int)ActivityResultCode.SREdit);
                        }
                    }
                    catch (Exception ex)
                    {
                        var messag = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // This handler has no flag check of its own. The link is reachable only because
                // UpdateSRInfo makes it visible when canEdit and isUserAllowed are both true.
                editAdress.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        Intent intent = new Intent(base.Activity, typeof(AddresEditActivity));
                        // Only the address is sent, and OnActivityResult expects the edited copy
                        // back in the "updateAddress" extra.
                        intent.PutExtra("address", JsonConvert.SerializeObject(serviceRequestVM.IncidentAddress));
                        StartActivityForResult(intent, (int)ActivityResultCode.SRAddressEdit);

                    }
                    catch (Exception ex)
                    {
                        var messag = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                editdesc.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // The values travel as a Bundle nested in the "data" extra. Its "srmodel"
                        // key is one of the two keys that OnActivityResult reads back.
                        var bundle = new Bundle();
                        bundle.PutString("title", "Description");
                        bundle.PutString("srmodel", JsonConvert.SerializeObject(serviceRequestVM));
                        bundle.PutString("module", "ServiceRequest");

                        Intent intent = new Intent(base.Activity, typeof(EditDescNoteActivity));
                        intent.PutExtra("data", bundle);
                        // This reuses SREdit, so description results go through the same branch as
                        // full edits.
                        StartActivityForResult(intent, (int)ActivityResultCode.SREdit);

                    }
                    catch (Exception ex)
                    {
                        var messag = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                txtMap.Click += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // This only acts when the host is MainActivity. It passes the record
                        // through srVM and names "SRDetailFragment" as the screen that opened the
                        // map.
                        if (base.Activity is MainActivity)
                        {
                            var mainActivity = (MainActivity)base.Activity;
                            mainActivity.srVM = serviceRequestVM;
                            mainActivity.DisplayMap("SRDetailFragment");
                        }
                    }
                    catch (Exception ex)
                    {
                        var messag = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // Icons are set once here. The edit icon depends on canEdit, so it is set in
                // UpdateSRInfo instead.
                SetDrawableLeftIcon();
            }
            catch (Exception ex)
            {
                var messag = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetDrawableLeftIcon()
        {
            try
            {
                // Each call draws a glyph from the icon font to the left of the view's text, at
                // size 16 with the given colour.
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtMap, Resource.String.fa_map, Resource.Color.Red, 16, "quarevik.ttf");
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, srAddress, Resource.String.fa_location_arrow, Resource.Color.MediumGray, 16, "quarevik.ttf");
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, srDepartment, Resource.String.fa_building, Resource.Color.MediumGray, 16, "quarevik.ttf");
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, srDivision, Resource.String.fa_building, Resource.Color.MediumGray, 16, "quarevik.ttf");
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, srSupervisor, Resource.String.fa_user, Resource.Color.MediumGray, 16, "quarevik.ttf");
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, srLead, Resource.String.fa_user, Resource.Color.MediumGray, 16, "quarevik.ttf");
            }
            catch (Exception ex)
            {
                var messag = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void UpdateSRInfo()
        {
            try
            {
                // canEdit only picks the colour, while isUserAllowed below decides visibility. For
                // example, with canEdit false and isUserAllowed true, a grey label shows but its
                // click does nothing.
                if (canEdit)
                {
                    WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, editSR, Resource.String.fa_edit, Resource.Color.ColorPrimary, 12, "quarevik.ttf");
                    editSR.SetTextColor(Color.RoyalBlue);
                }
                else
                {
                    WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, editSR, Resource.String.fa_edit, Resource.Color.LightGray, 12, "quarevik.ttf");
                    editSR.SetTextColor(Color.LightGray);
                }

                this.editSR.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

                // While the fragment is detached, Activity is null and the fields are left
                // unchanged.
                if (this.Activity != null)
                {
                    // The map link is always hidden here; the map opens from the detail screen's
                    // menu, which checks the map setting and the address coordinates.
                    txtMap.Visibility = ViewStates.Gone;
                    // set Address
                    if (serviceRequestVM.IncidentAddress != null && !string.IsNullOrEmpty(serviceRequestVM.IncidentAddress.Address))
                    {
                        srAddress.Text = serviceRequestVM.IncidentAddress.Address;
                        srAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.TreePoppy));
                    }
                    else
                    {
                        // The placeholder is "No " plus the lower-cased caption. For example, a
                        // caption of "Incident Address" gives "No incident address", shown in the
                        // hint colour.
                        srAddress.Text = string.Format("No {0}", entityCaptions.FirstOrDefault(s => s.Field == "IncidentAddress").Caption.ToLower());
                        srAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.texthintcolor));
                    }
                    // Set Department
                    if (!string.IsNullOrEmpty(serviceRequestVM.ParentDivision))
                    {
                        srDepartment.Text = serviceRequestVM.ParentDivision;
                        srDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.TreePoppy));
                    }
                    else
                    {
                        // Unlike the other placeholders, the department and division ones keep the
                        // caption's own casing, because there is no ToLower call.
                        srDepartment.Text = string.Format("No {0}", lookupService.GetEntityCaption("Common", "ParentDivisionID").Caption);
                        srDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.texthintcolor));
                    }
                    // Set Division
                    if (!string.IsNullOrEmpty(serviceRequestVM.Division))
                    {
                        // Present values all use the TreePoppy colour, and placeholders use
                        // texthintcolor, so users can tell real data from empty fields.
                        srDivision.Text = serviceRequestVM.Division;
                        srDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.TreePoppy));
                    }
                    else
                    {
                        srDivision.Text = string.Format("No {0}", lookupService.GetEntityCaption("Common", "DivisionID").Caption);
                        srDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.texthintcolor));
                    }

                    // Set Supervisor

                    if (!string.IsNullOrEmpty(serviceRequestVM.AssignedToEmployee))
                    {
                        srSupervisor.Text = serviceRequestVM.AssignedToEmployee;
                        srSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.TreePoppy));
                    }
                    else
                    {
                        srSupervisor.Text = string.Format("No {0}", entityCaptions.FirstOrDefault(s => s.Field == "Supervisor").Caption.ToLower());
                        srSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.texthintcolor));
                    }

                    // Set Completed By
                    if (!string.IsNullOrEmpty(serviceRequestVM.CompletedByEmployee))
                    {
                        srLead.Text = serviceRequestVM.CompletedByEmployee;
                        srLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.TreePoppy));
                    }
                    else
                    {
                        srLead.Text = string.Format("No {0}", entityCaptions.FirstOrDefault(s => s.Field == "CompletedBy").Caption.ToLower());
                        srLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.texthintcolor));
                    }
                    // Set Description
                    if (!string.IsNullOrEmpty(serviceRequestVM.SRDescription))
                    {
                        srDescription.Text = serviceRequestVM.SRDescription;
                        srDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.TreePoppy));
                    }
                    else
                    {
                        srDescription.Text = string.Format("No {0}", entityCaptions.FirstOrDefault(s => s.Field == "SRDescription").Caption.ToLower());
                        srDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.texthintcolor));
                    }


                    // Both flags must be true for the description and address edit links to show.
                    if (canEdit && isUserAllowed)
                    {
                        editdesc.Visibility = editdesc.Visibility = ViewStates.Visible;
                        editAdress.Visibility = editdesc.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        editdesc.Visibility = editdesc.Visibility = ViewStates.Gone;
                        editAdress.Visibility = editdesc.Visibility = ViewStates.Gone;
                    }
                }
            }
            catch (Exception ex)
            {
                var messag = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Because this is async void, Android returns before the awaited update finishes.
        /// Exceptions raised after the await still land in the catch below.
        /// </summary>
        public async override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // The address path saves to the server before redrawing, while the SREdit path
                // uses the returned record as it stands.
                if (requestCode == (int)ActivityResultCode.SRAddressEdit)
                {
                    // A cancelled address edit leaves the record and the view untouched.
                    if (resultCode == (int)Result.Ok)
                    {
                        progress = ProgressBarLoader.show(base.Activity, "Please wait...");
                        // The new address goes into the current record before saving, and the
                        // object that the service returns then replaces the local record.
                        serviceRequestVM.IncidentAddress = JsonConvert.DeserializeObject<AddressVM>(data.GetStringExtra("updateAddress"));
                        serviceRequestVM = await this.serviceRequestService.UpdateServiceRequest(serviceRequestVM);

                        UpdateSRInfo();
                        (ParentFragment as SRDetailFragment)?.RefreshFragment(serviceRequestVM);
                        ProgressBarLoader.Dismiss(progress);
                    }

                }
                else if (requestCode == (int)ActivityResultCode.SREdit && resultCode == (int)Result.Ok)
                {
                    // A null Intent skips both the record replacement and the redraw.
                    if (data != null)
                    {
                        // "servicerequest" is checked first and "srmodel" second. If neither is
                        // present, the old record stays but the view is still redrawn and the
                        // parent refreshed.
                        if (!string.IsNullOrEmpty(data.GetStringExtra("servicerequest")))
                            serviceRequestVM = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("servicerequest"));
                        else if (!string.IsNullOrEmpty(data.GetStringExtra("srmodel")))
                            serviceRequestVM = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("srmodel"));


                        this.UpdateSRInfo();
                        (ParentFragment as SRDetailFragment)?.RefreshFragment(serviceRequestVM);
                    }

                }
            }
            catch (Exception ex)
            {
                // This keeps the address-branch dialog from staying on screen when the save or the
                // deserialization fails.
                ProgressBarLoader.Dismiss(progress);
                var messag = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        /// <summary>
        /// This sets only the record and redraws at once without checking View. Before
        /// OnCreateView, editSR is null, so UpdateSRInfo throws inside its own catch, which shows
        /// the error dialog.
        /// </summary>
        public void RefreshSRInfo(ServiceRequestVM _serviceRequest)
        {
            try
            {
                // canEdit keeps its current value, so the edit controls follow whatever was last
                // set by the constructor or UpdateSR.
                serviceRequestVM = _serviceRequest;
                this.UpdateSRInfo();
            }
            catch (Exception ex)
            {
                // progress may still hold an earlier address-edit dialog or be null, since this
                // method never assigns it.
                ProgressBarLoader.Dismiss(progress);
                var messag = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(base.Activity, messag, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
