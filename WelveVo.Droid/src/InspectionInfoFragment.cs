/*
 * Shows an inspection's summary fields (asset address, parent division, division, supervisor,
 * assignee and comments) and opens editors for the whole record, its comment, or a map view.
 * OnCreateView loads the Inspection captions, binds the views and fills them through
 * UpdateInspectionInfo. UpdateInspection later refills the same views from a newer record. Three
 * fields drive every refresh: inspectionVM supplies the text, canEdit picks the edit icon's
 * colour, and isUserAllowed decides whether the edit controls show at all. The record and both
 * flags go into the saved instance state as a JSON string and two booleans, so a fragment that
 * Android re-creates can rebuild itself from them.
 */
using Android.Locations;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace WelveVo.Droid
{
    public class InspectionInfoFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Controls whether the edit icon is visible. Together with canEdit it also decides whether
        /// tapping edit opens the editor and whether the comment edit view is shown. It falls back
        /// to false when restored from a bundle that lacks the key.
        /// </summary>
        private bool isUserAllowed;
        #region Controls
        LinearLayout linearInspectionEdit;
        CustomValidator.QuarevikValidator<InspectionVM> inspectionValidator;
        LookupService lookupService;
        InspectionService inspectionService;

        InspectionVM inspectionVM;

        Android.App.ProgressDialog progress;
        #endregion
        #region TextView
        TextView txtDepartment, txtSupervisor, txtLead, txtDescription, txtDivision, txtAssetAddress, txtMap;
        TextView lblDept, lblSup, lblLead, lblDesc, lblDivision, lblAddress, editAdress, editdesc, editInspection;
        #endregion
        /// <summary>
        /// Holds the Inspection-module captions and is replaced in OnCreateView. Labels and "No
        /// ..." placeholders for Supervisor, AssignedTo and Comments are found here by matching
        /// Field.
        /// </summary>
        private List<EntityCaptionVM> insEntityCaptions = new List<EntityCaptionVM>();
        
        /// <summary>
        /// On its own this only colours the edit icon: blue when true, gray when false. Hiding the
        /// controls is left to isUserAllowed, and opening an editor needs both flags to be true.
        /// </summary>
        bool canEdit = true;
        /// <summary>
        /// Android re-creates fragments through a parameterless constructor after process death;
        /// the inspection and flags are then restored from the saved instance state.
        /// </summary>
        public InspectionInfoFragment() {
            lookupService = LookupService.Instance;
            inspectionService = InspectionService.Instance;
        }

        /// <summary>
        /// Used when the host creates the fragment with a record. Like the parameterless path, it
        /// takes the shared Instance of the lookup and inspection services.
        /// </summary>
        public InspectionInfoFragment(InspectionVM inspectionVM, bool canEdit, bool isUserAllowed) {
            this.inspectionVM = inspectionVM;
            this.canEdit = canEdit;
            this.isUserAllowed = isUserAllowed;
            lookupService = LookupService.Instance;
            inspectionService = InspectionService.Instance;
        }

        /// <summary>
        /// Lets the host push a newer record and edit flag into a fragment that is already on
        /// screen. isUserAllowed stays as it was.
        /// </summary>
        internal void UpdateInspection(InspectionVM inspectionVM, bool canEdit)
        {
            try
            {
                // Without an inflated view the call does nothing. Neither the record nor canEdit
                // is stored, so the next OnCreateView still shows the values held before the call.
                if (View != null)
                {
                    this.canEdit = canEdit;
                    this.inspectionVM = inspectionVM;
                    UpdateInspectionInfo();
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Writes the record as a JSON string under "inspection", next to both flags. OnCreate
        /// reads back these same three keys.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState) {
            base.OnSaveInstanceState(outState);
            outState.PutString("inspection", JsonConvert.SerializeObject(inspectionVM));
            outState.PutBoolean("canEdit", canEdit);
            outState.PutBoolean("isUserAllowed", isUserAllowed);
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            // Restores only when no record came through the constructor, which is what happens
            // after Android re-creates the fragment through the parameterless constructor. A
            // record already set is never overwritten from the bundle.
            if (inspectionVM == null && savedInstanceState != null && savedInstanceState.ContainsKey("inspection"))
            {
                inspectionVM = JsonConvert.DeserializeObject<InspectionVM>(savedInstanceState.GetString("inspection"));
                // Missing flags fall back to editable but not allowed. That keeps the edit icon
                // and the comment edit view hidden.
                canEdit = savedInstanceState.GetBoolean("canEdit", true);
                isUserAllowed = savedInstanceState.GetBoolean("isUserAllowed", false);
            }
            
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            View view = inflater.Inflate(Resource.Layout.inspectiondetail_infofragment, container, false);
            try
            {
                // Captions must be loaded before InItViews and UpdateInspectionInfo, which both
                // look up Supervisor, AssignedTo and Comments in this list.
                insEntityCaptions = lookupService.FetchEntityCaptions("Inspection");
                InItViews(view);
                UpdateInspectionInfo();
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            // Returns the inflated view even when setup failed, so the host still gets a layout,
            // possibly with unfilled fields.
            return view;
        }

        /// <summary>
        /// Looks up each control once and attaches the click handlers. Labels get their uppercased
        /// captions here because they don't change with the record. Value views are filled later by
        /// UpdateInspectionInfo.
        /// </summary>
        private void InItViews(View view) {
            try {
                //Controls

                txtAssetAddress = view.FindViewById<TextView>(Resource.Id.txtAssetAddress);
                txtMap = view.FindViewById<TextView>(Resource.Id.txtMap);
                lblAddress = view.FindViewById<TextView>(Resource.Id.lblAddress);
                lblDept = view.FindViewById<TextView>(Resource.Id.lblDept);
                // These two labels read Common captions, not insEntityCaptions. For example, a
                // caption "Division" is shown as "DIVISION".
                lblDept.Text = lookupService.GetEntityCaption("Common", "ParentDivisionID").Caption.ToUpper();
                lblSup = view.FindViewById<TextView>(Resource.Id.lblSup);
                lblSup.Text = insEntityCaptions.FirstOrDefault(s => s.Field == "Supervisor").Caption.ToUpper();
                lblLead = view.FindViewById<TextView>(Resource.Id.lblLead);
                lblLead.Text = insEntityCaptions.FirstOrDefault(s => s.Field == "AssignedTo").Caption.ToUpper();
                lblDesc = view.FindViewById<TextView>(Resource.Id.lblDesc);
                lblDesc.Text = insEntityCaptions.FirstOrDefault(s => s.Field == "Comments").Caption.ToUpper();
                lblDivision = view.FindViewById<TextView>(Resource.Id.lblDivision);
                lblDivision.Text = lookupService.GetEntityCaption("Common", "DivisionID").Caption.ToUpper();
                txtDepartment = view.FindViewById<TextView>(Resource.Id.txtDepartment);
                txtDivision = view.FindViewById<TextView>(Resource.Id.txtDivision);
                txtSupervisor = view.FindViewById<TextView>(Resource.Id.txtSupervisor);
                txtLead = view.FindViewById<TextView>(Resource.Id.txtLead);
                txtDescription = view.FindViewById<TextView>(Resource.Id.txtDescription);
                editdesc = view.FindViewById<TextView>(Resource.Id.editDescription);
                linearInspectionEdit = view.FindViewById<LinearLayout>(Resource.Id.linearInspectionEdit);
                editInspection = view.FindViewById<TextView>(Resource.Id.editInspection);

                //Click Events
                linearInspectionEdit.Click += (sender, e) => {
                    try
                    {
                        // The flags are read when the tap happens, so a later UpdateInspection
                        // that changes canEdit takes effect without re-attaching the handler.
                        if (canEdit && isUserAllowed)
                        {
                            Intent intent = new Intent(Activity, typeof(InspectionAddEditActivity));
                            intent.PutExtra("inspection", JsonConvert.SerializeObject(inspectionVM));
                            // Started through the hosting activity rather than the fragment, so
                            // the editor's result for request code 496 goes to the activity's
                            // OnActivityResult.
                            Activity.StartActivityForResult(intent, 496);
                        }
                    }
                    catch (Exception ec)
                    {
                        var errorMessage = QuarevikAMExceptionHelper.Handle(ec);
                        DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                // There is no flag check here. The comment editor can only be reached because
                // UpdateInspectionInfo hides this view unless both flags are true.
                editdesc.Click += (sender, e) => {
                    try
                    {
                        CommentEdit();
                    }
                    catch (Exception ec)
                    {
                        var errorMessage = QuarevikAMExceptionHelper.Handle(ec);
                        DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                    }

                };
                txtMap.Click += (sender, e) => {
                    try
                    {
                        // The map opens only when the host is MainActivity. Under any other host
                        // the tap is ignored.
                        if (Activity is MainActivity)
                        {
                            MainActivity activity = (MainActivity)Activity;
                            // The record is handed to the activity before DisplayMap so the map
                            // uses the inspection currently shown here.
                            activity.inspectionVM = inspectionVM;
                            activity.DisplayMap("InspectionDetailFragment");
                        }
                    }
                    catch (Exception ec)
                    {
                        var errorMessage = QuarevikAMExceptionHelper.Handle(ec);
                        DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                    }

                };
                // Must run after the lookups above, because it decorates the views that were just
                // found.
                SetDrawableLeftIcon();

            } catch (Exception ex) {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Adds fixed font icons to the four value views, the address and the map link. Unlike the
        /// edit icon in UpdateInspectionInfo, their colours never depend on the record or the
        /// flags.
        /// </summary>
        private void SetDrawableLeftIcon()
        {
            try
            {
                FontIcons.SetDrawableLeftIcon(Activity, txtAssetAddress, Resource.String.FaIconMapMarker, Resource.Color.grayColor, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txtMap, Resource.String.FaIconPaperPlane, Resource.Color.CompanyColor, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txtDepartment, Resource.String.FaIconMapPin, Resource.Color.grayColor, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txtDivision, Resource.String.FaIconMapPin, Resource.Color.grayColor, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txtSupervisor, Resource.String.FaIconUser, Resource.Color.grayColor, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txtLead, Resource.String.FaIconUsers, Resource.Color.grayColor, 16, "quarevik.ttf");
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Refills every value view from inspectionVM and re-applies the flag-driven state of the
        /// edit controls. Each field shows its value in the dark colour, or a "No ..." placeholder
        /// in green when it is empty.
        /// </summary>
        private void UpdateInspectionInfo()
        {
            try
            {
                
                // canEdit only switches colours here: blue text with a company-coloured pen when
                // editable, light gray with a silver pen otherwise.
                if (canEdit)
                {
                    FontIcons.SetDrawableLeftIcon(Activity, editInspection, Resource.String.FaIconPen, Resource.Color.CompanyColor, 12, "quarevik.ttf");
                    editInspection.SetTextColor(Color.RoyalBlue);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(Activity, editInspection, Resource.String.FaIconPen, Resource.Color.Silver, 12, "quarevik.ttf");
                    editInspection.SetTextColor(Color.LightGray);
                }
                if (isUserAllowed)
                    editInspection.Visibility = ViewStates.Visible;
                else
                    editInspection.Visibility = ViewStates.Gone;

                // The address counts as present only when the Address object exists and its text
                // is not blank. Whitespace-only text takes the placeholder branch.
                if (inspectionVM.Asset.Address != null && !string.IsNullOrWhiteSpace(inspectionVM.Asset.Address.Address))
                {
                    txtAssetAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.blackColor2));
                    txtAssetAddress.Text = inspectionVM.Asset.Address.Address;
                }
                else
                {
                    txtAssetAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.greenColor));
                    // Joins the two Common captions with a space. For example, captions "No" and
                    // "Address" give "No Address".
                    txtAssetAddress.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblAddress"));
                }
                
                // The map link appears only when CanInspectionBePlotted finds either a shape
                // reference or a full coordinate pair.
                if (CanInspectionBePlotted())
                    txtMap.Visibility = ViewStates.Visible;
                else
                    txtMap.Visibility = ViewStates.Gone;

                // Uses IsNullOrEmpty, not IsNullOrWhiteSpace, so a name made only of spaces is
                // shown as it is rather than as a placeholder.
                if (!string.IsNullOrEmpty(inspectionVM.ParentDivision))
                {
                    txtDepartment.Text = inspectionVM.ParentDivision;
                    txtDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.blackColor2));
                }
                else
                {
                    // This caption keeps its case, unlike the Supervisor, AssignedTo and Comments
                    // placeholders below, which lowercase theirs. For example, "Department" gives
                    // "No Department", while a caption "Supervisor" gives "No supervisor".
                    txtDepartment.Text = $"No {lookupService.GetEntityCaption("Common", "ParentDivisionID").Caption}";
                    txtDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.greenColor));
                }

                if (!string.IsNullOrEmpty(inspectionVM.Division))
                {
                    txtDivision.Text = inspectionVM.Division;
                    txtDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.blackColor2));
                }
                else
                {
                    txtDivision.Text = $"No {lookupService.GetEntityCaption("Common", "DivisionID").Caption}";
                    txtDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.greenColor));
                }


                if (!string.IsNullOrEmpty(inspectionVM.SupervisorName))
                {
                    txtSupervisor.Text = inspectionVM.SupervisorName;
                    txtSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.blackColor2));
                }
                else
                {
                    txtSupervisor.Text = $"No {insEntityCaptions.FirstOrDefault(s => s.Field == "Supervisor").Caption.ToLower()}";
                    txtSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.greenColor));
                }

                if (!string.IsNullOrEmpty(inspectionVM.Employee))
                {
                    txtLead.Text = inspectionVM.Employee;
                    txtLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.blackColor2));
                }
                else
                {
                    txtLead.Text = $"No {insEntityCaptions.FirstOrDefault(s => s.Field == "AssignedTo").Caption.ToLower()}";
                    txtLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.greenColor));
                }

                if (!string.IsNullOrEmpty(inspectionVM.Comments))
                {
                    txtDescription.Text = inspectionVM.Comments;
                    txtDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.blackColor2));
                }
                else
                {
                    txtDescription.Text = $"No {insEntityCaptions.FirstOrDefault(s => s.Field == "Comments").Caption.ToLower()}";
                    txtDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.greenColor));
                }

                // The comment edit view needs both flags to be visible, while the main edit icon
                // needs only isUserAllowed.
                if (canEdit && isUserAllowed)
                {
                    editdesc.Visibility = editdesc.Visibility = ViewStates.Visible;
                }
                else
                {
                    editdesc.Visibility = editdesc.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Packs the title, module name and serialized record into a bundle, sent as the "data"
        /// extra to EditDescNoteActivity.
        /// </summary>
        private void CommentEdit()
        {
            Bundle b = new Bundle();
            b.PutString("title", "Comment");
            b.PutString("inspectionmodel", JsonConvert.SerializeObject(inspectionVM));
            b.PutString("module", "Inspection");

            Intent intent = new Intent(Activity, typeof(EditDescNoteActivity));
            intent.PutExtra("data", b);
            // Called on the fragment, not the activity, so the support library routes the result
            // for request code 304 back through this fragment.
            StartActivityForResult(intent, 304);
        }

        /// <summary>
        /// Reports whether the asset can be located on a map. It first looks for a shape-file
        /// reference with a non-empty unique value, then for an address with both latitude and
        /// longitude. For example, ShapeFileId set but UniqueValue empty falls through to the
        /// coordinate check.
        /// </summary>
        private bool CanInspectionBePlotted()
        {
            bool result = false;
            if (inspectionVM.Asset != null && (inspectionVM.Asset.ShapeFileId != null && !string.IsNullOrEmpty(inspectionVM.Asset.UniqueValue)))
            {
                result = true;
            }
            else if (inspectionVM.Asset.Address != null && (inspectionVM.Asset.Address.Latitude != null && inspectionVM.Asset.Address.Longitude != null) )
            {
                result = true;
            }

            return result;
        }
    }
}
