/*
 * Builds a read-only list of an asset's attributes inside a fragment, with one caption-and-value
 * row per dictionary entry and an optional attachments link below them. The two-argument
 * constructor stores the dictionary and flag in fields and also writes them into the Arguments
 * bundle. OnCreate rebuilds the fields from that bundle only when they are empty.
 * OnActivityCreated then finds the container in the inflated layout and adds the rows in
 * dictionary enumeration order. Clicking the attachments link opens the attachment list screen
 * when the app is online, and shows any exception in an error dialog.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using System;
using System.Collections.Generic;

namespace WelveVo.Droid
{
    /// <summary>
    /// Shows an asset's attribute values as disabled text fields, one caption/value block per
    /// dictionary entry, plus an optional attachments link. Data comes in through the constructor,
    /// which also copies it into the Arguments bundle.
    /// </summary>
    public class GISAttributesFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Container from the gis_attributes_list layout, looked up in OnActivityCreated; every
        /// attribute row and the attachment row are appended to it.
        /// </summary>
        public LinearLayout GisFieldLayout;
        /// <summary>
        /// Filled either by the constructor or, after the system recreates the fragment, by
        /// OnCreate from Arguments; OnActivityCreated iterates it, so it must be set by then.
        /// </summary>
        Dictionary<string, string> assetGisAttributes;
        bool hasAttachments;

        /// <summary>
        /// The system uses this constructor when it recreates the fragment, which leaves both
        /// fields at their defaults until OnCreate restores them.
        /// </summary>
        public GISAttributesFragment()
        {
        }

        /// <summary>
        /// Both values are held in fields and copied into Arguments, so they can be read back
        /// if the system rebuilds the fragment through the parameterless constructor.
        /// </summary>
        public GISAttributesFragment(Dictionary<string, string> _assetGisAttributes, bool _hasAttachments)
        {
            this.assetGisAttributes = _assetGisAttributes;
            this.hasAttachments = _hasAttachments;
            var args = new Bundle();
            if (_assetGisAttributes != null)
            {
                // Keys and Values of the same Dictionary enumerate in matching order, so index i
                // pairs up again later; for example {"Type":"Pump","Zone":"A"} is stored as
                // gisKeys ["Type","Zone"] and gisValues ["Pump","A"].
                args.PutStringArray("gisKeys", new List<string>(_assetGisAttributes.Keys).ToArray());
                args.PutStringArray("gisValues", new List<string>(_assetGisAttributes.Values).ToArray());
            }
            // The flag is stored even when the dictionary is null, in which case both string
            // arrays are absent from the bundle.
            args.PutBoolean("hasAttachments", _hasAttachments);
            this.Arguments = args;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A non-null field means the constructor already ran on this instance, so the bundle
            // is read only after the parameterless constructor.
            if (assetGisAttributes == null && Arguments != null)
            {
                var keys = Arguments.GetStringArray("gisKeys");
                var values = Arguments.GetStringArray("gisValues");
                // If the arrays are missing, the result is an empty dictionary, so no rows are
                // drawn.
                assetGisAttributes = new Dictionary<string, string>();
                if (keys != null && values != null)
                {
                    // The loop stops at the shorter array, and a repeated key keeps the later
                    // value.
                    for (int i = 0; i < keys.Length && i < values.Length; i++)
                        assetGisAttributes[keys[i]] = values[i];
                }
                hasAttachments = Arguments.GetBoolean("hasAttachments");
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.gis_attributes_list, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // View is the layout returned by OnCreateView, which has already run at this stage of
            // the lifecycle.
            GisFieldLayout = View.FindViewById<LinearLayout>(Resource.Id.gisFieldLayout);

            Random gen = new Random();

            // Each entry becomes a RelativeLayout holding a gray caption with the key and, below
            // it, the value.
            foreach (var item in assetGisAttributes)
            {
                RelativeLayout attributeLayout = new RelativeLayout(this.Activity);
                RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                attributeLayout.LayoutParameters = layoutParams;

                TextView txtGISFieldCaption = new TextView(this.Activity);
                RelativeLayout.LayoutParams txtGISFieldCaptionLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                txtGISFieldCaptionLayoutParams.SetMargins(10, 5, 0, 0);
                txtGISFieldCaption.LayoutParameters = txtGISFieldCaptionLayoutParams;
                txtGISFieldCaption.TextSize = 16f;
                // The caption needs an id so that the value's Below rule can refer to it.
                txtGISFieldCaption.Id = gen.Next();
                txtGISFieldCaption.SetTextColor(Color.Gray);
                txtGISFieldCaption.Text = item.Key;

                attributeLayout.AddView(txtGISFieldCaption);

                EditText txtGISFieldValue = new EditText(this.Activity);
                RelativeLayout.LayoutParams txtGISFieldValueLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                txtGISFieldValueLayoutParams.AddRule(LayoutRules.Below, txtGISFieldCaption.Id);
                txtGISFieldValueLayoutParams.SetMargins(10, 5, 0, 0);
                // Disabling the EditText keeps the value from being edited while still showing it
                // in a field.
                txtGISFieldValue.Enabled = false;
                txtGISFieldValue.LayoutParameters = txtGISFieldValueLayoutParams;
                txtGISFieldValue.TextSize = 14f;
                txtGISFieldValue.Id = gen.Next() + 2;
                txtGISFieldValue.SetTextColor(Color.Gray);
                txtGISFieldValue.Text = item.Value;

                attributeLayout.AddView(txtGISFieldValue);

                View bottomView = new View(this.Activity);
                RelativeLayout.LayoutParams bottomLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1);
                bottomLayoutParams.AddRule(LayoutRules.Below, txtGISFieldValue.Id);
                bottomView.SetBackgroundColor(CustomColor.GetColor(this.Activity, Resource.Color.borderColor));
                bottomLayoutParams.SetMargins(10, 5, 10, 0);
                bottomView.LayoutParameters = bottomLayoutParams;
                // Only the row container is added here; its caption and value were attached to it
                // above.
                GisFieldLayout.AddView(attributeLayout);
            }

            // When the flag is false, no attachment row is created and the screen shows only the
            // attribute rows.
            if (hasAttachments)
            {
                RelativeLayout attachmentLayout = new RelativeLayout(this.Activity);
                RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                attachmentLayout.LayoutParameters = layoutParams;

                TextView txtGISAttachmentValue = new TextView(this.Activity);
                RelativeLayout.LayoutParams txtGISAttachmentValueLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                txtGISAttachmentValueLayoutParams.SetMargins(10, 5, 0, 0);
                txtGISAttachmentValue.LayoutParameters = txtGISAttachmentValueLayoutParams;
                txtGISAttachmentValue.TextSize = 16f;
                txtGISAttachmentValue.Id = gen.Next();
                txtGISAttachmentValue.SetTextColor(Color.RoyalBlue);
                var content = new Android.Text.SpannableString(QuarevikAMCaption.Get("Common", "LblAttachment"));
                // The underline span gives the caption the look of a link, and the same caption
                // text is used for its length.
                content.SetSpan(new Android.Text.Style.UnderlineSpan(), 0, QuarevikAMCaption.Get("Common", "LblAttachment").Length - 1, 0);
                txtGISAttachmentValue.TextFormatted = content;
                FontIcons.SetDrawableLeftIcon(this.Activity, txtGISAttachmentValue, Resource.String.material_paper_clip, Resource.Color.white, 22, "quarevik.ttf");

                attachmentLayout.AddView(txtGISAttachmentValue);

                // The handler captures this fragment, so it opens the list from the fragment's own
                // Activity.
                txtGISAttachmentValue.Click += (sender, e) =>
                {
                    try
                    {
                        // While offline, the tap does nothing and no message is shown.
                        if (!Config.IS_OFFLINE)
                        {
                            var attachmentListIntent = new Intent(this.Activity, typeof(GisAttachmentListActivity));
                            // With ClearTop and SingleTop, an attachment list already on the back
                            // stack is brought forward and the activities above it are closed,
                            // instead of a second copy being stacked.
                            attachmentListIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                            StartActivity(attachmentListIntent);
                        }
                    }
                    catch (Exception ex)
                    {
                        var errorMessage = ex.Handle();
                        DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };

                GisFieldLayout.AddView(attachmentLayout);
            }
        }
    }
}
