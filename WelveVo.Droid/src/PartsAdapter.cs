/*
 * Binds a list of material resource view models to RecyclerView rows that show part number, name,
 * date, unit counts and costs. OnCreateViewHolder inflates the row layout and routes each row's
 * tap and long tap through PartsAdapterViewHolder into the ItemClick and ItemLongClick events,
 * which carry the row position. OnBindViewHolder fills the holder's text views from the part at
 * that position, then calls SetElements to set the four value labels from the entity captions
 * given to the constructor. UpdateList swaps the backing list and rebinds every row. Exceptions
 * during creation or binding become a message shown in an alert dialog.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Util;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Droid
{
    public class PartsAdapter : RecyclerView.Adapter
    {
        private Context context;
        private FragmentActivity activity;
        /// <summary>
        /// Backing list that ItemCount and OnBindViewHolder read by index; it holds the caller's
        /// list reference, so UpdateList is the way to swap it and have rows redrawn.
        /// </summary>
        private List<MaterialResourceVM> parts;
        /// <summary>
        /// Caption overrides for the four value labels, searched by Field in SetElements on every
        /// bind; UpdateList does not replace it, so it lasts for the adapter's lifetime.
        /// </summary>
        private List<EntityCaptionVM> entityCaptions;
        /// <summary>
        /// Raised with the row's layout position when a row is tapped; subscribers index into the
        /// list they supplied.
        /// </summary>
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> ItemLongClick;
        public PartsAdapter(FragmentActivity activity, List<MaterialResourceVM> parts,List<EntityCaptionVM> _entityCaptions)
        {
            this.activity = activity;
            this.parts = parts;
            this.entityCaptions = _entityCaptions;
        }

        public override int ItemCount
        {
            get
            {
                return parts.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {

            // The cast relies on OnCreateViewHolder having produced a PartsAdapterViewHolder for
            // this adapter.
            var vh = holder as PartsAdapterViewHolder;

            try
            {

                // Each optional view is set to Visible or Gone in both branches because holders
                // are recycled: a row that hid the date for one part must show it again when
                // rebound to another.
                if (parts[position].ResourceDate != null)
                {
                    vh.PartsDate.Visibility = ViewStates.Visible;
                    // Formats as two-digit month, day and four-digit year, then 12-hour time with
                    // an AM/PM designator.
                    vh.PartsDate.Text = parts[position].ResourceDate.HasValue ? parts[position].ResourceDate.Value.ToString("MM/dd/yyyy hh:mm tt") : string.Empty;
                }
                else
                {
                    vh.PartsDate.Visibility = ViewStates.Gone;
                }

                if (string.IsNullOrEmpty(parts[position].PartNumber))
                {
                    vh.PartNumber.Visibility = ViewStates.Gone;
                }
                else
                {
                    vh.PartNumber.Text = parts[position].PartNumber;
                    vh.PartNumber.Visibility = ViewStates.Visible;
                }
                if (string.IsNullOrEmpty(parts[position].PartName))
                {
                    vh.PartName.Visibility = ViewStates.Gone;
                }
                else
                {
                    vh.PartName.Text = parts[position].PartName;
                    vh.PartName.Visibility = ViewStates.Visible;
                }
                // Missing amounts show as zero instead of hiding the view; "F" uses the current
                // culture's default decimal digits, so 3.5 shows as "3.50" under a culture with
                // two digits.
                if (!parts[position].EstimatedUnits.HasValue)
                {
                    vh.EstimatedUnits.Text = "0.00";
                }
                else
                {
                    vh.EstimatedUnits.Text = parts[position].EstimatedUnits.Value.ToString("F");
                }
                if (!parts[position].Units.HasValue)
                {
                    vh.Units.Text = "0.00";
                }
                else
                {
                    vh.Units.Text = parts[position].Units.Value.ToString("F");
                }
                if (!parts[position].UnitCost.HasValue)
                {
                    vh.UnitCost.Text = "$0.00";
                }
                else
                {
                    // The dollar sign is prepended as a literal rather than through a currency
                    // format, so a unit cost of 12.5 becomes "$12.50" under a two-digit culture.
                    vh.UnitCost.Text = "$" + parts[position].UnitCost.Value.ToString("F");
                }
                if (!parts[position].TotalCost.HasValue)
                {
                    vh.TotalCost.Text = "$0.00";
                }
                else
                {
                    vh.TotalCost.Text = "$" + parts[position].TotalCost.Value.ToString("F");
                }
                // Labels are reset on every bind from the same caption list, so all rows carry the
                // same captions.
                SetElements(vh, parts[position], entityCaptions);

                vh.PartImage.SetImageDrawable(new FontDrawable(activity, QuarevikFont.Quarevik_Parts_Inventory,
                                                                 Color.White, 30,
                                                                 "quarevik.ttf"));
            }
            catch (Exception ex)
            {
                // Any exception while binding is turned into a message and shown as an error
                // dialog; the row keeps whatever values were set before the failure.
                var messageError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, messageError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = null;
            PartsAdapterViewHolder vh = null;

            try
            {
                // attachToRoot is false because RecyclerView attaches the row view itself; the
                // adapter's private OnClick and LongClick are passed so the holder can report
                // positions back.
                itemView = LayoutInflater.From(parent.Context).
                       Inflate(Resource.Layout.repair_route_items, parent, false);

                vh = new PartsAdapterViewHolder(itemView, OnClick, LongClick);
            }
            catch (Exception ex)
            {
                var messageError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, messageError, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return vh;
        }

        /// <summary>
        /// Forwards a holder's tap position to ItemClick subscribers; with none attached the tap is
        /// ignored.
        /// </summary>
        void OnClick(int obj)
        {
            if (ItemClick != null)
                ItemClick(this, obj);
        }
        void LongClick(int obj)
        {
            if (ItemLongClick != null)
                ItemLongClick(this, obj);
        }
        /// <summary>
        /// The work order's entity captions are looked up by field name first, with a fallback to
        /// the common captions when a field has no entry. When the caption list is empty, the
        /// WarehouseInventory/Common captions with a " $" suffix are assigned instead.
        /// </summary>
        public void SetElements(PartsAdapterViewHolder vh, MaterialResourceVM workOrderPart, List<EntityCaptionVM> woEntityCaptions)
        {
            try
            {
                // Any() is false for an empty list; a null list makes it throw, and the catch
                // below reports that as a dialog.
                if (woEntityCaptions.Any())
                {
                    // Each label takes the Caption of the first entry whose Field matches and
                    // falls back to the common caption only when none matches; for example, an
                    // entry with Field "ResourceUnitCost" overrides LblUnitCost, while a missing
                    // "ResourceTotalCost" leaves the common LblTotalCost caption.
                    vh.LblEstimatedUnits.Text = woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceEstimatedUnits") != null ? woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceEstimatedUnits").Caption : QuarevikAMCaption.Get("Common", "LblEstimatedUnits");
                    vh.LblActualUnits.Text = woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceActualUnits") != null ? woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceActualUnits").Caption : QuarevikAMCaption.Get("Common", "LblActualUnits");
                    vh.LblUnitCost.Text = woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceUnitCost") != null ? woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceUnitCost").Caption : QuarevikAMCaption.Get("Common", "LblTrainingUnitsCost");
                    vh.LblTotalCost.Text = woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceTotalCost") != null ? woEntityCaptions.FirstOrDefault(s => s.Field == "ResourceTotalCost").Caption : QuarevikAMCaption.Get("Common", "LblTotalCost");
                }
                else
                {
                    // Only the estimated label puts a period before the suffix, so a caption "Est"
                    // reads "Est. $" while a caption "Unit" reads "Unit $".
                    vh.LblEstimatedUnits.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblEstimated") + ". $";
                    vh.LblActualUnits.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblActual") + " $";
                    vh.LblUnitCost.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblUnit") + " $";
                    vh.LblTotalCost.Text = QuarevikAMCaption.Get("Common", "LblTotal") + " $";
                }
            }
            catch (Exception ex)
            {
                var messageError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, messageError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Replaces the list reference and asks the RecyclerView to rebind all rows; the entity
        /// captions are left as they were.
        /// </summary>
        internal void UpdateList(List<MaterialResourceVM> _parts)
        {
            this.parts = _parts;
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Holds one row's views, found once per inflated row so binding need not search the layout
    /// again, and forwards taps as positions.
    /// </summary>
    public class PartsAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView Txt_More { get; private set; }
        public TextView LblEstimatedUnits { get; set; }
        public TextView LblActualUnits { get; set; }
        public TextView LblUnitCost { get; set; }
        public TextView LblTotalCost { get; set; }
        public ImageView PartImage { get; set; }
        public TextView PartNumber { get; set; }
        public TextView PartName { get; set; }
        public TextView EstimatedUnits { get; set; }
        public TextView Units { get; set; }
        public TextView UnitCost { get; set; }
        public TextView PartsDate {get;set;}
        public TextView TotalCost { get; set; }

        public PartsAdapterViewHolder(View itemview, Action<int> listener, Action<int> longClickListener)
            : base(itemview)
        {
            // Properties are paired with view ids from the repair_route_items layout by id rather
            // than by name, so changes to that layout must be mirrored here.
            Txt_More = itemview.FindViewById<TextView>(Resource.Id.txt_more);
            Txt_More.Background = new FontDrawable(itemview.Context, QuarevikFont.Quarevik_Chevron_Right2,
                                              Color.Gray, 9, "quarevik.ttf");
            PartsDate = itemview.FindViewById<TextView>(Resource.Id.lbl_to_be_complted);
            LblEstimatedUnits = itemview.FindViewById<TextView>(Resource.Id.lbl_estimated_units);
            LblActualUnits = itemview.FindViewById<TextView>(Resource.Id.lbl_actual_units);
            LblUnitCost = itemview.FindViewById<TextView>(Resource.Id.lbl_date);
            LblTotalCost = itemview.FindViewById<TextView>(Resource.Id.lblscheduledatenonservice);
            PartImage = itemview.FindViewById<ImageView>(Resource.Id.img_header);
            PartNumber = itemview.FindViewById<TextView>(Resource.Id.txt_lblschedule);
            PartName = itemview.FindViewById<TextView>(Resource.Id.txtdate);
            EstimatedUnits = itemview.FindViewById<TextView>(Resource.Id.txt_to_be_complted);
            Units = itemview.FindViewById<TextView>(Resource.Id.txtnameofstoreterritory);
            UnitCost = itemview.FindViewById<TextView>(Resource.Id.notempty);
            TotalCost = itemview.FindViewById<TextView>(Resource.Id.noenodsery);

            // The calendar icon and the rounded image background do not depend on the part, so
            // they are applied once when the holder is created rather than on each bind.
            AndroidHelper.FontIcons.SetDrawableLeftIcon(itemview.Context, this.PartsDate,
                                           Resource.String.quarevik_calendar,
                                           Resource.Color.color_on_background,
                                           16, "quarevik.ttf");

            CustomColor.SetRoundedImageView(itemview.Context, PartImage, Android.Graphics.Drawables.ShapeType.Rectangle, 45,
                                            Resource.Color.color_background_header_image, Resource.Color.color_primary, 0);

            // LayoutPosition is read when the tap happens, not when the handler is attached, so a
            // recycled holder reports its current row.
            itemview.Click += (sender, e) => listener(base.LayoutPosition);
            itemview.LongClick += (sender, e) => longClickListener(base.LayoutPosition);
        }
    }
}
