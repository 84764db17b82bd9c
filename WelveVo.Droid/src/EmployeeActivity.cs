using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    /// <summary>
    /// Picks one employee (a supervisor or a lead worker) from the lookup list the caller sends.
    /// Extras: "empList" (JSON list of LookupVM), "selected" (the current employee id, 0 for none)
    /// and "toolbarTitle". The pick goes back as JSON under "employee" with Result.Ok; the back
    /// arrow returns nothing.
    /// </summary>
    [Activity(Label = "EmployeeActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class EmployeeActivity : AppCompatActivity
    {
        List<LookupVM> employees = new List<LookupVM>();
        List<LookupVM> shownEmployees = new List<LookupVM>();
        int selectedId;
        EditText edtSearch;
        ListView lvEmployees;
        TextView txtEmpty;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_employee);
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("empList")))
                {
                    // A JSON "null" deserializes to null, which is turned into an empty list.
                    employees = JsonConvert.DeserializeObject<List<LookupVM>>(Intent.GetStringExtra("empList")) ?? new List<LookupVM>();
                }
                // Blank rows (no id) are not employees, so they are never offered.
                employees = employees.Where(e => e != null && e.Id > 0).ToList();
                // The default 0 matches no employee, because ids of 0 or less were removed above.
                // In that case no row is checked.
                selectedId = Intent.GetIntExtra("selected", 0);
                string title = Intent.GetStringExtra("toolbarTitle");
                RecordScreenHelper.SetToolbar(this, Resource.Id.employeeToolbar,
                    string.IsNullOrWhiteSpace(title) ? RecordScreenHelper.Caption(this, "Common", "TitleSelectEmployee", Resource.String.rec_title_select_employee) : title);

                edtSearch = FindViewById<EditText>(Resource.Id.edtEmployeeSearch);
                lvEmployees = FindViewById<ListView>(Resource.Id.lvEmployees);
                txtEmpty = FindViewById<TextView>(Resource.Id.txtEmployeeEmpty);
                // Single choice lets the current employee's row show as checked.
                lvEmployees.ChoiceMode = ChoiceMode.Single;
                edtSearch.TextChanged += (sender, e) =>
                {
                    // The list is rebuilt on every keystroke.
                    ShowEmployees(edtSearch.Text);
                };
                lvEmployees.ItemClick += (sender, e) =>
                {
                    try
                    {
                        // The position indexes the filtered list the adapter was built from.
                        LookupVM employee = shownEmployees[e.Position];
                        Intent result = new Intent();
                        result.PutExtra("employee", JsonConvert.SerializeObject(employee));
                        SetResult(Result.Ok, result);
                        Finish();
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                ShowEmployees(string.Empty);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Case-insensitive match anywhere in the name; the current employee stays checked.
        /// </summary>
        private void ShowEmployees(string filter)
        {
            // The filter is trimmed and only whitespace shows everyone. For example, " ann "
            // matches "Joanna".
            shownEmployees = string.IsNullOrWhiteSpace(filter)
                ? employees.ToList()
                : employees.Where(e => (e.Text ?? string.Empty).IndexOf(filter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            // The adapter is rebuilt from shownEmployees, so row positions always index that list.
            lvEmployees.Adapter = new ArrayAdapter<string>(this, Resource.Layout.row_record_item, Resource.Id.txtRecordItem, shownEmployees.Select(e => e.Text ?? string.Empty).ToList());
            // Positions shift with the filter, so the checked row is looked up again. If the
            // current employee is filtered out, nothing is checked.
            int index = shownEmployees.FindIndex(e => e.Id == selectedId);
            if (index >= 0)
            {
                lvEmployees.SetItemChecked(index, true);
            }
            // The empty text replaces the list when nothing matches.
            txtEmpty.Visibility = shownEmployees.Any() ? ViewStates.Gone : ViewStates.Visible;
            lvEmployees.Visibility = shownEmployees.Any() ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
