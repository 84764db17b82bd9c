/*
 * Shows a bottom sheet summarising one selected inspection or one condition assessment, with a
 * number plus optional type, asset and supervisor rows. The view model comes in through a
 * constructor. OnCreate closes the sheet when there is neither. OnCreateView inflates the layout,
 * then InitViews looks up the controls and wires the close label, and SetValues fills them. That
 * order matters because SetValues reads the control fields InitViews assigns. Exceptions in these
 * steps are reported in an error alert rather than rethrown.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.Fragments;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using System;

namespace WelveVo.Droid
{
    /// <summary>
    /// When both view models are set, the inspection one wins. Only the parameterless constructor
    /// leaves both null.
    /// </summary>
    public class CAInspectionMapViewFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// When non-null, this drives SetValues and selectedAssessment is ignored.
        /// </summary>
        InspectionListVM selectedInspection;
        /// <summary>
        /// Read only when selectedInspection is null.
        /// </summary>
        CAListVM selectedAssessment;
        /// <summary>
        /// Tapping this label dismisses the dialog.
        /// </summary>
        TextView TxtClose;
        TextView TxtNumber;
        ImageView ImgInsTypeThumbnail;
        TextView TxtType;
        ImageView ImgsAssetThumbnail;
        TextView TxtAsset;
        ImageView ImgSupervisorThumbnail;
        TextView TxtSupervisor;

        /// <summary>
        /// Nothing is saved in arguments, so when Android recreates the fragment after process
        /// death or a configuration change (parameterless constructor) the sheet closes itself.
        /// </summary>
        public CAInspectionMapViewFragment(InspectionListVM selectedInspection)
        {
            this.selectedInspection = selectedInspection;
        }
        /// <summary>
        /// Used for condition assessments and leaves selectedInspection null, so SetValues takes
        /// its assessment branch.
        /// </summary>
        public CAInspectionMapViewFragment(CAListVM selectedAssessment)
        {
            this.selectedAssessment = selectedAssessment;
        }
        public CAInspectionMapViewFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // OnCreateView repeats this null check, so SetValues is skipped if view creation still
            // runs after this dismissal.
            if (selectedInspection == null && selectedAssessment == null)
                DismissAllowingStateLoss();
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            //Inflate the layout for this fragment 
            var view = inflater.Inflate(Resource.Layout.mapview_inspection_assessment, container, false);
            // A failure here is reported and the inflated view is still returned, so the sheet can
            // appear with controls partly filled or blank.
            try
            {
                // setting Controls 
                InitViews(view);
                // set values to controls 
                if (selectedInspection != null || selectedAssessment != null)
                    SetValues();

            }
            catch (Exception ex)
            {
                // The error caption is looked up under the "Common" group with key "TitleError".
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// A layout missing one of these ids leaves the field null. The later access then throws
        /// and is caught by SetValues' handler.
        /// </summary>
        private void InitViews(View itemView)
        {
            try
            {
                TxtClose = itemView.FindViewById<TextView>(Resource.Id.txtClose);
                TxtNumber = itemView.FindViewById<TextView>(Resource.Id.txtNumber);
                ImgInsTypeThumbnail = itemView.FindViewById<ImageView>(Resource.Id.imgInsTypeThumbnail);
                TxtType = itemView.FindViewById<TextView>(Resource.Id.txtType);
                ImgsAssetThumbnail = itemView.FindViewById<ImageView>(Resource.Id.imgsAssetThumbnail);
                TxtAsset = itemView.FindViewById<TextView>(Resource.Id.txtAsset);
                ImgSupervisorThumbnail = itemView.FindViewById<ImageView>(Resource.Id.imgSupervisorThumbnail);
                TxtSupervisor = itemView.FindViewById<TextView>(Resource.Id.txtSupervisor);
                // A new handler is attached each time a view is created. It closes the fragment's
                // own Dialog.
                TxtClose.Click += (object sender, EventArgs e) =>
                {
                    Dialog.Dismiss();
                };
                
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void SetValues()
        {
            try
            {
                // Both branches set the same controls in the same way and differ only in the view
                // model properties they read.
                if (selectedInspection != null)
                {
                    TxtNumber.Text = selectedInspection.InspectionNumber;
                    // Whitespace-only names count as missing, e.g. "  " hides TxtType. The type
                    // icon is not hidden in that case, only the text.
                    if (!string.IsNullOrWhiteSpace(selectedInspection.InspectionTypeName))
                    {
                        // The icon is a glyph from the bundled font file, drawn black at size 32,
                        // the same style as the asset and supervisor icons.
                        ImgInsTypeThumbnail.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Quarevik_Type, Color.Black, 32, "quarevik.ttf"));
                        TxtType.Visibility = ViewStates.Visible;
                        TxtType.Text = selectedInspection.InspectionTypeName;
                    }
                    else
                    {
                        TxtType.Visibility = ViewStates.Gone;
                    }
                    // The asset icon and text are shown or hidden together, so a blank name
                    // removes the whole row.
                    if (!string.IsNullOrWhiteSpace(selectedInspection.InspectionAssetName))
                    {
                        TxtAsset.Visibility = ViewStates.Visible;
                        ImgsAssetThumbnail.Visibility = ViewStates.Visible;
                        TxtAsset.Text = selectedInspection.InspectionAssetName;
                        ImgsAssetThumbnail.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Quarevik_Assets, Color.Black, 32, "quarevik.ttf"));
                    }
                    else
                    {
                        ImgsAssetThumbnail.Visibility = ViewStates.Gone;
                        TxtAsset.Visibility = ViewStates.Gone;
                    }
                    // Same pattern as the asset row, with the labor glyph as icon.
                    if (!string.IsNullOrWhiteSpace(selectedInspection.SupervisorName))
                    {
                        TxtSupervisor.Visibility = ViewStates.Visible;
                        ImgSupervisorThumbnail.Visibility = ViewStates.Visible;
                        TxtSupervisor.Text = selectedInspection.SupervisorName;
                        ImgSupervisorThumbnail.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Quarevik_Labor, Color.Black, 32, "quarevik.ttf"));
                    }
                    else
                    {
                        TxtSupervisor.Visibility = ViewStates.Gone;
                        ImgSupervisorThumbnail.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    // The assessment number is shown without a blank check, so a null or empty
                    // value leaves the number field empty.
                    TxtNumber.Text = selectedAssessment.AssesmentNumber;
                    if (!string.IsNullOrWhiteSpace(selectedAssessment.AssesmentTypeName))
                    {
                        ImgInsTypeThumbnail.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Quarevik_Type, Color.Black, 32, "quarevik.ttf"));
                        TxtType.Visibility = ViewStates.Visible;
                        TxtType.Text = selectedAssessment.AssesmentTypeName;
                    }
                    else
                    {
                        TxtType.Visibility = ViewStates.Gone;
                    }

                    // Unlike the inspection branch, the asset name comes from AssetName. Blank
                    // values hide both the icon and the text.
                    if (!string.IsNullOrWhiteSpace(selectedAssessment.AssetName))
                    {
                        TxtAsset.Visibility = ViewStates.Visible;
                        ImgsAssetThumbnail.Visibility = ViewStates.Visible;
                        TxtAsset.Text = selectedAssessment.AssetName;
                        ImgsAssetThumbnail.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Quarevik_Assets, Color.Black, 32, "quarevik.ttf"));
                    }
                    else
                    {
                        ImgsAssetThumbnail.Visibility = ViewStates.Gone;
                        TxtAsset.Visibility = ViewStates.Gone;
                    }
                    // Mirrors the supervisor row above: icon and name are visible only when the
                    // name has non-whitespace text.
                    if (!string.IsNullOrWhiteSpace(selectedAssessment.SupervisorName))
                    {
                        TxtSupervisor.Visibility = ViewStates.Visible;
                        ImgSupervisorThumbnail.Visibility = ViewStates.Visible;
                        TxtSupervisor.Text = selectedAssessment.SupervisorName;
                        ImgSupervisorThumbnail.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Quarevik_Labor, Color.Black, 32, "quarevik.ttf"));
                    }
                    else
                    {
                        TxtSupervisor.Visibility = ViewStates.Gone;
                        ImgSupervisorThumbnail.Visibility = ViewStates.Gone;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Replaces any padding the view had, including padding from its layout, with zero on all
        /// four sides.
        /// </summary>
        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }
        /// <summary>
        /// Leaves left, top and right at zero and sets the bottom to 20. SetPadding takes pixels,
        /// so the visible gap varies with screen density.
        /// </summary>
        public void AddPadding(View view)
        {
            view.SetPadding(0, 0, 0, 20);
        }
    }
}
