/*
 * Loads the user's quick-pick templates in the background and lists them with a tick per row. The
 * adapter's selectedIDS set is the state that the activity and the adapter share: tap handling
 * changes it, the adapter draws ticks from it, and Create reads it. Create is enabled only while
 * the set is not empty. Work orders are created one template at a time. Each success is unticked,
 * so pressing Create again covers only the templates that failed.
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
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Creates work orders from the user's saved quick-pick templates
    /// (WorkOrderService.FetchQuickPickWOFilters, listed with WOQuickPickAdapter). Several
    /// templates can be ticked; Create makes one work order from each with CreateQuickWO. Opened
    /// from WorkOrderCreateFragment without extras; online only. The last order created goes back
    /// under "workorder" with Result.Ok.
    /// </summary>
    [Activity(Label = "WOQuickPickActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class WOQuickPickActivity : AppCompatActivity
    {
        private WorkOrderService workOrderService;
        private List<WOQuickPickVM> quickPicks = new List<WOQuickPickVM>();
        private WOQuickPickAdapter adapter;
        private ProgressDialog progress;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private RecyclerView recyclerView;
        private TextView txtEmpty;
        private Button btnCreate;

        public WOQuickPickActivity()
        {
            // The service is the shared WorkOrderService.Instance, not a new object.
            workOrderService = WorkOrderService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_wo_quick_pick);
                SetToolBar();

                recyclerView = FindViewById<RecyclerView>(Resource.Id.rvWOQuickPick);
                txtEmpty = FindViewById<TextView>(Resource.Id.txtWOQuickPickEmpty);
                btnCreate = FindViewById<Button>(Resource.Id.btnWOQuickPickCreate);
                recyclerView.SetLayoutManager(new LinearLayoutManager(this));
                // Create starts disabled. Only the ItemClick handler set in LoadQuickPicksAsync
                // turns it on.
                btnCreate.Click += async (sender, e) => await CreateWorkOrdersAsync();
                btnCreate.Enabled = false;

                // When offline, the load is skipped and adapter stays null. With no adapter
                // nothing can be ticked, so Create stays disabled.
                if (Config.IS_OFFLINE)
                {
                    txtEmpty.Text = QuarevikAMCaption.Get("Common", "LblNoInternetConnection").ToLabel("LblNoInternetConnection", GetString(Resource.String.wo_msg_offline));
                    txtEmpty.Visibility = ViewStates.Visible;
                    return;
                }
                // LoadQuickPicksAsync is async void, so OnCreate does not wait for it. Its
                // failures are handled by its own catch, not by the one here.
                LoadQuickPicksAsync();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.woQuickPickToolbar);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = GetString(Resource.String.wo_quick_pick_title);
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // Finish does not reset the result. After a Create that made some orders but reported
            // errors, leaving here still returns the Result.Ok already set.
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        private async void LoadQuickPicksAsync()
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // A null reply is treated like an empty list, which shows the "no quick picks"
                // text.
                quickPicks = await workOrderService.FetchQuickPickWOFilters() ?? new List<WOQuickPickVM>();
                adapter = new WOQuickPickAdapter(this, quickPicks);
                // A tap ticks or unticks the template; the adapter draws the tick from selectedIDS.
                adapter.ItemClick += (sender, position) =>
                {
                    // Ignores positions outside the current list, such as a tap on a row that is
                    // no longer laid out.
                    if (position < 0 || position >= quickPicks.Count) return;
                    int id = quickPicks[position].QuickPickPreferenceID;
                    if (adapter.selectedIDS.Contains(id))
                        adapter.selectedIDS.Remove(id);
                    else
                        adapter.selectedIDS.Add(id);
                    // IsSelected on the template is kept in step with the set. NotifyItemChanged
                    // then redraws only the tapped row.
                    quickPicks[position].IsSelected = adapter.selectedIDS.Contains(id);
                    adapter.NotifyItemChanged(position);
                    btnCreate.Enabled = adapter.selectedIDS.Any();
                };
                recyclerView.SetAdapter(adapter);
                if (quickPicks.Any())
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                }
                else
                {
                    txtEmpty.Text = GetString(Resource.String.wo_quick_pick_empty);
                    txtEmpty.Visibility = ViewStates.Visible;
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// A template whose fields no longer resolve (InvalidFields) is refused before anything is
        /// created. Each other ticked template makes one work order; the numbers created and any
        /// failures are reported, and the screen closes when everything was created.
        /// </summary>
        private async Task CreateWorkOrdersAsync()
        {
            // The ticked templates are taken in list order. The adapter check covers the case
            // where the load never ran.
            var selected = quickPicks.Where(q => adapter != null && adapter.selectedIDS.Contains(q.QuickPickPreferenceID)).ToList();
            if (!selected.Any())
            {
                Toast.MakeText(this, GetString(Resource.String.wo_quick_pick_msg_select), ToastLength.Short).Show();
                return;
            }
            // Every ticked template is checked before any order is created. One template with
            // InvalidFields stops the whole batch.
            var invalid = selected.Where(q => q.InvalidFields != null && q.InvalidFields.Any()).ToList();
            if (invalid.Any())
            {
                DialogAlert.ShowErrorMessages(this, invalid.Select(q => q.FilterName + ": " + GetString(Resource.String.wo_quick_pick_msg_invalid) + " " + string.Join(", ", q.InvalidFields)).ToList(), () => { });
                return;
            }

            progress = ProgressBarLoader.show(this, "Please wait...");
            var created = new List<WorkOrderVM>();
            var errors = new List<string>();
            try
            {
                foreach (var quickPick in selected)
                {
                    // Each call is awaited before the next starts, so orders are created in list
                    // order and never at the same time.
                    var workOrder = await workOrderService.CreateQuickWO(quickPick);
                    // The call counts as failed if it returns null, returns a WOID of 0, or
                    // returns a non-empty ErrorMessage. For example, an order that came back with
                    // WOID 0 and no message is reported with the "not saved" text.
                    if (workOrder == null || workOrder.WOID == 0 || !string.IsNullOrEmpty(workOrder.ErrorMessage))
                    {
                        errors.Add(quickPick.FilterName + ": " + (workOrder?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved))));
                    }
                    else
                    {
                        created.Add(workOrder);
                        // Unticking each success means that when the screen stays open after
                        // errors, only the failed templates remain ticked.
                        adapter.selectedIDS.Remove(quickPick.QuickPickPreferenceID);
                        quickPick.IsSelected = false;
                    }
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                // An exception ends the loop early. Orders already created stay in created, and
                // the templates after the failing one are left ticked and not tried.
                ProgressBarLoader.Dismiss(progress);
                errors.Add(QuarevikAMExceptionHelper.Handle(ex));
            }

            // The adapter is set here, because a non-empty selection could only come from taps on
            // its rows. This redraws the cleared ticks.
            adapter.NotifyDataSetChanged();
            btnCreate.Enabled = adapter.selectedIDS.Any();
            if (created.Any())
            {
                // The toast lists the numbers of all created orders, for example "… WO100, WO101".
                Toast.MakeText(this, GetString(Resource.String.wo_quick_pick_msg_created) + " " + string.Join(", ", created.Select(w => w.WONumber)), ToastLength.Long).Show();
                Intent intent = new Intent(this, typeof(MainActivity));
                // Only the last created order is serialized and returned. The others are named
                // only in the toast.
                intent.PutExtra("workorder", JsonConvert.SerializeObject(created.Last()));
                SetResult(Result.Ok, intent);
            }
            // With any error, the screen stays open to show the messages, with the failed
            // templates still ticked. Otherwise it closes.
            if (errors.Any())
            {
                DialogAlert.ShowErrorMessages(this, errors, () => { });
            }
            else
            {
                Finish();
            }
        }
    }
}
