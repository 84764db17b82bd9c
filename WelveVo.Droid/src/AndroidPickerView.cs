/*
 * Binds lists of LookupVM options to Android Spinner controls through an ArrayAdapter and can
 * preselect one entry by its OptionID or by a substring of its Text. Each instance keeps one
 * option list that starts with a blank entry at position 0; the two Set methods differ only in
 * their item layout and in how they apply the selection. Both return the list the adapter ended up
 * bound to.
 */
using System;
using Android.Widget;
using Android.Util;
using Android.Content;
using System.Collections.Generic;
using WelveVo.Models.Common;
using AlertDialog = Android.App.AlertDialog;
using System.Linq;
using Android.Views;

namespace WelveVo.Droid
{
    public class AndroidPickerView
    {
        Context _context;
        /// <summary>
        /// Kept across calls, so a second call with setDefaultValue left true appends after the
        /// options added by the first call.
        /// </summary>
        List<LookupVM> _options;
        public AndroidPickerView(Context context)
        {
            _context = context;
            _options = new List<LookupVM>();
            // The blank entry (Id 0, empty Text) sits at position 0 so the spinner can show
            // nothing chosen; its empty Text never contains a non-empty search value.
            _options.Add(new LookupVM { Id = 0, Text = String.Empty });
        }
        public List<LookupVM> SetStatusPicker(Spinner spinner, List<LookupVM> options, string selectedValue = "", bool setDefaultValue = true, bool matchByOptionId = false)
        {
            // True appends the caller's options after the existing list; false binds the caller's
            // own list instance, dropping the blank entry.
            if (setDefaultValue)
                _options.AddRange(options);
            else
                _options = options;

            var aa = new ArrayAdapter<LookupVM>(_context, Resource.Layout.spinner_item, Resource.Id.spinnerItemVal, _options);
            aa.SetDropDownViewResource(Resource.Layout.spinner_item);
            spinner.Adapter = aa;
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                int index = -1;
                if (matchByOptionId)
                    index =_options.FindIndex(r => r.OptionID == selectedValue);
                else
                    index = _options.FindIndex(r => r.Text.Contains(selectedValue));
                if (index != -1)
                    spinner.SetSelection(index);
            }
            return _options;
        }

        public List<LookupVM> SetPicker(Spinner spinner, List<LookupVM> options, string selectedValue = "", bool setDefaultValue = true, bool matchByOptionId = false)
        {
            if (setDefaultValue)
                _options.AddRange(options);
            else
                _options = options;

            var aa = new ArrayAdapter<LookupVM>(_context, Resource.Layout.spinner_item_filter, Resource.Id.spinnerItemFilterVal, _options);
            aa.SetDropDownViewResource(Resource.Layout.spinner_item_filter);
            spinner.Adapter = aa;
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                int index = -1;
                if (matchByOptionId)
                    index =_options.FindIndex(r => r.OptionID == selectedValue);
                else
                    index = _options.FindIndex(r => r.Text.Contains(selectedValue));
                if (index != -1)
                {
                    spinner.Selected = false;
                    // The false argument turns off the scroll animation when jumping to the entry.
                    spinner.SetSelection(index, false);
                }
            }
            return _options;
        }
    }
}
