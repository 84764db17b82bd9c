/*
 * Shows the resources booked on one work order as a list with a cost total, and opens
 * AddResourceActivity to add a resource or edit a tapped one. OnCreateView finds the views in
 * InItViews, then SetData copies the order's WorkOrderResource into woResourceVM, binds the
 * adapter and lets SetTotalCost sum the costs. The add link and row taps both start
 * AddResourceActivity with request code 444. OnActivityResult reads the returned "workOrder" JSON
 * into wOrderModel and passes it to the parent WODetailFragment through RefreshFragment. The
 * internal UpdateWOResource overload lets a caller swap in another order, reusing the adapter when
 * one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Newtonsoft.Json;

namespace WelveVo.Droid
{
    public class WOResourceFragment : BaseListFragment
    {
        LookupService lookupService;
        /// <summary>
        /// Sum of the non-null TotalCost values in woResourceVM, reset to zero and rebuilt by every
        /// SetTotalCost call.
        /// </summary>
        double totalcost;
        WOResourceAdapter resourceAdapter;
        /// <summary>
        /// List copy of wOrderModel.WorkOrderResource that the adapter shows and the total is
        /// summed from; replaced each time a new order is loaded.
        /// </summary>
        public List<WorkOrderResourceVM> woResourceVM;
        LinearLayout CostLL;
        WorkOrderVM wOrderModel;
        TextView PartTxtV, PartsTotalCost, txtAdd, Lblcost, EmptyView;
        LinearLayoutManager mLayoutManager;
        RecyclerView partsRecyclerView;
        public List<EntityCaptionVM> entityCaptions = new List<EntityCaptionVM>();
        /// <summary>
        /// canEdit greys the add link and total, isUserAllowed hides the add link, and both must be
        /// true before the add link or a row tap does anything.
        /// </summary>
        bool canEdit = true,isUserAllowed;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public WOResourceFragment()
        {
            lookupService = LookupService.Instance;
        }
        /// <summary>
        /// Takes the work order to show plus the two flags that gate editing; the lookup service is
        /// still set by the chained parameterless constructor.
        /// </summary>
        public WOResourceFragment(WorkOrderVM wOrderModel, bool _canEdit, bool isUserAllowed) : this()
        {
            this.wOrderModel = wOrderModel;
            canEdit = _canEdit;
            this.isUserAllowed = isUserAllowed;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            View view = inflater.Inflate(Resource.Layout.WO_ResourceFragment, container, false);
          
            // InItViews must run before SetData, which uses EmptyView and partsRecyclerView found
            // there; on failure the error dialog shows but the inflated view is still returned.
            try
            {
                InItViews(view);
                SetData();
            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        private void InItViews(View view)
        {
            try
            {
                Lblcost = view.FindViewById<TextView>(Resource.Id.paytype);
                txtAdd = view.FindViewById<TextView>(Resource.Id.addnewpart);
                txtAdd.Text = QuarevikAMCaption.Get("AssetInventory", "TitleMapAddNew");
                // Captions are fetched once here and handed to the adapter when SetData creates
                // it.
                entityCaptions = lookupService.FetchEntityCaptions("Common");
                CostLL = view.FindViewById<LinearLayout>(Resource.Id.costll);
                EmptyView = view.FindViewById<TextView>(Resource.Id.emptyView);
                PartsTotalCost = view.FindViewById<TextView>(Resource.Id.tcst);
                PartTxtV = view.FindViewById<TextView>(Resource.Id.servicepart);
                FontIcons.SetDrawableLeftIcon(Activity, PartTxtV, Resource.String.fa_fa_plus_circle, Resource.Color.Blue, 15, "quarevik.ttf");

                partsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.parts);
                ((SimpleItemAnimator)partsRecyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                // Tells the RecyclerView its own size does not change with adapter contents, so
                // updates skip a full relayout.
                partsRecyclerView.HasFixedSize = true;
                mLayoutManager = new LinearLayoutManager(Activity);
                partsRecyclerView.SetLayoutManager(mLayoutManager);
                // The divider follows the layout manager's orientation, which is vertical by
                // default for LinearLayoutManager.
                DividerItemDecoration mDividerItemDecoration = new DividerItemDecoration(partsRecyclerView.Context, mLayoutManager.Orientation);
                mDividerItemDecoration.SetDrawable(CustomColor.CustomDrawable());
                partsRecyclerView.AddItemDecoration(mDividerItemDecoration);
                // Applies the canEdit and isUserAllowed styling now that PartTxtV and txtAdd are
                // found.
                SetResourceView();
                txtAdd.Click += (sender, e) =>
                {
                    if(canEdit && isUserAllowed)
                    {
                        try
                        {
                            // Falls back from division to parent division to 0; DivisionID 7 gives
                            // 7, DivisionID null or 0 with ParentDivisionID 3 gives 3, and neither
                            // set gives 0, since a null nullable compares false with > 0.
                            var departmentID = wOrderModel.DivisionID > 0 ? wOrderModel.DivisionID.Value : (wOrderModel.ParentDivisionID > 0 ? wOrderModel.ParentDivisionID.Value : 0);
                            var intent = new Intent(Activity, typeof(AddResourceActivity));
                            intent.PutExtra("module", "WorkOrder");
                            intent.PutExtra("entityID", wOrderModel.WOID);
                            intent.PutExtra("departmentID", departmentID);
                            // No "resource" extra is sent here, unlike a row tap; request code 444
                            // is the one OnActivityResult matches.
                            StartActivityForResult(intent, 444);
                        }
                        catch (Exception ex)
                        {
                            var error = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    }
                };
            }
            catch (Exception ex)
            {

                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        private void SetResourceView()
        {
            try
            {
                if (canEdit)
                {
                    FontIcons.SetDrawableLeftIcon(Activity, PartTxtV, Resource.String.fa_fa_plus_circle, Resource.Color.Blue, 15, "quarevik.ttf");
                    PartTxtV.SetTextColor(Android.Graphics.Color.RoyalBlue);
                    txtAdd.SetTextColor(Android.Graphics.Color.RoyalBlue);
                    FontIcons.SetDrawableLeftIcon(Activity, PartTxtV, Resource.String.fa_fa_plus_circle, Resource.Color.Blue, 15, "quarevik.ttf");
                }
                else
                {
                    PartTxtV.SetTextColor(Android.Graphics.Color.LightGray);
                    txtAdd.SetTextColor(Android.Graphics.Color.LightGray);
                    FontIcons.SetDrawableLeftIcon(Activity, PartTxtV, Resource.String.fa_fa_plus_circle, Resource.Color.Grey, 15, "quarevik.ttf");
                }
                // isUserAllowed alone decides visibility, while canEdit above only changes
                // colours, so a disallowed user sees neither view at all.
                PartTxtV.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                txtAdd.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
           
        }

        private void SetTotalCost()
        {
            try
            {
                // The total label and value show only with the Employee ACTION_SHOWRATES
                // permission, though the total is still computed either way.
                Lblcost.Visibility = PartsTotalCost.Visibility = QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES) ? ViewStates.Visible : ViewStates.Gone;
                totalcost = 0;
                foreach (var item in woResourceVM)
                {
                    // Null costs are skipped, so items costing 12.5, null and 7.5 give 20.
                    if (item.TotalCost != null)
                    {
                        totalcost = item.TotalCost.Value + totalcost;
                    }
                }
                if (!canEdit)
                {
                    PartsTotalCost.SetTextColor(Android.Graphics.Color.LightGray);
                }
                // The "F" format gives two decimals by default, so 20 shows as "$ 20.00", with the
                // decimal separator taken from the current culture.
                PartsTotalCost.Text = string.Format("$ {0}", totalcost.ToString("F"));
            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        private void SetData()
        {
            try
            {
                // ToList takes a snapshot, so later changes to wOrderModel.WorkOrderResource are
                // not seen by the adapter until this list is rebuilt.
                woResourceVM = wOrderModel.WorkOrderResource.ToList();
                // When the list is empty no adapter is created, leaving resourceAdapter null,
                // which makes the internal UpdateWOResource fall back to SetData later.
                if (!(woResourceVM.Count > 0))
                {
                    EmptyView.Visibility = ViewStates.Visible;
                    EmptyView.Text = QuarevikAMCaption.Get("WorkOrder", "MsgNoItemsAvailable");
                }
                else
                {
                    EmptyView.Visibility = ViewStates.Gone;
                    resourceAdapter = new WOResourceAdapter(Activity, woResourceVM, entityCaptions);
                    partsRecyclerView.SetAdapter(resourceAdapter);
                    resourceAdapter.ItemClick += (sender, e) =>
                    {
                        try
                        {
                            // Taps do nothing unless the user may edit and the order status is
                            // neither "Close" nor "Cancel".
                            if (isUserAllowed && canEdit && wOrderModel.WOStatus != "Close" && wOrderModel.WOStatus != "Cancel")
                            {
                                // e is the tapped position; it indexes a fresh list built from the
                                // wOrderModel current at tap time, so the adapter's row order must
                                // match WorkOrderResource order.
                                var _woResourceModel = wOrderModel.WorkOrderResource.ToList()[e];
                                ResourceVM woResModel = new ResourceVM()
                                {
                                    EntityID = _woResourceModel.WOID,
                                    EntityResourceID = _woResourceModel.WOResourceID,
                                    ResourceID = _woResourceModel.ResourceID ?? 0,
                                    ResourceType = _woResourceModel.ResourceType,
                                    EstimatedUnits = _woResourceModel.EstimatedUnits,
                                    UnitCost = _woResourceModel.UnitCost,
                                    Units = _woResourceModel.Units,
                                    TotalCost = _woResourceModel.TotalCost,
                                    PayType = _woResourceModel.PayType,
                                    ResourceName = _woResourceModel.ResourceName,
                                    TripID = _woResourceModel.TripID,
                                    TripName = _woResourceModel.TripName,
                                    ResourceRole = _woResourceModel.ResourceRole,
                                    ResourceRoleID = _woResourceModel.ResourceRoleID,
                                    ResourceDate = _woResourceModel.ResourceDate,
                                    Comments = _woResourceModel.Comments
                                };

                                var departmentID = wOrderModel.DivisionID > 0 ? wOrderModel.DivisionID.Value : (wOrderModel.ParentDivisionID > 0 ? wOrderModel.ParentDivisionID.Value : 0);

                                var intent = new Intent(Activity, typeof(AddResourceActivity));
                                intent.PutExtra("module", "WorkOrder");
                                // The selected resource travels as JSON in the "resource" extra,
                                // with a null ResourceID sent as 0.
                                intent.PutExtra("resource", JsonConvert.SerializeObject(woResModel));
                                intent.PutExtra("entityID", wOrderModel.WOID);
                                intent.PutExtra("departmentID", departmentID);
                                StartActivityForResult(intent, 444);
                            }
                        }
                        catch (Exception)
                        {

                        }
                    };
                }
                // Runs in both branches, so an empty order still shows "$ 0.00".
                SetTotalCost();
            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Only a successful result from the 444 request is handled; cancelled or other
                // results leave the current model in place.
                if (resultCode == (int)Android.App.Result.Ok)
                {
                    if (requestCode == 444)
                    {
                        // The whole work order is replaced by the version AddResourceActivity
                        // returns in its "workOrder" extra.
                        wOrderModel = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workOrder"));
                        UpdateWOResource();
                        SetTotalCost();
                    }
                }
            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void UpdateWOResource()
        {
            // ParentFragment is null when this fragment is not nested, in which case no refresh is
            // requested.
            var WODetailFragment = (WODetailFragment)this.ParentFragment;

            if (WODetailFragment != null)
            {
                WODetailFragment.RefreshFragment(wOrderModel);
            }
        }

        //reuse for different work order
        internal void UpdateWOResource(WorkOrderVM _wOrderModel, bool canEdit)
        {
            try
            {
                // Before OnCreateView or after the view is destroyed, nothing is stored, not even
                // the new model or flag.
                if (View != null)
                {
                    // The flag and model are set before SetResourceView so the add link is styled
                    // for the new order.
                    this.canEdit = canEdit;
                    wOrderModel = _wOrderModel;
                    SetResourceView();
                    woResourceVM = wOrderModel.WorkOrderResource.ToList();
                    // An existing adapter just gets the new list; otherwise SetData builds one, as
                    // happens when the first order shown had no resources.
                    if (resourceAdapter != null)
                    {
                        resourceAdapter.UpdateList(woResourceVM);
                        EmptyView.Visibility = woResourceVM.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
                        EmptyView.Text = QuarevikAMCaption.Get("WorkOrder", "MsgNoItemsAvailable");
                        SetTotalCost();
                    }
                    else
                    {
                        SetData();
                    }
                }
            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
