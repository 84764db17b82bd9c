/*
 * Shows a form where the user enters a URL and a website name, then hands both back to the calling
 * activity as a result. OnCreate loads the layout, then InitViews prefills the URL field and wires
 * the save button, and SetToolBar adds a title and a back arrow that closes the screen. On save,
 * the URL is checked with URLUtil.IsValidUrl first and the website name second. Each check that
 * fails shows an error dialog and leaves the screen open. Each method catches its own exceptions
 * and shows the handled message in an error dialog instead of crashing.
 */
using System;

using Android.Support.V7.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;
using WelveVo.Helpers;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Content;
using Android.Webkit;
using Android.App;

namespace WelveVo.Droid
{
    /// <summary>
    /// StateHidden keeps the soft keyboard closed when the screen opens; AdjustResize resizes the
    /// window when the keyboard appears.
    /// </summary>
    [Activity(Label = "AddURLActivity", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class AddURLActivity : AppCompatActivity
    {
        #region Class Member Declarations

        /// <summary>
        /// These view fields stay null until InitViews and SetToolBar look them up during OnCreate.
        /// </summary>
        Android.Support.V7.Widget.Toolbar toolbar;
        EditText edtUrl;
        EditText edtWebsite;
        Button btnSave;

        #endregion

        #region Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before InitViews and SetToolBar run, because FindViewById
            // searches only the current content view.
            SetContentView(Resource.Layout.add_url_layout);
            try
            {
                InitViews();
                SetToolBar();
            }
            catch (Exception e)
            {
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.TitleError)
                                    );
            }
        }

        /// <summary>
        /// Sets tool bar controls & events
        /// </summary>
        void SetToolBar()
        {
            try
            {
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.SetTitleTextColor(Android.Graphics.Color.White);
                toolbar.Title = QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.TitleAddUrl);
                toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.ic_menu_24);
                // SupportActionBar is available only after this call, so the display options below
                // must come after it.
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // Finishing here sets no result, so the caller receives Android's default
                // cancelled result and no extras.
                toolbar.NavigationClick += (object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e) =>
                {
                    Finish();
                };
            }
            catch (Exception e)
            {

                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.TitleError)
                                   );
            }
        }

        /// <summary>
        /// Initializes controls events
        /// </summary>
        private void InitViews()
        {
            try
            {
                edtUrl = FindViewById<EditText>(Resource.Id.edt_url);
                edtUrl.Text = "https://";
                edtUrl.SetSelection(edtUrl.Text.Length);

                edtWebsite = FindViewById<EditText>(Resource.Id.edt_website);
                btnSave = FindViewById<Button>(Resource.Id.btn_save);

                btnSave.Click += BtnSave_Click;
            }
            catch (Exception e)
            {

                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.TitleError)
                    );
            }
        }

        /// <summary>
        /// Save button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The text is trimmed before validation, so surrounding spaces do not cause a
                // valid URL to be rejected.
                if(URLUtil.IsValidUrl(edtUrl.Text.Trim()))
                {
                    // The website name is checked only after the URL passes, and whitespace-only
                    // input counts as empty after trimming.
                    if (!string.IsNullOrEmpty(edtWebsite.Text.Trim()))
                    {
                        Intent intent = new Intent(this, typeof(AttachmentsActivity));
                        // The caller must read the same "url" and "website" keys, and both values
                        // are the trimmed text.
                        intent.PutExtra("url", edtUrl.Text.Trim());
                        intent.PutExtra("website", edtWebsite.Text.Trim());
                        SetResult(Result.Ok, intent);
                        Finish();
                    }
                    else
                    {
                        // The empty callback only dismisses the dialog, so the user stays on the
                        // form to correct the input.
                        DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.MsgWebsiteNameRequired), QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.TitleError), () =>
                        {
                        });
                    }

                }
                else
                {
                    DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.MsgValidUrl), QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.TitleError), () =>
                    {
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation or result building ends up here, and the
                // activity remains open.
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(ResourceConstants.Common, ResourceConstants.TitleError)
                                   );
            }
        }

        #endregion
    }
}
