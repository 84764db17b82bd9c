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
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Services;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace WelveVo.Droid
{
    /// <summary>
    /// Attaches an existing customer to a service request (SRCustomerFragment, request 300).
    /// Extras: "SRID" and "toolbarTitle". The customers come from GetCustomers (searched by name,
    /// number or company); the picked one, with the address chosen when it has several, is
    /// attached through CreateSRCustomer. The updated service request goes back as JSON under
    /// "serviceRequest" with Result.Ok.
    /// </summary>
    [Activity(Label = "ExistingCustomerActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class ExistingCustomerActivity : AppCompatActivity
    {
        const int PageSize = 100;
        ServiceRequestService serviceRequestService;
        int srID;
        List<CustomerVM> customers = new List<CustomerVM>();
        ProgressDialog progress;
        SearchView searchView;
        ProgressBar progressBar;
        TextView txtEmpty;
        ListView lvCustomers;

        public ExistingCustomerActivity()
        {
            serviceRequestService = ServiceRequestService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_existing_customer);
                srID = Intent.GetIntExtra("SRID", 0);
                string title = Intent.GetStringExtra("toolbarTitle");
                RecordScreenHelper.SetToolbar(this, Resource.Id.existingCustomerToolbar,
                    string.IsNullOrWhiteSpace(title) || title == "TitleSelectCustomer" ? GetString(Resource.String.rec_title_select_customer) : title);
                searchView = FindViewById<SearchView>(Resource.Id.searchExistingCustomer);
                progressBar = FindViewById<ProgressBar>(Resource.Id.progressExistingCustomer);
                txtEmpty = FindViewById<TextView>(Resource.Id.txtExistingCustomerEmpty);
                lvCustomers = FindViewById<ListView>(Resource.Id.lvExistingCustomers);
                searchView.QueryHint = GetString(Resource.String.rec_hint_search);
                searchView.QueryTextSubmit += async (sender, e) =>
                {
                    await LoadCustomers(e.NewText);
                };
                searchView.QueryTextChange += async (sender, e) =>
                {
                    // Clearing the box brings the whole list back.
                    if (string.IsNullOrEmpty(e.NewText))
                    {
                        await LoadCustomers(string.Empty);
                    }
                };
                lvCustomers.ItemClick += (sender, e) =>
                {
                    try
                    {
                        PickAddress(customers[e.Position]);
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                _ = LoadCustomers(string.Empty);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async System.Threading.Tasks.Task LoadCustomers(string search)
        {
            try
            {
                progressBar.Visibility = ViewStates.Visible;
                var request = new DataSourceRequest { PageSize = PageSize };
                if (!string.IsNullOrWhiteSpace(search))
                {
                    string text = search.Trim();
                    request.CustomFilters.Add(new EntityFilter
                    {
                        IsSearchFilter = true,
                        Logic = "OR",
                        CustomFilters = new List<EntityFilterItem>
                        {
                            new EntityFilterItem { Property = new string[] { "CustomerName" }, Operator = OperatorComparer.Contains, Value = text, FilterType = "Search", FilterName = text },
                            new EntityFilterItem { Property = new string[] { "CustomerNumber" }, Operator = OperatorComparer.Contains, Value = text, FilterType = "Search", FilterName = text },
                            new EntityFilterItem { Property = new string[] { "CompanyName" }, Operator = OperatorComparer.Contains, Value = text, FilterType = "Search", FilterName = text }
                        }
                    });
                }
                customers = await serviceRequestService.GetCustomers(request) ?? new List<CustomerVM>();
                lvCustomers.Adapter = new ArrayAdapter<string>(this, Resource.Layout.row_record_item, Resource.Id.txtRecordItem, customers.Select(CustomerText).ToList());
                txtEmpty.Visibility = customers.Any() ? ViewStates.Gone : ViewStates.Visible;
                lvCustomers.Visibility = customers.Any() ? ViewStates.Visible : ViewStates.Gone;
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private static string CustomerName(CustomerVM customer)
        {
            if (!string.IsNullOrEmpty(customer.CustomerName))
            {
                return customer.CustomerName;
            }
            string name = string.Join(" ", new[] { customer.CustomerFirstName, customer.CustomerLastName }.Where(s => !string.IsNullOrEmpty(s)));
            return string.IsNullOrEmpty(name) ? customer.CompanyName : name;
        }

        private static string CustomerText(CustomerVM customer)
        {
            string text = string.Join(" - ", new[] { customer.CustomerNumber, CustomerName(customer) }.Where(s => !string.IsNullOrEmpty(s)));
            var address = customer.CustomerAddress != null ? customer.CustomerAddress.FirstOrDefault() : null;
            return address != null && !string.IsNullOrWhiteSpace(address.Address) ? text + "\n" + address.Address.Trim() : text;
        }

        /// <summary>
        /// A customer with several addresses asks which one belongs to this request; with one (or
        /// none) it is attached at once.
        /// </summary>
        private void PickAddress(CustomerVM customer)
        {
            var addresses = customer.CustomerAddress ?? new List<CustomerAddressVM>();
            if (addresses.Count > 1)
            {
                var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                builder.SetTitle(GetString(Resource.String.rec_title_customer_address));
                builder.SetItems(addresses.Select(a => string.Join(" - ", new[] { a.AddressType, (a.Address ?? string.Empty).Trim() }.Where(s => !string.IsNullOrEmpty(s)))).ToArray(), async (sender, e) =>
                {
                    await Attach(customer, addresses[e.Which]);
                });
                builder.Show();
            }
            else
            {
                _ = Attach(customer, addresses.FirstOrDefault());
            }
        }

        private async System.Threading.Tasks.Task Attach(CustomerVM customer, CustomerAddressVM address)
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                var srCustomer = new SRCustomerVM
                {
                    SRID = srID,
                    CustomerID = customer.CustomerID,
                    CustomerFirstName = customer.CustomerFirstName,
                    CustomerLastName = customer.CustomerLastName,
                    Customer = CustomerName(customer),
                    AddressID = address != null && address.AddressID > 0 ? address.AddressID : (int?)null,
                    Address = address,
                    IncidentAddress = false
                };
                ServiceRequestVM serviceRequest = await serviceRequestService.CreateSRCustomer(srID, srCustomer, customer);
                ProgressBarLoader.Dismiss(progress);
                if (serviceRequest == null || !string.IsNullOrEmpty(serviceRequest.ErrorMessage))
                {
                    DialogAlert.ShowErrorMessages(this, new List<string> { serviceRequest != null ? serviceRequest.ErrorMessage : QuarevikAMCaption.Get("Common", "MsgNoExist") }, () => { });
                    return;
                }
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Attach", "Customer"), ToastLength.Short).Show();
                Intent result = new Intent();
                result.PutExtra("serviceRequest", JsonConvert.SerializeObject(serviceRequest));
                SetResult(Result.Ok, result);
                Finish();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
