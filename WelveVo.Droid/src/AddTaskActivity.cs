/*
 * Lets the user choose a department sub-task, set its start and end dates and its description, and
 * then create or update it through the work order service. It can also mark an existing task
 * complete or delete it. OnCreate reads the task, its row position and the department from the
 * launching intent, and InItViews then fills the form and wires the buttons. Each server action
 * shows a progress dialog and dismisses it after the call or in its catch. On success the action
 * hands the task back through ReturnResult, and on an exception it shows an error dialog and keeps
 * the screen open. The spinner handler and the save path share the current choice through
 * selectedTaskID and selectedTaskName.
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
    /// Adds a task to a work order or edits, completes or deletes one. Callers (ScheduledFragment
    /// row, WOTaskActivity add) pass the task as JSON under "WorkOrderTask" (WOTaskID 0 for a new
    /// one, WOID always set), its row under "TaskPosition" and the order's department as JSON under
    /// "dept". The answer carries "operation" ("Create", "Update" or "Delete"), the saved task
    /// under "WorkOrderTask" and the same "TaskPosition", with Result.Ok.
    /// </summary>
    [Activity(Label = "AddTaskActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class AddTaskActivity : AppCompatActivity
    {
        private WorkOrderService workOrderService;
        private LookupService lookupService;
        /// <summary>
        /// The task as received. Saving edits a clone of it, so this copy keeps its original values
        /// and supplies the ids for complete and delete, and it is the task returned after a
        /// delete.
        /// </summary>
        private WorkOrderTaskVM task;
        /// <summary>
        /// Row index sent back unchanged with every result; it is -1 when the caller sent none.
        /// </summary>
        private int taskPosition;
        /// <summary>
        /// Null when "dept" is missing, blank or not positive; the same value filters both task
        /// lookups.
        /// </summary>
        private int? departmentID;
        private bool isAddNew;
        private bool isUserAllowed;
        /// <summary>
        /// While true, the spinner's ItemSelected handler ignores events, so the picker's initial
        /// selection during binding cannot overwrite selectedTaskID or selectedTaskName or prefill
        /// the description.
        /// </summary>
        private bool isBinding = true;
        /// <summary>
        /// Rows exactly as bound to the spinner, so a spinner position from ItemSelected can be
        /// mapped back to its lookup row.
        /// </summary>
        private List<LookupVM> taskRows;
        /// <summary>
        /// Null means no task is chosen; ValidateForm rejects null and any value of zero or less.
        /// </summary>
        private int? selectedTaskID;
        private string selectedTaskName;
        /// <summary>
        /// Holds the dialog of whichever action is running, so that action's catch block can
        /// dismiss it.
        /// </summary>
        private ProgressDialog progress;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private Button btnSave, btnComplete, btnDelete;
        private Spinner spnTask;
        private EditText etStartDate, etEndDate, etDescription;
        private TextView txtStatus;

        public AddTaskActivity()
        {
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_add_task);

                // A WOTaskID of 0 on this task is what marks it as new (see isAddNew).
                task = JsonConvert.DeserializeObject<WorkOrderTaskVM>(Intent.GetStringExtra("WorkOrderTask"));
                taskPosition = Intent.GetIntExtra("TaskPosition", -1);
                string dept = Intent.GetStringExtra("dept");
                // A "dept" of "12" gives 12 and so a departmentID of 12; a missing, blank or "0"
                // value gives 0 and so null.
                int deptValue = string.IsNullOrWhiteSpace(dept) ? 0 : JsonConvert.DeserializeObject<int>(dept);
                departmentID = deptValue > 0 ? (int?)deptValue : null;
                isAddNew = task.WOTaskID == 0;
                // This one permission decides whether Save is enabled and whether Complete and
                // Delete are shown.
                isUserAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_MODIFY);
                // A TaskID of 0 or less counts as no selection, so no spinner row is matched and
                // the user must choose one.
                selectedTaskID = task.TaskID > 0 ? (int?)task.TaskID : null;
                selectedTaskName = task.TaskName;

                SetToolBar();
                InItViews();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.addTaskToolbar);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = isAddNew ? GetString(Resource.String.wo_task_title_new) : GetString(Resource.String.wo_task_title_edit);
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // Finishing here sets no result, so the caller receives the default canceled result
            // and no task.
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        private void InItViews()
        {
            btnSave = FindViewById<Button>(Resource.Id.btnSaveTask);
            btnComplete = FindViewById<Button>(Resource.Id.btnCompleteTask);
            btnDelete = FindViewById<Button>(Resource.Id.btnDeleteTask);
            spnTask = FindViewById<Spinner>(Resource.Id.ddlTaskName);
            etStartDate = FindViewById<EditText>(Resource.Id.etTaskStartDate);
            etEndDate = FindViewById<EditText>(Resource.Id.etTaskEndDate);
            etDescription = FindViewById<EditText>(Resource.Id.etTaskDescription);
            txtStatus = FindViewById<TextView>(Resource.Id.txtTaskStatus);
            TextView lblTask = FindViewById<TextView>(Resource.Id.lblTaskName);
            // The label uses the WorkOrder entity captions under the key TaskID, and the layout's
            // own text is passed along as the third argument.
            lblTask.Text = WOFormHelper.Caption(lookupService.FetchEntityCaptions("WorkOrder"), "TaskID", lblTask.Text);

            etStartDate.Text = WOFormHelper.FormatDate(task.TaskStartDate);
            etEndDate.Text = WOFormHelper.FormatDate(task.TaskEndDate);
            etDescription.Text = task.Description;
            // An IsComplete value of null counts as open.
            bool isComplete = task.IsComplete.GetValueOrDefault();
            // A complete task with a CompletionDate shows the complete text, a space and the
            // formatted date; without a date it shows only the complete text.
            txtStatus.Text = isComplete
                ? GetString(Resource.String.wo_task_status_complete) + (task.CompletionDate.HasValue ? " " + WOFormHelper.FormatDate(task.CompletionDate) : string.Empty)
                : GetString(Resource.String.wo_task_status_open);

            // Sub-tasks of the order's department, plus the task's own entry when it is no longer
            // offered.
            var tasks = lookupService.GetTasksLookup(departmentID).ToList();
            // Example: if the selected id is 7 and the department list has no row 7, the row {7,
            // TaskName} is put first so binding can still select it.
            if (selectedTaskID.HasValue && !tasks.Any(t => t.Id == selectedTaskID.Value))
            {
                tasks.Insert(0, new LookupVM { Id = selectedTaskID.Value, Text = selectedTaskName });
            }
            // Set before the handler is attached and before binding, so nothing the picker raises
            // while it binds is taken as a user choice.
            isBinding = true;
            spnTask.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                // A null row clears the choice, and validation will then ask for a task.
                var row = WOFormHelper.RowAt(taskRows, e.Position);
                selectedTaskID = row != null ? (int?)row.Id : null;
                selectedTaskName = row?.Text;
                // A new task takes the task's description until the user writes one.
                if (row != null && isAddNew && string.IsNullOrWhiteSpace(etDescription.Text))
                {
                    // The description lookup uses the same department filter as the spinner rows,
                    // and it runs only for new tasks whose description field is still blank.
                    var taskDef = lookupService.GetTasks(departmentID).FirstOrDefault(t => t.TaskID == row.Id);
                    if (taskDef != null) etDescription.Text = taskDef.Description;
                }
            };
            // Selects the row whose Id equals selectedTaskID; the handler reads taskRows, which is
            // only assigned here, and isBinding keeps it from running until then.
            taskRows = WOFormHelper.BindPicker(this, spnTask, tasks, r => r.Id == selectedTaskID);
            // Post queues the reset after the pending layout, so the initial selection event still
            // arrives while isBinding is true.
            spnTask.Post(() => isBinding = false);
            // The task itself stays fixed once added; only its dates and description change.
            spnTask.Enabled = isAddNew;

            etStartDate.Click += (sender, e) => PickDate(etStartDate);
            etEndDate.Click += (sender, e) => PickDate(etEndDate);

            // Without modify rights Save stays visible but disabled, while Complete and Delete are
            // hidden.
            btnSave.Enabled = isUserAllowed;
            // Complete appears only for an existing task that is still open.
            btnComplete.Visibility = !isAddNew && !isComplete && isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
            btnDelete.Visibility = !isAddNew && isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

            btnSave.Click += async (sender, e) => await SaveTaskAsync();
            btnComplete.Click += async (sender, e) => await CompleteTaskAsync();
            // Delete runs only after confirmation; the cancel callback does nothing.
            btnDelete.Click += (sender, e) =>
            {
                DialogAlert.ShowConfirmation(this, GetString(Resource.String.wo_task_msg_delete), GetString(Resource.String.wo_task_title_delete),
                    async () => await DeleteTaskAsync(),
                    () => { });
            };
        }

        private void PickDate(EditText target)
        {
            DatePickerHelper fragment = DatePickerHelper.NewInstance(delegate (DateTime time)
            {
                // Writes the formatted date into the field; ValidateForm parses it back when
                // saving.
                target.Text = WOFormHelper.FormatDate(time);
            }, false);
            fragment.Show(SupportFragmentManager, null);
        }

        private List<string> ValidateForm()
        {
            var messages = new List<string>();
            if (!selectedTaskID.HasValue || selectedTaskID.Value <= 0)
                messages.Add(GetString(Resource.String.wo_task_lbl_task) + " " + GetString(Resource.String.wo_msg_is_required));
            // Each date is checked separately, so both date messages can appear together.
            if (!WOFormHelper.IsValidDate(etStartDate.Text))
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_task_lbl_start_date));
            if (!WOFormHelper.IsValidDate(etEndDate.Text))
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_task_lbl_end_date));
            var start = WOFormHelper.ParseDate(etStartDate.Text);
            var end = WOFormHelper.ParseDate(etEndDate.Text);
            // The order is checked only when both dates parse. A start of the 10th with an end of
            // the 9th adds the message, while equal dates pass.
            if (start.HasValue && end.HasValue && end.Value < start.Value)
                messages.Add(GetString(Resource.String.wo_msg_end_before_start));
            return messages;
        }

        /// <summary>
        /// Creates (CreateWOTask) or updates (UpdateWOTask) the task. Both answer with the order,
        /// whose task list holds the saved task.
        /// </summary>
        private async Task SaveTaskAsync()
        {
            var messages = ValidateForm();
            // All messages are shown at once and nothing is sent to the server.
            if (messages.Any())
            {
                DialogAlert.ShowErrorMessages(this, messages, () => { });
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // Editing a clone leaves task unchanged if the save fails, so a retry starts again
                // from the received values.
                var edited = task.Clone();
                // .Value cannot fail here, because ValidateForm has already required a positive
                // id.
                edited.TaskID = selectedTaskID.Value;
                edited.TaskName = selectedTaskName;
                edited.TaskStartDate = WOFormHelper.ParseDate(etStartDate.Text);
                edited.TaskEndDate = WOFormHelper.ParseDate(etEndDate.Text);
                edited.Description = etDescription.Text;

                // WOID comes from the received task, so the task is always saved under the order
                // it was opened for.
                WorkOrderVM workOrder = isAddNew
                    ? await workOrderService.CreateWOTask(edited.WOID, edited)
                    : await workOrderService.UpdateWOTask(edited.WOID, edited);
                ProgressBarLoader.Dismiss(progress);
                // A null answer or an answer with an ErrorMessage counts as a failure; the dialog
                // is shown and the screen stays open.
                if (workOrder == null || !string.IsNullOrEmpty(workOrder.ErrorMessage))
                {
                    // Shows the server's message when there is one, and otherwise the MsgNoExist
                    // caption with the not-saved string passed as its fallback.
                    DialogAlert.Show(this, workOrder?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }

                WorkOrderTaskVM saved = FindSavedTask(workOrder, edited);
                ReturnResult(isAddNew ? "Create" : "Update", saved);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The saved task is found by its id; a new one is the highest id with the chosen task.
        /// When the answer does not list it, the edited copy is returned.
        /// </summary>
        private static WorkOrderTaskVM FindSavedTask(WorkOrderVM workOrder, WorkOrderTaskVM edited)
        {
            // A missing task list becomes empty, so the lookup finds nothing and the edited copy
            // is returned.
            var tasks = workOrder.WorkOrderTask ?? new List<WorkOrderTaskVM>();
            // Example: a new task with TaskID 5, on an order holding tasks with WOTaskID 31 and 40
            // that both have TaskID 5, returns the one with 40.
            WorkOrderTaskVM saved = edited.WOTaskID > 0
                ? tasks.FirstOrDefault(t => t.WOTaskID == edited.WOTaskID)
                : tasks.Where(t => t.TaskID == edited.TaskID).OrderByDescending(t => t.WOTaskID).FirstOrDefault();
            return saved ?? edited;
        }

        private async Task CompleteTaskAsync()
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // After completing, the order is fetched again so the returned task is the
                // server's copy with its own completion date.
                await workOrderService.MarkWOTaskComplete(task.WOID, task.WOTaskID);
                var workOrder = await workOrderService.GetWorkOrder(task.WOID, false);
                ProgressBarLoader.Dismiss(progress);
                var completed = workOrder?.WorkOrderTask?.FirstOrDefault(t => t.WOTaskID == task.WOTaskID);
                // If the task is not in the refetched order, a clone marked complete with the
                // device's current time is returned.
                if (completed == null)
                {
                    completed = task.Clone();
                    completed.IsComplete = true;
                    completed.CompletionDate = DateTime.Now;
                }
                // A completed task keeps its row, so the caller is told "Update" rather than
                // "Delete".
                ReturnResult("Update", completed);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async Task DeleteTaskAsync()
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                await workOrderService.DeleteWOTask(task.WOID, task.WOTaskID);
                ProgressBarLoader.Dismiss(progress);
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Delete", "Task"), ToastLength.Short).Show();
                // The task as received is returned, so the caller can identify the row from its
                // ids and TaskPosition.
                ReturnResult("Delete", task);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ReturnResult(string operation, WorkOrderTaskVM savedTask)
        {
            // The result is delivered to whichever activity started this one for a result; the
            // caller reads only the extras.
            Intent intent = new Intent(this, typeof(WOTaskActivity));
            intent.PutExtra("operation", operation);
            intent.PutExtra("WorkOrderTask", JsonConvert.SerializeObject(savedTask));
            intent.PutExtra("TaskPosition", taskPosition);
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
