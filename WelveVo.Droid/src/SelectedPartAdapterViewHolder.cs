/*
 * Wires up one list row that shows a part with an estimated-units field and an actual-units field.
 * Each field has plus and minus buttons. Every edit, step or clearing is reported through the
 * EstUnitChange callback as a ChangePartValue that carries a field key, the row's layout position
 * and the new text. The step buttons never write to the EditTexts themselves; they only report the
 * value that should be shown. The lambdas share two captured strings, EstUnit and EstActualUnit,
 * which hold the last text reported for each field. A barcode click reports only the row position,
 * through BarCodeClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Icu.Util;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelveVo.Models.Common;
using Android.Support.V7.App;
using Android.Support.V4.App;
using Android.Text;
using WelveVo.Droid.AndroidHelper;

namespace WelveVo.Droid
{
    public class SelectedPartAdapterViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        TextView Emptyv { get; set; }
        public TextView BarCode { get; set; }
        public TextView PartNumber { get; set; }
        public TextView PartName { get; set; }
        public TextView Warehouse { get; set; }
        public TextView Location { get; set; }
        public TextView TxtAvailUnits { get; set; }

        public TextView LblEstUnits { get; set; }
        public TextView LblActUnits { get; set; }

        public EditText ETEstUnits { get; set; }
        public EditText ETActUnits { get; set; }

        public TextView TxtEstUnitsInc { get; set; }
        public TextView TxtEstUnitsDec { get; set; }

        public TextView TxtActUnitsInc { get; set; }
        public TextView TxtActUnitsDec { get; set; }

        /// <summary>
        /// Preconditions: the layout must contain every id looked up here, or the first property
        /// use on a missing view throws. The captions list must hold entries for
        /// "ResourceEstimatedUnits" and "ResourceActualUnits". Both callbacks are invoked without
        /// null checks when their events fire.
        /// </summary>
        public SelectedPartAdapterViewHolder(View itemview, List<EntityCaptionVM> captions, Action<ChangePartValue> EstUnitChange, Action<int> BarCodeClick) : base(itemview)
        {
            Emptyv = itemview.FindViewById<TextView>(Resource.Id.empty);
            BarCode = itemview.FindViewById<TextView>(Resource.Id.A2F_barcode);
            // Invisible rather than Gone, so the barcode still takes up its place in the row.
            BarCode.Visibility = ViewStates.Invisible;
            PartNumber = itemview.FindViewById<TextView>(Resource.Id.partnumber);
            PartName = itemview.FindViewById<TextView>(Resource.Id.partname);
            Warehouse = itemview.FindViewById<TextView>(Resource.Id.WHname);
            Location = itemview.FindViewById<TextView>(Resource.Id.locationText);
            TxtAvailUnits = itemview.FindViewById<TextView>(Resource.Id.txtAvailUnits);
            LblEstUnits = itemview.FindViewById<TextView>(Resource.Id.lblEstUnits);
            LblActUnits = itemview.FindViewById<TextView>(Resource.Id.lblActUnits);
            ETEstUnits = itemview.FindViewById<EditText>(Resource.Id.etestunit);
            ETActUnits = itemview.FindViewById<EditText>(Resource.Id.etActestunit);
            TxtEstUnitsInc = itemview.FindViewById<TextView>(Resource.Id.txtestunitinc);
            TxtEstUnitsDec = itemview.FindViewById<TextView>(Resource.Id.txtestunitdec);
            TxtActUnitsInc = itemview.FindViewById<TextView>(Resource.Id.txtactestunitinc);
            TxtActUnitsDec = itemview.FindViewById<TextView>(Resource.Id.txtactestunitdec);
            // These two strings belong to the holder, not to a data item, so their memory carries
            // over when the holder is recycled for another row. Both start at "0.00", so a first
            // TextChanged that produces exactly "0.00" is not reported.
            var EstUnit = "0.00";
            var EstActualUnit = "0.00";
            // Increment is skipped while the field is blank or whitespace, so an empty field
            // cannot be stepped until it is typed into or reset on focus loss. The position sent
            // is read at click time.
            TxtEstUnitsInc.Click += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ETEstUnits.Text))
                {
                    // The text is read in the current culture; text it cannot read, such as a
                    // lone "-" or ".", counts as 0.
                    double change;
                    double.TryParse(ETEstUnits.Text, out change);
                    change++;
                    ChangePartValue objChange = new ChangePartValue();
                    objChange.key = "ETEstUnits";
                    objChange.position = this.LayoutPosition;
                    // "N2" gives two decimals with group separators in the current culture, e.g.
                    // 1234.5 + 1 becomes "1,235.50". Under an en-US culture, TryParse reads
                    // that back as 1235.5 on the next click.
                    objChange.value = change.ToString("N2");
                    EstUnitChange(objChange);
                }
            };

            // Same steps as the estimated-units increment, applied to the actual-units field and
            // its key.
            TxtActUnitsInc.Click += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ETActUnits.Text))
                {
                    double change;
                    double.TryParse(ETActUnits.Text, out change);
                    change++;
                    ChangePartValue objChange = new ChangePartValue();
                    objChange.key = "ETActUnits";
                    objChange.position = this.LayoutPosition;
                    objChange.value = change.ToString("N2");
                    EstUnitChange(objChange);
                }
            };

            // Decrement has no lower bound: "0.00" becomes -1, which is sent as "-1.00".
            TxtEstUnitsDec.Click += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ETEstUnits.Text))
                {
                    double change;
                    double.TryParse(ETEstUnits.Text, out change);
                    change--;
                    ChangePartValue objChange = new ChangePartValue();
                    objChange.key = "ETEstUnits";
                    objChange.position = this.LayoutPosition;
                    objChange.value = change.ToString("N2");
                    EstUnitChange(objChange);
                }
            };

            // Mirror of the estimated-units decrement for the actual-units field.
            TxtActUnitsDec.Click += (sender, e) =>
            {
                if (!string.IsNullOrWhiteSpace(ETActUnits.Text))
                {
                    double change;
                    double.TryParse(ETActUnits.Text, out change);
                    change--;
                    ChangePartValue objChange = new ChangePartValue();
                    objChange.key = "ETActUnits";
                    objChange.position = this.LayoutPosition;
                    objChange.value = change.ToString("N2");
                    EstUnitChange(objChange);
                }
            };




            ETEstUnits.TextChanged += (sender, e) =>
            {
                // Only changes that insert text are reported; pure deletions have AfterCount 0 and
                // are ignored. For example, backspacing "12" to "1" sends nothing and EstUnit
                // stays "12". Typing "2" again then gives "12", which matches EstUnit, so that
                // edit is not sent either.
                if (e.AfterCount != 0)
                {
                    // The comparison also stops a loop: if the callback receiver writes back the
                    // text just reported, this handler fires again, finds it equal and returns
                    // without calling back.
                    if (!EstUnit.Equals(this.ETEstUnits.Text))
                    {
                        EstUnit = this.ETEstUnits.Text;
                        ChangePartValue objChange = new ChangePartValue();
                        objChange.key = "ETEstUnits";
                        objChange.position = this.LayoutPosition;
                        // Typed text is sent raw, without the "N2" formatting the step buttons
                        // apply, so the receiver gets both forms.
                        objChange.value = this.ETEstUnits.Text;
                        EstUnitChange(objChange);
                    }
                }
            };

            ETEstUnits.AfterTextChanged += (sender, e) =>
            {
            };

            ETActUnits.TextChanged += (sender, e) =>
            {
                if (e.AfterCount != 0)
                {
                    if (!EstActualUnit.Equals(this.ETActUnits.Text))
                    {
                        // Updated before the callback, so a write-back of the same text during the
                        // callback is already recognised as a repeat.
                        EstActualUnit = this.ETActUnits.Text;
                        ChangePartValue objChange = new ChangePartValue();
                        objChange.key = "ETActUnits";
                        objChange.position = this.LayoutPosition;
                        objChange.value = this.ETActUnits.Text;
                        EstUnitChange(objChange);
                    }
                }
            };
            ETActUnits.AfterTextChanged += (sender, e) =>
            {
            };

            // Clearing the field is reported only here, on focus loss, because deletions are
            // ignored by TextChanged. Only a truly empty field is reset: whitespace-only text
            // passes IsNullOrEmpty as non-empty and nothing is sent.
            ETActUnits.FocusChange += (sender, e) =>
            {
                if (!e.HasFocus)
                {
                    var et = (EditText)sender;
                    if (String.IsNullOrEmpty(et.Text))
                    {
                        // The memory is set to "0.00" so that when the receiver writes "0.00"
                        // back, the TextChanged handler treats it as a repeat.
                        EstActualUnit = "0.00";
                        ChangePartValue objChange = new ChangePartValue();
                        objChange.key = "ETActUnits";
                        objChange.position = this.LayoutPosition;
                        objChange.value = "0.00";
                        EstUnitChange(objChange);
                    }
                }
            };

            // Same empty-on-blur reset as the actual-units field, for the estimated-units field.
            ETEstUnits.FocusChange += (sender, e) =>
            {
                if (!e.HasFocus)
                {
                    var et = (EditText)sender;
                    if (String.IsNullOrEmpty(et.Text))
                    {
                        EstUnit = "0.00";
                        ChangePartValue objChange = new ChangePartValue();
                        objChange.key = "ETEstUnits";
                        objChange.position = this.LayoutPosition;
                        objChange.value = "0.00";
                        EstUnitChange(objChange);
                    }
                }
            };
            // All eight decorations go through the helper with a string resource, a color resource
            // and a size. The two increment buttons share one string resource, the two decrement
            // buttons share another, and the step buttons use size 15 where the other views use
            // 16.
            itemview.Context.SetDrawableLeftIcon(Emptyv, Resource.String.quarevik_equipmentlist, Resource.Color.defcolor, 16);
            itemview.Context.SetDrawableLeftIcon(BarCode, Resource.String.quarevik_equipmentlist, Resource.Color.defcolor, 16);
            itemview.Context.SetDrawableLeftIcon(Warehouse, Resource.String.quarevik_warehouse, Resource.Color.greentext, 16);
            itemview.Context.SetDrawableLeftIcon(Location, Resource.String.quarevik_locations, Resource.Color.greentext, 16);
            itemview.Context.SetDrawableLeftIcon(TxtEstUnitsInc, Resource.String.quarevik_unselect, Resource.Color.defcolor, 15);
            itemview.Context.SetDrawableLeftIcon(TxtActUnitsInc, Resource.String.quarevik_unselect, Resource.Color.defcolor, 15);
            itemview.Context.SetDrawableLeftIcon(TxtEstUnitsDec, Resource.String.quarevik_subtrack, Resource.Color.defcolor, 15);
            itemview.Context.SetDrawableLeftIcon(TxtActUnitsDec, Resource.String.quarevik_subtrack, Resource.Color.defcolor, 15);

            // FirstOrDefault returns null when no caption matches, and reading Caption from it
            // then throws a NullReferenceException inside the constructor.
            LblEstUnits.Text = captions.FirstOrDefault(s => s.Field == "ResourceEstimatedUnits").Caption;
            LblActUnits.Text = captions.FirstOrDefault(s => s.Field == "ResourceActualUnits").Caption;
            // LayoutPosition is read when the click happens, so the reported index follows the row
            // after items are inserted or removed above it. The same holds for every position set
            // in the handlers above.
            BarCode.Click += (sender, e) =>
            {
                BarCodeClick(this.LayoutPosition);
            };
        }
    }

    /// <summary>
    /// Message passed to EstUnitChange. As built here, key is "ETEstUnits" or "ETActUnits",
    /// position is the holder's layout position, and value is raw typed text, an "N2"-formatted
    /// step result, or "0.00" after a cleared field loses focus.
    /// </summary>
    public class ChangePartValue
    {
        public string key { get; set; }
        public int position { get; set; }
        public string value { get; set; }
    }
}
