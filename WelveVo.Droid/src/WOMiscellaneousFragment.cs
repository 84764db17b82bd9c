/*
 * Shows a work order's miscellaneous cost entries in a RecyclerView with their summed total, and
 * opens AddMiscCostActivity to add an entry or edit one. OnCreateView inflates the layout and
 * InItViews finds the views. SetMiscellaneousList then copies WorkOrderMiscCost from the held
 * WorkOrderVM into miscCosts, creates or refreshes the adapter, shows or hides the empty message
 * and writes the total. UpdateWO lets the host pass in a newer work order and edit flag once the
 * view exists. Each step catches exceptions and shows them in an error dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Droid
{
    public class WOMiscellaneousFragment : BaseListFragment, View.IOnClickListener
    {


#region [ Variables ]
        string[] noStatusList;

        /// <summary>
        /// Starts true, and a constructor or UpdateWO can change it. When it is false the add
        /// control and total are greyed and taps on rows do nothing.
        /// </summary>
        bool canEdit = true;
        /// <summary>
        /// Holds the rows in the same order as the adapter, so an adapter position indexes it
        /// directly in the item-click handler.
        /// </summary>
        public List<MiscCostVM> miscCosts;
        public List<EntityCaptionVM> entityCaptions = new List<EntityCaptionVM>();

        WOMiscellaneousAdapter miscellaneousAdapter;

        WorkOrderVM wOrderModel;
        private WorkOrderService workOrderService;
        private LookupService lookupService;

        TextView MisTotalCost;
        TextView TxtAddIcn, TxtAdd, EmptyView;
        LinearLayoutManager mLayoutManager;
        RecyclerView miscellaneousRecyclerView;

        LinearLayout AddLL, costLL;

        /// <summary>
        /// Starts false, so a fragment built by the parameterless constructor hides the add
        /// controls and ignores taps on rows.
        /// </summary>
        bool isUserAllowed = false;
#endregion




#region [ Constructor ]
        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public WOMiscellaneousFragment()
        {
            this.workOrderService = WorkOrderService.Instance;
            this.lookupService = LookupService.Instance;
        }
        /// <summary>
        /// Chains to the parameterless constructor so the service singletons are set before the
        /// work order and both flags are stored.
        /// </summary>
        public WOMiscellaneousFragment(WorkOrderVM wOrderModel, bool _canEdit, bool isUserAllowed) : this()
        {
            this.isUserAllowed = isUserAllowed;
            this.canEdit = _canEdit;
            this.wOrderModel = wOrderModel;
        }
#endregion

#region [ Events ]

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.wo_miscellaneous, container, false);
            try
            {
                InItViews(view);
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        private void InItViews(View view)
        {
            try
            {
                costLL = view.FindViewById<LinearLayout>(Resource.Id.miscCostLL);
                entityCaptions = lookupService.FetchEntityCaptions("Common");

                AddLL = view.FindViewById<LinearLayout>(Resource.Id.AddLL);
                AddLL.SetOnClickListener(this);
                TxtAdd = view.FindViewById<TextView>(Resource.Id.txtAdd);

                EmptyView = view.FindViewById<TextView>(Resource.Id.tvEmptyView);
                MisTotalCost = view.FindViewById<TextView>(Resource.Id.txtMisTotalCost);
                TxtAddIcn = view.FindViewById<TextView>(Resource.Id.TxtAddIcn);

                AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, TxtAddIcn, Resource.String.Common_icon_add, Resource.Color.primaryInvertedColor, 15, "quarevik.ttf");

                miscellaneousRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.miscellaneousRecyclerView);
                ((SimpleItemAnimator)miscellaneousRecyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                // Tells the RecyclerView that changes to its items do not change its own size, so
                // it can skip relaying itself out.
                miscellaneousRecyclerView.HasFixedSize = true;
                mLayoutManager = new LinearLayoutManager(Activity);
                miscellaneousRecyclerView.SetLayoutManager(mLayoutManager);
                DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(miscellaneousRecyclerView.Context, DividerItemDecoration.Vertical);


                dividerItemDecoration.SetDrawable(CustomColor.CustomDrawable());
                miscellaneousRecyclerView.AddItemDecoration(dividerItemDecoration);
                // Runs last because it reads TxtAdd, TxtAddIcn, EmptyView, MisTotalCost and the
                // RecyclerView found above.
                SetMiscellaneousList();
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Colours the add control by canEdit and shows it by isUserAllowed. It then reloads
        /// miscCosts from wOrderModel and refreshes the rows, the empty message and the total. It
        /// runs on first layout and again from UpdateWO.
        /// </summary>
        private void SetMiscellaneousList()
        {
            try
            {
                if (canEdit)
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, TxtAddIcn, Resource.String.Common_icon_add, Resource.Color.primaryInvertedColor, 15, "quarevik.ttf");
                    TxtAdd.SetTextColor(Android.Graphics.Color.RoyalBlue);
                }
                else
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, TxtAddIcn, Resource.String.Common_icon_add, Resource.Color.iconColorLight, 15, "quarevik.ttf");
                    TxtAdd.SetTextColor(Android.Graphics.Color.LightGray);
                }

                TxtAdd.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                TxtAddIcn.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

                if (miscCosts == null) { miscCosts = new List<MiscCostVM>(); }
                // Takes a fresh list from the work order on each call and replaces whatever
                // miscCosts held.
                miscCosts = wOrderModel.WorkOrderMiscCost.ToList();

                // The adapter and its click handler are created only once. Later calls hand the
                // new list to UpdateList, so the handler is not subscribed a second time.
                if (miscellaneousRecyclerView.GetAdapter() == null)
                {
                    miscellaneousAdapter = new WOMiscellaneousAdapter(Activity, miscCosts.ToList());
                    miscellaneousRecyclerView.SetAdapter(miscellaneousAdapter);
                    miscellaneousAdapter.ItemClick += (sender, e) =>
                    {
                        // Editing a row also needs online mode. The handler reads the miscCosts
                        // field at tap time, so after a refresh position e indexes the latest
                        // list.
                        if (canEdit && !Config.IS_OFFLINE && isUserAllowed)
                        {

                            var bundle = new Bundle();
                            // Sends the row as JSON under the same bundle keys and request code
                            // that OnClick uses for a new entry. The host activity receives the
                            // result because the request is started through Activity.
                            bundle.PutString("MiscCostAdd", JsonConvert.SerializeObject(miscCosts[e]));
                            Intent intent = new Intent(Activity, typeof(AddMiscCostActivity));
                            intent.PutExtra("MiscCostAddBundle", bundle);
                            Activity.StartActivityForResult(intent, (int)Enum.ActivityResult.AddMiscCost);
                        }
                    };
                }
                else
                {
                    miscellaneousAdapter.UpdateList(miscCosts);
                }

                if (miscCosts.ToList().Count <= 0)
                {
                    EmptyView.Visibility = ViewStates.Visible;
                    EmptyView.Text = QuarevikAMCaption.Get("WorkOrder", "MsgNoItemsAvailable");
                }
                else
                {
                    EmptyView.Visibility = ViewStates.Gone;
                }

                if (miscCosts != null)
                {
                    double total = 0;
                    // Null MiscTotalCost values are skipped. For example, entries of 12.5, null
                    // and 7.25 sum to 19.75, which shows as "$ 19.75" where the culture uses two
                    // decimals, and an empty list shows "$ 0.00".
                    foreach (MiscCostVM item in miscCosts)
                    {
                        if (item.MiscTotalCost.HasValue)
                            total = item.MiscTotalCost.Value + total;
                    }

                    // Only the read-only case recolours the total.
                    if (!canEdit)
                    {
                        MisTotalCost.SetTextColor(Android.Graphics.Color.LightGray);
                    }

                    MisTotalCost.Text = string.Format("$ {0}",total.ToString("F"));
                }
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Does nothing until the view exists, because the views it touches are set in InItViews.
        /// In that case the new work order and flag are not stored either.
        /// </summary>
        internal void UpdateWO(WorkOrderVM _wOrderModel, bool canEdit)
        {
            try
            {
                if (View != null)
                {
                    this.canEdit = canEdit;
                    this.wOrderModel = _wOrderModel;

                    if (miscellaneousRecyclerView.GetAdapter() != null)
                    {
                        // Replaces miscCosts, then SetMiscellaneousList reloads it again from the
                        // same work order.
                        miscCosts = wOrderModel.WorkOrderMiscCost.ToList();
                        SetMiscellaneousList();
                    }
                }
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        public void OnClick(View v)
        {
            try
            {
                // Adding needs canEdit and isUserAllowed but, unlike editing a row, not online
                // mode.
                if (v.Id == Resource.Id.AddLL && canEdit && isUserAllowed)
                {
                    var bundle = new Bundle();
                    // Builds a blank entry tied to the work order's WOID, with MiscCostID 0 and an
                    // empty description, and sends it the same way an existing row is sent for
                    // editing.
                    MiscCostVM miscCost = new MiscCostVM() { EntityID = wOrderModel.WOID, MiscCostID = 0, Description = "" };

                    bundle.PutString("MiscCostAdd", JsonConvert.SerializeObject(miscCost));
                    Intent intent = new Intent(Activity, typeof(AddMiscCostActivity));
                    intent.PutExtra("MiscCostAddBundle", bundle);
                    Activity.StartActivityForResult(intent, (int)Enum.ActivityResult.AddMiscCost);
                }
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
#endregion
    }
}
