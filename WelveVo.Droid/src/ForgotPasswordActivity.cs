/*
 * Runs one screen that serves two flows, picked by the "isChangepwd" intent extra: a
 * forgot-password request by username, or a new password for the user whose ID is stored in
 * preferences. OnCreate inflates the layout and reads the flag, then calls view setup, title setup
 * and listener wiring in that order, because each later step uses views found by the earlier one.
 * A tap on the toolbar Submit label goes through OnClick to either ChangePassword or
 * OnSubmitUsername. Each of these checks the input, calls the shared AuthService instance and
 * reacts to the returned status code. The change flow clears the saved username and password only
 * on success, while the forgot flow clears them on any non-null response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Services;
using Xamarin.Essentials;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    [Activity(Label = "ForgotPasswordActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class ForgotPasswordActivity : AppCompatActivity, View.IOnClickListener
    {
        /// <summary>
        /// Shared service instance taken in the constructor; both network calls on this screen go
        /// through it.
        /// </summary>
        AuthService authService;
        /// <summary>
        /// Keeps the last forgot-password response so it can be serialized into the intent for
        /// SecurityQuestionActivity.
        /// </summary>
        UserSecurityQuestionVM UserSecurityQuestion;

        TextView TxtTitle, TxtSave, TxtCancel;
        EditText FldUsername, FldPwd, FldConfirmPwd;
        Toolbar toolbar;
        ProgressDialog progress;
        /// <summary>
        /// Read once in OnCreate and then used by InItViews, SetFields and OnClick to choose
        /// between the two flows.
        /// </summary>
        bool isChangepwd;
        public ForgotPasswordActivity()
        {
            authService = AuthService.Instance;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.forgotpassword);

                // A missing extra defaults to false, so the screen opens in forgot-password mode.
                isChangepwd = Intent.GetBooleanExtra("isChangepwd", false);

                // SetFields and SetOnClickListener dereference TxtTitle, TxtSave and TxtCancel,
                // which only InItViews assigns, so this call must come first.
                InItViews();
                SetFields();
                SetOnClickListener();
            }
            catch (Exception exc)
            {
                string error = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, error, "Error");

            }
        }
        /// <summary>
        /// To initialize the views
        /// </summary>
        void InItViews()
        {
            try
            {
                // Shows exactly one of the two input groups: the password pair in change mode, the
                // username field otherwise.
                if (isChangepwd)
                {
                    FindViewById<LinearLayout>(Resource.Id.changepassword).Visibility = ViewStates.Visible;
                    FindViewById<LinearLayout>(Resource.Id.username).Visibility = ViewStates.Gone;

                }
                else
                {
                    FindViewById<LinearLayout>(Resource.Id.changepassword).Visibility = ViewStates.Gone;
                    FindViewById<LinearLayout>(Resource.Id.username).Visibility = ViewStates.Visible;
                }

                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                CustomColor.SetToolbarBgColor(this, Resource.Color.main_green, toolbar);

                TxtTitle = FindViewById<TextView>(Resource.Id.txt_title);
                FldUsername = FindViewById<EditText>(Resource.Id.fld_username);

                TxtTitle.SetTextColor(Color.White);
                TxtSave = FindViewById<TextView>(Resource.Id.toolbar_save);
                TxtCancel = FindViewById<TextView>(Resource.Id.toolbar_cancel);

                TxtCancel.Visibility = ViewStates.Visible;
                TxtSave.Visibility = ViewStates.Visible;

                // Overrides the Visible set just above. In offline mode Submit is hidden, so
                // neither flow can start and only Back works.
                TxtSave.Visibility = Config.IS_OFFLINE ? ViewStates.Gone : ViewStates.Visible;

                TxtCancel.SetTextColor(Color.White);
                // Draws the back-arrow glyph from the bundled icon font to the left of the Back
                // label.
                FontIcons.SetDrawableLeftIcon(this, TxtCancel, Resource.String.material_back_arrow, Resource.Dimension.ToolbarScanIconSize, 15, "quarevik.ttf");
                TxtCancel.Text = QuarevikAMCaption.Get("Common", "BtnBck").ToLabel("BtnBck", "Back");
                TxtSave.Text = QuarevikAMCaption.Get("Common", "BtnSubmit").ToLabel("BtnSubmit", "Submit");

                FldPwd = FindViewById<EditText>(Resource.Id.fld_password);
                FldConfirmPwd = FindViewById<EditText>(Resource.Id.fld_confirmpassword);
            }
            catch (Exception exc)
            {
                string error = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, error, "Error");
            }
        }
        /// <summary>
        /// To set fields 
        /// </summary>
        void SetFields()
        {
            try
            {
                // The title follows the same mode flag as the visible input group: Reset Password
                // in change mode, Forgot Password otherwise.
                TxtTitle.Text = isChangepwd? QuarevikAMCaption.Get("Common", "TitleResetPwd").ToLabel("TitleResetPwd", "Reset Password") : QuarevikAMCaption.Get("Common", "TitleForgotPwd").ToLabel("TitleForgotPwd", "Forgot Password");
            }
            catch (Exception exc)
            {
                string error = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, error, "Error");

            }
        }
        /// <summary>
        /// To set Click Listener
        /// </summary>
        void SetOnClickListener()
        {
            try
            {
                TxtCancel.SetOnClickListener(this);
                TxtSave.SetOnClickListener(this);
            }
            catch (Exception exc)
            {
                string error = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, error, "Error");
            }
        }
        /// <summary>
        /// View Click Event handler EventHandler
        /// </summary>
        /// <param name="v"></param>
        public async void OnClick(View v)
        {
            try
            {
                // Both toolbar labels use this activity as their listener, so the view ID decides
                // the action.
                switch (v.Id)
                {
                    case Resource.Id.toolbar_cancel:
                        this.Finish();
                        break;
                    case Resource.Id.toolbar_save :
                        if (isChangepwd)
                        {
                            // Awaited inside this async void handler. ChangePassword catches and
                            // reports its own failures.
                            await ChangePassword();
                        }
                        else
                        {
                            // IsNullOrEmpty lets a username made only of spaces pass this check,
                            // and that value is submitted.
                            if (!string.IsNullOrEmpty(FldUsername.Text))
                            {
                                // OnSubmitUsername is async void and not awaited, so OnClick
                                // returns at once and errors are reported inside that method.
                                OnSubmitUsername(new MUserEmailVM() { Username = FldUsername.Text });
                            }
                            else
                            {
                                DialogAlert.ShowErrorMessages(this, new List<string>() { QuarevikAMCaption.Get("Common", "MsgUsernameRequired").ToLabel("MsgUsernameRequired", Config.LOGIN_MESSAGES["USERNAME_REQUIRED"]) },
                                () => { }, "Error");
                            }
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                string error = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, error, "Error");
            }
        }
        async Task ChangePassword()
        {
            try
            {
                // Messages are collected first so that several problems show together in one
                // dialog.
                List<string> Errors = new List<string>();
                if (string.IsNullOrWhiteSpace(FldPwd.Text) || string.IsNullOrWhiteSpace(FldConfirmPwd.Text))
                {
                    Errors.Add(QuarevikAMCaption.Get("Common", "MsgPasswordRequired").ToLabel("MsgPasswordRequired", Config.LOGIN_MESSAGES["PASSWORD_REQUIRED"]));
                }

                // The mismatch check runs only when both fields are filled, so an empty field
                // gives only the required message. Equals compares ordinally and is
                // case-sensitive.
                if (!string.IsNullOrWhiteSpace(FldPwd.Text) && !string.IsNullOrWhiteSpace(FldConfirmPwd.Text) && !FldPwd.Text.Equals(FldConfirmPwd.Text))
                {
                    Errors.Add(QuarevikAMCaption.Get("Common", "MsgPasswordUnmatch").ToLabel("MsgPasswordUnmatch", Config.LOGIN_MESSAGES["PASSWORD_UNMATCH"]));

                }
                // Example: "abc" and "abd" give one mismatch message and no request. Two equal
                // non-blank values give no errors, and the request is sent.
                if (!Errors.Any())
                {
                    // UserID comes from preferences and is 0 when nothing has been saved under
                    // that key.
                    var submitModel = new MResetUserPasswordVM()
                    {
                        UserID = Preferences.Get("UserID", 0),
                        NewPassword = FldPwd.Text,
                        ConfirmPassword = FldConfirmPwd.Text
                    };
                    var response = await authService.ChangePassword(submitModel);

                    // A null response shows nothing and leaves the screen as it is.
                    if (response != null)
                    {
                        if (response.StatusCode == ResetPasswordStatusCode.RESETPASSWORDSUCCESS)
                        {
                            // Only the first status message is shown, as a short toast.
                            Toast.MakeText(this, response.StatusMessages.FirstOrDefault().ToString(), ToastLength.Short).Show();
                            // Clearing the saved credentials before returning to login means the
                            // old password no longer sits in preferences.
                            Preferences.Set("Username", string.Empty);
                            Preferences.Set("Password", string.Empty);
                            var intent = new Intent(this, typeof(LoginActivity));
                            this.StartActivity(intent);
                            // FinishAffinity closes this activity and those below it in the task,
                            // so LoginActivity becomes the only screen.
                            this.FinishAffinity();
                        }
                        else
                        {
                            DialogAlert.ShowErrorMessages(this, response.StatusMessages,
                           () => { }, "Error");
                        }
                    }
                }
                else
                {
                    // Distinct removes repeated texts, for example if two checks resolve to the
                    // same caption.
                    DialogAlert.ShowErrorMessages(this, Errors.Distinct().ToList(),
                        () => { }, "Error");
                }
            }
            catch (Exception exc)
            {
                string error = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, error, "Error");
            }
        }
        private async void OnSubmitUsername(MUserEmailVM userEmail)
        {
            try
            {
                // The progress dialog stays up until Dismiss runs, either on the normal path or in
                // the catch.
                progress = ProgressBarLoader.show(this, "Please wait...");
                UserSecurityQuestion = await authService.ForgotPassword(userEmail);
                if (UserSecurityQuestion != null)
                {
                    // Credentials are cleared for any non-null response, before the status code is
                    // looked at, including USERNAMENOTFOUND.
                    Preferences.Set("Username", string.Empty);
                    Preferences.Set("Password", string.Empty);
                    // Status codes not listed here show no message; the progress dialog is still
                    // dismissed below.
                    switch (UserSecurityQuestion.StatusCode)
                    {
                        case SecurityQuestionStatusCode.RESETPASSWORDSUCCESS:
                        case SecurityQuestionStatusCode.PASSWORDEMAILSENT:
                            DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get("Common", "MsgPasswordEmailSent").ToLabel("MsgPasswordEmailSent", Config.LOGIN_MESSAGES["PASSWORD_EMAIL_SENT"]).ToLabel("MsgPasswordEmailSent", Config.LOGIN_MESSAGES["PASSWORD_EMAIL_SENT"]), "Success", () => { });
                            break;
                        // The whole response is serialized to JSON under "usersecurityquestion",
                        // and SecurityQuestionActivity reads and deserializes it from that same
                        // key.
                        case SecurityQuestionStatusCode.SECURITYQUESTIONPRESENT:
                            var intent = new Intent(this, typeof(SecurityQuestionActivity));
                            intent.PutExtra("usersecurityquestion", JsonConvert.SerializeObject(UserSecurityQuestion));
                            this.StartActivity(intent);
                            break;
                        case SecurityQuestionStatusCode.USERNAMENOTFOUND:
                            DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get("Common", "MsgUserNameNotFound").ToLabel("MsgUserNameNotFound", Config.LOGIN_MESSAGES["USER_NOT_FOUND"]).ToLabel("MsgUserNameNotFound", Config.LOGIN_MESSAGES["USER_NOT_FOUND"]), "Error", () => { });

                            break;
                        case SecurityQuestionStatusCode.RESETPASSWORDNOTALLOWED:
                            DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get("Common", "MsgAccessDenied").ToLabel("MsgAccessDenied", Config.LOGIN_MESSAGES["ACCESS_DENIED"]).ToLabel("MsgAccessDenied", Config.LOGIN_MESSAGES["ACCESS_DENIED"]), "Error", () => { });
                            break;
                    }
                }

                // Runs once the dialog has been shown or the activity started, without waiting for
                // the user to respond.
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception exc)
            {
                ProgressBarLoader.Dismiss(progress);
                string error = QuarevikAMExceptionHelper.Handle(exc);
                DialogAlert.Show(this, error, "Error");

            }
        }

    }
}
