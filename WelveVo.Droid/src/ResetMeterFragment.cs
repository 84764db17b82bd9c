/*
 * A bottom sheet that lets the user pick meter types of an asset and reset them. The caller fills
 * the public assetId and meterType fields before the sheet is shown. When the view is created, the
 * list is bound to an adapter whose selectedItems hold the chosen types. Tapping a row toggles
 * that type in the selection. Save sends the selection to AssetInventoryService.ResetMeterType and
 * closes the sheet, while Cancel closes it without sending.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using WelveVo.Droid;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Services;

namespace WelveVo.Droid
{
    public class ResetMeterFragment : Android.Support.Design.Widget.BottomSheetDialogFragment
    {
        TextView txtSave;
        TextView txtCancel;
        AssetInventoryService assetService;
        /// <summary>
        /// The asset whose meters are reset. The caller must set it, since the constructor leaves
        /// it at 0.
        /// </summary>
        public int assetId;
        BottomSheetListViewHelper listView;
        ResetMeterAdapter adpter;

        /// <summary>
        /// The types offered in the list, set by the caller before showing. Row positions index
        /// this list directly, and the adapter is built from it, so both share one order.
        /// </summary>
        public List<LookupVM> meterType = new List<LookupVM>();
        /// <summary>
        /// A recreated instance also goes through this constructor, so it gets the service but
        /// starts with assetId 0 and an empty meterType.
        /// </summary>
        public ResetMeterFragment()
        {
            assetService = AssetInventoryService.Instance;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NewMeterReading, container, false);
            try
            {
                InItViews(view);
                SetData();

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }
        private void InItViews(View view)
        {
            try
            { 
                listView = view.FindViewById<BottomSheetListViewHelper>(Resource.Id.lvwGenericMMT);
                var bottomToolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                txtCancel = bottomToolbar.FindViewById<TextView>(Resource.Id.txtCancel);
                txtCancel.Click += (object sender, EventArgs e) =>
                {
                    try{
                        this.Dialog.Dismiss();
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                txtSave = bottomToolbar.FindViewById<TextView>(Resource.Id.txtSave);
                txtSave.Click += async (object sender, EventArgs e) =>
                {
                    try{
                        List<LookupVM> selectedType = adpter.selectedItems;
                        // With nothing selected no request is sent, and the sheet still closes.
                        if (selectedType.Any())
                        {

                            // ToList passes a new list, so later changes to the adapter's
                            // selection do not alter what was sent.
                            await assetService.ResetMeterType(assetId, selectedType.ToList());
                            Toast.MakeText(Activity, QuarevikAMExceptionHelper.Success("Reset", "Meter Reading"), ToastLength.Short).Show();
                        }
                        // Reached only when the reset succeeded or nothing was selected. A failing
                        // reset skips this line, so the sheet stays open behind the error dialog.
                        this.Dialog.Dismiss();
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        private void SetData()
        {
            try
            {
                // With no meter types the list gets no adapter.
                if (meterType.Any())
                {
                    // A first call attaches a new adapter; a repeat call refreshes the existing
                    // one with the current types.
                    if (listView.Adapter == null)
                    {
                        adpter = new ResetMeterAdapter(Activity, meterType);
                        listView.Adapter = adpter;
                    }
                    else
                    {
                        adpter.UpdateList(meterType);
                    }
                    listView.ItemClick += ListView_ItemClick;
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // Toggles the tapped type: selected types are removed and others are added.
                // Example: tapping the row at position 2 twice leaves the selection as it was.
                // NotifyDataSetChanged then redraws the rows to show the new state.
                if (adpter.selectedItems.Contains(meterType[e.Position]))
                {
                    adpter.selectedItems.Remove(meterType[e.Position]);

                }
                else
                {
                    adpter.selectedItems.Add(meterType[e.Position]);
                }
                adpter.NotifyDataSetChanged();

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
