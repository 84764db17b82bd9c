/*
 * Shows a list of parts in a RecyclerView, one card per PartDetailVM, and reports taps back to the
 * owner through two events. OnCreateViewHolder inflates a card and builds an
 * AddPartListAdapterViewHolder, handing it OnClick and OnChecked. The holder wires those to click
 * handlers that pass its current LayoutPosition. OnBindViewHolder then fills the holder's views
 * from partDetails at that position: text fields, cost, available units, the selection circle and
 * a thumbnail. The owner changes the data with UpdateList, which swaps the list and redraws every
 * row, and errors while creating or binding are shown in an error dialog.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Warehouse;
using WelveVo.Services;

namespace WelveVo.Droid
{
    public class AddPartListAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Raised with the row's layout position when a card is tapped. TxtChecked is raised from a
        /// tap on the check circle and also from a tap on the card itself, so one card tap raises
        /// ItemClick and then TxtChecked, in the order the holder subscribes them.
        /// </summary>
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> TxtChecked;
        Dictionary<int, byte[]> _imageDictionary = new Dictionary<int, byte[]>();
        public List<int> viewIds = new List<int>();
        private FragmentActivity activity; 
        /// <summary>
        /// Backing list for ItemCount and binding. It is the caller's own list object, so items the
        /// caller adds or changes show up once the adapter is notified.
        /// </summary>
        private List<PartDetailVM> partDetails = new List<PartDetailVM>();
        private WarehouseInventoryService warehouseService;

        /// <summary>
        /// Keeps the host activity for icons, colours and error dialogs, and takes the parts list
        /// by reference rather than copying it.
        /// </summary>
        public AddPartListAdapter(FragmentActivity activity, List<PartDetailVM> parts)
        {
            this.activity = activity;
            partDetails = parts;
            warehouseService = WarehouseInventoryService.Instance;
        }

        public override int ItemCount => partDetails.Count;

        /// <summary>
        /// Runs for each row the RecyclerView shows or reuses. Every field is set in both the
        /// filled and the empty case, because a recycled holder still carries the text and
        /// visibility of the part it showed before.
        /// </summary>
        public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            var viewHolder = holder as AddPartListAdapterViewHolder;
            {
                try
                {

                    #region Entity

                    #region PartNumber
                    // A text field with no value is set to Gone, so it takes no space and the card
                    // closes up. PartName, Warehouse and Location below follow the same rule.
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

                    #region "Units Cost"

                    // Null and zero both give "$0.00". Any other value is formatted with N2, two
                    // decimals with the current culture's group separator; for example, 1234.5
                    // becomes "$1,234.50" under en-US.
                    if (partDetails[position].AvgCost == null || partDetails[position].AvgCost == 0)
                    {

                        viewHolder.UnitCost.Text = "$0.00";

                    }
                    else
                    {
                        viewHolder.UnitCost.Text = "$" + partDetails[position].AvgCost.Value.ToString("N2");

                    }

                    #endregion

                    #region Units Available

                    // Follows the same rule as the cost, without the currency sign: null or 0
                    // shows "0.00", and 3 shows "3.00".
                    if (partDetails[position].Avalaible == null || partDetails[position].Avalaible == 0)
                    {
                        viewHolder.Units.Text = "0.00";
                    }
                    else
                    {
                        viewHolder.Units.Text = partDetails[position].Avalaible.Value.ToString("N2");

                    }

                    #endregion

                    #region Part select or not
                    // Only a value of true draws the green check icon. False, and null if the
                    // property is nullable, clear the drawable and fall back to the empty circle;
                    // the two SetRoundedTextView calls differ only in their last argument.
                    if (partDetails[position].IsSelected == true)
                    {
                        AndroidHelper.FontIcons.SetDrawableLeftIcon(activity, viewHolder.TxtCheck, Resource.String.icon_circle_check, Resource.Color.common_green_dark, 20, "quarevik.ttf");
                        CustomColor.SetRoundedTextView(activity, viewHolder.TxtCheck, Android.Graphics.Drawables.ShapeType.Oval, 1, Resource.Color.common_white, Resource.Color.common_green, 0);
                    }
                    else
                    {
                        viewHolder.TxtCheck.SetCompoundDrawables(null, null, null, null);
                        CustomColor.SetRoundedTextView(activity, viewHolder.TxtCheck, Android.Graphics.Drawables.ShapeType.Oval, 1, Resource.Color.common_white, Resource.Color.common_green, 1);
                    }
                    #endregion

                    // Server Attachment

                    if (partDetails[position].ImageId != 0)
                    {
                        // With a nonzero ImageId, the thumbnail is replaced only when the part
                        // carries image bytes that decode to a bitmap. The picture is then
                        // stretched with FitXy to fill the view.
                        if (partDetails[position].Image != null && partDetails[position].Image.Length != 0)
                        {
                            // Decodes the bytes for a 50 by 50 target; a null result means no
                            // bitmap could be made from them.
                            var imageBitmap = AttachmentHelper.DecodeByteArray(partDetails[position].Image, 50, 50);  
                            if (imageBitmap != null)
                            {
                                viewHolder.ItemThumbnail.SetImageBitmap(imageBitmap);
                                viewHolder.ItemThumbnail.SetScaleType(ImageView.ScaleType.FitXy);
                            }
                        }                          
                    }
                    else
                    {                              
                        // Parts with no ImageId get the parts-inventory font icon in white,
                        // centred without stretching. This is the same placeholder the holder sets
                        // when it is created.
                        viewHolder.ItemThumbnail.SetImageDrawable(new FontDrawable(activity, QuarevikFont.Quarevik_Parts_Inventory, Color.White, 30, "quarevik.ttf"));
                        viewHolder.ItemThumbnail.SetScaleType(ImageView.ScaleType.CenterInside);
                    }

                    #endregion         

                }
                catch (Exception exception)
                {
                    // A failure while binding does not stop the list. The shared handler turns the
                    // exception into a message, which is shown in a dialog with the common error
                    // caption as its title.
                    string errorMsg = QuarevikAMExceptionHelper.Handle(exception);
                    DialogAlert.Show(activity, errorMsg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                }
            }

        }

        /// <summary>
        /// Inflates one card without attaching it to parent, since the RecyclerView attaches it
        /// itself. The holder gets the two forwarding methods, so its clicks reach this adapter's
        /// events.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            AddPartListAdapterViewHolder vh = null;

            try
            {
                View itemView = LayoutInflater.From(parent.Context).
                            Inflate(Resource.Layout.add_part_list_item_list_card, parent, false);
                vh = new AddPartListAdapterViewHolder(itemView, OnClick, OnChecked);
            }
            catch (Exception exception)
            {
                string errorMsg = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(activity, errorMsg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            // If inflation or holder setup threw, the error dialog has already been shown and null
            // is returned.
            return vh;
        }

        /// <summary>
        /// Forwards a holder's position to subscribers; with no subscriber, the null-conditional
        /// call does nothing.
        /// </summary>
        void OnClick(int obj) => ItemClick?.Invoke(this, obj);
        void OnChecked(int obj) => TxtChecked?.Invoke(this, obj);

        /// <summary>
        /// Replaces the backing list with the given one, not a copy, and asks the RecyclerView to
        /// rebind every visible row, since no finer change information is given.
        /// </summary>
        public void UpdateList(List<PartDetailVM> _partDetails)
        {
            partDetails = _partDetails;
            NotifyDataSetChanged();
        }

    }

    /// <summary>
    /// Holds the views of one part card and sets up its fixed look and click handling once, when
    /// the card is first created. Per-part values are filled in later by OnBindViewHolder.
    /// </summary>
    public class AddPartListAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView TxtCheck { get; set; }
        public TextView PartNumber { get; set; }
        public TextView PartName { get; set; }
        public TextView Warehouse { get; set; }
        public TextView Location { get; set; }
        public TextView LblUnitCost { get; set; }
        public TextView UnitCost { get; set; }
        public TextView LblAvailable { get; set; }
        public TextView Units { get; set; }
        public ImageView ItemThumbnail { get; set; }
        /// <summary>
        /// listener receives card taps; onChecked receives taps on the check circle and also on the
        /// card.
        /// </summary>
        public AddPartListAdapterViewHolder(View itemview, Action<int> listener, Action<int> onChecked) : base(itemview)
        {
            TxtCheck = itemview.FindViewById<TextView>(Resource.Id.txt_check);
            PartNumber = itemview.FindViewById<TextView>(Resource.Id.txt_part_number);
            PartName = itemview.FindViewById<TextView>(Resource.Id.txt_part_name);
            Warehouse = itemview.FindViewById<TextView>(Resource.Id.txt_warehouse);

            Location = itemview.FindViewById<TextView>(Resource.Id.txt_Address);
            LblUnitCost = itemview.FindViewById<TextView>(Resource.Id.textviewunitCost);
            UnitCost = itemview.FindViewById<TextView>(Resource.Id.txt_unitCost_value);
            LblAvailable = itemview.FindViewById<TextView>(Resource.Id.textviewlblAvailable);
            Units = itemview.FindViewById<TextView>(Resource.Id.ttxt_units_value);
            ItemThumbnail = itemview.FindViewById<ImageView>(Resource.Id.item_thumbnail);

            AndroidHelper.FontIcons.SetDrawableLeftIcon(itemview.Context, Warehouse, Resource.String.icon_division, Resource.Color.common_black, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(itemview.Context, Location, Resource.String.icon_fa_map_marker, Resource.Color.common_black, 16, "quarevik.ttf");
            // LayoutPosition is read when the click happens, not when the handler is attached, so
            // a holder reused for another row reports the row it now shows.
            itemview.Click += (sender, e) => listener(LayoutPosition);
            TxtCheck.Click += (sender, e) => onChecked(LayoutPosition);
            itemview.Click += (sender, e) => onChecked(LayoutPosition);
            // Starts in the unselected look, with no check drawable and a plain circle, and with
            // the placeholder thumbnail on a rounded rectangle background, before any part is
            // bound.
            TxtCheck.SetCompoundDrawables(null, null, null, null);
            CustomColor.SetRoundedTextView(itemview.Context, TxtCheck, Android.Graphics.Drawables.ShapeType.Oval, 1, Resource.Color.common_white, Resource.Color.common_green, 1);
            ItemThumbnail.SetImageDrawable(new FontDrawable(itemview.Context, QuarevikFont.Quarevik_Parts_Inventory, Color.White, 30, "quarevik.ttf"));
            CustomColor.SetRoundedImageView(itemview.Context, ItemThumbnail, Android.Graphics.Drawables.ShapeType.Rectangle, 45, Resource.Color.common_grey_light, Resource.Color.common_white, 0);
        }

    }
}
