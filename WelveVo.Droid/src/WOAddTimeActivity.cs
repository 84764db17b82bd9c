/*
 * Books the signed-in employee's hours on the work order passed in. OnCreate reads the order from
 * the intent, resolves the employee from Config or Preferences, builds the toolbar and form, then
 * starts loading pay types without waiting for them. The isBinding flag and the payType field are
 * shared between that load and the spinner's selection handler, so only picks made after binding
 * change the pay type. SaveTimeAsync checks every field, then posts an AddTimeVM and hands the
 * returned order back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Records the signed-in employee's hours on a work order (optionally for the whole crew)
    /// through WorkOrderService.WOAddTime. The WO detail FAB opens it with the order as JSON under
    /// "WorkOrder" and request 457; the updated order goes back under "model" with Result.Ok.
    /// </summary>
    [Activity(Label = "WOAddTimeActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class WOAddTimeActivity : AppCompatActivity
    {
        private WorkOrderService workOrderService;
        private LookupService lookupService;
        private WorkOrderVM workOrder;
        private int employeeID;
        /// <summary>
        /// Pay type text sent with the time. It is first set to the default from the lookup, then
        /// to the user's pick, and stays null if there is no default and nothing is picked.
        /// </summary>
        private string payType;
        /// <summary>
        /// Starts true so that spinner ItemSelected events raised before or during binding do not
        /// overwrite the default pay type.
        /// </summary>
        private bool isBinding = true;
        /// <summary>
        /// Rows bound to the spinner, used to map a selected position back to a row. They stay null
        /// until binding succeeds, and while null the pay type check in SaveTimeAsync is skipped.
        /// </summary>
        private List<LookupVM> payTypeRows;
        private ProgressDialog progress;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private Button btnSave;
        private TextView txtEmployee;
        private EditText etDate, etHours;
        private Spinner spnPayType;
        private CheckBox chkMyCrew;

        public WOAddTimeActivity()
        {
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_wo_add_time);
                // Any exception from here to the end of the try, such as a missing or unreadable
                // "WorkOrder" extra, is caught below and shown as a dialog. The steps after the
                // failing one do not run.
                workOrder = JsonConvert.DeserializeObject<WorkOrderVM>(Intent.GetStringExtra("WorkOrder"));

                // The time is booked for the signed-in employee, whom the master lookups name.
                employeeID = Config.CurrentEmployeeID > 0 ? Config.CurrentEmployeeID : Xamarin.Essentials.Preferences.Get("EmployeeID", 0);
                // Zero or a negative ID is treated as unset and replaced by the stored value. If
                // that is also 0, saving reports that no employee is known.
                string employeeName = !string.IsNullOrEmpty(Config.CurrentEmployeeName) ? Config.CurrentEmployeeName : Xamarin.Essentials.Preferences.Get("EmployeeName", string.Empty);

                SetToolBar();
                InItViews(employeeName);
                // This is async void, so OnCreate returns before the pay types arrive. A save made
                // in that gap sees payTypeRows as null.
                BindPayTypesAsync();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.woAddTimeToolbar);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = GetString(Resource.String.wo_time_title) + " " + workOrder.WONumber;
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        private void InItViews(string employeeName)
        {
            btnSave = FindViewById<Button>(Resource.Id.btnSaveTime);
            txtEmployee = FindViewById<TextView>(Resource.Id.txtTimeEmployee);
            etDate = FindViewById<EditText>(Resource.Id.etTimeDate);
            etHours = FindViewById<EditText>(Resource.Id.etTimeHours);
            spnPayType = FindViewById<Spinner>(Resource.Id.ddlTimePayType);
            chkMyCrew = FindViewById<CheckBox>(Resource.Id.chkTimeMyCrew);

            txtEmployee.Text = GetString(Resource.String.wo_time_lbl_employee) + " " + employeeName;
            TextView lblPayType = FindViewById<TextView>(Resource.Id.lblTimePayType);
            lblPayType.Text = WOFormHelper.Caption(lookupService.FetchEntityCaptions("WorkOrder"), "PayType", lblPayType.Text);
            // SaveTimeAsync reads this text back with WOFormHelper.ParseDate, so the date picker
            // and this line must use the same FormatDate output.
            etDate.Text = WOFormHelper.FormatDate(DateTime.Now);
            etDate.Click += (sender, e) =>
            {
                DatePickerHelper fragment = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    etDate.Text = WOFormHelper.FormatDate(time);
                }, false);
                fragment.Show(SupportFragmentManager, null);
            };
            spnPayType.ItemSelected += (sender, e) =>
            {
                // Ignores selections fired while the adapter is being bound, which would otherwise
                // replace the default chosen in BindPayTypesAsync.
                if (isBinding) return;
                // If RowAt finds no row, payType becomes null. With more than one row, that null
                // fails the required check on save.
                payType = WOFormHelper.RowAt(payTypeRows, e.Position)?.Text;
            };
            btnSave.Click += async (sender, e) => await SaveTimeAsync();
        }

        /// <summary>
        /// Work order pay types; the default one is chosen at first.
        /// </summary>
        private async void BindPayTypesAsync()
        {
            try
            {
                isBinding = true;
                // A null lookup result is treated as an empty list, so binding still runs and
                // payType stays null.
                var payTypes = (await lookupService.GetPayTypes("WorkOrder") ?? new List<PayTypeMasterVM>()).ToList();
                payType = payTypes.FirstOrDefault(p => p.IsDefault == true)?.PayType;
                // The predicate preselects the row whose text equals the default pay type. With no
                // default, it compares rows against null.
                payTypeRows = WOFormHelper.BindPicker(this, spnPayType, payTypes.Select(p => new LookupVM { Id = p.PayTypeMasterID, Text = p.PayType }), r => r.Text == payType);
                // Post clears the flag only after the messages already queued on the UI thread
                // have run. The selection event caused by binding is therefore still ignored.
                spnPayType.Post(() => isBinding = false);
            }
            catch (Exception ex)
            {
                // The flag is also cleared on failure, so later user picks are still recorded.
                spnPayType.Post(() => isBinding = false);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async Task SaveTimeAsync()
        {
            var messages = new List<string>();
            bool hoursValid;
            double? hours = WOFormHelper.ParseDouble(etHours.Text, out hoursValid);
            DateTime? date = WOFormHelper.ParseDate(etDate.Text);
            if (Config.IS_OFFLINE)
                messages.Add(QuarevikAMCaption.Get("Common", "LblNoInternetConnection").ToLabel("LblNoInternetConnection", GetString(Resource.String.wo_msg_offline)));
            if (employeeID <= 0)
                messages.Add(GetString(Resource.String.wo_time_msg_no_employee));
            if (!date.HasValue)
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_time_lbl_date));
            // Hours must parse and lie in the range above 0 up to 24. For example, "8.5" passes,
            // while "0", "25" or "abc" add a message.
            if (!hoursValid || !hours.HasValue || hours.Value <= 0 || hours.Value > 24)
                messages.Add(GetString(Resource.String.wo_time_msg_hours));
            // A pay type is required only when more than one row was bound. With zero or one row,
            // an empty pay type is allowed.
            if (payTypeRows != null && payTypeRows.Count > 1 && string.IsNullOrEmpty(payType))
                messages.Add(GetString(Resource.String.wo_time_lbl_pay_type) + " " + GetString(Resource.String.wo_msg_is_required));
            // All problems are shown together in one dialog, and no request is sent.
            if (messages.Any())
            {
                DialogAlert.ShowErrorMessages(this, messages, () => { });
                return;
            }

            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                var model = new AddTimeVM
                {
                    WOID = workOrder.WOID,
                    ResourceID = employeeID,
                    IsMyCrew = chkMyCrew.Checked,
                    ResourceDate = date.Value,
                    PayType = payType,
                    ActualUnits = hours.Value
                };
                WorkOrderVM result = await workOrderService.WOAddTime(model);
                ProgressBarLoader.Dismiss(progress);
                // A null reply and a reply carrying ErrorMessage both count as failure. The
                // server's message is shown when present, otherwise a "not saved" caption.
                if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
                {
                    DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Create", "Time"), ToastLength.Short).Show();
                // MainActivity here only names the intent that carries the result. The caller
                // receives the updated order through SetResult.
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("model", JsonConvert.SerializeObject(result));
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                // The dialog is dismissed before the error is shown so the spinner does not stay
                // over the alert.
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
