using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Widget;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    /// <summary>
    /// Small pieces shared by the work order forms (add/edit work order, task, resource, time,
    /// misc cost, part line and WO asset): spinner binding with a preselected row, and the date
    /// and number text the forms read and write.
    /// </summary>
    internal static class WOFormHelper
    {
        /// <summary>
        /// Dates are shown and read in one invariant pattern, the one WorkOrderVM.UpdateWO parses.
        /// </summary>
        internal const string DateFormat = "MM/dd/yyyy hh:mm tt";

        /// <summary>
        /// Fills the spinner through AndroidPickerView (a blank row 0 first) and selects the first
        /// row that matches. The selection is set again after the current work, because a spinner
        /// selects its first row once a new adapter is laid out. Returns the rows as bound, so a
        /// position from ItemSelected indexes the same list.
        /// </summary>
        internal static List<LookupVM> BindPicker(Context context, Spinner spinner, IEnumerable<LookupVM> items, Func<LookupVM, bool> isSelected)
        {
            var rows = new AndroidPickerView(context).SetPicker(spinner, (items ?? new List<LookupVM>()).ToList(), string.Empty, true, false);
            int index = -1;
            if (isSelected != null)
            {
                for (int i = 1; i < rows.Count; i++)
                {
                    if (isSelected(rows[i]))
                    {
                        index = i;
                        break;
                    }
                }
            }
            if (index > 0)
            {
                spinner.SetSelection(index, false);
                spinner.Post(() => spinner.SetSelection(index, false));
            }
            return rows;
        }

        /// <summary>
        /// Row at a spinner position, or null for the blank row and for positions outside the list.
        /// </summary>
        internal static LookupVM RowAt(List<LookupVM> rows, int position)
        {
            if (rows == null || position <= 0 || position >= rows.Count)
                return null;
            return rows[position];
        }

        internal static string FormatDate(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString(DateFormat, CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// Empty text is no date. Text in the form's pattern is read first, then any invariant
        /// date text.
        /// </summary>
        internal static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            DateTime value;
            if (DateTime.TryParseExact(text.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                return value;
            if (DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                return value;
            return null;
        }

        internal static bool IsValidDate(string text)
        {
            return string.IsNullOrWhiteSpace(text) || ParseDate(text).HasValue;
        }

        /// <summary>
        /// Empty text is no number; text that is not a number is reported through isValid.
        /// </summary>
        internal static double? ParseDouble(string text, out bool isValid)
        {
            isValid = true;
            if (string.IsNullOrWhiteSpace(text))
                return null;
            double value;
            if (double.TryParse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)
                || double.TryParse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
                return value;
            isValid = false;
            return null;
        }

        /// <summary>Shows units times unit cost in the total line (0 while either is not a number).</summary>
        internal static void ShowTotalCost(TextView units, TextView unitCost, TextView totalCost)
        {
            var unitsValue = ParseDouble(units.Text, out bool unitsValid);
            var cost = ParseDouble(unitCost.Text, out bool costValid);
            double total = unitsValid && costValid ? Math.Round(unitsValue.GetValueOrDefault() * cost.GetValueOrDefault(), 2) : 0;
            totalCost.Text = totalCost.Context.GetString(Resource.String.wo_lbl_total_cost) + " $ " + total.ToString("F");
        }

        internal static string FormatNumber(double? value)
        {
            return value.HasValue ? value.Value.ToString("0.##", CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// The entity caption's text for a field, or the fallback when the module has no caption
        /// for it.
        /// </summary>
        internal static string Caption(List<EntityCaptionVM> captions, string field, string fallback)
        {
            var caption = RecordScreenHelper.EntityCaption(captions, field);
            return caption != null && !string.IsNullOrWhiteSpace(caption.Caption) ? caption.Caption : fallback;
        }

        /// <summary>
        /// The message for a field that the entity captions mark as required, or null when the
        /// field is not required or has a value.
        /// </summary>
        internal static string RequiredMessage(List<EntityCaptionVM> captions, string field, bool hasValue)
        {
            var caption = RecordScreenHelper.EntityCaption(captions, field);
            if (caption == null || !caption.IsRequired || hasValue)
                return null;
            return !string.IsNullOrEmpty(caption.IsRequiredMsg) ? caption.IsRequiredMsg : caption.Caption + " is required";
        }
    }
}
