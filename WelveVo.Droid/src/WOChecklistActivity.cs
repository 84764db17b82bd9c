/*
 * Keeps a work order's checklist in step with the service. Each edit, box tick, delete, bulk
 * completion or copy from task checklists calls WorkOrderService, and ApplyResult takes the
 * returned order as the new state and redraws the list. The workOrder field is the single source
 * for the screen. ShowChecklist sorts its WorkOrderCheckList into the checklist field and builds
 * adapter rows in that same order, so a row position indexes checklist directly. The edit form
 * (llEdit) and the task-checklist panel (llTaskChecklist) share the screen, and opening one hides
 * the other. A second WOChecklistAdapter, with one box per row, lists task checklist entries whose
 * IsSelected flags choose what AddTaskChecklistAsync copies.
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
using Android.Support.V7.Widget;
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
    /// The work order's checklist, opened from the WO detail FAB with the order as JSON under
    /// "WorkOrder". Items are added, edited (text, description, pass, complete) and deleted one by
    /// one, copied from the checklists of the order's tasks, or all completed at once. Every change
    /// answers with the order, whose checklist the screen then shows; the last order also goes
    /// back under "model" with Result.Ok.
    /// </summary>
    [Activity(Label = "WOChecklistActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class WOChecklistActivity : AppCompatActivity
    {
        /// <summary>
        /// Shared service instance, taken in the constructor so it is ready before OnCreate runs.
        /// </summary>
        private WorkOrderService workOrderService;
        /// <summary>
        /// Replaced by each successful service answer that has a nonzero WOID; the list, the empty
        /// text and the returned result are all derived from it.
        /// </summary>
        private WorkOrderVM workOrder;
        /// <summary>
        /// Sorted copy of workOrder.WorkOrderCheckList built by ShowChecklist; its indexes match
        /// the main adapter's row positions.
        /// </summary>
        private List<WorkOrderCheckListVM> checklist = new List<WorkOrderCheckListVM>();
        /// <summary>
        /// Entries from GetTaskChecklist; IsSelected is flipped in place by the second adapter's
        /// click and check events and read by AddTaskChecklistAsync.
        /// </summary>
        private List<TaskChecklistVM> taskChecklist = new List<TaskChecklistVM>();
        /// <summary>The item in the edit form, or null while the form adds a new one.</summary>
        private WorkOrderCheckListVM editing;
        /// <summary>
        /// Set once in OnCreate. It hides the action bar, disables the row boxes and blocks the row
        /// click and toggle handlers.
        /// </summary>
        private bool canEdit;
        /// <summary>
        /// Shared by every async step; each step shows it before its service call and dismisses it
        /// on both the success and the exception path.
        /// </summary>
        private ProgressDialog progress;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private RecyclerView rvChecklist, rvTaskChecklist;
        private WOChecklistAdapter checklistAdapter, taskChecklistAdapter;
        private TextView txtEmpty, txtTaskEmpty;
        private LinearLayout llEdit, llTaskChecklist, llActions;
        private EditText etText, etDesc, etTaskSearch;
        private CheckBox chkPass, chkComplete, chkPassAll;
        private Button btnAdd, btnFromTasks, btnCompleteAll, btnSave, btnDelete, btnCancel, btnTaskSearch, btnTaskAdd, btnTaskCancel;

        public WOChecklistActivity()
        {
            workOrderService = WorkOrderService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_wo_checklist);
                // The caller's JSON copy is used until LoadChecklistAsync replaces it, so the
                // toolbar title and canEdit come from this copy.
                workOrder = JsonConvert.DeserializeObject<WorkOrderVM>(Intent.GetStringExtra("WorkOrder"));
                // Editing needs the WorkOrder modify permission and a status other than Close or
                // Cancel.
                canEdit = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_MODIFY) && workOrder.WOStatus != "Close" && workOrder.WOStatus != "Cancel";

                SetToolBar();
                InItViews();
                // Started without await (async void), so OnCreate returns while the order is
                // fetched; the views must already exist when ShowChecklist runs.
                LoadChecklistAsync();
            }
            catch (Exception ex)
            {
                // Any failure above, including a missing or unreadable "WorkOrder" extra, ends
                // here and is only shown as a dialog.
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.woChecklistToolbar);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = GetString(Resource.String.wo_checklist_title) + " " + workOrder.WONumber;
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // The back arrow closes without setting a result of its own; a result is there only if
            // an earlier change called SetResult.
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        private void InItViews()
        {
            rvChecklist = FindViewById<RecyclerView>(Resource.Id.rvWOChecklist);
            rvTaskChecklist = FindViewById<RecyclerView>(Resource.Id.rvTaskChecklist);
            txtEmpty = FindViewById<TextView>(Resource.Id.txtChecklistEmpty);
            txtTaskEmpty = FindViewById<TextView>(Resource.Id.txtTaskChecklistEmpty);
            llEdit = FindViewById<LinearLayout>(Resource.Id.llChecklistEdit);
            llTaskChecklist = FindViewById<LinearLayout>(Resource.Id.llTaskChecklist);
            llActions = FindViewById<LinearLayout>(Resource.Id.llChecklistActions);
            etText = FindViewById<EditText>(Resource.Id.etChecklistText);
            etDesc = FindViewById<EditText>(Resource.Id.etChecklistDesc);
            etTaskSearch = FindViewById<EditText>(Resource.Id.etTaskChecklistSearch);
            chkPass = FindViewById<CheckBox>(Resource.Id.chkChecklistPass);
            chkComplete = FindViewById<CheckBox>(Resource.Id.chkChecklistComplete);
            chkPassAll = FindViewById<CheckBox>(Resource.Id.chkChecklistPassAll);
            btnAdd = FindViewById<Button>(Resource.Id.btnChecklistAdd);
            btnFromTasks = FindViewById<Button>(Resource.Id.btnChecklistFromTasks);
            btnCompleteAll = FindViewById<Button>(Resource.Id.btnChecklistCompleteAll);
            btnSave = FindViewById<Button>(Resource.Id.btnChecklistSave);
            btnDelete = FindViewById<Button>(Resource.Id.btnChecklistDelete);
            btnCancel = FindViewById<Button>(Resource.Id.btnChecklistCancel);
            btnTaskSearch = FindViewById<Button>(Resource.Id.btnTaskChecklistSearch);
            btnTaskAdd = FindViewById<Button>(Resource.Id.btnTaskChecklistAdd);
            btnTaskCancel = FindViewById<Button>(Resource.Id.btnTaskChecklistCancel);

            rvChecklist.SetLayoutManager(new LinearLayoutManager(this));
            rvTaskChecklist.SetLayoutManager(new LinearLayoutManager(this));
            // true gives two boxes per row: pass (First, CheckListCheck1) and complete (Second,
            // CheckListCheck2).
            checklistAdapter = new WOChecklistAdapter(this, new List<WOChecklistAdapter.Row>(), true);
            // position is the holder's layout position, which indexes checklist because rows are
            // built from it in the same order.
            checklistAdapter.ItemClick += (sender, position) => { if (canEdit) OpenEditForm(checklist[position]); };
            // Each box tick saves at once; IsSecond tells which of the two flags changed.
            checklistAdapter.CheckChanged += async (sender, e) => await ToggleItemAsync(e.Position, e.IsSecond, e.IsChecked);
            rvChecklist.SetAdapter(checklistAdapter);
            // false hides the second box, so First serves as the select box.
            taskChecklistAdapter = new WOChecklistAdapter(this, new List<WOChecklistAdapter.Row>(), false);
            taskChecklistAdapter.ItemClick += (sender, position) =>
            {
                // Clicking the row toggles the selection and redraws so the box follows. A tick on
                // the box itself only stores the new state, because the box already shows it.
                taskChecklist[position].IsSelected = !taskChecklist[position].IsSelected;
                ShowTaskChecklist();
            };
            taskChecklistAdapter.CheckChanged += (sender, e) => taskChecklist[e.Position].IsSelected = e.IsChecked;
            rvTaskChecklist.SetAdapter(taskChecklistAdapter);

            // Both forms start hidden; OpenEditForm, OpenTaskChecklistAsync and CloseForms switch
            // them afterwards.
            llEdit.Visibility = ViewStates.Gone;
            llTaskChecklist.Visibility = ViewStates.Gone;
            llActions.Visibility = canEdit ? ViewStates.Visible : ViewStates.Gone;

            // null opens the form in add mode, with empty fields and no delete button.
            btnAdd.Click += (sender, e) => OpenEditForm(null);
            btnCancel.Click += (sender, e) => CloseForms();
            btnSave.Click += async (sender, e) => await SaveItemAsync();
            btnDelete.Click += (sender, e) =>
            {
                // Delete only applies to an existing item; OpenEditForm hides the button in add
                // mode.
                if (editing == null) return;
                // The confirm callback reads editing when the user accepts, not when the button is
                // pressed.
                DialogAlert.ShowConfirmation(this, GetString(Resource.String.wo_checklist_msg_delete), GetString(Resource.String.wo_checklist_title_delete),
                    async () => await DeleteItemAsync(editing),
                    () => { });
            };
            btnCompleteAll.Click += (sender, e) =>
            {
                // The message depends on chkPassAll, and the box is read again when the user
                // accepts, so that later value is what gets sent.
                DialogAlert.ShowConfirmation(this, GetString(chkPassAll.Checked ? Resource.String.wo_checklist_msg_complete_pass_all : Resource.String.wo_checklist_msg_complete_all), GetString(Resource.String.wo_checklist_btn_complete_all),
                    async () => await CompleteAllAsync(chkPassAll.Checked),
                    () => { });
            };
            btnFromTasks.Click += async (sender, e) => await OpenTaskChecklistAsync();
            btnTaskSearch.Click += async (sender, e) => await LoadTaskChecklistAsync();
            btnTaskCancel.Click += (sender, e) => CloseForms();
            btnTaskAdd.Click += async (sender, e) => await AddTaskChecklistAsync();
        }

        /// <summary>
        /// The order is read again, so the list shows the stored checklist rather than the copy the
        /// detail screen passed.
        /// </summary>
        private async void LoadChecklistAsync()
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                var loaded = await workOrderService.GetWorkOrder(workOrder.WOID, false);
                // A null answer or one with WOID 0 keeps the passed copy, so the screen still has
                // something to show.
                if (loaded != null && loaded.WOID != 0)
                {
                    workOrder = loaded;
                }
                ShowChecklist();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                // On failure the passed copy is drawn before the error dialog appears.
                ShowChecklist();
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ShowChecklist()
        {
            // Items without SortOrder go last, and ties fall back to WOCheckListID; for SortOrders
            // 2, null, 1 the order is 1, 2, null. A null list gives the empty screen.
            checklist = (workOrder.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>())
                .OrderBy(c => c.SortOrder ?? int.MaxValue).ThenBy(c => c.WOCheckListID).ToList();
            // Enabled is applied per row during binding, so it takes effect in the rebind that
            // UpdateList triggers.
            checklistAdapter.Enabled = canEdit;
            checklistAdapter.UpdateList(checklist.Select(c => new WOChecklistAdapter.Row
            {
                Text = c.CheckListText,
                Description = c.CheckListDesc,
                First = c.CheckListCheck1.GetValueOrDefault(),
                Second = c.CheckListCheck2.GetValueOrDefault()
            }).ToList());
            // Complete all is offered only when there is at least one item.
            txtEmpty.Visibility = checklist.Any() ? ViewStates.Gone : ViewStates.Visible;
            btnCompleteAll.Enabled = checklist.Any();
        }

        /// <summary>
        /// Takes an answer from the service as the order shown; an answer with an error message is
        /// shown and not taken.
        /// </summary>
        private bool ApplyResult(WorkOrderVM result)
        {
            // A null answer shows the MsgNoExist caption, with the not-saved string as its
            // fallback label.
            if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
            {
                DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                return false;
            }
            // An answer with WOID 0 and no error counts as success but leaves the current order in
            // place.
            if (result.WOID != 0)
            {
                workOrder = result;
                // The service's answers carry no percent; the detail shows it from the lines, as GetWorkOrder does.
                workOrder.PercentComplete = workOrderService.CalculatePercentComplete(workOrder);
            }
            ShowChecklist();
            // The result is set after every accepted answer, so closing after several changes
            // returns the latest order.
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("model", JsonConvert.SerializeObject(workOrder));
            SetResult(Result.Ok, intent);
            return true;
        }

        private void OpenEditForm(WorkOrderCheckListVM item)
        {
            // editing holds the listed item itself; SaveItemAsync sends a clone of it.
            editing = item;
            etText.Text = item?.CheckListText ?? string.Empty;
            etDesc.Text = item?.CheckListDesc ?? string.Empty;
            chkPass.Checked = item?.CheckListCheck1 ?? false;
            chkComplete.Checked = item?.CheckListCheck2 ?? false;
            btnDelete.Visibility = item != null ? ViewStates.Visible : ViewStates.Gone;
            // Only one form is visible at a time.
            llTaskChecklist.Visibility = ViewStates.Gone;
            llEdit.Visibility = ViewStates.Visible;
        }

        private void CloseForms()
        {
            editing = null;
            llEdit.Visibility = ViewStates.Gone;
            llTaskChecklist.Visibility = ViewStates.Gone;
        }

        private async Task SaveItemAsync()
        {
            // Only the text is required; the description may be empty.
            if (string.IsNullOrWhiteSpace(etText.Text))
            {
                DialogAlert.ShowErrorMessages(this, new List<string> { GetString(Resource.String.wo_checklist_lbl_text) + " " + GetString(Resource.String.wo_msg_is_required) }, () => { });
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // A new item gets the next sort number. With SortOrders 1, 3 and null, null counts
                // as 0, so the max is 3 and the new item gets 4; an empty list starts at 1.
                var item = editing != null ? editing.Clone() : new WorkOrderCheckListVM
                {
                    WOID = workOrder.WOID,
                    SortOrder = checklist.Any() ? checklist.Max(c => c.SortOrder ?? 0) + 1 : 1
                };
                // Only the text is trimmed; the description is sent as typed.
                item.CheckListText = etText.Text.Trim();
                item.CheckListDesc = etDesc.Text;
                item.CheckListCheck1 = chkPass.Checked;
                item.CheckListCheck2 = chkComplete.Checked;

                // editing decides between update, keyed by the item id, and create, keyed by the
                // order id.
                WorkOrderVM result = editing != null
                    ? await workOrderService.UpdateWOChecklist(item.WOCheckListID, item)
                    : await workOrderService.CreateWOChecklist(workOrder.WOID, item);
                ProgressBarLoader.Dismiss(progress);
                if (ApplyResult(result))
                {
                    // The form closes only when ApplyResult accepted the answer, so a refused save
                    // keeps the typed values for another try.
                    Toast.MakeText(this, QuarevikAMExceptionHelper.Success(editing != null ? "Update" : "Create", "Checklist"), ToastLength.Short).Show();
                    CloseForms();
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Ticking pass or complete on a row saves that item at once.
        /// </summary>
        private async Task ToggleItemAsync(int position, bool isSecond, bool isChecked)
        {
            // Ignored for read-only orders and for a position outside checklist.
            if (!canEdit || position < 0 || position >= checklist.Count) return;
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // The change goes onto a clone, and the list is rebuilt from the service's answer
                // rather than from this copy.
                var item = checklist[position].Clone();
                if (isSecond) item.CheckListCheck2 = isChecked; else item.CheckListCheck1 = isChecked;
                var result = await workOrderService.UpdateWOChecklist(item.WOCheckListID, item);
                ProgressBarLoader.Dismiss(progress);
                // On a refused answer the list is redrawn from the unchanged items, which puts the
                // box back to its stored state; the catch does the same.
                if (!ApplyResult(result)) ShowChecklist();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                ShowChecklist();
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The delete answers only with success, so the order is read again afterwards.
        /// </summary>
        private async Task DeleteItemAsync(WorkOrderCheckListVM item)
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // An exception from the delete skips the read below, and the form stays open.
                await workOrderService.DeleteWOCheckList(item.WOCheckListID);
                var result = await workOrderService.GetWorkOrder(workOrder.WOID, false);
                ProgressBarLoader.Dismiss(progress);
                if (ApplyResult(result))
                {
                    Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Delete", "Checklist"), ToastLength.Short).Show();
                    CloseForms();
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Completes every item; with "pass all" every item is also marked passed.
        /// </summary>
        private async Task CompleteAllAsync(bool passAll)
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // CheckListCheck1 and PassAll both carry the pass-all choice, while
                // CheckListCheck2 and CompleteAll are always true.
                var model = new CompleteAllChecklistVM
                {
                    WOID = workOrder.WOID,
                    CheckListCheck1 = passAll,
                    CheckListCheck2 = true,
                    PassAll = passAll,
                    CompleteAll = true
                };
                var result = await workOrderService.CompleteWOChecklists(workOrder.WOID, model);
                ProgressBarLoader.Dismiss(progress);
                // The list is redrawn by ApplyResult; no form is open here to close.
                if (ApplyResult(result))
                {
                    Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Update", "Checklist"), ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async Task OpenTaskChecklistAsync()
        {
            // Opening the task panel drops any item being edited and clears the search, so the
            // first load is unfiltered.
            editing = null;
            llEdit.Visibility = ViewStates.Gone;
            llTaskChecklist.Visibility = ViewStates.Visible;
            etTaskSearch.Text = string.Empty;
            await LoadTaskChecklistAsync();
        }

        /// <summary>
        /// The checklists defined for the order's main task and its tasks, narrowed by the search
        /// text.
        /// </summary>
        private async Task LoadTaskChecklistAsync()
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // Ids come from the order's task lines plus MainTaskID; zero and negative ids are
                // dropped and duplicates removed, so tasks 5, 0, 5 with main task 7 give [5, 7].
                var taskIds = (workOrder.WorkOrderTask ?? new List<WorkOrderTaskVM>()).Select(t => t.TaskID).ToList();
                if (workOrder.MainTaskID.GetValueOrDefault() > 0) taskIds.Add(workOrder.MainTaskID.Value);
                taskIds = taskIds.Where(id => id > 0).Distinct().ToList();
                // With no task ids the service is not called, and the empty text shows.
                if (!taskIds.Any())
                {
                    taskChecklist = new List<TaskChecklistVM>();
                }
                else
                {
                    // The search is trimmed and percent-encoded, so "pump seal" is sent as
                    // "pump%20seal".
                    string search = Uri.EscapeDataString(etTaskSearch.Text?.Trim() ?? string.Empty);
                    // A null answer is treated as no entries.
                    taskChecklist = await workOrderService.GetTaskChecklist(workOrder.WOID, taskIds.ToArray(), search) ?? new List<TaskChecklistVM>();
                }
                ShowTaskChecklist();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ShowTaskChecklist()
        {
            // Second stays false and is hidden in this adapter; First shows the selection.
            taskChecklistAdapter.UpdateList(taskChecklist.Select(t => new WOChecklistAdapter.Row
            {
                Text = t.TaskText,
                Description = t.TaskDesc,
                First = t.IsSelected
            }).ToList());
            txtTaskEmpty.Visibility = taskChecklist.Any() ? ViewStates.Gone : ViewStates.Visible;
        }

        private async Task AddTaskChecklistAsync()
        {
            // The ids sent are the TaskCheckListIDs of the selected entries, not task ids.
            var selectedIds = taskChecklist.Where(t => t.IsSelected).Select(t => t.TaskCheckListID).ToList();
            // Nothing selected shows a toast and makes no call.
            if (!selectedIds.Any())
            {
                Toast.MakeText(this, GetString(Resource.String.wo_checklist_msg_select), ToastLength.Short).Show();
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                var result = await workOrderService.AddTaskChecklist(selectedIds, workOrder.WOID);
                ProgressBarLoader.Dismiss(progress);
                if (ApplyResult(result))
                {
                    Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Create", "Checklist"), ToastLength.Short).Show();
                    // Success closes the panel; a refused answer leaves it open with the selection
                    // kept.
                    CloseForms();
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }

    /// <summary>
    /// Rows of row_wo_checklist: text, description and one or two check boxes (pass and complete
    /// for checklist items; a single "select" box for task checklists).
    /// </summary>
    public class WOChecklistAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// One display row. First and Second are the two box states, and Second is not shown when
        /// twoChecks is false.
        /// </summary>
        public class Row
        {
            public string Text { get; set; }
            public string Description { get; set; }
            public bool First { get; set; }
            public bool Second { get; set; }
        }

        /// <summary>
        /// Raised only for a user's tick, with the row's layout position and which box changed.
        /// </summary>
        public class CheckChangedArgs : EventArgs
        {
            public int Position { get; set; }
            public bool IsSecond { get; set; }
            public bool IsChecked { get; set; }
        }

        private readonly Context context;
        /// <summary>
        /// true shows pass and complete boxes; false hides the second and labels the first as
        /// select.
        /// </summary>
        private readonly bool twoChecks;
        private List<Row> rows;
        /// <summary>
        /// Applied to both boxes at bind time, so a change takes effect on the next bind.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public event EventHandler<int> ItemClick;
        public event EventHandler<CheckChangedArgs> CheckChanged;

        public WOChecklistAdapter(Context context, List<Row> rows, bool twoChecks)
        {
            this.context = context;
            this.rows = rows;
            this.twoChecks = twoChecks;
        }

        public override int ItemCount => rows.Count;

        public void UpdateList(List<Row> newRows)
        {
            // The list reference is replaced and every row is rebound; positions from later events
            // refer to this new list.
            rows = newRows;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_wo_checklist, parent, false);
            var holder = new ChecklistViewHolder(view);
            // Handlers are attached once per holder and read LayoutPosition when the event fires,
            // so a recycled holder reports its current row.
            view.Click += (sender, e) => ItemClick?.Invoke(this, holder.LayoutPosition);
            holder.First.CheckedChange += (sender, e) =>
            {
                // IsBinding suppresses the event that setting Checked during bind raises; without
                // it, binding a recycled row would fire a save.
                if (!holder.IsBinding) CheckChanged?.Invoke(this, new CheckChangedArgs { Position = holder.LayoutPosition, IsSecond = false, IsChecked = e.IsChecked });
            };
            holder.Second.CheckedChange += (sender, e) =>
            {
                if (!holder.IsBinding) CheckChanged?.Invoke(this, new CheckChangedArgs { Position = holder.LayoutPosition, IsSecond = true, IsChecked = e.IsChecked });
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var holder = viewHolder as ChecklistViewHolder;
            var row = rows[position];
            // IsBinding brackets every Checked assignment below and is cleared at the end.
            holder.IsBinding = true;
            holder.Text.Text = row.Text;
            holder.Description.Text = row.Description;
            // An empty or whitespace description takes no space.
            holder.Description.Visibility = string.IsNullOrWhiteSpace(row.Description) ? ViewStates.Gone : ViewStates.Visible;
            holder.First.Text = context.GetString(twoChecks ? Resource.String.wo_checklist_lbl_pass : Resource.String.wo_checklist_lbl_select);
            holder.First.Checked = row.First;
            holder.First.Enabled = Enabled;
            holder.Second.Text = context.GetString(Resource.String.wo_checklist_lbl_complete);
            holder.Second.Checked = row.Second;
            holder.Second.Enabled = Enabled;
            holder.Second.Visibility = twoChecks ? ViewStates.Visible : ViewStates.Gone;
            holder.IsBinding = false;
        }

        private class ChecklistViewHolder : RecyclerView.ViewHolder
        {
            public TextView Text { get; }
            public TextView Description { get; }
            public CheckBox First { get; }
            public CheckBox Second { get; }
            public bool IsBinding { get; set; }

            public ChecklistViewHolder(View itemView) : base(itemView)
            {
                Text = itemView.FindViewById<TextView>(Resource.Id.txtChecklistRowText);
                Description = itemView.FindViewById<TextView>(Resource.Id.txtChecklistRowDesc);
                First = itemView.FindViewById<CheckBox>(Resource.Id.chkChecklistRowFirst);
                Second = itemView.FindViewById<CheckBox>(Resource.Id.chkChecklistRowSecond);
            }
        }
    }
}
