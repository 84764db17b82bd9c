/*
 * Lets the user rate and annotate the condition lines of one assessment, then saves it and hands
 * the saved copy back to the caller. OnCreate reads the assessment from the intent and, if it has
 * no lines, fetches its type's conditions. It then orders the lines and shows them through
 * ShowLines. Tapping a row runs SelectLine, which loads the edit panel. Apply runs ApplyLine,
 * which checks the rating, recomputes the line's weighted value and the total stored on every
 * line. SaveAsync applies any pending panel edit, checks the total and sends the assessment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Rates the condition lines of one assessment (CADetailListTabFragment, request 250). The
    /// assessment comes as JSON under "conditionAssessment"; a tapped line is rated (0 to its
    /// scale) and annotated below the list, its weighted value is recomputed, and Save sends the
    /// whole assessment through UpdateConditionAssessment. The saved assessment goes back as JSON
    /// under "ConditionAssessment" (capital C, as the tab reads it) with Result.Ok.
    /// </summary>
    [Activity(Label = "EditAssessmentActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class EditAssessmentActivity : AppCompatActivity
    {
        /// <summary>Rating ceiling when a condition has no scale, as the stepper control uses.</summary>
        const double DefaultScale = 10;
        ConditionAssessmentService conditionAssessmentService;
        ConditionAssessmentVM assessment;
        List<AssessmentDetailVM> lines = new List<AssessmentDetailVM>();
        /// <summary>
        /// Index into lines of the row shown in the edit panel; -1 means no row is chosen, and
        /// ApplyLine and PanelChanged depend on that.
        /// </summary>
        int selectedLine = -1;
        /// <summary>
        /// Shared by OnCreate, SaveAsync and the catch blocks, so a failed call can still dismiss
        /// the dialog it opened.
        /// </summary>
        ProgressDialog progress;
        ListView lvLines;
        TextView txtHeader, txtTotal, txtConditionName;
        EditText edtValue, edtNotes;
        Button btnApply, btnSave;

        public EditAssessmentActivity()
        {
            conditionAssessmentService = ConditionAssessmentService.Instance;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_edit_assessment);
                RecordScreenHelper.SetToolbar(this, Resource.Id.editAssessmentToolbar,
                    RecordScreenHelper.Caption(this, "ConditionAssessment", "TitleEditAssessment", Resource.String.rec_title_edit_assessment));
                InitViews();
                // A missing extra is read as an empty string; when no assessment comes out, the
                // screen stays read-only with Save and Apply disabled.
                assessment = JsonConvert.DeserializeObject<ConditionAssessmentVM>(Intent.GetStringExtra("conditionAssessment") ?? string.Empty);
                if (assessment == null)
                {
                    btnSave.Enabled = btnApply.Enabled = false;
                    return;
                }
                // Only non-empty parts are joined, e.g. number "CA-7" and asset "Pump" with no
                // type give "CA-7 - Pump".
                txtHeader.Text = string.Join(" - ", new[] { assessment.AssesmentNumber, assessment.AssesmentTypeName, assessment.AssetName }.Where(s => !string.IsNullOrEmpty(s)));
                // Lines are fetched only when the assessment has none and it names a type (ID
                // above 0).
                if ((assessment.CAAssessmentDetails == null || !assessment.CAAssessmentDetails.Any()) && assessment.AssesmentTypeID > 0)
                {
                    // An assessment saved before its type had conditions gets the type's lines now,
                    // so it can still be rated.
                    progress = ProgressBarLoader.show(this, "Please wait...");
                    assessment.CAAssessmentDetails = (await conditionAssessmentService.FetchConditionDetails(assessment.AssesmentTypeID)).ToList();
                    foreach (var line in assessment.CAAssessmentDetails)
                    {
                        // Fetched lines carry no assessment yet; setting its ID ties them to this
                        // assessment for the update.
                        line.AssesmentID = assessment.AssesmentID;
                    }
                    ProgressBarLoader.Dismiss(progress);
                }
                // Lines without a condition or sort order go last (int.MaxValue); OrderBy is
                // stable, so ties keep their received order.
                lines = (assessment.CAAssessmentDetails ?? new List<AssessmentDetailVM>())
                    .OrderBy(l => l.Condition != null && l.Condition.SortOrder.HasValue ? l.Condition.SortOrder.Value : int.MaxValue).ToList();
                // From here the assessment and the screen share one list, so every ApplyLine edit
                // lands directly in the assessment that Save sends.
                assessment.CAAssessmentDetails = lines;
                ShowLines();
                // Starts with the panel disabled and a prompt until a row is tapped.
                SelectLine(-1);
            }
            catch (Exception ex)
            {
                // Dismisses the dialog left open if the condition fetch failed part-way.
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InitViews()
        {
            txtHeader = FindViewById<TextView>(Resource.Id.txtAssessmentHeader);
            txtTotal = FindViewById<TextView>(Resource.Id.txtAssessmentTotal);
            lvLines = FindViewById<ListView>(Resource.Id.lvConditionLines);
            txtConditionName = FindViewById<TextView>(Resource.Id.txtConditionName);
            edtValue = FindViewById<EditText>(Resource.Id.edtConditionValue);
            edtNotes = FindViewById<EditText>(Resource.Id.edtConditionNotes);
            btnApply = FindViewById<Button>(Resource.Id.btnApplyCondition);
            btnSave = FindViewById<Button>(Resource.Id.btnSaveAssessment);
            edtValue.Hint = RecordScreenHelper.Caption(this, "ConditionAssessment", "LblConditionValue", Resource.String.rec_hint_rating);
            lvLines.ChoiceMode = ChoiceMode.Single;
            // Selecting a row reloads the panel from that line, so a rating typed for the previous
            // row but not applied is replaced.
            lvLines.ItemClick += (sender, e) =>
            {
                try
                {
                    SelectLine(e.Position);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            btnApply.Click += (sender, e) =>
            {
                try
                {
                    if (selectedLine < 0)
                    {
                        DialogAlert.ShowErrorMessages(this, new List<string> { GetString(Resource.String.rec_msg_pick_condition) }, () => { });
                        return;
                    }
                    // ApplyLine's result is not needed here, because it shows its own message when
                    // the rating is rejected.
                    ApplyLine();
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
                    await SaveAsync();
                }
                catch (Exception ex)
                {
                    // SaveAsync can throw while its dialog is open, e.g. when the update call
                    // fails.
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        private static string LineName(AssessmentDetailVM line)
        {
            // A line without a condition name shows as "#" plus its ID, e.g. "#12".
            return line.Condition != null && !string.IsNullOrEmpty(line.Condition.ConditionName) ? line.Condition.ConditionName : "#" + line.ConditionID;
        }

        private static double LineScale(AssessmentDetailVM line)
        {
            // A missing, zero or negative scale falls back to DefaultScale, so ratings then run
            // from 0 to 10.
            return line.Condition != null && line.Condition.Scale.HasValue && line.Condition.Scale.Value > 0 ? line.Condition.Scale.Value : DefaultScale;
        }

        private void ShowLines()
        {
            // A row reads like "Roof   7 / 10   (1.75)"; an unrated line shows "-" and a missing
            // weighted value shows 0.00.
            var rows = lines.Select(l => string.Format("{0}   {1} / {2}   ({3})",
                LineName(l),
                l.ConditionValue.HasValue ? l.ConditionValue.Value.ToString("0.##") : "-",
                LineScale(l).ToString("0.##"),
                (l.WeightedACI ?? 0).ToString("n2"))).ToList();
            // A new adapter loses the checked row, so the selection is checked again below.
            lvLines.Adapter = new ArrayAdapter<string>(this, Resource.Layout.row_record_item, Resource.Id.txtRecordItem, rows);
            if (selectedLine >= 0)
            {
                lvLines.SetItemChecked(selectedLine, true);
            }
            // When the caption lookup returns its own key, no caption is defined and the resource
            // string labels the total instead.
            txtTotal.Text = QuarevikAMCaption.Get("ConditionAssessment", "LblAverageWeightedVal") == "LblAverageWeightedVal"
                ? GetString(Resource.String.rec_lbl_total) + CalculateACI()
                : QuarevikAMCaption.Get("ConditionAssessment", "LblAverageWeightedVal") + CalculateACI();
        }

        private void SelectLine(int position)
        {
            selectedLine = position;
            bool hasLine = position >= 0 && position < lines.Count;
            // The panel is editable only for a position inside the list; -1 or an out-of-range
            // index disables it.
            edtValue.Enabled = edtNotes.Enabled = btnApply.Enabled = hasLine;
            if (!hasLine)
            {
                txtConditionName.Text = GetString(Resource.String.rec_msg_pick_condition);
                edtValue.Text = string.Empty;
                edtNotes.Text = string.Empty;
                return;
            }
            var line = lines[position];
            lvLines.SetItemChecked(position, true);
            // The weight is added only when the condition has one, e.g. "Roof (0 - 10, 25%)".
            string weight = line.Condition != null && line.Condition.Weightage.HasValue ? ", " + line.Condition.Weightage.Value.ToString("0.##") + "%" : string.Empty;
            txtConditionName.Text = string.Format("{0} (0 - {1}{2})", LineName(line), LineScale(line).ToString("0.##"), weight);
            edtValue.Text = line.ConditionValue.HasValue ? line.ConditionValue.Value.ToString("0.##") : string.Empty;
            edtNotes.Text = line.Notes ?? string.Empty;
        }

        /// <summary>
        /// Writes the panel into the selected line. An empty rating clears it; anything else must
        /// be a number from 0 to the line's scale. Returns false (after the message) when it is not.
        /// </summary>
        private bool ApplyLine()
        {
            // Callers make sure a row is selected: the Apply handler checks selectedLine, and
            // SaveAsync reaches here only through PanelChanged.
            var line = lines[selectedLine];
            string text = (edtValue.Text ?? string.Empty).Trim();
            double? value = null;
            if (text.Length > 0)
            {
                double parsed;
                double scale = LineScale(line);
                // The range is inclusive, so with scale 5 the ratings "0" and "5" pass and "6" or
                // "-1" are rejected.
                if (!RecordScreenHelper.TryParseNumber(text, out parsed) || parsed < 0 || parsed > scale)
                {
                    // The message's {0} and {1} are filled by plain text replacement with the line
                    // name and its scale.
                    DialogAlert.ShowErrorMessages(this, new List<string> { GetString(Resource.String.rec_msg_value_range).Replace("{0}", LineName(line)).Replace("{1}", scale.ToString("0.##")) }, () => { });
                    return false;
                }
                value = parsed;
            }
            line.ConditionValue = value;
            // Notes are stored untrimmed, matching the untrimmed comparison in PanelChanged.
            line.Notes = edtNotes.Text;
            // Weightage is a percentage: weightage 25 with rating 8 gives 0.25 * 8 = 2.00.
            double weightage = line.Condition != null && line.Condition.Weightage.HasValue ? line.Condition.Weightage.Value : 0;
            // No rating or a zero weightage leaves the weighted value empty; otherwise it is
            // rounded to 2 places, e.g. weightage 33.3 with rating 7 gives 2.331, stored as 2.33.
            line.WeightedACI = value.HasValue && weightage != 0 ? Math.Round(weightage / 100 * value.Value, 2) : (double?)null;
            double total = 0;
            foreach (var item in lines)
            {
                // Rounding after each addition gives the same total as CalculateACI and the detail
                // tab.
                total = Math.Round(total + (item.WeightedACI ?? 0), 2);
            }
            foreach (var item in lines)
            {
                // Every line carries the assessment total, so the saved lines all agree on it.
                item.AverageWeightedACI = total;
            }
            ShowLines();
            return true;
        }

        /// <summary>
        /// Same sum as the detail tab: WeightedACI over the lines, null as 0, rounded as it goes.
        /// </summary>
        private string CalculateACI()
        {
            double total = 0;
            foreach (var item in lines)
            {
                total = Math.Round(total + (item.WeightedACI ?? 0), 2);
            }
            // Zero always gives exactly "0.00", which SaveAsync compares against; other totals use
            // the default format, e.g. 4.5 shows as "4.5".
            return total == 0 ? "0.00" : total.ToString();
        }

        private bool PanelChanged()
        {
            if (selectedLine < 0)
            {
                return false;
            }
            var line = lines[selectedLine];
            // Compared as text, so typing "7.0" over a stored 7 counts as a change; applying it
            // then stores 7 again.
            string shownValue = line.ConditionValue.HasValue ? line.ConditionValue.Value.ToString("0.##") : string.Empty;
            return (edtValue.Text ?? string.Empty).Trim() != shownValue || (edtNotes.Text ?? string.Empty) != (line.Notes ?? string.Empty);
        }

        private async System.Threading.Tasks.Task SaveAsync()
        {
            // A rating typed but not applied is applied first, so Save never drops it.
            if (PanelChanged() && !ApplyLine())
            {
                return;
            }
            // A closed assessment with condition lines may not be saved with a zero total, as on
            // the add screen.
            if (lines.Any() && string.Equals(assessment.CAStatus, "Close", StringComparison.OrdinalIgnoreCase) && CalculateACI() == "0.00")
            {
                DialogAlert.Show(this, QuarevikAMCaption.Get("ConditionAssessment", "MsgACIZero"), "Warning");
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            assessment.CAAssessmentDetails = lines;
            // Sends the same list the screen edited, including every applied rating.
            ConditionAssessmentVM saved = await conditionAssessmentService.UpdateConditionAssessment(assessment);
            ProgressBarLoader.Dismiss(progress);
            // No reply, or a reply carrying an error message, keeps the screen open; with no reply
            // the generic not-found caption is shown.
            if (saved == null || !string.IsNullOrEmpty(saved.ErrorMessage))
            {
                DialogAlert.ShowErrorMessages(this, new List<string> { saved != null ? saved.ErrorMessage : QuarevikAMCaption.Get("Common", "MsgNoExist") }, () => { });
                return;
            }
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Update", "Condition Assessment"), ToastLength.Short).Show();
            Intent result = new Intent();
            // The caller receives the server's returned copy, not the local one.
            result.PutExtra("ConditionAssessment", JsonConvert.SerializeObject(saved));
            SetResult(Result.Ok, result);
            Finish();
        }
    }
}
