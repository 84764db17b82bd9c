/*
 * Shows an inspection's user-defined fields grouped by zone and opens their editor. OnCreateView
 * binds the controls and calls SetData. SetData flattens the record's AttributeZones into
 * attributeCells and places a CustomAttributeFragment built from them in the custom_attribute
 * frame, or shows the empty text when there are no zones. UpdateInspection runs SetData again for
 * a new record while the view exists. canEdit picks the edit icon's colour, isUserAllowed its
 * visibility, and both must be true for a tap to open EditUDFActivity.
 */
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace WelveVo.Droid
{
    public class InspectionUDFFragment : Android.Support.V4.App.Fragment
    {
        private bool isUserAllowed;
        #region Controls
        private LinearLayout linearWOUDF;
        #endregion

        #region TextView
        private TextView txtEdit, txtEmpty;
        #endregion

        #region FrameLayout
        private FrameLayout frameLayout;
        #endregion

        InspectionVM inspection;

        /// <summary>
        /// The flat row list handed to CustomAttributeFragment. It is rebuilt from scratch on every
        /// SetData.
        /// </summary>
        List<AssetAttributesVM> attributeCells = new List<AssetAttributesVM>();

        bool canEdit = true;
        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public InspectionUDFFragment() {
        }
        /// <summary>
        /// Stores the record and both flags, which SetData and the tap handler read later.
        /// </summary>
        public InspectionUDFFragment(InspectionVM _inspection, bool _canEdit , bool isUserAllowed ) {
            this.isUserAllowed = isUserAllowed;
            inspection = _inspection;
            canEdit = _canEdit;
        }
        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            View view = inflater.Inflate(Resource.Layout.InspectionDetail_UdfFragment, container, false);
            try
            {
                InItViews(view);
                SetData();
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        private void InItViews(View view) {
            try {
                linearWOUDF = view.FindViewById<LinearLayout>(Resource.Id.linearWOUDF);
                txtEdit = view.FindViewById<TextView>(Resource.Id.txtEdit);
                txtEmpty = view.FindViewById<TextView>(Resource.Id.txtEmpty);
                frameLayout = view.FindViewById<FrameLayout>(Resource.Id.custom_attribute);
                linearWOUDF.Click += (sender, e) => {
                    try
                    {
                        // The flags are read when the tap happens. SetData also disables this
                        // container when the record has no zones.
                        if (canEdit && isUserAllowed)
                        {
                            Intent intent = new Intent(Activity, typeof(EditUDFActivity));
                            intent.PutExtra("Inspection", JsonConvert.SerializeObject(inspection));
                            // Launched through the hosting activity, so the result for request
                            // code 543 goes to the activity rather than this fragment. The record
                            // travels as JSON under the "Inspection" extra.
                            Activity.StartActivityForResult(intent, 543);
                        }
                        
                    }

                    catch (Exception ec)
                    {
                        var errorMessage = QuarevikAMExceptionHelper.Handle(ec);
                        DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            } catch (Exception ex) {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        internal void UpdateInspection(InspectionVM inspectionVM, bool canEdit)
        {
            try
            {
                // Ignored when no view exists: in that case neither the record nor the flag is
                // stored.
                if (View != null)
                {
                    this.canEdit = canEdit;
                    inspection = inspectionVM;
                    
                    SetData();
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Flattens the zones into rows. Each zone adds one header row (IsZone true) followed by
        /// one row per custom field, all carrying the zone's name and index. For example, zone A
        /// with two fields and zone B with one give five rows (A header, A field, A field, B
        /// header, B field) with ZoneIndex 0, 0, 0, 1, 1.
        /// </summary>
        private void SetInspectionAttributeZones()
        {
            try
            {
                // Starting a fresh list stops repeated updates from stacking up rows from earlier
                // records.
                attributeCells = new List<AssetAttributesVM>();
                if (inspection.AttributeZones != null && inspection.AttributeZones.Any())
                {
                    for (int i = 0; i < inspection.AttributeZones.Count(); i++)
                    {
                        attributeCells.Add(new AssetAttributesVM()
                        {
                            IsZone = true,
                            Name = inspection.AttributeZones.ElementAt(i).Zone,
                            ZoneIndex = i
                        });
                        foreach (CustomFieldVM customField in inspection.AttributeZones.ElementAt(i).CustomFields)
                        {
                            attributeCells.Add(new AssetAttributesVM()
                            {
                                IsZone = false,
                                Name = inspection.AttributeZones.ElementAt(i).Zone,
                                Field = customField,
                                ZoneIndex = i
                            });
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Applies the flag-driven edit styling, rebuilds the rows, then shows either the attribute
        /// fragment or the empty text.
        /// </summary>
        private void SetData() {
            try {
                if (canEdit)
                {
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.FaIconPen, Resource.Color.CompanyColor, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Color.RoyalBlue);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.FaIconPen, Resource.Color.Silver, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Color.LightGray);
                }
                if (isUserAllowed)
                    txtEdit.Visibility = ViewStates.Visible;
                else
                    txtEdit.Visibility = ViewStates.Gone;

                SetInspectionAttributeZones();
                
                // With zones present, the container is enabled again, since an earlier update
                // without zones may have disabled it.
                if (inspection.AttributeZones != null && inspection.AttributeZones.Any())
                {
                    txtEmpty.Visibility = ViewStates.Gone;
                    frameLayout.Visibility = ViewStates.Visible;
                    linearWOUDF.Enabled = true;
                    FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
                    // Replace swaps out whatever fragment already sits in custom_attribute, so
                    // each update leaves a single CustomAttributeFragment tagged
                    // "InsCustomAttributes". The transaction runs on the activity's fragment
                    // manager, and Commit schedules it rather than applying it at once.
                    transaction.Replace(Resource.Id.custom_attribute, new CustomAttributeFragment(attributeCells, false), "InsCustomAttributes");
                    transaction.Commit();
                }
                else
                {
                    txtEmpty.Visibility = ViewStates.Visible;
                    frameLayout.Visibility = ViewStates.Gone;
                    // The gray pen here overrides the colour chosen from canEdit above, so with no
                    // zones the edit control always looks inactive.
                    FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.FaIconPen, Resource.Color.Silver, 12, "quarevik.ttf");
                    txtEdit.SetTextColor(Color.LightGray);
                    // Enabled is cleared here and set back to true when a later update
                    // brings zones.
                    linearWOUDF.Enabled = false;
                }
                
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
