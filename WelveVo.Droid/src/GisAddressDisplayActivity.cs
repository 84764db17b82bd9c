/*
 * Shows a tapped map address in a bottom sheet and, for the service-request module, lets the user
 * start a new service request with that address filled in. The fragment's arguments supply the
 * module name, address and coordinates, and OnCreateView fills the view and wires two controls
 * from them. The create control fetches the next request number from ServiceRequestService and
 * adds the address, a GIS flag and the serialized request to the same arguments bundle. It then
 * launches ServiceRequestAddActivity from the host activity and dismisses the sheet.
 */
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Services;
using System;
using Esri.ArcGISRuntime.Geometry;
using Android.Runtime;
using Android.Graphics;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using Android.Support.V4.App;
using Newtonsoft.Json;
using Android.Support.Design.Widget;

namespace WelveVo.Droid
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, Label = "GisAddressDisplayActivity")]
    public class GisAddressDisplayActivity : BottomSheetDialogFragment
    {       
        /// <summary>
        /// The shared ServiceRequestService instance, taken once in the constructor.
        /// </summary>
        ServiceRequestService srService;
        TextView BtnClose, BtnCreateSR;
        TextView txtAddress;
        string moduleName;
        int x, y;
        /// <summary>
        /// Starts empty, so the address text stays blank when no arguments are given.
        /// </summary>
        string address = "";

        public GisAddressDisplayActivity()
        {
            srService = ServiceRequestService.Instance;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The style is set in OnCreate, before the dialog and view are created.
            SetStyle(StyleNormal, Resource.Style.CustomBottomSheetDialogFragment);
        }

         public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater,  Android.Views.ViewGroup container, Bundle savedInstanceState)
         {
            Android.Views.View view = inflater.Inflate(Resource.Layout.bootomsheet_map_address_display, container, false);

            try
            {
                Bundle dataBundle = Arguments;
                BtnClose = view.FindViewById<TextView>(Resource.Id.imgswitch);
                BtnCreateSR = view.FindViewById<TextView>(Resource.Id.BtnCreateSR);
                txtAddress = view.FindViewById<TextView>(Resource.Id.txtAddress);

                // Without arguments, moduleName stays null and the coordinates stay 0.
                if (dataBundle != null)
                {
                    moduleName = dataBundle.GetString("moduleName");
                    address = dataBundle.GetString("address");
                    x = dataBundle.GetInt("x");
                    y = dataBundle.GetInt("y");
                }

                txtAddress.Text = address;

                // The create control is hidden unless the module check below shows it.
                BtnCreateSR.Visibility = ViewStates.Invisible;

                // A null moduleName fails both tests, so the handler is attached only when
                // arguments exist; that is why it can use dataBundle without a null check.
                if (moduleName == "" || moduleName == "ServiceRequest")
                {
                    BtnCreateSR.Visibility = ViewStates.Visible;

                    BtnCreateSR.Click += async (sender, e) =>
                    {
                        try
                        {
                            // The next number comes from an awaited service call; a failure is
                            // caught and shown, and the sheet stays open.
                            var nextNumber = await srService.GetNextNumber();

                            ServiceRequestVM serVM = new ServiceRequestVM();
                            serVM.SRNumber = nextNumber.NextID;

                            var intent = new Intent(Activity, typeof(ServiceRequestAddActivity));
                            // The extras are written into the fragment's own arguments bundle,
                            // which then becomes the intent's "data" extra.
                            dataBundle.PutString("selectedSRAddress", address);
                            dataBundle.PutBoolean("isGisModule", true);
                            dataBundle.PutString("serviceRequest", JsonConvert.SerializeObject(serVM));
                            intent.PutExtra("data", dataBundle);
                            // Started from the host activity with request code 712, so the result
                            // goes to that activity, not to this fragment.
                            Activity.StartActivityForResult(intent, 712);
                            Dialog.Dismiss();
                        }
                        catch (Exception ex)
                        {
                            var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };
                }

                // Close only dismisses the sheet and starts nothing.
                BtnClose.Click += (sender, e) =>
                {
                    Dialog.Dismiss();
                };
            }
            catch (Exception ex)
            {
                var failureReason = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, failureReason, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }
    }
}
