/*
 * Edits one address in five text fields and can replace it with an entry picked from the master
 * address list in another activity. On save it returns the trimmed address. OnCreate turns the
 * incoming JSON into an address, fills in a one-line text or defaults where needed, and shows it.
 * SaveAsync reads the fields back into that same object and requires a first line. It checks the
 * street against the master list unless the street is the one just applied from the picker. The
 * masterStreet field links OnActivityResult to SaveAsync.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Edits a service request's incident address (SRInfoFragment `editAdress`, code
    /// SRAddressEdit). The address comes as JSON under "address"; it can be typed or taken from
    /// the master address list (AddressPickerActivity, entity "Address"). A typed street that the
    /// master list does not know is saved only after the user confirms. The edited address goes
    /// back as JSON under "updateAddress" with Result.Ok; the caller saves the request.
    /// </summary>
    [Activity(Label = "AddresEditActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class AddresEditActivity : AppCompatActivity
    {
        /// <summary>
        /// Request code for the master address picker, checked in OnActivityResult.
        /// </summary>
        const int RequestMasterAddress = 100;
        LookupService lookupService;
        /// <summary>
        /// The single object being edited: ReadAddress writes into it, and SaveAsync serializes it.
        /// </summary>
        AddressVM address;
        /// <summary>The street last taken from the master list; it needs no further check.</summary>
        string masterStreet;
        ProgressDialog progress;
        EditText edtLine1, edtLine2, edtCity, edtState, edtZip;

        public AddresEditActivity()
        {
            lookupService = LookupService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_address_edit);
                RecordScreenHelper.SetToolbar(this, Resource.Id.addressEditToolbar,
                    RecordScreenHelper.Caption(this, "ServiceRequest", "TitleEditAddress", Resource.String.rec_title_edit_address));
                // A missing or empty extra leaves address null, and an empty AddressVM is used
                // instead.
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("address")))
                {
                    address = JsonConvert.DeserializeObject<AddressVM>(Intent.GetStringExtra("address"));
                }
                if (address == null)
                {
                    address = new AddressVM();
                }
                // An address known only as one line of text (from the map, say) is shown as its
                // street so it can be corrected.
                if (string.IsNullOrEmpty(address.Address1) && !string.IsNullOrEmpty(address.AddressText))
                {
                    address.Address1 = address.AddressText;
                }
                // Defaults are applied only to a new address (id 0) that has no street, so
                // existing records are never overwritten.
                if (address.AddressID == 0 && string.IsNullOrEmpty(address.Address1))
                {
                    RecordScreenHelper.ApplyDefaults(address);
                }
                InitViews();
                ShowAddress();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InitViews()
        {
            edtLine1 = FindViewById<EditText>(Resource.Id.edtAddressLine1);
            edtLine2 = FindViewById<EditText>(Resource.Id.edtAddressLine2);
            edtCity = FindViewById<EditText>(Resource.Id.edtAddressCity);
            edtState = FindViewById<EditText>(Resource.Id.edtAddressState);
            edtZip = FindViewById<EditText>(Resource.Id.edtAddressZip);
            FindViewById<Button>(Resource.Id.btnPickMasterAddress).Click += (sender, e) =>
            {
                try
                {
                    Intent intent = new Intent(this, typeof(AddressPickerActivity));
                    intent.PutExtra("entity", "Address");
                    StartActivityForResult(intent, RequestMasterAddress);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            // SaveAsync can throw after showing its dialog, for example during the master list
            // check, so the dialog is dismissed here.
            FindViewById<Button>(Resource.Id.btnSaveAddress).Click += async (sender, e) =>
            {
                try
                {
                    await SaveAsync();
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        private void ShowAddress()
        {
            edtLine1.Text = address.Address1;
            edtLine2.Text = address.Address2;
            edtCity.Text = address.City;
            edtState.Text = address.State;
            edtZip.Text = address.Zip;
        }

        private void ReadAddress()
        {
            address.AddressText = null;
            // Each field is trimmed, and a null text stays null.
            address.Address1 = edtLine1.Text?.Trim();
            address.Address2 = edtLine2.Text?.Trim();
            address.City = edtCity.Text?.Trim();
            address.State = edtState.Text?.Trim();
            address.Zip = edtZip.Text?.Trim();
        }

        private async System.Threading.Tasks.Task SaveAsync()
        {
            ReadAddress();
            // Because ReadAddress trims, a first line made only of spaces counts as empty.
            if (string.IsNullOrEmpty(address.Address1))
            {
                DialogAlert.ShowErrorMessages(this, new List<string> { RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_address1)) }, () => { });
                return;
            }
            if (address.Address1 != masterStreet)
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                bool known = await lookupService.IsValidMasterAddress(address.Address1);
                ProgressBarLoader.Dismiss(progress);
                // An unknown street goes back only if the user confirms; declining leaves the
                // screen open with the edits in place.
                if (!known && !await RecordScreenHelper.Confirm(this, GetString(Resource.String.rec_msg_address_not_master), GetString(Resource.String.rec_title_address_check)))
                {
                    return;
                }
            }
            // The intent carries only the extra, and the caller reads "updateAddress" from it.
            Intent result = new Intent();
            result.PutExtra("updateAddress", JsonConvert.SerializeObject(address));
            SetResult(Result.Ok, result);
            Finish();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Other request codes, canceled results and empty extras are ignored.
                if (requestCode == RequestMasterAddress && resultCode == Result.Ok && data != null && !string.IsNullOrEmpty(data.GetStringExtra("masterAddress")))
                {
                    var master = JsonConvert.DeserializeObject<MasterAddressVM>(data.GetStringExtra("masterAddress"));
                    // The blank first row of the picker (id -1) means "no address" and changes
                    // nothing.
                    if (master != null && master.MasterAddressID > 0)
                    {
                        // Reading the fields first stores the typed edits in the object, so
                        // ShowAddress does not overwrite them with the older values when it
                        // redraws the fields.
                        ReadAddress();
                        RecordScreenHelper.ApplyMasterAddress(address, master);
                        // Remembered after the master entry is applied, so saving this exact
                        // street skips the master list check.
                        masterStreet = address.Address1;
                        ShowAddress();
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
