/*
 * Shows the parts chosen for a request in a RecyclerView and reports edits and barcode taps to the
 * owner. OnCreateViewHolder inflates a card and builds a SelectedPartAdapterViewHolder, passing it
 * the captions list and two forwarding methods that raise EstimatedChangedE and BarCodeClicked.
 * OnBindViewHolder writes each part's names, places, and available, estimated and actual units
 * into the card, and decides whether the barcode view is shown. The owner replaces the whole list
 * with UpdateList or one entry with UpdateItem, each followed by the matching RecyclerView
 * notification.
 */
using System;
using System.Collections.Generic;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;

namespace WelveVo.Droid
{
    public class SelectedPartAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Raised with the ChangePartValue the holder passes to EstimatedChanged. BarCodeClicked
        /// carries the int the holder passes to BarCodeClickFun.
        /// </summary>
        public event EventHandler<ChangePartValue> EstimatedChangedE;
        /// <summary>
        /// Captions handed to every holder this adapter creates; the constructor replaces this
        /// initial empty list with the caller's.
        /// </summary>
        public List<EntityCaptionVM> captions = new List<EntityCaptionVM>();
        public event EventHandler<int> BarCodeClicked;
        private FragmentActivity activity;
        private List<PartDetailVM> partDetails = new List<PartDetailVM>();
        public SelectedPartAdapter(FragmentActivity activity, List<PartDetailVM> parts, List<EntityCaptionVM> captions)
        {
            this.activity = activity;
            partDetails = parts;
            this.captions = captions;
        }

        public override int ItemCount => partDetails.Count;

        /// <summary>
        /// Each text field is either filled and shown or set to Gone, so a recycled card does not
        /// keep an earlier part's values.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            var viewHolder = holder as SelectedPartAdapterViewHolder;
            {
                try
                {

                    #region Entity

                    #region PartNumber
                    if (string.IsNullOrEmpty(partDetails[position].PartNumber))
                    {
                        viewHolder.PartNumber.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        viewHolder.PartNumber.Text = partDetails[position].PartNumber;
                        viewHolder.PartNumber.Visibility = ViewStates.Visible;
                    }

                    #endregion

                    #region PartName
                    if (string.IsNullOrEmpty(partDetails[position].PartName))
                    {
                        viewHolder.PartName.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        viewHolder.PartName.Text = partDetails[position].PartName;
                        viewHolder.PartName.Visibility = ViewStates.Visible;
                    }
                    #endregion

                    #region Warehouse
                    if (string.IsNullOrEmpty(partDetails[position].WarehouseName))
                    {
                        viewHolder.Warehouse.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        viewHolder.Warehouse.Text = partDetails[position].WarehouseName;
                        viewHolder.Warehouse.Visibility = ViewStates.Visible;
                    }
                    #endregion

                    #region Location
                    if (string.IsNullOrEmpty(partDetails[position].LocationName))
                    {
                        viewHolder.Location.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        viewHolder.Location.Text = partDetails[position].LocationName;
                        viewHolder.Location.Visibility = ViewStates.Visible;
                    }
                    #endregion

                    #region "Units Available"

                    // A null available count shows "0.0" with one decimal, while any value, zero
                    // included, is formatted with two; for example, 0 gives "0.00".
                    viewHolder.TxtAvailUnits.Text = partDetails[position].Avalaible != null ? partDetails[position].Avalaible.Value.ToString("N2") : "0.0";

                    #endregion

                    // Estimated and actual units are formatted to two decimals with the culture's
                    // separators; for example, 2.5 shows "2.50". Unlike Avalaible, they are used
                    // without a null check.
                    viewHolder.ETEstUnits.Text = partDetails[position].EstimatedUnits.ToString("N2");

                    #region "ETActUnits"

                    viewHolder.ETActUnits.Text = partDetails[position].ActualUnits.ToString("N2");
                    #endregion

                    #region SetBarCode
                    // The barcode view appears only for parts that collect part details and have
                    // more than zero actual units. Otherwise it is Invisible and keeps its space,
                    // so 0 actual units hides it even when details are collected.
                    if (partDetails[position].CollectPartDetail && (partDetails[position].ActualUnits > 0))
                    {
                        viewHolder.BarCode.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        viewHolder.BarCode.Visibility = ViewStates.Invisible;
                    }
                    #endregion

                    #endregion

                }
                catch (Exception exception)
                {
                    string errorMsg = QuarevikAMExceptionHelper.Handle(exception);
                    DialogAlert.Show(activity, errorMsg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                }
            }

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            SelectedPartAdapterViewHolder vh = null;

            try
            {
                View itemView = LayoutInflater.From(parent.Context).
                            Inflate(Resource.Layout.selected_part_fragment_item_list_card, parent, false);
                // The holder receives the captions and the two forwarders. If inflation or
                // construction throws, the error dialog is shown and null is returned.
                vh = new SelectedPartAdapterViewHolder(itemView, captions, EstimatedChanged, BarCodeClickFun);
            }
            catch (Exception exception)
            {
                string errorMsg = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(activity, errorMsg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return vh;
        }

        void EstimatedChanged(ChangePartValue obj) => EstimatedChangedE?.Invoke(this, obj);
        void BarCodeClickFun(int obj) => BarCodeClicked?.Invoke(this, obj);

        /// <summary>
        /// Swaps in the caller's list, not a copy, and rebinds every visible row.
        /// </summary>
        public void UpdateList(List<PartDetailVM> _partDetails)
        {
            partDetails = _partDetails;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Replaces the entry at position and rebinds only that row. position must be a valid index
        /// into the current list, or the list indexer throws ArgumentOutOfRangeException before
        /// anything is notified.
        /// </summary>
        internal void UpdateItem(PartDetailVM partDetailVM, int position)
        {
            partDetails[position] = partDetailVM;
            NotifyItemChanged(position);
        }
    }
}
