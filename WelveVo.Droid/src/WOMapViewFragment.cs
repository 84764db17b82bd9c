/*
 * Shows one work order's details in a bottom sheet dialog. The fragment is built with a
 * WorkOrderListVM. OnCreateView inflates the layout, and InitViews looks up each view and sets its
 * default icon. OnActivityCreated then calls SetView, which fills the views from the work order
 * and hides rows whose data is empty. SetView reads the view fields that InitViews assigned, so
 * this order is required. An error in any of these stages is caught and shown to the user in an
 * alert dialog instead of ending the sheet.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Droid
{
    /// <summary>
    /// Bottom sheet with a collapsible extra-details section, which the user opens and closes by
    /// tapping txt_more_detail.
    /// </summary>
    public class WOMapViewFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Source of every value shown on the sheet. It is null when the system recreated the
        /// fragment through the parameterless constructor, and both OnCreate and OnActivityCreated
        /// check for that.
        /// </summary>
        WorkOrderListVM workOrder;
        public TextView txt_status;
        public TextView txt_number, txt_task, txt_date, txt_type, txt_priority;
        public TextView txt_address, txt_address_pin, txt_dept, txt_asset, txt_sup, txt_lead;
        public TextView txt_desc, Lbl_desc, txt_more_detail;
        public RelativeLayout rel_wo_address, rel_wo_Dept, rel_wo_Asset, rel_wo_sup, rel_wo_lead;
        public LinearLayout linear_show_more;

        public WOMapViewFragment(WorkOrderListVM _workOrder)
        {
            workOrder = _workOrder;
        }

        // Used by the system when it recreates the fragment; the work order is then not known.
        public WOMapViewFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // With no work order there is nothing to show, so the sheet closes itself.
            // DismissAllowingStateLoss lets the dismissal be committed even after the instance
            // state has been saved.
            if (workOrder == null)
                DismissAllowingStateLoss();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the dialog fragment attaches the returned view itself.
            View view = inflater.Inflate(Resource.Layout.wo_mapview, container, false);
            try
            {
                // This must run before SetView, which OnActivityCreated calls later and which
                // reads the fields assigned here.
                InitViews(view);
            }
            catch (Exception ex)
            {
                var exceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exceptionMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // When OnCreate has begun dismissing for lack of a work order, the views are left
                // unfilled.
                if (workOrder != null)
                    SetView();
            }
            catch (Exception ex)
            {
                var exceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exceptionMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Fills each view from workOrder. Optional rows are set to Gone so the layout closes up
        /// around them, while the status badge and priority label use Invisible and keep their
        /// space. The whole method runs in one try block, so an exception skips every later step
        /// and shows the error dialog. One example is Color.ParseColor rejecting a color string.
        /// </summary>
        private void SetView()
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(workOrder.WOStatusInitial))
                {
                    txt_status.Visibility = ViewStates.Visible;
                    // The badge shows at most three upper-case characters: "Open" becomes "OPE"
                    // and "ip" becomes "IP".
                    txt_status.Text = workOrder.WOStatusInitial.Length > 3 ? workOrder.WOStatusInitial.Substring(0, 3).ToUpper() : workOrder.WOStatusInitial.ToUpper();
                }
                else
                {
                    txt_status.Text = String.Empty;
                    txt_status.Visibility = ViewStates.Invisible;
                }

                // A stored color tints the badge background and the text is white. Without one,
                // the badge is white with black text.
                if (!String.IsNullOrEmpty(workOrder.WOStatusColor))
                {
                    txt_status.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.ParseColor(workOrder.WOStatusColor));
                    txt_status.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.White));
                }
                else
                {
                    txt_status.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.White);
                    txt_status.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Black));
                }

                txt_task.Text = workOrder.WOMainTask;
                txt_number.Text = workOrder.WONumber;
                if (workOrder.WODate != null)
                {
                    txt_date.Visibility = txt_date.Visibility = ViewStates.Visible;
                    // The date is shown in the device's short date format.
                    txt_date.Text = workOrder.WODate == null ? String.Empty : workOrder.WODate.Value.ToShortDateString();
                }
                else
                    txt_date.Visibility = txt_date.Visibility = ViewStates.Gone;

                if (!String.IsNullOrEmpty(workOrder.WOType))
                {
                    txt_type.Visibility = ViewStates.Visible;
                    txt_type.Text = workOrder.WOType;
                }
                else
                    txt_type.Visibility = ViewStates.Gone;

                // A color from the model replaces the default priority icon set in
                // SetDrawableLeftIcon, and the icon and text both take that color.
                if (!String.IsNullOrEmpty(workOrder.WOPriorityColor))
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txt_priority, Resource.String.wo_map_icon_priority, workOrder.WOPriorityColor, 16);
                    txt_priority.SetTextColor(Color.ParseColor(workOrder.WOPriorityColor));
                }
                else
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txt_priority, Resource.String.wo_map_icon_priority, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
                    txt_priority.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.wo_map_priority_text));
                }

                // The label text falls back from WOPriorityText to WOPriority. If both are empty,
                // the label is invisible but keeps its place.
                if (String.IsNullOrEmpty(workOrder.WOPriorityText) && String.IsNullOrEmpty(workOrder.WOPriority))
                    txt_priority.Visibility = ViewStates.Invisible;
                else
                {
                    txt_priority.Visibility = ViewStates.Visible;
                    txt_priority.Text = !String.IsNullOrEmpty(workOrder.WOPriorityText) ? workOrder.WOPriorityText : workOrder.WOPriority;
                }

                if (!String.IsNullOrEmpty(workOrder.WOAddress))
                {
                    rel_wo_address.Visibility = ViewStates.Visible;
                    txt_address.Text = workOrder.WOAddress;
                }
                else
                    rel_wo_address.Visibility = ViewStates.Gone;

                if (!String.IsNullOrEmpty(workOrder.ParentDivision))
                {
                    rel_wo_Dept.Visibility = ViewStates.Visible;
                    txt_dept.Text = workOrder.ParentDivision;
                }
                else
                    rel_wo_Dept.Visibility = ViewStates.Gone;

                // The asset row needs both an IncompleteAsset object and a non-empty asset name.
                if (workOrder.IncompleteAsset != null && !String.IsNullOrEmpty(workOrder.IncompleteAsset.AssetName))
                {
                    rel_wo_Asset.Visibility = ViewStates.Visible;
                    txt_asset.Text = workOrder.IncompleteAsset.AssetName;
                }
                else
                    rel_wo_Asset.Visibility = ViewStates.Gone;

                if (!String.IsNullOrEmpty(workOrder.Supervisor))
                {
                    rel_wo_sup.Visibility = ViewStates.Visible;
                    txt_sup.Text = workOrder.Supervisor;
                }
                else
                    rel_wo_sup.Visibility = ViewStates.Gone;

                if (!String.IsNullOrEmpty(workOrder.Leadworker))
                {
                    rel_wo_lead.Visibility = ViewStates.Visible;
                    txt_lead.Text = workOrder.Leadworker;
                }
                else
                    rel_wo_lead.Visibility = ViewStates.Gone;

                // The label and the text are hidden together, so no heading is left above an empty
                // description.
                if (!String.IsNullOrEmpty(workOrder.WODescription))
                {
                    txt_desc.Visibility = ViewStates.Visible;
                    Lbl_desc.Visibility = ViewStates.Visible;
                    txt_desc.Text = workOrder.WODescription;
                }
                else
                {
                    txt_desc.Visibility = ViewStates.Gone;
                    Lbl_desc.Visibility = ViewStates.Gone;
                }

                // Toggles the extra-details section. linear_show_more starts Gone in InitViews, so
                // the first tap expands it. The chevron background points up while the section is
                // open and down while it is closed.
                txt_more_detail.Click += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        if (linear_show_more.Visibility == ViewStates.Gone)
                        {
                            txt_more_detail.Background = new FontDrawable(Activity, QuarevikFont.Quarevik_Chevron_Top, Color.Gray, 9, "quarevik.ttf");
                            linear_show_more.Visibility = ViewStates.Visible;
                            // Top padding is removed while the section is expanded and set back to
                            // 20 pixels when it collapses.
                            ClearPadding(linear_show_more);
                            linear_show_more.Animate().Alpha(1);
                        }
                        else
                        {
                            txt_more_detail.Background = new FontDrawable(Activity, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9, "quarevik.ttf");
                            linear_show_more.Visibility = ViewStates.Gone;
                            AddPadding(linear_show_more);
                            // The section is already Gone at this point, so this call only returns
                            // alpha to 0 for the next expansion to fade in from.
                            linear_show_more.Animate().Alpha(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in the click handler are reported here because they happen after
                        // SetView has returned, outside its try block.
                        var exceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, exceptionMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
            }
            catch (Exception ex)
            {
                var exceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exceptionMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Android's SetPadding takes pixels in left, top, right, bottom order. Both helpers
        /// replace all four sides, not only the top.
        /// </summary>
        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }

        public void AddPadding(View view)
        {
            view.SetPadding(0, 20, 0, 0);
        }

        /// <summary>
        /// Finds each view in the inflated layout by id and stores it in the public fields.
        /// FindViewById returns null for an id the layout lacks, and any later use of that field
        /// would then throw.
        /// </summary>
        private void InitViews(View itemview)
        {
            try
            {
                txt_status = itemview.FindViewById<TextView>(Resource.Id.txt_status);
                txt_number = itemview.FindViewById<TextView>(Resource.Id.txt_number);
                txt_task = itemview.FindViewById<TextView>(Resource.Id.txt_task);
                txt_date = itemview.FindViewById<TextView>(Resource.Id.txt_date);
                txt_type = itemview.FindViewById<TextView>(Resource.Id.txt_type);
                txt_priority = itemview.FindViewById<TextView>(Resource.Id.txt_priority);
                txt_address = itemview.FindViewById<TextView>(Resource.Id.txt_address);
                txt_address_pin = itemview.FindViewById<TextView>(Resource.Id.txt_address_pin);
                txt_dept = itemview.FindViewById<TextView>(Resource.Id.txt_dept);
                txt_asset = itemview.FindViewById<TextView>(Resource.Id.txt_asset);
                txt_sup = itemview.FindViewById<TextView>(Resource.Id.txt_sup);
                txt_lead = itemview.FindViewById<TextView>(Resource.Id.txt_lead);
                txt_desc = itemview.FindViewById<TextView>(Resource.Id.txt_desc);
                Lbl_desc = itemview.FindViewById<TextView>(Resource.Id.Lbl_desc);
                txt_more_detail = itemview.FindViewById<TextView>(Resource.Id.txt_more);
                rel_wo_address = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_address);
                rel_wo_Dept = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_Dept);
                rel_wo_Asset = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_Asset);
                rel_wo_sup = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_sup);
                rel_wo_lead = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_lead);
                linear_show_more = itemview.FindViewById<LinearLayout>(Resource.Id.linear_show_more);
                // Starting Gone matches the down chevron that SetDrawableLeftIcon sets next.
                linear_show_more.Visibility = ViewStates.Gone;
                // Passes Activity as the context, so the fragment must already be attached to an
                // activity. That holds once OnCreateView runs.
                SetDrawableLeftIcon(Activity);
            }
            catch (Exception ex)
            {
                var exceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exceptionMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }


        /// <summary>
        /// Gives each row its default left icon from the quarevik.ttf font at size 16, mostly in
        /// the wo_map_icon color. It also sets the collapsed chevron on txt_more_detail using
        /// Activity instead of the context parameter, and the two are the same object here.
        /// </summary>
        private void SetDrawableLeftIcon(Context context)
        {
            txt_more_detail.Background = new FontDrawable(Activity, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_date, Resource.String.wo_map_icon_date, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_type, Resource.String.wo_map_icon_type, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_priority, Resource.String.wo_map_icon_priority, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_address, Resource.String.wo_map_icon_address, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
            // The pin view reuses the address glyph but takes the map_pin_icon color.
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_address_pin, Resource.String.wo_map_icon_address, Resource.Color.map_pin_icon, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_asset, Resource.String.wo_map_icon_asset, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_sup, Resource.String.wo_map_icon_supervisor, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_lead, Resource.String.wo_map_icon_lead, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(context, txt_dept, Resource.String.wo_map_icon_dept, Resource.Color.wo_map_icon, 16, "quarevik.ttf");
        }

    }
}
