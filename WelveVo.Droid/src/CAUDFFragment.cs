/*
 * Shows the user-defined custom fields of a condition assessment and lets permitted users open an
 * editor for them. The assessment model and two flags arrive through the constructor. They are
 * written to the saved-state bundle as JSON and booleans, and are read back in OnCreate when the
 * fragment is recreated through the empty constructor. OnCreateView finds the views and calls
 * SetData, which styles the edit link and then either hosts a child CustomFieldsFragment or shows
 * the empty message. Tapping the row starts EditUDFActivity for a result; OnActivityResult applies
 * the returned assessment, redraws, and passes it to the parent CADetailFragment.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace WelveVo.Droid
{

    /// <summary>
    /// A simple <see cref="Android.Support.V4.App.Fragment" /> subclass.
    /// </summary>
    public class CAUDFFragment : Android.Support.V4.App.Fragment
    {
        LinearLayout linearCAUDF;
        TextView txtEdit;
        TextView txtEmpty;
        FrameLayout frameLayout;
        WelveVo.Models.ConditionAssessment.ConditionAssessmentVM conditionAssessmentVM;
        /// <summary>
        /// Decides whether the edit link is shown at all; the row opens the editor only when this
        /// and canEdit are both true.
        /// </summary>
        bool isUserAllowed;

        /// <summary>
        /// Starts as true, and true is also the value used when a restored bundle lacks the canEdit
        /// key.
        /// </summary>
        bool canEdit = true;
        /// <summary>
        /// Parameterless constructor used when the fragment is recreated; the fields are then
        /// filled only from the bundle read in OnCreate, so without a saved bundle the assessment
        /// stays null.
        /// </summary>
        public CAUDFFragment()
        {
        }

        public CAUDFFragment(WelveVo.Models.ConditionAssessment.ConditionAssessmentVM _conditionAssessmentVM, bool _canEdit, bool isUserAllowed)
        {
            this.isUserAllowed = isUserAllowed;
            conditionAssessmentVM = _conditionAssessmentVM;
            canEdit = _canEdit;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Restores state only when the assessment key exists; missing flag keys fall back to
            // canEdit true and isUserAllowed false.
            if (savedInstanceState != null && savedInstanceState.ContainsKey("ConditionAssessment"))
            {
                conditionAssessmentVM = JsonConvert.DeserializeObject<WelveVo.Models.ConditionAssessment.ConditionAssessmentVM>(savedInstanceState.GetString("ConditionAssessment"));
                canEdit = savedInstanceState.GetBoolean("canEdit", true);
                isUserAllowed = savedInstanceState.GetBoolean("isUserAllowed", false);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutString("ConditionAssessment", JsonConvert.SerializeObject(conditionAssessmentVM));
            outState.PutBoolean("canEdit", canEdit);
            outState.PutBoolean("isUserAllowed", isUserAllowed);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated outside the try, so a view is still returned even if setup throws and the
            // error dialog is shown instead.
            var view = inflater.Inflate(Resource.Layout.fragment_ca_editudf, container, false);
            try
            {
                InItViews(view);
                SetData();
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }
        /// <summary>
        /// Sets the data.
        /// </summary>
        void SetData()
        {
            try
            {
                if (canEdit)
                {
                    // Blue icon and text mark the link as active, and black icon with light gray
                    // text mark it as dimmed; whether the link is visible is decided separately by
                    // isUserAllowed below.
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.Icon_Edit, Color.RoyalBlue, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.RoyalBlue);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.Icon_Edit, Color.Black, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
                }

                txtEdit.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                if (conditionAssessmentVM.CustomFields.Any())
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                    frameLayout.Visibility = ViewStates.Visible;
                    // Replace swaps out any CustomFieldsFragment left in the container by an
                    // earlier SetData call, so redraws after an edit do not stack copies.
                    FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();
                    // The child gets a new list built with ToList from the current fields.
                    transaction.Replace(Resource.Id.frame_container_detail, new CustomFieldsFragment(conditionAssessmentVM.CustomFields.ToList(), false), "CAEditCustomFields");
                    transaction.Commit();
                }
                else
                {
                    // With no fields, the edit link is dimmed whatever canEdit says, and the row
                    // is disabled.
                    txtEmpty.Visibility = ViewStates.Visible;
                    frameLayout.Visibility = ViewStates.Gone;
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.Icon_Edit, Color.Black, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
                    linearCAUDF.Enabled = false;
                }
            }
            catch (Exception ex)
            {

                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Inits the views.
        /// </summary>
        /// <param name="view">The view.</param>
        void InItViews(View view)
        {
            try
            {
                linearCAUDF = view.FindViewById<LinearLayout>(Resource.Id.linearCAUDF);
                txtEdit = view.FindViewById<TextView>(Resource.Id.txtEdit);
                txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.frame_container_detail);
                // The handler reads the fields when tapped, so the assessment sent is the latest
                // one set by UpdateAssessment or an edit result.
                linearCAUDF.Click += (sender, e) =>
                 {
                     try
                     {
                         if (canEdit && isUserAllowed)
                         {
                             Intent intentStatus = new Intent(Activity, typeof(EditUDFActivity));
                             // The editor receives the whole assessment as JSON under the same key
                             // that OnActivityResult reads back.
                             intentStatus.PutExtra("ConditionAssessment", JsonConvert.SerializeObject(conditionAssessmentVM));
                             intentStatus.PutExtra("status", conditionAssessmentVM.CAStatus);
                             // This request code must match the check in OnActivityResult, or the
                             // returned assessment is ignored.
                             StartActivityForResult(intentStatus, (int)((int)RequestCode.RequestRefreshData));
                         }
                     }
                     catch (Exception ex)
                     {
                         var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                         DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                     }

                 };
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Only swaps the model; nothing is redrawn until SetData runs again, for example on the
        /// next OnCreateView, and this value is what OnSaveInstanceState saves.
        /// </summary>
        internal void UpdateAssessment(WelveVo.Models.ConditionAssessment.ConditionAssessmentVM assessmentVM)
        {
            conditionAssessmentVM = assessmentVM;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Cancelled results and other request codes are ignored.
                if (resultCode == (int)Android.App.Result.Ok && requestCode == (int)RequestCode.RequestRefreshData)
                {
                    var result = JsonConvert.DeserializeObject<WelveVo.Models.ConditionAssessment.ConditionAssessmentVM>(data.GetStringExtra("ConditionAssessment"));
                    // A null deserialization result leaves the current assessment and the display
                    // unchanged.
                    if (result != null)
                    {
                        conditionAssessmentVM = result;
                        SetData();
                        // A direct cast: a parent of another type throws InvalidCastException,
                        // which lands in the catch below, while having no parent gives null and
                        // skips the refresh.
                        CADetailFragment fragment = (CADetailFragment)ParentFragment;
                        if (fragment != null)
                        {
                            fragment.RefreshFragment(conditionAssessmentVM);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
