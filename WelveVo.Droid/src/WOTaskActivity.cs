/*
 * Shows a work order's tasks in two tabs and saves the changes made from them. OnCreate reads the
 * order, sets up the toolbar and the add button, and adds the tabs; selecting a tab swaps in a new
 * fragment built from the current order. The fragments call back into CreateUpdateWOTaskAsync,
 * which chooses create, complete or update and stores the returned order in workOrder, so
 * fragments created after a save start from the fresh order. OnResume reloads the visible fragment
 * when the user comes back from another screen. OnActivityResult only adds a success toast for a
 * newly created task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// The work order's task list, opened from the WO detail FAB with the order as JSON under
    /// "WorkOrder". Two tabs host ScheduledFragment and CompletedFragment; ticking a row saves the
    /// task through ITaskUpdateListener, tapping a scheduled row opens AddTaskActivity, and the
    /// add button opens AddTaskActivity for a new task.
    /// </summary>
    [Activity(Label = "WOTaskActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class WOTaskActivity : AppCompatActivity, ITaskUpdateListener
    {
        /// <summary>
        /// Request code for the add-task screen, matched in OnActivityResult.
        /// </summary>
        private const int RequestAddTask = 201;

        private WorkOrderService workOrderService;
        /// <summary>
        /// Deserialized from the intent in OnCreate and replaced by each successful save. Every
        /// later call reads it.
        /// </summary>
        private WorkOrderVM workOrder;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private TabLayout tabLayout;
        private TextView txtAddTask;
        /// <summary>
        /// The fragment now in the frame. ShowTab sets it and OnResume reloads it.
        /// </summary>
        private BaseListFragment currentFragment;
        /// <summary>
        /// The first OnResume follows OnCreate, whose new fragment loads its own tasks. Skipping
        /// that resume avoids loading the tasks a second time.
        /// </summary>
        private bool isFirstResume = true;

        public WOTaskActivity()
        {
            workOrderService = WorkOrderService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_wo_task);
                // This must run before SetToolBar and the add check, which read the order's number
                // and status.
                workOrder = JsonConvert.DeserializeObject<WorkOrderVM>(Intent.GetStringExtra("WorkOrder"));

                SetToolBar();

                txtAddTask = FindViewById<TextView>(Resource.Id.txtWOTaskAdd);
                // Tasks are added on an open order by a user who may change work orders.
                bool canAdd = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_MODIFY) && workOrder.WOStatus != "Close" && workOrder.WOStatus != "Cancel";
                // For example, a user with modify rights gets no add button on an order whose
                // status is Close.
                txtAddTask.Visibility = canAdd ? ViewStates.Visible : ViewStates.Gone;
                txtAddTask.Click += (sender, e) => OpenNewTask();

                tabLayout = FindViewById<TabLayout>(Resource.Id.woTaskTabs);
                // The handler is attached before the tabs are added, so selecting the first tab as
                // it is added already calls ShowTab(0).
                tabLayout.TabSelected += (sender, e) => ShowTab(e.Tab.Position);
                // Tab 0 is Scheduled and tab 1 is Completed; ShowTab relies on these positions.
                tabLayout.AddTab(tabLayout.NewTab().SetText(QuarevikAMCaption.Get("WorkOrder", "LblScheduled").ToLabel("LblScheduled", GetString(Resource.String.wo_task_tab_scheduled))), true);
                tabLayout.AddTab(tabLayout.NewTab().SetText(QuarevikAMCaption.Get("WorkOrder", "LblCompleted").ToLabel("LblCompleted", GetString(Resource.String.wo_task_tab_completed))), false);
                // ShowTab runs here only when that selection set no fragment, so the first tab is
                // not built twice.
                if (currentFragment == null)
                {
                    ShowTab(0);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.woTaskToolbar);
            toolbar.SetTitleTextColor(Color.White);
            // The title joins the title string and the work order number with a space.
            toolbar.Title = GetString(Resource.String.wo_task_title) + " " + workOrder.WONumber;
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // The up arrow closes the screen without setting a result.
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        /// <summary>
        /// Each tab gets a fresh fragment, which loads the order's tasks from the service.
        /// </summary>
        private void ShowTab(int position)
        {
            try
            {
                // Any position other than 1 shows the scheduled tab.
                currentFragment = position == 1 ? (BaseListFragment)new CompletedFragment(workOrder) : new ScheduledFragment(workOrder);
                Android.Support.V4.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                // Replace removes the previous fragment, so the tag names only the tab now shown.
                ft.Replace(Resource.Id.woTaskFrame, currentFragment, position == 1 ? "CompletedFragment" : "ScheduledFragment");
                // Commit is asynchronous, so the fragment's view exists only later; OnResume
                // checks for the view before refreshing.
                ft.Commit();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void OpenNewTask()
        {
            try
            {
                var intent = new Intent(this, typeof(AddTaskActivity));
                // The new task carries only the order's WOID.
                intent.PutExtra("WorkOrderTask", JsonConvert.SerializeObject(new WorkOrderTaskVM { WOID = workOrder.WOID }));
                intent.PutExtra("TaskPosition", -1);
                // The department is the division if set, else the parent division, else 0, sent as
                // JSON. For example, DivisionID null and ParentDivisionID 12 gives "12".
                intent.PutExtra("dept", JsonConvert.SerializeObject(workOrder.DivisionID.HasValue ? workOrder.DivisionID.Value : (workOrder.ParentDivisionID.HasValue ? workOrder.ParentDivisionID.Value : 0)));
                // Started for a result so that OnActivityResult can report a created task.
                StartActivityForResult(intent, RequestAddTask);
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Coming back from a task screen (a new task, or a row edited, completed or deleted from
        /// the list) reloads the shown tab, so each task sits under the tab its state belongs to.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            try
            {
                if (isFirstResume)
                {
                    isFirstResume = false;
                    return;
                }
                // A fragment that has no view yet is not refreshed.
                if (currentFragment != null && currentFragment.View != null)
                {
                    // OnActivityResult runs before OnResume, so after a new task the toast appears
                    // and then this reload runs.
                    await currentFragment.RefreshList();
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled result or any other request code does nothing here. The list refresh
            // happens in OnResume in every case.
            if (requestCode == RequestAddTask && resultCode == Result.Ok)
            {
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Create", "Task"), ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// A new task (WOTaskID 0) is created. A ticked task is marked complete and the order is
        /// read again; any other change, such as unticking, updates the task. Errors go to the
        /// calling fragment, which shows them.
        /// </summary>
        public async Task<WorkOrderVM> CreateUpdateWOTaskAsync(WorkOrderTaskVM task)
        {
            // A null task saves nothing and returns null, just as a failed save does.
            if (task == null)
                return null;
            // A task built without a WOID is tied to this order before it is sent.
            if (task.WOID == 0)
                task.WOID = workOrder.WOID;

            WorkOrderVM result;
            if (task.WOTaskID == 0)
            {
                // For example, WOTaskID 0 comes here whatever IsComplete holds. WOTaskID 5 with
                // IsComplete true takes the next branch.
                result = await workOrderService.CreateWOTask(workOrder.WOID, task);
            }
            else if (task.IsComplete.GetValueOrDefault())
            {
                // The completion call's own result is not used. The order is read again, and that
                // read becomes the result.
                await workOrderService.MarkWOTaskComplete(workOrder.WOID, task.WOTaskID);
                result = await workOrderService.GetWorkOrder(workOrder.WOID, false);
            }
            else
            {
                // Clearing CompletionDate means a task that is no longer ticked does not send its
                // old completion date.
                task.CompletionDate = null;
                result = await workOrderService.UpdateWOTask(workOrder.WOID, task);
            }

            // A null result, or an order carrying ErrorMessage, counts as a failure. A dialog
            // shows the server message, or the not-saved text when there is none, and null is
            // returned.
            if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
            {
                DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                return null;
            }
            // Stored so that later saves, new tabs and new tasks all use the returned order.
            workOrder = result;
            return result;
        }
    }
}
