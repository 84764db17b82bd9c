using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.App;
using FluentValidation.Results;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    /// <summary>
    /// Small pieces shared by the record edit screens (service request, address, customer, asset,
    /// meter reading, inspection, assessment and employee pickers): captions with a local
    /// fallback, the toolbar, master-address copying and the yes/no confirmation as a task.
    /// </summary>
    internal static class RecordScreenHelper
    {
        /// <summary>
        /// The server's view caption when one is configured, otherwise the app's own string.
        /// </summary>
        public static string Caption(Context context, string module, string key, int fallbackResId)
        {
            return QuarevikAMCaption.Get(module, key).ToLabel(key, context.GetString(fallbackResId));
        }

        /// <summary>
        /// The entity caption of a field (required flag, length, message), or null when the
        /// server sent none for it.
        /// </summary>
        public static EntityCaptionVM EntityCaption(IEnumerable<EntityCaptionVM> captions, string field)
        {
            return captions == null ? null : captions.FirstOrDefault(c => c.Field == field);
        }

        /// <summary>
        /// Adds the caption's rules for one property; a field the server does not describe gets
        /// no rule.
        /// </summary>
        public static void AddRule<T, U>(QuarevikValidator<T> validator, System.Linq.Expressions.Expression<Func<T, U>> property, IEnumerable<EntityCaptionVM> captions, string field)
        {
            var caption = EntityCaption(captions, field);
            if (caption != null)
            {
                validator.AddValidations(property, caption);
            }
        }

        public static IEnumerable<string> Messages(ValidationResult result)
        {
            return result.Errors.Select(e => e.ErrorMessage);
        }

        public static string Required(Context context, string fieldCaption)
        {
            return context.GetString(Resource.String.rec_msg_required).Replace("{0}", fieldCaption);
        }

        /// <summary>
        /// Sets up the screen's toolbar the way the other edit screens do: white title, back arrow
        /// that closes the screen without a result.
        /// </summary>
        public static Android.Support.V7.Widget.Toolbar SetToolbar(AppCompatActivity activity, int toolbarId, string title)
        {
            var toolbar = activity.FindViewById<Android.Support.V7.Widget.Toolbar>(toolbarId);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = title;
            activity.SetSupportActionBar(toolbar);
            if (activity.SupportActionBar != null)
            {
                activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            toolbar.NavigationClick += delegate
            {
                activity.Finish();
            };
            CustomColor.SetToolbarBgColor(activity, Resource.Color.clrPrimary, toolbar);
            return toolbar;
        }

        /// <summary>
        /// The picked master address replaces the street, city and zip. AddressText is cleared so
        /// AddressVM.Address is composed from the parts again.
        /// </summary>
        public static void ApplyMasterAddress(AddressVM address, MasterAddressVM master)
        {
            if (address == null || master == null || master.MasterAddressID <= 0)
            {
                return;
            }
            address.AddressText = null;
            address.Address1 = master.Address;
            address.City = string.IsNullOrEmpty(master.City) ? address.City : master.City;
            address.Zip = string.IsNullOrEmpty(master.Zip) ? address.Zip : master.Zip;
        }

        /// <summary>
        /// A new address gets the company's default city, state and country where it has none.
        /// </summary>
        public static void ApplyDefaults(AddressVM address)
        {
            var lookupService = WelveVo.Services.LookupService.Instance;
            if (string.IsNullOrEmpty(address.City)) address.City = lookupService.GetCompanyOption("DefaultCity");
            if (string.IsNullOrEmpty(address.State)) address.State = lookupService.GetCompanyOption("DefaultState");
            if (string.IsNullOrEmpty(address.Country)) address.Country = lookupService.GetCompanyOption("DefaultCountry");
        }

        /// <summary>
        /// The row picked in a spinner, or null for the blank row: option lists (status, priority)
        /// are matched by OptionID, the others by Id.
        /// </summary>
        public static LookupVM Selected(Android.Widget.Spinner spinner, List<LookupVM> items, bool byOption)
        {
            int position = spinner.SelectedItemPosition;
            if (position < 0 || position >= items.Count)
            {
                return null;
            }
            var item = items[position];
            return byOption ? (string.IsNullOrEmpty(item.OptionID) ? null : item) : (item.Id > 0 ? item : null);
        }

        /// <summary>
        /// Opens the employee list; the pick comes back as "employee" under requestCode.
        /// </summary>
        public static void OpenEmployeePicker(Android.App.Activity activity, int requestCode, IList<LookupVM> employees, int? selected, string title)
        {
            try
            {
                Intent intent = new Intent(activity, typeof(EmployeeActivity));
                intent.PutExtra("toolbarTitle", title);
                intent.PutExtra("empList", JsonConvert.SerializeObject(employees));
                intent.PutExtra("selected", selected ?? 0);
                activity.StartActivityForResult(intent, requestCode);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Shows the confirmation and completes with true for OK, false for cancel.
        /// </summary>
        public static Task<bool> Confirm(Android.App.Activity context, string message, string title)
        {
            var answer = new TaskCompletionSource<bool>();
            DialogAlert.ShowConfirmation(context, message, title, () => answer.TrySetResult(true), () => answer.TrySetResult(false));
            return answer.Task;
        }

        public static string FormatDate(DateTime? date)
        {
            return date == null ? string.Empty : string.Format("{0:g}", date.Value);
        }

        /// <summary>
        /// Parses a number typed with either the device's or the invariant culture.
        /// </summary>
        public static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value)
                || double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }
}
