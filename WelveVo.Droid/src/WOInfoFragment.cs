/*
 * Shows the details of one work order in a fragment and opens the screens that edit it.
 * OnCreateView loads the field captions for the work order entity, finds the views and sets their
 * icons, and then calls UpdateWOInfo to draw the WorkOrderVM it holds. UpdateWOInfo needs the
 * captions and the views to be ready first. Edits happen in other activities, all started with
 * request code 201: the full editor from the edit row, and the description/notes editor from the
 * two edit links. Each gets the model as JSON, and OnActivityResult reads the returned JSON back
 * and redraws.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using Android.Runtime;
using System;
using Android.Graphics;
using System.Collections.Generic;
using WelveVo.Services;
using Newtonsoft.Json;
using WelveVo.Models.WorkOrder;
using WelveVo.CustomValidator;
using WelveVo.Models.Common;
using System.Linq;
using WelveVo.Helpers;
using Android.Content.Res;
using Esri.ArcGISRuntime.Geometry;
using WelveVo.Droid.AndroidHelper;

namespace WelveVo.Droid
{
    /// <summary>
    /// Implements View.IOnClickListener so that the two description/note edit links can use this
    /// fragment as their click listener; they are handled in OnClick.
    /// </summary>
    public class WOInfoFragment : BaseListFragment, View.IOnClickListener
    {
        /// <summary>
        /// Whether the user may edit at all. Together with canEdit it decides if the edit entry
        /// points are visible and if clicks on the edit row start the editor.
        /// </summary>
        private bool isUserAllowed;
        /// <summary>
        /// Whether this work order is editable right now. It starts true for a fragment built with
        /// the parameterless constructor, and UpdateWO can replace it.
        /// </summary>
        bool canEdit = true;
        LinearLayout linearWOEdit;
        private QuarevikValidator<WorkOrderVM> woValidator;
        private List<EntityCaptionVM> entityCaptions;
        private LookupService lookupService;

        /// <summary>
        /// The work order on screen. It is replaced by UpdateWO and by the JSON that editors
        /// return, and every render reads it.
        /// </summary>
        WorkOrderVM workOrderVM;
        RelativeLayout relSaftyImpact, relBusinessImpact;
        Switch swtchShutDown, swtchLockOut, swtchIntService, swtchSafety, swtBusinessImpact;
        TextView tv_description_edit, tv_note_edit;
        TextView woCost, woAddress, woDepartment, woDivision, woSupervisor, woLead, woDescription,
                    woNote, woCrew;
        TextView txtCost, txtAddress, txtDepartment, txtDivision, txtSupervisor, txtLead, txtDescription,
                    txtNote, txtCrew;
        TextView editWO, txtMap, txtDowntime, txtSaftyImpact, txtBusinessImpact;
        TextView LblShutDown, LblLockOut, LblIntService, LblSafety, LblSafetyImpact,
                    LblBusinessImpact, LblBusiness, LblDownTime;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public WOInfoFragment()
        {
            lookupService = LookupService.Instance;
        }
        /// <summary>
        /// Chains to the parameterless constructor so the lookup service is set, then stores the
        /// record and the two edit flags that UpdateWOInfo reads.
        /// </summary>
        public WOInfoFragment(WorkOrderVM _workOrderVM, bool _canEdit, bool isUserAllowed) : this()
        {
            this.workOrderVM = _workOrderVM;
            this.canEdit = _canEdit;
            this.isUserAllowed = isUserAllowed;
         }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Inflates the layout and then fills it. The captions must be loaded before InItViews and
        /// UpdateWOInfo, because rendering reads labels from entityCaptions. An exception anywhere
        /// in the try skips the later steps, but the inflated view is still returned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.wo_nm_view_fragment, container, false);
            try
            {
                // Captions are keyed by field name. UpdateWOInfo reads them through .Caption on
                // FirstOrDefault, so a field missing from this list throws during rendering.
                entityCaptions = lookupService.FetchEntityCaptions("WorkOrder");


                // Adds a rule for the description and for the comments, each using the caption
                // found for that field.
                woValidator = new QuarevikValidator<WorkOrderVM>();
                woValidator.AddValidations(s => s.WODescription, entityCaptions.FirstOrDefault(s => s.Field == "WODescription"));
                woValidator.AddValidations(s => s.Comments, entityCaptions.FirstOrDefault(s => s.Field == "Comments"));

                // Order matters: views must be found before icons are set and listeners attached,
                // and all of that before the first render.
                InItViews(view);
                SetDrawableLeftIcon();
                SetOnClickListener();
                
                // The first render. It uses the workOrderVM and flags given to the constructor.
                UpdateWOInfo();
            }
            catch (Exception ex)
            {
                // Turns the exception into a message for the user and shows it in an alert with
                // the common error title. Every catch block in this class does the same.
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }
        
        /// <summary>
        /// Looks up every view field from the inflated layout and attaches the edit-row and map
        /// click handlers. A failed lookup or attach jumps to the catch, so the views after it stay
        /// unset.
        /// </summary>
        private void InItViews(View view)
        {
            try
            {
                txtMap = view.FindViewById<TextView>(Resource.Id.txtMap);
                tv_description_edit = view.FindViewById<TextView>(Resource.Id.tv_description_edit);
                tv_note_edit = view.FindViewById<TextView>(Resource.Id.tv_note_edit);

                woCost = view.FindViewById<TextView>(Resource.Id.wo_cost);
                woAddress = view.FindViewById<TextView>(Resource.Id.wo_address);
                woDepartment = view.FindViewById<TextView>(Resource.Id.wo_department);
                woDivision = view.FindViewById<TextView>(Resource.Id.wo_division);
                woSupervisor = view.FindViewById<TextView>(Resource.Id.wo_supervisor);
                woLead = view.FindViewById<TextView>(Resource.Id.wo_lead);
                woCrew = view.FindViewById<TextView>(Resource.Id.wo_crew);
                woDescription = view.FindViewById<TextView>(Resource.Id.wo_description);
                woNote = view.FindViewById<TextView>(Resource.Id.wo_note);

                txtCost = view.FindViewById<TextView>(Resource.Id.tv_cost);
                txtAddress = view.FindViewById<TextView>(Resource.Id.tv_address);
                txtDepartment = view.FindViewById<TextView>(Resource.Id.tv_department);
                txtDivision = view.FindViewById<TextView>(Resource.Id.tv_division);
                txtSupervisor = view.FindViewById<TextView>(Resource.Id.tv_supervisor);
                txtLead = view.FindViewById<TextView>(Resource.Id.tv_lead);
                txtCrew = view.FindViewById<TextView>(Resource.Id.tv_crew);
                txtDescription = view.FindViewById<TextView>(Resource.Id.wo_tv_work_description_in_view_mode);
                txtNote = view.FindViewById<TextView>(Resource.Id.wo_tv_note_in_view_mode);

                txtDowntime = view.FindViewById<TextView>(Resource.Id.txtVDowntime);
                txtSaftyImpact = view.FindViewById<TextView>(Resource.Id.txtVSaftyImpact);
                txtBusinessImpact = view.FindViewById<TextView>(Resource.Id.txtVBusinessImpact);

                linearWOEdit = view.FindViewById<LinearLayout>(Resource.Id.linearWOEdit);
                relBusinessImpact = view.FindViewById<RelativeLayout>(Resource.Id.relVBusinessImpact);
                relSaftyImpact = view.FindViewById<RelativeLayout>(Resource.Id.relVSaftyImpact);
                editWO = view.FindViewById<TextView>(Resource.Id.editWO);

                swtchShutDown = view.FindViewById<Switch>(Resource.Id.wo_swtch_shut_down);
                swtchLockOut = view.FindViewById<Switch>(Resource.Id.wo_swtch_lock_out);
                swtchIntService = view.FindViewById<Switch>(Resource.Id.wo_swtch_int_service);
                swtchSafety = view.FindViewById<Switch>(Resource.Id.wo_swtch_safety);
                swtBusinessImpact = view.FindViewById<Switch>(Resource.Id.wo_swtch_business_impact);

                LblShutDown = view.FindViewById<TextView>(Resource.Id.lblVShutDown);
                LblLockOut = view.FindViewById<TextView>(Resource.Id.lblVLockOut);
                LblIntService = view.FindViewById<TextView>(Resource.Id.lblVIntService);
                LblSafety = view.FindViewById<TextView>(Resource.Id.lblVSafety);
                LblSafetyImpact = view.FindViewById<TextView>(Resource.Id.lblVSafetyImpact);
                LblBusinessImpact = view.FindViewById<TextView>(Resource.Id.lblVBusinessImpact);
                LblBusiness = view.FindViewById<TextView>(Resource.Id.lblBusiness);
                LblDownTime = view.FindViewById<TextView>(Resource.Id.lblVDownTime);

                // The edit row opens the full work order editor. Its result comes back to
                // OnActivityResult under request code 201.
                linearWOEdit.Click += (sender, e) =>
                {
                    try
                    {
                        // Both flags are checked again when clicked, so the row does nothing when
                        // editing is locked, even if it is visible.
                        if (canEdit && isUserAllowed)
                        {
                            Intent intent = new Intent(this.Activity, typeof(WorkOrderAddActivity));
                            // The editor gets the whole model serialized with Newtonsoft.Json
                            // under the extra key "workOrder".
                            intent.PutExtra("workOrder", JsonConvert.SerializeObject(workOrderVM));
                            StartActivityForResult(intent, 201);
                        }
                    }
                    catch (Exception ex)
                    {
                        var message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // Opens the map for this work order. It only works when the host activity is
                // MainActivity.
                txtMap.Click += (sender, e) =>
                {
                    try
                    {
                        // Before asking the host to show the map, the current model is stored on
                        // the host's woVM field. The string passed to DisplayMap names this
                        // fragment's caller.
                        if (this.Activity is MainActivity)
                        {
                            ((MainActivity)this.Activity).woVM = workOrderVM;
                            ((MainActivity)this.Activity).DisplayMap("WorkOrderDetailFragment");
                        }
                            
                    }
                    catch (Exception ex)
                    {
                        var message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Lets a host push a new model and edit flag. Both are stored, and the view redrawn, only
        /// when the fragment already has a View; otherwise the call changes nothing.
        /// </summary>
        internal void UpdateWO(WorkOrderVM wOrderModel, bool canEdit)
        {
            // View is null before OnCreateView and after the view is destroyed. Rendering then
            // would use view fields that are not set.
            if (View != null)
            {
                this.canEdit = canEdit;
                this.workOrderVM = wOrderModel;
                UpdateWOInfo();
            }

        }

        /// <summary>
        /// Puts a glyph from the quarevik.ttf icon font to the left of each detail row. The map
        /// link gets a blue icon and the detail rows get colorPrimaryDark, all 16 in size.
        /// </summary>
        private void SetDrawableLeftIcon()
        {
            try
            {
                // The helper is called on this.Activity, so this must run while the fragment is
                // attached.
                this.Activity.SetDrawableLeftIcon(txtMap, Resource.String.fa_map_marked_solid, Resource.Color.blue, 16, "quarevik.ttf");
                this.Activity.SetDrawableLeftIcon(woCost, Resource.String.fa_dollar_sign, Resource.Color.colorPrimaryDark, 16, "quarevik.ttf");
                this.Activity.SetDrawableLeftIcon(woAddress, Resource.String.fa_map_pin_solid, Resource.Color.colorPrimaryDark, 16, "quarevik.ttf");
                this.Activity.SetDrawableLeftIcon(woDepartment, Resource.String.fa_building_solid, Resource.Color.colorPrimaryDark, 16, "quarevik.ttf");
                this.Activity.SetDrawableLeftIcon(woDivision, Resource.String.fa_building_solid, Resource.Color.colorPrimaryDark, 16, "quarevik.ttf");
                this.Activity.SetDrawableLeftIcon(woSupervisor, Resource.String.fa_user, Resource.Color.colorPrimaryDark, 16, "quarevik.ttf");
                this.Activity.SetDrawableLeftIcon(woLead, Resource.String.fa_user_tag_solid, Resource.Color.colorPrimaryDark, 16, "quarevik.ttf");
                this.Activity.SetDrawableLeftIcon(woCrew, Resource.String.fa_users_solid, Resource.Color.colorPrimaryDark, 16, "quarevik.ttf");
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sends clicks on both edit links to OnClick on this fragment, which tells them apart by
        /// view id.
        /// </summary>
        private void SetOnClickListener()
        {
            tv_description_edit.SetOnClickListener(this);
            tv_note_edit.SetOnClickListener(this);
        }

        /// <summary>
        /// Draws the whole screen from workOrderVM, canEdit, isUserAllowed and entityCaptions, and
        /// can be called again after any of these change. A missing caption or a null model throws
        /// inside the try, which leaves the remaining rows as they were and shows the error dialog.
        /// </summary>
        private void UpdateWOInfo()
        {
            try
            {
                // The edit icon stays visible while editing is locked and is only greyed out.
                // Whether it shows at all depends on isUserAllowed just below.
                if (canEdit)
                {
                    this.Activity.SetDrawableLeftIcon(editWO, Resource.String.fa_edit_solid, Resource.Color.colorPrimary, 12, "quarevik.ttf");
                    editWO.SetTextColor(Color.RoyalBlue);
                }
                else
                {
                    this.Activity.SetDrawableLeftIcon(editWO, Resource.String.fa_edit_solid, Resource.Color.lightgray, 12, "quarevik.ttf");
                    editWO.SetTextColor(Color.LightGray);
                }

                // The map link is hidden on every render, whatever the model holds.
                editWO.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                txtMap.Visibility = ViewStates.Gone;

                // The description and note edit links need both flags. Example: canEdit false with
                // isUserAllowed true shows a grey edit icon but hides both links.
                if (canEdit && isUserAllowed)
                {
                    tv_description_edit.Visibility = ViewStates.Visible;
                    tv_note_edit.Visibility = ViewStates.Visible;
                }
                else
                {
                    tv_description_edit.Visibility = ViewStates.Gone;
                    tv_note_edit.Visibility = ViewStates.Gone;
                }

                // Switch and impact labels come from the server-side captions for each field name,
                // not from local strings.
                LblShutDown.Text = entityCaptions.FirstOrDefault(s => s.Field == "IsShutDown").Caption;
                LblLockOut.Text = entityCaptions.FirstOrDefault(s => s.Field == "IsLockOut").Caption;
                LblIntService.Text = entityCaptions.FirstOrDefault(s => s.Field == "IsInterruptService").Caption;
                LblSafety.Text = entityCaptions.FirstOrDefault(s => s.Field == "IsSafety").Caption;
                LblSafetyImpact.Text = entityCaptions.FirstOrDefault(s => s.Field == "SafetyImpact").Caption;
                LblBusinessImpact.Text = entityCaptions.FirstOrDefault(s => s.Field == "BusinessImpact").Caption;
                LblBusiness.Text = entityCaptions.FirstOrDefault(s => s.Field == "BILevel").Caption;
                LblDownTime.Text = entityCaptions.FirstOrDefault(s => s.Field == "Downtime").Caption;

                txtCrew.Text = entityCaptions.FirstOrDefault(s => s.Field == "CrewID").Caption;
                // An empty crew shows a light-gray placeholder of the words for "No" and "Crew"
                // joined by a space. A crew of only whitespace is not treated as empty here.
                if (string.IsNullOrEmpty(workOrderVM.Crew))
                {
                    woCrew.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    // Most rows below follow this pattern: a localized "No" plus the field word in
                    // light gray when empty, otherwise the value in the focused caption color.
                    woCrew.Text = String.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblCrew"));
                }
                else
                {
                    woCrew.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    woCrew.Text = workOrderVM.Crew;
                }
                txtCost.Text = entityCaptions.FirstOrDefault(s => s.Field == "TotalCost").Caption;
                // The permission is checked on every render. Without the total-cost action the
                // amount is replaced by " --".
                if (QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_TOTAL_COST))
                {
                    woCost.Text = workOrderVM.WOTotalCost().ToString();
                }
                else
                {
                   woCost.Text = " --";
                }
                // This caption is looked up using the localized address label as the field key.
                // When no caption matches, the label itself is used.
                txtAddress.Text = entityCaptions.FirstOrDefault(s => s.Field == QuarevikAMCaption.Get("Common", "LblAddress"))?.Caption ?? QuarevikAMCaption.Get("Common", "LblAddress");
                // A null Address object and an empty address string both count as no address.
                if (workOrderVM.Address == null || string.IsNullOrEmpty(workOrderVM.Address.Address))
                {
                    woAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    woAddress.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblAddress"));
                }
                else
                {
                    woAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    woAddress.Text = workOrderVM.Address.Address;
                }
                txtDepartment.Text = entityCaptions.FirstOrDefault(s => s.Field == "DepartmentID").Caption;
                // The department row shows ParentDivision, not a department field of its own.
                if (string.IsNullOrWhiteSpace(workOrderVM.ParentDivision))
                {
                    woDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    woDepartment.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblDepartment"));
                }
                else
                {
                    woDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    woDepartment.Text = workOrderVM.ParentDivision.ToString();
                }
                txtDivision.Text = entityCaptions.FirstOrDefault(s => s.Field == "DivisionID").Caption;
                if (string.IsNullOrWhiteSpace(workOrderVM.Division))
                {
                    woDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    woDivision.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblDivision"));
                }
                else
                {
                    woDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    woDivision.Text = workOrderVM.Division.ToString();
                }
                txtSupervisor.Text = entityCaptions.FirstOrDefault(s => s.Field == "Supervisor").Caption;
                if (string.IsNullOrWhiteSpace(workOrderVM.Supervisor))
                {
                    woSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    woSupervisor.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblSupervisor"));
                }
                else
                {
                    woSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    woSupervisor.Text = workOrderVM.Supervisor;
                }
                txtLead.Text = entityCaptions.FirstOrDefault(s => s.Field == "LeadWorker").Caption;
                // The lead row is empty only when both LeadWorker and RoleName are empty.
                if (string.IsNullOrEmpty(workOrderVM.LeadWorker) && string.IsNullOrEmpty(workOrderVM.RoleName))
                {
                    woLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    woLead.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("WorkOrder", "LblLead"));
                }
                else
                {
                    woLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    // LeadWorker wins when present. Example: LeadWorker "" with RoleName "Crew
                    // Lead" shows "Crew Lead".
                    woLead.Text = !string.IsNullOrEmpty(workOrderVM.LeadWorker) ? workOrderVM.LeadWorker : workOrderVM.RoleName;
                }
                txtDescription.Text = entityCaptions.FirstOrDefault(s => s.Field == "WODescription").Caption;
                // The description caption uses the same field key, "WODescription", as its
                // validator.
                if (string.IsNullOrWhiteSpace(workOrderVM.WODescription))
                {
                    woDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    woDescription.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblDescription"));
                }
                else
                {
                    woDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    woDescription.Text = workOrderVM.WODescription;
                }

                // The note label reads the "WOComments" caption, while the value shown is
                // workOrderVM.Comments.
                txtNote.Text = entityCaptions.FirstOrDefault(s => s.Field == "WOComments").Caption;
                if (string.IsNullOrWhiteSpace(workOrderVM.Comments))
                {
                    woNote.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.lightgray));
                    woNote.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("WorkOrder", "WONotes"));
                }
                else
                {
                    woNote.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.caption_fild_focused_color));
                    woNote.Text = workOrderVM.Comments;
                }

                // The impact texts are copied as given. Their rows only show when the matching
                // switch panel below is made visible.
                txtSaftyImpact.Text = workOrderVM.SafetyImpactValue;                
                txtBusinessImpact.Text = workOrderVM.BILevelValue;               

                // A null flag shows as unchecked. The switch thumb is tinted with colorPrimary
                // only when the flag is true.
                swtchShutDown.Checked = workOrderVM.ShutDown.HasValue ? workOrderVM.ShutDown.Value : false;
                if (workOrderVM.ShutDown.HasValue)
                {
                    if (workOrderVM.ShutDown.Value)
                    {
                        swtchShutDown.ThumbTintList = ColorStateList.ValueOf(Activity.Resources.GetColor(Resource.Color.colorPrimary, null));
                    }
                }


                swtchLockOut.Checked = workOrderVM.Lockout.HasValue ? workOrderVM.Lockout.Value : false;
                if (workOrderVM.Lockout.HasValue)
                {
                    if (workOrderVM.Lockout.Value)
                    {
                        swtchLockOut.ThumbTintList = ColorStateList.ValueOf(Activity.Resources.GetColor(Resource.Color.colorPrimary, null));
                    }
                }

                swtchIntService.Checked = workOrderVM.InterruptService.HasValue ? workOrderVM.InterruptService.Value : false;
                if (workOrderVM.InterruptService.HasValue)
                {
                    if (workOrderVM.InterruptService.Value)
                    {
                        swtchIntService.ThumbTintList = ColorStateList.ValueOf(Activity.Resources.GetColor(Resource.Color.colorPrimary, null));
                    }
                }

                // The safety impact panel is visible only when Safety is true. Null and false both
                // hide it.
                swtchSafety.Checked = workOrderVM.Safety.HasValue ? workOrderVM.Safety.Value : false;
                if (workOrderVM.Safety.HasValue)
                {
                    if (workOrderVM.Safety.Value)
                    {
                        relSaftyImpact.Visibility = ViewStates.Visible;
                        swtchSafety.ThumbTintList = ColorStateList.ValueOf(Activity.Resources.GetColor(Resource.Color.colorPrimary, null));
                    }
                    else
                    {
                        relSaftyImpact.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    relSaftyImpact.Visibility = ViewStates.Gone;
                }

                // The business impact panel follows the same rule as safety: visible only when
                // BusinessImpact is true.
                swtBusinessImpact.Checked = workOrderVM.BusinessImpact.HasValue ? workOrderVM.BusinessImpact.Value : false;
                if (workOrderVM.BusinessImpact.HasValue)
                {
                    if (workOrderVM.BusinessImpact.Value)
                    {
                        relBusinessImpact.Visibility = ViewStates.Visible;                       
                        swtBusinessImpact.ThumbTintList = ColorStateList.ValueOf(Activity.Resources.GetColor(Resource.Color.colorPrimary, null));
                    }
                    else
                    {
                        relBusinessImpact.Visibility = ViewStates.Gone;
                        
                    }
                }
                else
                {
                    relBusinessImpact.Visibility = ViewStates.Gone;
                }

                // N2 gives two decimals with the culture's group separator, e.g. 1234.5 becomes
                // "1,234.50" under en-US. A null downtime shows "0.00".
                txtDowntime.Text = workOrderVM.Downtime.HasValue ? workOrderVM.Downtime.Value.ToString("N2") : "0.00";

            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Tells whether the work order has a location to put on a map. It looks at its assets
        /// first, then at its own address, and returns false after showing the error dialog if
        /// anything throws.
        /// </summary>
        private bool CanWOBePlotted()
        {
            try
            {
                // The asset branch is only entered when the asset list has at least one entry.
                if (workOrderVM != null && workOrderVM.WorkOrderAssets.Any())
                {
                    foreach (var asset in workOrderVM.WorkOrderAssets)
                    {
                        // The asset matching IncompleteAsset is plottable if it has a shape file
                        // id or both coordinates. If it has neither, it is skipped and the loop
                        // goes on to the next asset.
                        if (workOrderVM.IncompleteAsset != null && asset.AssetID == workOrderVM.IncompleteAsset.AssetID)
                        {
                            if (asset.ShapeFileId.HasValue)
                            {
                                if (asset.ShapeFileId.HasValue)
                                {
                                    return true;
                                }
                            }
                            // Both latitude and longitude must be set; one alone does not count.
                            if (asset.Address != null)
                            {
                                if (asset.Address.Longitude.HasValue && asset.Address.Latitude.HasValue)
                                {
                                    return true;
                                }
                            }
                            continue;
                        }

                        // For any other asset, a shape file id, or else an address with both
                        // coordinates, returns true whatever IsComplete holds.
                        if (asset.ShapeFileId.HasValue)
                        {
                            if (asset.IsComplete.HasValue)
                            {
                                if (asset.IsComplete.Value) { return true; }
                                if (!asset.IsComplete.Value) { return true; }
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else if (asset.Address != null)
                        {
                            if (asset.Address.Longitude.HasValue && asset.Address.Latitude.HasValue)
                            {
                                if (asset.IsComplete.HasValue)
                                {
                                    if (asset.IsComplete.Value)
                                    {
                                        return true;
                                    }
                                    if (!asset.IsComplete.Value)
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                        // This is reached by the first asset that is not the incomplete one and
                        // has no shape file id or full coordinates. That asset ends the check as
                        // false, and the assets after it are not looked at.
                        return false;
                    }

                }
                // Reached when there are no assets, or when every asset is the incomplete one and
                // none of them could be plotted. The work order's own address then needs both
                // coordinates.
                if (workOrderVM.Address != null)
                {
                    if (workOrderVM.Address.Latitude.HasValue && workOrderVM.Address.Longitude.HasValue)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                return false;
            }
        }

        /// <summary>
        /// Gets results from both the full editor and the description/note editor, since both use
        /// request code 201. A successful result replaces the model and redraws.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            try
            {
                // Cancelled results and other request codes leave the model unchanged.
                if (requestCode == 201 && resultCode == (int)Result.Ok)
                {
                    if (data != null)
                    {
                        // The "model" extra is read first, then "workorder". If neither is present
                        // the model is kept, but the screen is still redrawn.
                        if (!string.IsNullOrEmpty(data.GetStringExtra("model")))
                        {
                            this.workOrderVM = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("model"));
                        }
                        else if (!string.IsNullOrEmpty(data.GetStringExtra("workorder")))
                        {
                            this.workOrderVM = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workorder"));

                        }
                        // A redraw is needed because the new model is not shown until UpdateWOInfo
                        // runs. Fields missing from the returned JSON come out as their defaults.
                        UpdateWOInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens EditDescNoteActivity for the description or the notes, depending on which edit
        /// link was clicked. Other view ids fall through and start nothing.
        /// </summary>
        public void OnClick(View v)
        {
            try
            {
                // Title, serialized model and module name travel together in one Bundle, placed
                // under the single extra "data".
                Bundle bundle = new Bundle();
                switch (v.Id)
                {
                    case Resource.Id.tv_description_edit:
                        bundle.PutString("title", "Description");
                        bundle.PutString("model", JsonConvert.SerializeObject(workOrderVM));
                        bundle.PutString("module", "WorkOrder");
                        Intent objDin = new Intent(this.Activity, typeof(EditDescNoteActivity));
                        // The editor reads the title, "Description" or "Notes", to know which
                        // field to edit. Its result comes back to OnActivityResult under request
                        // code 201.
                        objDin.PutExtra("data", bundle);
                        StartActivityForResult(objDin, 201);
                        break;
                    case Resource.Id.tv_note_edit:
                        bundle.PutString("title", "Notes");
                        bundle.PutString("model", JsonConvert.SerializeObject(workOrderVM));
                        bundle.PutString("module", "WorkOrder");
                        Intent objDin1 = new Intent(this.Activity, typeof(EditDescNoteActivity));
                        objDin1.PutExtra("data", bundle);
                        StartActivityForResult(objDin1, 201);
                        break;
                }

            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
