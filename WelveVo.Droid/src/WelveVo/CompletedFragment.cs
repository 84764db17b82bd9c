/*
 * Shows the completed tasks of one work order in a RecyclerView and lets the user uncheck a task
 * to mark it incomplete again. Once the view exists, OnActivityCreated reloads the work order from
 * WorkOrderService. SetCompleteTask then narrows its tasks to the completed ones and toggles the
 * empty-list label, and the adapter is created on the first load and updated after that.
 * Unchecking goes through the hosting activity as ITaskUpdateListener, and the work order it
 * returns replaces the list. Each step catches its own exceptions and shows them in an alert
 * dialog instead of letting them propagate.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Content;
using WelveVo.Droid;
using System;
using WelveVo.Helpers;
using System.Threading.Tasks;
using WelveVo.Models.WorkOrder;
using System.Collections.Generic;
using System.Linq;
using WelveVo.Services;
using WelveVo.Models.Common;

namespace WelveVo
{
	public class CompletedFragment : BaseListFragment
    {
        /// <summary>
        /// Taken from the host context in OnAttach and used only to save a task whose completion
        /// was unchecked.
        /// </summary>
        private ITaskUpdateListener listener;

        /// <summary>
        /// After SetCompleteTask this holds only completed tasks, and adapter positions from
        /// ShowOnUnChecked index into it, so it must stay in step with what the adapter shows.
        /// </summary>
        public List<WorkOrderTaskVM> tasks;
        List<EntityCaptionVM> entityCaptions = null;
        public WorkOrderVM workOrder;
        WorkOrderService workOrderService;
        LookupService lookupService = null;
        ProgressDialog progress;
        RecyclerView taskListView;
        ScheduledAdapter scheduledAdapter;

        /// <summary>
        /// The passed work order supplies the WOID used for every later reload.
        /// </summary>
        public CompletedFragment(WorkOrderVM wOrderModel)
        {
            workOrder = wOrderModel;
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;

        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            try
            {
                // The hosting activity is expected to implement ITaskUpdateListener.
                listener = (ITaskUpdateListener)context;
            }
            catch (Java.Lang.ClassCastException ex)
            {
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_completed,
              container, false);

            try
            {
                taskListView = view.FindViewById<RecyclerView>(Resource.Id.taskList);

                SetRecyclerView();
            }
            catch (Exception ex)
            {
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            try
            {
                // OnCreateView has already returned the view, so RefreshList's View check passes
                // on first load.
                await RefreshList();
            }
            catch (Exception ex)
            {
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        public override async Task RefreshList()
        {
            try
            {
                // Skips loading before OnCreateView or after the view is gone, since
                // SetCompleteTask and taskListView both depend on the view.
                if (View != null)
                {
                   await RefreshAsyncTaskList();
                }
            }
            catch (Exception ex)
            {
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public async Task RefreshAsyncTaskList()
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                workOrder = await workOrderService.GetWorkOrder(workOrder.WOID, true);
                // Copies all tasks of the reloaded order; SetCompleteTask narrows this copy next.
                tasks = workOrder.WorkOrderTask.ToList();
                // For example, an order with 5 tasks of which 2 are complete leaves tasks with
                // those 2, and only they reach the adapter.
                SetCompleteTask();
                // The adapter and its handler are set up only once; later refreshes reuse it, so
                // the event is not subscribed again.
                if (taskListView.GetAdapter() == null)
                {
                    scheduledAdapter = new ScheduledAdapter(Activity, tasks, QuarevikAMCaption.Get("WorkOrder","LblCompleted"));
                    scheduledAdapter.ShowOnUnChecked += new EventHandler<int>(async (sender, e) => {

                        try
                        {
                            progress = ProgressBarLoader.show(Activity, "Please wait...");
                            // e is a position in the filtered tasks list; the task is saved as
                            // incomplete, so after the returned order is refiltered it drops out
                            // of this list.
                            tasks[e].IsComplete = false;
                            WorkOrderVM wVM = await listener.CreateUpdateWOTaskAsync(tasks[e]);
                            // When the save returns null, no refiltering happens, and the item
                            // stays listed with IsComplete already set to false.
                            if (wVM != null)
                            {
                                tasks = wVM.WorkOrderTask.ToList();
                                SetCompleteTask();
                            }
                            ProgressBarLoader.Dismiss(progress);
                            scheduledAdapter.UpdateList(tasks);

                        }
                        catch (Exception ex)
                        {
                            ProgressBarLoader.Dismiss(progress);
                            var strError = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                        
                    });
                    taskListView.SetAdapter(scheduledAdapter);
                }
                else {
                    scheduledAdapter.UpdateList(tasks);
                }

                entityCaptions = lookupService.FetchEntityCaptions("WorkOrder");
                // The dialog is closed only after the adapter and captions are set, and the catch
                // block closes it again on failure.
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetCompleteTask()
        {
            try
            {
                List<WorkOrderTaskVM> lstTasks = new List<WorkOrderTaskVM>();
                for (int i = 0; i < tasks.Count; i++)
                {
                    // A null IsComplete counts as not complete.
                    if (tasks[i].IsComplete.GetValueOrDefault())
                    {
                        lstTasks.Add(tasks[i]);
                    }
                }
                tasks = lstTasks;
                // The nodata label is looked up through View, so this needs the fragment's view to
                // exist.
                TextView footerLabel = View.FindViewById<TextView>(Resource.Id.nodata);
                // The label is hidden when there are completed tasks; otherwise it shows the
                // no-items caption.
                if (tasks.Count > 0)
                {
                    footerLabel.Visibility = ViewStates.Gone;
                }
                else
                {
                    footerLabel.Text = QuarevikAMCaption.Get("Common", "MsgNoItemsAvailable");
                    footerLabel.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Lets the host push an updated work order without reloading from the service; the same
        /// filtering is applied.
        /// </summary>
        public void UpdateWorkOrder(WorkOrderVM _workOrder)
        {
            try
            {
                workOrder = _workOrder;
                tasks = workOrder.WorkOrderTask.ToList();
                SetCompleteTask();
                // Relies on the adapter already created by RefreshAsyncTaskList; before the first
                // load it is null and the error goes to the dialog.
                scheduledAdapter.UpdateList(tasks);
            }
            catch (Exception ex)
            {
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void SetRecyclerView()
        {
            try
            {
                // Called from OnCreateView right after the lookup, so a layout without taskList
                // skips setup here.
                if (taskListView != null)
                {
                    // Item changes do not resize the RecyclerView itself, so it can skip relayout
                    // of its own bounds.
                    taskListView.HasFixedSize = true;
                    // LinearLayoutManager lays the task rows out vertically by default.
                    LinearLayoutManager lmanager = new LinearLayoutManager(this.Activity);
                    taskListView.SetLayoutManager(lmanager);
                }
            }
            catch (Exception ex)
            {
                var strError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, strError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

     
    }
}
