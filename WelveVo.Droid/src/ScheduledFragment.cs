/*
 * Shows the incomplete tasks of one work order in a RecyclerView and lets the user complete or
 * edit them. OnCreateView inflates the layout and sets up the list. OnActivityCreated then calls
 * RefreshList, which reloads the work order from the service, filters its tasks and builds or
 * updates the adapter. Checking a row marks that task complete and sends it to the host activity
 * through ITaskUpdateListener. Tapping a row opens AddTaskActivity with request code 201, and
 * OnActivityResult writes the returned task back at its position. Every path catches exceptions
 * and shows them in an error dialog instead of letting them escape.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    public class ScheduledFragment : BaseListFragment
    {
        /// <summary>
        /// Set in OnAttach from the host activity, which must implement ITaskUpdateListener; the
        /// check handler calls it to save a completed task.
        /// </summary>
        private ITaskUpdateListener listener;
        /// <summary>
        /// After SetIncompleteTask this holds only incomplete tasks, and every adapter position
        /// used below is an index into this list.
        /// </summary>
        public List<WorkOrderTaskVM> tasks;
        private List<EntityCaptionVM> entityCaptions;
        /// <summary>
        /// Must be set before a refresh, because RefreshAsyncTaskList reads its WOID; with a null
        /// record that read throws and the catch there shows an error dialog.
        /// </summary>
        public WorkOrderVM workOrder;
        private WorkOrderService workOrderService;
        private LookupService lookupService;
        /// <summary>
        /// One field shared by the refresh and the check handler, so each dismisses whichever
        /// dialog was shown last.
        /// </summary>
        private ProgressDialog progress;
        private RecyclerView taskListView;
        private ScheduledAdapter scheduledAdapter;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public ScheduledFragment()
        {
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;
        }
        public ScheduledFragment(WorkOrderVM wOrderModel) : this()
        {
            this.workOrder = wOrderModel;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            try
            {
                listener = (ITaskUpdateListener)context;
            }
            catch (Java.Lang.ClassCastException e)
            {
                string msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.ScheduledListViewLayout, container, false);
            try
            {
                taskListView = view.FindViewById<RecyclerView>(Resource.Id.rvTasks);
                SetRecyclerView();

            }
            catch (Exception e)
            {
                String msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {

                // The method is async void, so the await here is what lets this catch see failures
                // from RefreshList.
                await RefreshList();

            }
            catch (Exception e)
            {
                String msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override async Task RefreshList()
        {
            try
            {
                // View is null before OnCreateView and after the view is destroyed; refreshing
                // then would fail on taskListView and on the View lookup in SetIncompleteTask.
                if (View != null)
                {
                    await RefreshAsyncTaskList();
                }
            }
            catch (Exception e)
            {
                String msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public async Task RefreshAsyncTaskList()
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");

                workOrder = await workOrderService.GetWorkOrder(workOrder.WOID, true);
                tasks = workOrder.WorkOrderTask.ToList();
                SetIncompleteTask();

                // Handlers are attached only when the adapter is first created, so later refreshes
                // reuse them; they read the tasks field rather than a captured list, so they
                // always see the latest filtered list.
                if (taskListView.GetAdapter() == null)
                {
                    scheduledAdapter = new ScheduledAdapter(Activity, tasks, QuarevikAMCaption.Get("WorkOrder", "LblScheduled"));
                    taskListView.SetAdapter(scheduledAdapter);

                    scheduledAdapter.ShowOnChecked += async (sender, e) =>
                    {
                        try
                        {
                            progress = ProgressBarLoader.show(Activity, "Please wait...");

                            // e is the checked row's position in tasks; the flag is set locally
                            // before the listener saves the task, and if the listener returns null
                            // the list is not rebuilt.
                            tasks[e].IsComplete = true;
                            WorkOrderVM _workOrder = await listener.CreateUpdateWOTaskAsync(tasks[e]);
                            if (_workOrder != null)
                            {
                                tasks = _workOrder.WorkOrderTask.ToList();
                                SetIncompleteTask();
                                scheduledAdapter.UpdateList(tasks);
                            }

                            ProgressBarLoader.Dismiss(progress);
                        }
                        catch (Exception exc)
                        {
                            ProgressBarLoader.Dismiss(progress);
                            String msg = QuarevikAMExceptionHelper.Handle(exc);
                            DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                        ;
                    };

                    scheduledAdapter.ItemClick += (sender, e) =>
                    {
                        var intent = new Intent(Activity, typeof(AddTaskActivity));
                        intent.PutExtra("WorkOrderTask", JsonConvert.SerializeObject(tasks[e]));
                        intent.PutExtra("TaskPosition", e);
                        // Sends DivisionID, else ParentDivisionID, else 0, as JSON; for example
                        // DivisionID null and ParentDivisionID 7 gives "7".
                        intent.PutExtra("dept", JsonConvert.SerializeObject(workOrder.DivisionID.HasValue ? workOrder.DivisionID.Value : (workOrder.ParentDivisionID.HasValue ? workOrder.ParentDivisionID.Value : 0)));
                        // Request code 201 must match the check in OnActivityResult.
                        StartActivityForResult(intent, 201);
                    };
                }
                else
                {
                    scheduledAdapter.UpdateList(tasks);
                }

                entityCaptions = lookupService.FetchEntityCaptions("WorkOrder");

                // Dismissed on both the success path and the catch path so the dialog never stays
                // open.
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception e)
            {
                ProgressBarLoader.Dismiss(progress);
                String msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                if (requestCode == 201 && resultCode == Result.Ok)
                {
                    // Only the "Update" operation is handled; if the extra is absent,
                    // GetStringExtra returns null and Equals throws into the catch below.
                    if (data.GetStringExtra("operation").Equals("Update"))
                    {
                        WorkOrderTaskVM wOTask = JsonConvert.DeserializeObject<WorkOrderTaskVM>(data.GetStringExtra("WorkOrderTask"));
                        // Falls back to position 0 when the extra is missing.
                        int position = data.GetIntExtra("TaskPosition", 0);
                        // Replaces the entry in place without filtering again, so a task returned
                        // as complete stays visible until the next refresh.
                        tasks[position] = wOTask;
                        scheduledAdapter.NotifyItemChanged(position);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetIncompleteTask()
        {
            // Builds a new list keeping tasks whose IsComplete is false or null, because
            // GetValueOrDefault turns null into false; for example flags [true, null, false] keep
            // the second and third tasks.
            List<WorkOrderTaskVM> _tasks = new List<WorkOrderTaskVM>();
            for (int i = 0; i < tasks.Count; i++)
            {
                if (!tasks[i].IsComplete.GetValueOrDefault())
                    _tasks.Add(tasks[i]);
            }
            tasks = _tasks;
            // Needs the fragment's view, so this must run only after OnCreateView; the message
            // shows the no-items caption when the filtered list is empty.
            TextView tvMsg = View.FindViewById<TextView>(Resource.Id.tvMessage);
            if (tasks.Count > 0)
            {
                tvMsg.Visibility = ViewStates.Gone;
            }
            else
            {
                tvMsg.Text = QuarevikAMCaption.Get("Common", "MsgNoItemsAvailable");
                tvMsg.Visibility = ViewStates.Visible;
            }            
        }

        private void SetRecyclerView()
        {
            try
            {
                if (taskListView != null)
                {
                    // Tells the RecyclerView that item changes will not alter its own size, so it
                    // can skip re-measuring itself.
                    taskListView.HasFixedSize = true;
                    LinearLayoutManager layoutManager = new LinearLayoutManager(Activity);
                    taskListView.SetLayoutManager(layoutManager);
                }
            }
            catch (Exception e)
            {
                string msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Applies a work order the caller already loaded, without a service call; scheduledAdapter
        /// must already exist, or the update fails into the catch.
        /// </summary>
        public void UpdateWorkOrder(WorkOrderVM _workOrder)
        {
            try
            {
                workOrder = _workOrder;
                tasks = workOrder.WorkOrderTask.ToList();
                SetIncompleteTask();
                scheduledAdapter.UpdateList(tasks);
            }
            catch (Exception e)
            {
                string msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Reloads the whole work order through RefreshAsyncTaskList rather than applying wotask
        /// directly; being async void, callers cannot await it, so errors are shown here.
        /// </summary>
        internal async void UpdateWOTaskAsync(WorkOrderTaskVM wotask)
        {
            try
            {
                await RefreshAsyncTaskList();
            }
            catch (Exception e)
            {
                string msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
