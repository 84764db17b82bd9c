/*
 * Shows a work order's user-defined custom fields inside a nested CustomFieldsFragment and opens
 * EditUDFActivity to edit them. canEdit and isUserAllowed decide whether the edit label shows, how
 * it is coloured and whether tapping the row starts editing, and an empty field list disables the
 * row. An edited work order that comes back under request 234, or one passed in through UpdateWO,
 * replaces the held record and is redrawn through SetData. After an edit, the parent
 * WODetailFragment is refreshed as well.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using WelveVo.Models.Common;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using System;
using WelveVo.Models.WorkOrder;
using Android.Graphics;
using System.Linq;
using Newtonsoft.Json;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace WelveVo.Droid
{
    public class WOUDFFragment : Android.Support.V4.App.Fragment
    {
        private LinearLayout linearWOUDF;
        private TextView txtEdit;
        private TextView txtEmpty;
        private FrameLayout frameLayout;
        private WorkOrderVM workOrder;
        /// <summary>
        /// Starts as true; it can be changed by the constructor and by UpdateWO, and it controls
        /// the label colour and whether a tap starts editing.
        /// </summary>
        private bool canEdit = true;
        private bool isUserAllowed = false;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public WOUDFFragment()
        {
        }
        /// <summary>
        /// Takes the work order to show, whether it can currently be edited, and whether the user
        /// has the edit permission.
        /// </summary>
        public WOUDFFragment(WorkOrderVM _workOrder, bool _canEdit, bool isUserAllowed)
        {
            this.isUserAllowed = isUserAllowed;
            this.workOrder = _workOrder;
            this.canEdit = _canEdit;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.wodetail_ud_fragment, container, false);
            try
            {
                // Views must be found before SetData, which reads and changes all of them.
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
        /// <summary>
        /// InIt Views
        /// </summary>
        /// <param name="view"></param>
        private void InItViews(View view)
        {
            try
            {
                linearWOUDF = view.FindViewById<LinearLayout>(Resource.Id.linearEdit);
                txtEdit = view.FindViewById<TextView>(Resource.Id.txtEdit);
                txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.frameLayout);

                linearWOUDF.Click += (sender, e) =>
                {
                    try
                    {
                        // Editing starts only when both flags are set. The work order goes to
                        // EditUDFActivity as JSON along with its status, and the result comes back
                        // under request 234.
                        if (this.canEdit && this.isUserAllowed)
                        {
                            var intent = new Intent(Activity, typeof(EditUDFActivity));
                            intent.PutExtra("workOrder", JsonConvert.SerializeObject(this.workOrder));
                            intent.PutExtra("status", this.workOrder.WOStatus);
                            this.StartActivityForResult(intent, 234);
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Redraws from the current workOrder and flags, and can be called again after an edit or
        /// an update.
        /// </summary>
        private void SetData()
        {
            try
            {
                // Sets a primary-coloured, blue label when editing is possible, and greyed colours
                // otherwise.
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

                // The edit label shows only when the user has the edit permission.
                if (this.isUserAllowed) txtEdit.Visibility = ViewStates.Visible; else txtEdit.Visibility = ViewStates.Gone;

                if (workOrder.CustomFields.Any())
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                    frameLayout.Visibility = ViewStates.Visible;
                    linearWOUDF.Enabled = true;
                    // Replace swaps out any earlier CustomFieldsFragment in frameLayout, so
                    // repeated SetData calls do not stack copies.
                    FragmentTransaction fragmentTransaction = Activity.SupportFragmentManager.BeginTransaction();
                    fragmentTransaction.Replace(Resource.Id.frameLayout, new CustomFieldsFragment(workOrder.CustomFields, false), "WOEditCustomFields");
                    fragmentTransaction.Commit();
                }
                else
                {
                    // With no custom fields the empty text shows, the label is greyed whatever
                    // canEdit is, and the row is disabled so it cannot be tapped.
                    txtEmpty.Visibility = ViewStates.Visible;
                    frameLayout.Visibility = ViewStates.Gone;
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.quarevik_desktop, Resource.Color.link_light, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
                    linearWOUDF.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// OnActivityResult
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="data"></param>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Only an OK result for request 234 is read; the edited work order comes back as
                // JSON under "workOrder".
                if (resultCode == (int)Result.Ok && requestCode == 234)
                {
                    WorkOrderVM workOrderModel = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workOrder"));
                    if (workOrderModel != null)
                    {
                        this.workOrder = workOrderModel;
                        SetData();
                        // Tells the enclosing detail fragment about the edited work order so it
                        // can redraw; if there is no parent, only this fragment updates.
                        WODetailFragment parentFrag = (WODetailFragment)this.ParentFragment;
                        if (parentFrag != null)
                        {
                            parentFrag.RefreshFragment(this.workOrder);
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
        /// Called from outside to push in a newer work order and edit state. Before this fragment's
        /// view exists the call changes nothing, and both values are dropped.
        /// </summary>
        internal void UpdateWO(WorkOrderVM wOrderModel, bool canEdit)
        {
            try
            {
                if (this.View != null)
                {
                    this.canEdit = canEdit;
                    this.workOrder = wOrderModel;
                    this.SetData();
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
