/*
 * Drives a meter reading screen whose mode is fixed in OnCreate by whether a PM payload came in
 * the intent. Both modes share one form and one list over the readings field, and editing marks
 * which reading the form belongs to. In asset mode each save goes to the server at once and the
 * list is reloaded. In PM mode Apply only changes the in-memory line, and the server sees nothing
 * until the final save sends every line together. Each click and dialog handler catches its own
 * exceptions, dismisses the shared progress dialog and shows the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Meter readings, in two modes (no result goes back to the callers).
    /// - One asset: "AssetId" (asset detail `menu_meter_information`), with "woAsset" (the work
    ///   order's asset as JSON) from WOAssetFragment. Shows the last readings (GetLastReading with
    ///   AssetLastReadingAdapter); a new reading is checked with ValidateAssetReading and saved
    ///   with CreateMeterReading; a tapped reading can be edited (UpdateAssetReading) or deleted
    ///   (DeleteAssetReading); "Reset meter" opens ResetMeterFragment with the meter types.
    /// - A work order's PM assets: "woAssetPM" (WOAssetsWithPMAndReadingDetailsVM as JSON) from
    ///   the work order's close prompt. Each reading line is filled in, then Save sends them with
    ///   UpdateMeterReadingWOAssets and moves the PMs' next readings with UpdateNextReading.
    /// </summary>
    [Activity(Label = "AssetMeterReadingActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class AssetMeterReadingActivity : AppCompatActivity
    {
        AssetInventoryService assetInventoryService;
        LookupService lookupService;
        /// <summary>
        /// Comes from the "AssetId" extra, or from the work order asset when that extra is missing
        /// or zero.
        /// </summary>
        int assetId;
        WorkOrderAssetVM woAsset;
        /// <summary>
        /// Null outside PM mode; its ReadingDetails list becomes readings, so edits to the lines
        /// also change this object.
        /// </summary>
        WOAssetsWithPMAndReadingDetailsVM pmReadings;
        bool isPMMode;
        /// <summary>
        /// Last readings from the server in asset mode, or the PM lines in PM mode; list positions
        /// map straight to indexes here.
        /// </summary>
        List<AssetReadingVM> readings = new List<AssetReadingVM>();
        /// <summary>
        /// Matches the spinner position for position, so an index into the spinner is an index into
        /// this list.
        /// </summary>
        List<LookupVM> meterTypes = new List<LookupVM>();
        /// <summary>The reading being edited (asset mode) or filled in (PM mode); null for a new one.</summary>
        AssetReadingVM editing;
        /// <summary>
        /// The date that is saved; the date text box only shows it.
        /// </summary>
        DateTime readingDate = DateTime.Now;
        AssetLastReadingAdapter lastReadingAdapter;
        /// <summary>
        /// Shared by every async step, so each catch can dismiss whichever dialog is open.
        /// </summary>
        ProgressDialog progress;

        TextView txtAsset, txtEmpty, lblMeterType;
        ListView lvReadings;
        Spinner spnMeterType;
        EditText edtReading, edtReadingDate, edtComments;
        Button btnSave, btnNew, btnReset, btnSavePM;

        public AssetMeterReadingActivity()
        {
            assetInventoryService = AssetInventoryService.Instance;
            lookupService = LookupService.Instance;
        }

        /// <summary>
        /// Async void, so any exception after the first await would not reach the caller; the whole
        /// body is wrapped and reported here.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_asset_meter_reading);
                assetId = Intent.GetIntExtra("AssetId", 0);
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("woAsset")))
                {
                    woAsset = JsonConvert.DeserializeObject<WorkOrderAssetVM>(Intent.GetStringExtra("woAsset"));
                    // An explicit positive AssetId wins over the work order asset's own id.
                    assetId = assetId > 0 ? assetId : woAsset.AssetID;
                }
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("woAssetPM")))
                {
                    pmReadings = JsonConvert.DeserializeObject<WOAssetsWithPMAndReadingDetailsVM>(Intent.GetStringExtra("woAssetPM"));
                }
                // Must be set before InitViews, which hides or shows controls by this flag.
                isPMMode = pmReadings != null;
                RecordScreenHelper.SetToolbar(this, Resource.Id.meterReadingToolbar, isPMMode
                    ? RecordScreenHelper.Caption(this, "Common", "TitleUpdateMeterReading", Resource.String.rec_title_pm_readings)
                    : RecordScreenHelper.Caption(this, "AssetInventory", "TitleMeterReading", Resource.String.rec_title_meter_readings));
                InitViews();
                progress = ProgressBarLoader.show(this, "Please wait...");
                if (isPMMode)
                {
                    readings = pmReadings.ReadingDetails ?? new List<AssetReadingVM>();
                    ShowPMReadings();
                    // Selects the first line, or with no lines passes -1, which clears the header
                    // and disables the form.
                    SelectPMReading(readings.Any() ? 0 : -1);
                }
                else
                {
                    // Joins only the non-empty parts, so number "A-100" with no name shows as
                    // "A-100" with no trailing dash.
                    txtAsset.Text = woAsset != null ? string.Join(" - ", new[] { woAsset.AssetNumber, woAsset.AssetName }.Where(s => !string.IsNullOrEmpty(s))) : string.Empty;
                    txtAsset.Visibility = string.IsNullOrEmpty(txtAsset.Text) ? ViewStates.Gone : ViewStates.Visible;
                    meterTypes = new AndroidPickerView(this).SetPicker(spnMeterType, (await lookupService.GetMeterTypes()).ToList(), string.Empty, true, false);
                    await LoadReadings();
                    // Runs after the list loads so the form starts empty with today's date.
                    NewReading();
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InitViews()
        {
            txtAsset = FindViewById<TextView>(Resource.Id.txtMeterAsset);
            txtEmpty = FindViewById<TextView>(Resource.Id.txtMeterEmpty);
            lvReadings = FindViewById<ListView>(Resource.Id.lvMeterReadings);
            lblMeterType = FindViewById<TextView>(Resource.Id.lblMeterType);
            spnMeterType = FindViewById<Spinner>(Resource.Id.spnMeterType);
            edtReading = FindViewById<EditText>(Resource.Id.edtMeterReading);
            edtReadingDate = FindViewById<EditText>(Resource.Id.edtMeterReadingDate);
            edtComments = FindViewById<EditText>(Resource.Id.edtMeterComments);
            btnSave = FindViewById<Button>(Resource.Id.btnSaveReading);
            btnNew = FindViewById<Button>(Resource.Id.btnNewReading);
            btnReset = FindViewById<Button>(Resource.Id.btnResetMeter);
            btnSavePM = FindViewById<Button>(Resource.Id.btnSavePMReadings);
            lblMeterType.Text = RecordScreenHelper.Caption(this, "AssetInventory", "LblMeterType", Resource.String.rec_lbl_meter_type);

            // In PM mode each line already names its asset and meter; the form only takes the
            // reading, so the type picker, new and reset give way to the final save.
            ViewStates assetOnly = isPMMode ? ViewStates.Gone : ViewStates.Visible;
            // One chained assignment gives all four controls the same visibility.
            lblMeterType.Visibility = spnMeterType.Visibility = btnNew.Visibility = btnReset.Visibility = assetOnly;
            btnSavePM.Visibility = isPMMode ? ViewStates.Visible : ViewStates.Gone;
            if (isPMMode)
            {
                btnSave.Text = GetString(Resource.String.rec_btn_apply);
            }

            // With no input type the field cannot be typed into; the date changes only through the
            // picker, which updates readingDate and the text together.
            edtReadingDate.InputType = Android.Text.InputTypes.Null;
            edtReadingDate.Click += (sender, e) =>
            {
                DatePickerHelper picker = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    readingDate = time;
                    edtReadingDate.Text = RecordScreenHelper.FormatDate(time);
                }, false);
                picker.Show(SupportFragmentManager, null);
            };
            // The adapters are built from readings in order, so e.Position indexes readings
            // directly.
            lvReadings.ItemClick += (sender, e) =>
            {
                try
                {
                    if (isPMMode)
                        SelectPMReading(e.Position);
                    else
                        ReadingActions(readings[e.Position]);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            btnNew.Click += (sender, e) => NewReading();
            btnReset.Click += (sender, e) =>
            {
                try
                {
                    var resetMeter = new ResetMeterFragment();
                    resetMeter.assetId = assetId;
                    // A copy with the picker's blank first entry, which ResetMeterAdapter drops.
                    resetMeter.meterType = meterTypes.ToList();
                    resetMeter.Show(SupportFragmentManager, "ResetMeterFragment");
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            btnSave.Click += async (sender, e) =>
            {
                try
                {
                    if (isPMMode)
                        ApplyPMReading();
                    else
                        await SaveReadingAsync();
                }
                catch (Exception ex)
                {
                    // The save may throw after the progress dialog was shown, so it is closed
                    // before the error appears.
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            btnSavePM.Click += async (sender, e) =>
            {
                try
                {
                    await SavePMReadingsAsync();
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        #region one asset

        private async Task LoadReadings()
        {
            // A null result from the service becomes an empty list, so the adapter and the empty
            // label never see null.
            readings = (await assetInventoryService.GetLastReading(assetId) ?? new List<AssetReadingVM>()).ToList();
            // The adapter is made once and refreshed afterwards, keeping the same list view
            // adapter across reloads.
            if (lastReadingAdapter == null)
            {
                lastReadingAdapter = new AssetLastReadingAdapter(this, readings);
                lvReadings.Adapter = lastReadingAdapter;
            }
            else
            {
                lastReadingAdapter.UpdateList(readings);
            }
            txtEmpty.Visibility = readings.Any() ? ViewStates.Gone : ViewStates.Visible;
        }

        private void NewReading()
        {
            editing = null;
            readingDate = DateTime.Now;
            spnMeterType.Enabled = true;
            edtReading.Text = string.Empty;
            edtComments.Text = string.Empty;
            edtReadingDate.Text = RecordScreenHelper.FormatDate(readingDate);
        }

        private void ReadingActions(AssetReadingVM reading)
        {
            // A missing caption comes back as its own key, so equality with the key falls back to
            // the app string.
            string edit = QuarevikAMCaption.Get("Common", "BtnEdit") == "BtnEdit" ? GetString(Resource.String.rec_btn_edit) : QuarevikAMCaption.Get("Common", "BtnEdit");
            string delete = QuarevikAMCaption.Get("Common", "BtnDelete") == "BtnDelete" ? GetString(Resource.String.rec_btn_delete) : QuarevikAMCaption.Get("Common", "BtnDelete");
            var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.rec_title_reading_actions));
            // Which follows the array order: 0 is edit, anything else is delete after
            // confirmation.
            builder.SetItems(new[] { edit, delete }, async (sender, e) =>
            {
                try
                {
                    if (e.Which == 0)
                    {
                        EditReading(reading);
                    }
                    else if (await RecordScreenHelper.Confirm(this, GetString(Resource.String.rec_msg_delete_reading), delete))
                    {
                        progress = ProgressBarLoader.show(this, "Please wait...");
                        await assetInventoryService.DeleteAssetReading(assetId, reading.AssetReadingID);
                        // If the deleted reading is the one in the form, the form is reset so a
                        // later save cannot update an id that no longer exists.
                        if (editing != null && editing.AssetReadingID == reading.AssetReadingID)
                        {
                            NewReading();
                        }
                        await LoadReadings();
                        ProgressBarLoader.Dismiss(progress);
                        Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Delete", "Meter Reading"), ToastLength.Short).Show();
                    }
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            });
            builder.Show();
        }

        private void EditReading(AssetReadingVM reading)
        {
            editing = reading;
            readingDate = reading.ReadingDate;
            // Matched by display text; with no match the spinner stays where it was, but saving
            // uses editing.MeterType, not the spinner.
            int index = meterTypes.FindIndex(m => m.Text == reading.MeterType);
            if (index >= 0)
            {
                spnMeterType.SetSelection(index);
            }
            // A reading keeps its meter; a different meter is a new reading.
            spnMeterType.Enabled = false;
            // Up to three decimals with no trailing zeros, e.g. 1200.50 shows as "1200.5" and
            // 12.34567 as "12.346".
            edtReading.Text = reading.Reading.ToString("0.###");
            edtReadingDate.Text = RecordScreenHelper.FormatDate(reading.ReadingDate);
            edtComments.Text = reading.Comments;
        }

        /// <summary>
        /// The reading from the form, or null after the message when the meter type or the number
        /// is missing.
        /// </summary>
        private AssetReadingVM ReadForm(string meterType)
        {
            // Both checks run before anything is shown, so a missing type and a bad number appear
            // in one dialog.
            var errors = new List<string>();
            if (string.IsNullOrEmpty(meterType))
            {
                errors.Add(RecordScreenHelper.Required(this, lblMeterType.Text));
            }
            double value;
            // Null text is treated as empty and surrounding spaces are trimmed before parsing.
            if (!RecordScreenHelper.TryParseNumber((edtReading.Text ?? string.Empty).Trim(), out value))
            {
                errors.Add(GetString(Resource.String.rec_msg_reading_number));
            }
            if (errors.Any())
            {
                DialogAlert.ShowErrorMessages(this, errors, () => { });
                return null;
            }
            // An edit keeps the original reading, asset, PM and work order ids; a new reading gets
            // id 0, which SaveReadingAsync reads as create.
            return new AssetReadingVM
            {
                AssetReadingID = editing != null ? editing.AssetReadingID : 0,
                AssetID = editing != null ? editing.AssetID : assetId,
                MeterType = meterType,
                Reading = value,
                ReadingDate = readingDate,
                Comments = edtComments.Text?.Trim(),
                PMID = editing?.PMID,
                WOID = editing != null ? editing.WOID : woAsset?.WOID,
                AssetName = woAsset?.AssetName,
                AssetNumber = woAsset?.AssetNumber
            };
        }

        private async Task SaveReadingAsync()
        {
            // A position whose entry has Id 0 or less counts as no choice, e.g. the blank first
            // entry gives null, and ReadForm then reports the type as required.
            int position = spnMeterType.SelectedItemPosition;
            string meterType = editing != null ? editing.MeterType
                : position >= 0 && position < meterTypes.Count && meterTypes[position].Id > 0 ? meterTypes[position].Text : null;
            AssetReadingVM reading = ReadForm(meterType);
            if (reading == null)
            {
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            MAssetReadingValidVM check = await assetInventoryService.ValidateAssetReading(reading);
            // A null check result is not treated as a failure, so the save goes ahead.
            if (check != null && (!check.IsReadingValid || !check.IsReadingDateValid))
            {
                ProgressBarLoader.Dismiss(progress);
                var messages = new List<string>();
                // Only the failed parts are reported, and empty server messages are dropped below.
                if (!check.IsReadingValid) messages.Add(check.InvalidReadingMsg);
                if (!check.IsReadingDateValid) messages.Add(check.InvalidReadingDateMsg);
                DialogAlert.ShowErrorMessages(this, messages.Where(m => !string.IsNullOrEmpty(m)).ToList(), () => { });
                return;
            }
            // Decided by ReadForm's id, so a form opened through EditReading updates and any other
            // creates.
            bool isNew = reading.AssetReadingID == 0;
            if (isNew)
                await assetInventoryService.CreateMeterReading(reading);
            else
                await assetInventoryService.UpdateAssetReading(reading.AssetReadingID, reading);
            // Offline readings are queued; the last readings stay those the server gave.
            if (!Config.IS_OFFLINE)
            {
                await LoadReadings();
            }
            ProgressBarLoader.Dismiss(progress);
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success(isNew ? "Create" : "Update", "Meter Reading"), ToastLength.Short).Show();
            // Clears editing, so the next save creates a new reading.
            NewReading();
        }

        #endregion

        #region work order PM assets

        /// <summary>
        /// E.g. number "P-7", name "Pump", meter "Hours", reading 1200.5 gives "P-7 - Pump   Hours:
        /// 1200.5".
        /// </summary>
        private static string PMReadingText(AssetReadingVM reading)
        {
            string asset = string.Join(" - ", new[] { reading.AssetNumber, reading.AssetName }.Where(s => !string.IsNullOrEmpty(s)));
            return string.Format("{0}   {1}: {2}", asset, reading.MeterType, reading.Reading.ToString("0.###"));
        }

        private void ShowPMReadings()
        {
            // Single choice lets the selected line stay highlighted through SetItemChecked.
            lvReadings.ChoiceMode = ChoiceMode.Single;
            // Rebuilt from readings on every call, so the rows show any values applied since the
            // last call.
            lvReadings.Adapter = new ArrayAdapter<string>(this, Resource.Layout.row_record_item, Resource.Id.txtRecordItem, readings.Select(PMReadingText).ToList());
            txtEmpty.Visibility = readings.Any() ? ViewStates.Gone : ViewStates.Visible;
            if (editing != null)
            {
                // editing is an element of readings, so IndexOf finds its row after the rebuild.
                lvReadings.SetItemChecked(readings.IndexOf(editing), true);
            }
        }

        private void SelectPMReading(int position)
        {
            // An out-of-range position, such as -1 for an empty list, clears editing and disables
            // the reading, date, comments and apply controls.
            editing = position >= 0 && position < readings.Count ? readings[position] : null;
            edtReading.Enabled = edtReadingDate.Enabled = edtComments.Enabled = btnSave.Enabled = editing != null;
            if (editing == null)
            {
                txtAsset.Text = string.Empty;
                return;
            }
            lvReadings.SetItemChecked(position, true);
            txtAsset.Text = PMReadingText(editing);
            // A line with no date shows today; the line keeps its empty date until it is applied
            // or sent.
            readingDate = editing.ReadingDate == default(DateTime) ? DateTime.Now : editing.ReadingDate;
            edtReading.Text = editing.Reading.ToString("0.###");
            edtReadingDate.Text = RecordScreenHelper.FormatDate(readingDate);
            edtComments.Text = editing.Comments;
        }

        /// <summary>
        /// Copies only the reading, date and comments into the selected line object; ids and meter
        /// stay as they came, and nothing is sent to the server.
        /// </summary>
        private bool ApplyPMReading()
        {
            if (editing == null)
            {
                DialogAlert.ShowErrorMessages(this, new List<string> { GetString(Resource.String.rec_msg_pick_reading) }, () => { });
                return false;
            }
            // The line's own meter type is passed, so ReadForm never reports it as missing.
            AssetReadingVM reading = ReadForm(editing.MeterType);
            if (reading == null)
            {
                return false;
            }
            editing.Reading = reading.Reading;
            editing.ReadingDate = reading.ReadingDate;
            editing.Comments = reading.Comments;
            // Refreshes the rows so the list shows the applied value and keeps the line checked.
            ShowPMReadings();
            txtAsset.Text = PMReadingText(editing);
            return true;
        }

        private async Task SavePMReadingsAsync()
        {
            // A line being typed in is applied before everything is sent.
            if (editing != null && edtReading.Text?.Trim() != editing.Reading.ToString("0.###") && !ApplyPMReading())
            {
                return;
            }
            // From here on each line is sent as it stands, including lines the user never touched.
            progress = ProgressBarLoader.show(this, "Please wait...");
            foreach (var reading in readings)
            {
                // Lines still without a date are given the current time, so none is sent with the
                // default date.
                reading.ReadingDate = reading.ReadingDate == default(DateTime) ? DateTime.Now : reading.ReadingDate;
            }
            // All readings are sent first and the PMs' next readings after, and only when there
            // are PM details.
            await assetInventoryService.UpdateMeterReadingWOAssets(readings);
            if (pmReadings.PMDetails != null && pmReadings.PMDetails.Any())
            {
                await assetInventoryService.UpdateNextReading(pmReadings.PMDetails);
            }
            ProgressBarLoader.Dismiss(progress);
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Update", "Meter Reading"), ToastLength.Short).Show();
            SetResult(Result.Ok);
            // Closes only after both calls succeed; a failure leaves the screen open with the
            // error shown by the click handler.
            Finish();
        }

        #endregion
    }
}
