/*
 * Offers three actions in a bottom sheet for a work order list: create a new work order, open the
 * quick-pick screen, or cancel. OnCreateView finds the three labels, sets their icons and attaches
 * click handlers. Create calls OnAddNewWorkOrder on the target fragment when that target is a
 * WorkOrderListFragment. Quick pick starts WOQuickPickActivity for a result through the target
 * fragment when there is one. Every path closes the sheet.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Services;
using System;

namespace WelveVo.Droid
{
    public class WorkOrderCreateFragment : BottomSheetDialogFragment
    {
        internal bool fromHotSpotAddNew = false;
        private TextView txtWOCreate;
        private TextView txtWOQuickPick;
        private TextView txtCancel;
        WorkOrderService workOrderService;

        public WorkOrderCreateFragment()
        {
            workOrderService = WorkOrderService.Instance;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.work_order_create_fragment, container, false);
            try
            {
                // SetViews attaches handlers to the fields that InitViews sets, so the order
                // matters.
                InitViews(view);
                SetViews();
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }

        private void InitViews(View view)
        {
            try
            {
                txtWOCreate = view.FindViewById<TextView>(Resource.Id.txtWOCreate);
                txtWOQuickPick = view.FindViewById<TextView>(Resource.Id.txtWOQuickPick);
                txtCancel = view.FindViewById<TextView>(Resource.Id.txtCancel);

                FontIcons.SetDrawableLeftIcon(this.Activity, txtWOCreate, Resource.String.material_plus, Resource.Color.accent, 16, "quarevik.ttf");
                // Quick pick uses a drawable resource, while the other two labels use glyphs from
                // the icon font.
                txtWOQuickPick.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.material_flash, 0, 0, 0);
                FontIcons.SetDrawableLeftIcon(this.Activity, txtCancel, Resource.String.material_close, Resource.Color.accent, 16, "quarevik.ttf");

            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void SetViews()
        {
            try
            {
                txtWOCreate.Click += async (sender, e) =>
                {
                    // The target fragment is set by whoever opens the sheet; without one, the
                    // create action only closes the sheet.
                    var fragment = this.TargetFragment;

                    if (fragment != null)
                    {
                        // Any other type of target is skipped, and the sheet still closes.
                        if (fragment is WorkOrderListFragment)
                            await ((WorkOrderListFragment)fragment).OnAddNewWorkOrder();
                    }

                    // Because the call is awaited, the dismiss runs only after the new work order
                    // step finishes, and the null check covers a dialog that is already gone.
                    this.Dialog?.Dismiss();
                };

                txtWOQuickPick.Click += (sender, e) =>
                {
                    var intent = new Intent(this.Activity, typeof(WOQuickPickActivity));
                    // The list that asked (request 105) opens the work order the screen hands back.
                    if (TargetFragment != null) TargetFragment.StartActivityForResult(intent, TargetRequestCode); else StartActivity(intent);
                    // The activity is launched before the sheet closes.
                    this.Dialog.Dismiss();
                };

                txtCancel.Click += (sender, e) =>
                {
                    this.Dialog.Dismiss();
                };
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
