/*
 * Lists the materials on a work order with their summed cost, and lets the user add stock or
 * non-stock parts, open a part's detail view, or delete a part. InItViews finds the views and
 * SetPartlist builds the PartsAdapter from wOrderModel.WorkOrderMaterial; only after that are the
 * click and long-click handlers attached to the adapter. Deleting goes through a confirmation
 * dialog and WorkOrderService.DeleteMaterialResource, which returns the updated work order. That
 * work order is then pushed to the fragment tagged "WorkOrderDetailFragment". Add and detail
 * screens are started through the host activity, which receives their results, and UpdateWO lets
 * the host refresh this list.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    public class WOPartFragment : BaseListFragment, View.IOnClickListener
    {


#region [ Variables ]
        /// <summary>
        /// Starts true. When false, the add controls and total are greyed, and tapping or
        /// long-pressing a row does nothing.
        /// </summary>
        bool canEdit = true;
        LookupService lookupService;

        WorkOrderService workOrderService;
        /// <summary>
        /// Running sum of material costs. SetPartlist resets it to 0 first, so repeated refreshes
        /// do not add onto an old total.
        /// </summary>
        double totalcost = 0;
        PartsAdapter partsAdapter;
        public List<EntityCaptionVM> entityCaptions = new List<EntityCaptionVM>();

        /// <summary>
        /// Same order as the adapter rows, so the handlers use an adapter position as an index into
        /// it.
        /// </summary>
        public List<MaterialResourceVM> parts;
        LinearLayout AddLL, CostLL;

        WorkOrderVM wOrderModel;

        TextView PartTxtV, PartsTotalCost, Lblcost, EmptyView, txtAdd;
        LinearLayoutManager mLayoutManager;
        RecyclerView partsRecyclerView;

        /// <summary>
        /// Starts false, so a fragment re-created without arguments hides the add labels and
        /// ignores taps and long-presses on rows.
        /// </summary>
        bool isUserAllowed = false;
#endregion

#region [ Constructor ]
        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public WOPartFragment()
        {
            lookupService = LookupService.Instance;
            workOrderService = WorkOrderService.Instance;
        }
        /// <summary>
        /// Chains to the parameterless constructor so both service singletons are set before the
        /// work order and flags are stored.
        /// </summary>
        public WOPartFragment(WorkOrderVM wOrderModel, bool _canEdit, bool isUserAllowed) : this()
        {
            this.canEdit = _canEdit;
            this.wOrderModel = wOrderModel;
            this.isUserAllowed = isUserAllowed;
        }
#endregion

#region [ Events ]

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.wo_part, container, false);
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

        void InItViews(View view)
        {
            try
            {
                // Loaded before SetPartlist because the adapter is built with these captions.
                entityCaptions = lookupService.FetchEntityCaptions("Common");

                txtAdd = view.FindViewById<TextView>(Resource.Id.txtAdd);

                CostLL = view.FindViewById<LinearLayout>(Resource.Id.CostLL);
                AddLL = view.FindViewById<LinearLayout>(Resource.Id.AddLL);
                AddLL.SetOnClickListener(this);

                EmptyView = view.FindViewById<TextView>(Resource.Id.tvEmptyView);
                PartsTotalCost = view.FindViewById<TextView>(Resource.Id.txtPartTotalCost);
                PartTxtV = view.FindViewById<TextView>(Resource.Id.PartTxtV);
                Lblcost = view.FindViewById<TextView>(Resource.Id.Lblcost);

                partsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.partsRecyclerView);
                ((SimpleItemAnimator)partsRecyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                partsRecyclerView.HasFixedSize = true;
                mLayoutManager = new LinearLayoutManager(Activity);
                partsRecyclerView.SetLayoutManager(mLayoutManager);
                DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(partsRecyclerView.Context, DividerItemDecoration.Vertical);

                dividerItemDecoration.SetDrawable(CustomColor.CustomDrawable());
                partsRecyclerView.AddItemDecoration(dividerItemDecoration);
                // Must run before the handlers below because it creates partsAdapter when the
                // RecyclerView has none. The handlers are attached only here, since later
                // refreshes go through UpdateList on the same adapter.
                SetPartlist();
                partsAdapter.ItemClick += (sender, e) =>
                {
                    // The handler reads the parts field at tap time, so position e indexes the
                    // current list.
                    if (!Config.IS_OFFLINE && isUserAllowed && canEdit)
                    {
                        Intent intent = new Intent(Activity, typeof(DetailViewActivity));
                        intent.PutExtra("Module", "WOPart");
                        // The detail screen gets the module name "WOPart" and the serialized row,
                        // and it shares the PartAdd request code with the stock-item add screen.
                        intent.PutExtra("MaterialResourceVM", JsonConvert.SerializeObject(parts[e]));
                        Activity.StartActivityForResult(intent, (int)Enum.ActivityResult.PartAdd);
                    }
                };
                partsAdapter.ItemLongClick += (sender, e) =>
                {
                    if (!Config.IS_OFFLINE && isUserAllowed && canEdit)
                    {
                        try
                        {
                            // A one-item menu, so index 0 in the handler below is the Delete
                            // choice.
                            string[] optionsList = new string[] { QuarevikAMCaption.Get("Common", "BtnDelete") };
                            Android.App.AlertDialog.Builder optionsAlert = new Android.App.AlertDialog.Builder(Activity);
                            optionsAlert.SetTitle(QuarevikAMCaption.Get("Common", "BtnOptions"));
                            optionsAlert.SetItems(optionsList, (sender1, optinos) =>
                            {
                                if (optinos.Which == 0)
                                {
                                    DeleteWOPartConfirmModal(e);
                                }
                            });
                            optionsAlert.Show();
                        }
                        catch (Exception ex)
                        {
                            string exResult = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// e is an adapter position. It is read against parts only when the user confirms, not when
        /// the dialog opens. Cancelling runs an empty action.
        /// </summary>
        public void DeleteWOPartConfirmModal(int e)
        {
            try
            {
                DialogAlert.ShowConfirmation(Activity, QuarevikAMCaption.Get("Common", "MaterialDeleteConfirmMessage"), QuarevikAMCaption.Get("Common", "MaterialDeleteConfirmHeading"),
                    async () =>
                    {

                        // A non-stock material whose CanDeleteNSPart is false only gets a warning
                        // with an empty OK action. Every other material is deleted.
                        if (parts[e].ResourceType == "NSMaterial" && !parts[e].CanDeleteNSPart)
                        {
                            DialogAlert.ShowConfirmationPositiveClick(Activity, QuarevikAMCaption.Get("Common", "LblCannotDeletePart"), QuarevikAMCaption.Get("Common", "TitleWarning"), () => {});
                        }
                        else
                        {
                            await DeleteWOPart(parts[e]);
                        }
                    },
                   () => { }
               );
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Shows a progress dialog and deletes the material by the work order's WOID and the
        /// material's WOResourceID. The work order returned by the service replaces wOrderModel.
        /// </summary>
        private async Task DeleteWOPart(MaterialResourceVM material)
        {
            var progressBar = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                wOrderModel = await workOrderService.DeleteMaterialResource(wOrderModel.WOID, material.WOResourceID, null);
                // Sends the new work order to the detail fragment. This method does not call
                // SetPartlist itself.
                UpdateWODetailview();
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                // Dismissed before the error dialog opens, so a retry shows its own progress
                // dialog.
                ProgressBarLoader.Dismiss(progressBar);
                string exResult = QuarevikAMExceptionHelper.Handle(ex);

                // The error dialog gets the exception type name and a callback that reruns the
                // same delete for the same material, so each failure can offer another try.
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"), ex.GetType().ToString(), async () =>
                {
                    await DeleteWOPart(material);
                });
            }
        }
        /// <summary>
        /// Colours and shows the add labels, reloads parts from wOrderModel, creates or refreshes
        /// the adapter, and writes the total and the empty message. InItViews calls it first and
        /// UpdateWO calls it afterwards.
        /// </summary>
        void SetPartlist()
        {
            try
            {
                totalcost = 0;

                if (canEdit)
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, PartTxtV, Resource.String.Common_icon_add, Resource.Color.primaryInvertedColor, 15, "quarevik.ttf");
                    PartTxtV.SetTextColor(Android.Graphics.Color.RoyalBlue);
                    txtAdd.SetTextColor(Android.Graphics.Color.RoyalBlue);
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, PartTxtV, Resource.String.Common_icon_add, Resource.Color.primaryInvertedColor, 15, "quarevik.ttf");
                }
                else
                {
                    PartTxtV.SetTextColor(Android.Graphics.Color.LightGray);
                    txtAdd.SetTextColor(Android.Graphics.Color.LightGray);
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, PartTxtV, Resource.String.Common_icon_add, Resource.Color.iconColorLight, 15, "quarevik.ttf");
                }

                PartTxtV.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                txtAdd.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

                if (parts == null) { parts = new List<MaterialResourceVM>(); }
                // A fresh list is taken from the work order on every call and replaces the
                // previous one.
                parts = wOrderModel.WorkOrderMaterial.ToList();

                if (partsRecyclerView.GetAdapter() == null)
                {
                    partsAdapter = new PartsAdapter(Activity, parts, entityCaptions);
                    partsRecyclerView.SetAdapter(partsAdapter);
                }
                else
                {
                    partsAdapter.UpdateList(parts);
                }

                // Skips null TotalCost values. For example, costs of 40, 15.5 and null give 55.5,
                // shown as "$ 55.50" where the culture uses two decimals, and an empty list shows
                // "$ 0.00".
                foreach (MaterialResourceVM item in parts)
                {
                    if (item.TotalCost.HasValue)
                        totalcost = item.TotalCost.Value + totalcost;
                }

                if(!canEdit)
                {
                    PartsTotalCost.SetTextColor(Android.Graphics.Color.LightGray);
                }

                PartsTotalCost.Text = string.Format("$ {0}", totalcost.ToString("F"));

                // With no materials the empty view shows a caption from the "WarehouseInventory"
                // group.
                if (parts.Count <= 0)
                {
                    EmptyView.Visibility = ViewStates.Visible;
                    EmptyView.Text = QuarevikAMCaption.Get("WarehouseInventory","LblNoPartsAvailable");
                }
                else
                {
                    EmptyView.Visibility = ViewStates.Gone;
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
                // Opening the add menu checks the view id and canEdit. isUserAllowed only decides
                // whether SetPartlist shows the add labels.
                if (v.Id == Resource.Id.AddLL && canEdit)
                {
                    try
                    {
                        string[] repliesList = new string[] { QuarevikAMCaption.Get("Common", "LblStockItem"), QuarevikAMCaption.Get("Common", "LblNonStockItem") };
                        Android.App.AlertDialog.Builder replyAlert = new Android.App.AlertDialog.Builder(Activity);
                        replyAlert.SetTitle(QuarevikAMCaption.Get("Common", "BtnOptions"));
                        replyAlert.SetItems(repliesList, (sender1, optinos) =>
                        {
                            // Choice 0 sends the whole work order as JSON under "WorkOrder" to
                            // PartActivity. Choice 1 sends only the WOID as "entityId" to
                            // NonStockListActivity, under the separate PartAddNonStock request
                            // code.
                            switch (optinos.Which)
                            {
                                case 0:
                                    var bundle = new Bundle();
                                    bundle.PutString("WorkOrder", JsonConvert.SerializeObject(wOrderModel));
                                    var intent = new Intent(Activity, typeof(PartActivity));
                                    intent.PutExtra("WorkOrderBundle", bundle);
                                    Activity.StartActivityForResult(intent, (int)Enum.ActivityResult.PartAdd);
                                    break;
                                case 1:
                                    // Built from Activity.BaseContext rather than Activity. The
                                    // result still returns to the host activity, which starts the
                                    // request.
                                    Intent intentPart = new Intent(Activity.BaseContext, typeof(NonStockListActivity));
                                    intentPart.PutExtra("entityId", wOrderModel.WOID);
                                    Activity.StartActivityForResult(intentPart, (int)Enum.ActivityResult.PartAddNonStock);
                                    break;
                            }
                        });
                        replyAlert.Show();
                    }
                    catch (Exception ex)
                    {
                        string exResult = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                }
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Does nothing until the view exists, and in that case the new work order and flag are not
        /// stored. Otherwise SetPartlist reloads parts, and the adapter is then given another copy
        /// of the same material list.
        /// </summary>
        internal void UpdateWO(WorkOrderVM _wOrderModel, bool canEdit)
        {
            try
            {
                if (View != null)
                {
                    this.canEdit = canEdit;
                    wOrderModel = _wOrderModel;

                    if (partsRecyclerView.GetAdapter() != null)
                    {
                        SetPartlist();
                        partsAdapter.UpdateList(wOrderModel.WorkOrderMaterial.ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                string exResult = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exResult, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Looks up the detail fragment by its tag in the activity's support fragment manager and
        /// casts it to WODetailFragment. If no fragment has that tag, nothing is updated.
        /// </summary>
        void UpdateWODetailview()
        {
            try
            {
                WODetailFragment existingFragment = (WODetailFragment)Activity.SupportFragmentManager.FindFragmentByTag("WorkOrderDetailFragment");
                if (existingFragment != null)
                {
                    existingFragment.UpdateWO(wOrderModel);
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
