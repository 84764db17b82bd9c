using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;

namespace WelveVo.Droid
{
    /// <summary>
    /// Shows a service request's custom fields read-only and opens EditUDFActivity to edit them,
    /// like WOUDFFragment does for work orders. Tapping opens the editor only when the request may
    /// be edited (canEdit) and the user may modify requests (isUserAllowed).
    /// </summary>
    public class SRUDFFragment : Android.Support.V4.App.Fragment
    {
        private const int RequestEditUDF = 234;
        private LinearLayout linearSRUDF;
        private TextView txtEdit;
        private TextView txtEmpty;
        private FrameLayout frameLayout;
        private ServiceRequestVM serviceRequest;
        private bool canEdit = true;
        private bool isUserAllowed = false;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public SRUDFFragment()
        {
        }
        public SRUDFFragment(ServiceRequestVM _serviceRequest, bool _canEdit, bool isUserAllowed)
        {
            this.serviceRequest = _serviceRequest;
            this.canEdit = _canEdit;
            this.isUserAllowed = isUserAllowed;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.wodetail_ud_fragment, container, false);
            try
            {
                InItViews(view);
                SetData();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        private void InItViews(View view)
        {
            linearSRUDF = view.FindViewById<LinearLayout>(Resource.Id.linearEdit);
            txtEdit = view.FindViewById<TextView>(Resource.Id.txtEdit);
            txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
            frameLayout = view.FindViewById<FrameLayout>(Resource.Id.frameLayout);
            linearSRUDF.Click += (sender, e) =>
            {
                try
                {
                    if (canEdit && isUserAllowed)
                    {
                        var intent = new Intent(Activity, typeof(EditUDFActivity));
                        intent.PutExtra("serviceRequest", JsonConvert.SerializeObject(serviceRequest));
                        intent.PutExtra("status", serviceRequest.SRStatus);
                        StartActivityForResult(intent, RequestEditUDF);
                    }
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        /// <summary>
        /// Styles the edit label from canEdit, hides it without permission, and shows the custom
        /// fields read-only in the frame, or the empty text when the request has none.
        /// </summary>
        private void SetData()
        {
            try
            {
                if (canEdit)
                {
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.quarevik_desktop, Resource.Color.colorPrimary, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.RoyalBlue);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.quarevik_desktop, Resource.Color.link_light, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
                }
                txtEdit.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

                if (serviceRequest.CustomFields != null && serviceRequest.CustomFields.Any())
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                    frameLayout.Visibility = ViewStates.Visible;
                    linearSRUDF.Enabled = true;
                    // Replaced under a fixed tag, so each SetData swaps the child instead of
                    // stacking copies.
                    ChildFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.frameLayout, new CustomFieldsFragment(serviceRequest.CustomFields, false), "SREditCustomFields")
                        .Commit();
                }
                else
                {
                    txtEmpty.Visibility = ViewStates.Visible;
                    frameLayout.Visibility = ViewStates.Gone;
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.quarevik_desktop, Resource.Color.link_light, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
                    // Nothing to edit, so the row cannot be tapped.
                    linearSRUDF.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// An OK result from the editor carries the edited request; this page redraws from it and
        /// hands it to the parent detail screen, which refreshes the other tabs.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if (resultCode == (int)Result.Ok && requestCode == RequestEditUDF && data != null)
                {
                    // SRDetailFragment reads edited requests under "servicerequest"; the key sent
                    // to the editor is "serviceRequest", so both are accepted.
                    string json = data.GetStringExtra("servicerequest");
                    if (string.IsNullOrEmpty(json)) json = data.GetStringExtra("serviceRequest");
                    var edited = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<ServiceRequestVM>(json);
                    if (edited != null)
                    {
                        serviceRequest = edited;
                        SetData();
                        if (ParentFragment is SRDetailFragment parent)
                        {
                            parent.RefreshFragment(serviceRequest);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Takes a newer request and edit flag from the pager. Ignored while there is no view,
        /// since SetData writes to the views.
        /// </summary>
        internal void UpdateSR(ServiceRequestVM serviceRequestVM, bool canEdit)
        {
            try
            {
                this.canEdit = canEdit;
                serviceRequest = serviceRequestVM;
                if (View != null)
                {
                    SetData();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
