/*
 * Handles the second step of the forgot-password flow: it takes the service response passed as
 * JSON in the "usersecurityquestion" extra, shows its username and security question, and collects
 * an answer. OnCreate deserializes the extra, then runs view setup, field filling and listener
 * wiring in that order. Submit writes the typed answer into the same object and sends it through
 * AuthService.ResetPassword. The returned status code then either leads back to login, reports a
 * wrong answer, or shows a denial that closes this screen.
 */
using System;
using System.Collections.Generic;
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
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    [Activity(Label = "SecurityQuestionActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class SecurityQuestionActivity : AppCompatActivity, View.IOnClickListener
    {
        AuthService authService;
        /// <summary>
        /// Filled from the intent in OnCreate and left null when the extra is missing or empty.
        /// SetFields dereferences it, so that case appears through SetFields' error dialog.
        /// </summary>
        public UserSecurityQuestionVM UserSecurityQuestion;

        TextView TxtTitle, TxtSave, TxtCancel;
        EditText FldUsername, FldQuestion, FldAnswer;
        Toolbar toolbar;
        ProgressDialog progress;
        public SecurityQuestionActivity()
        {
            authService = AuthService.Instance;

        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.securityquestion);
                // Deserialization is skipped for a missing or empty extra.
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("usersecurityquestion")))
                {
                    UserSecurityQuestion = JsonConvert.DeserializeObject<UserSecurityQuestionVM>(Intent.GetStringExtra("usersecurityquestion"));

                }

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
                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                CustomColor.SetToolbarBgColor(this, Resource.Color.main_green, toolbar);

                TxtTitle = FindViewById<TextView>(Resource.Id.txt_title);
                TxtTitle.SetTextColor(Color.White);
                TxtSave = FindViewById<TextView>(Resource.Id.toolbar_save);
                TxtCancel = FindViewById<TextView>(Resource.Id.toolbar_cancel);

                TxtCancel.Visibility = ViewStates.Visible;
                TxtSave.Visibility = ViewStates.Visible;

                TxtCancel.SetTextColor(Color.White);
                FontIcons.SetDrawableLeftIcon(this, TxtCancel, Resource.String.material_back_arrow, Resource.Dimension.ToolbarScanIconSize, 15, "quarevik.ttf");
                TxtCancel.Text = QuarevikAMCaption.Get("Common", "BtnBck").ToLabel("BtnBck", "Back");
                TxtSave.Text = QuarevikAMCaption.Get("Common", "BtnSubmit").ToLabel("BtnSubmit", "Submit");
                // Offline mode hides Submit, overriding the Visible set above, so no answer can be
                // sent.
                TxtSave.Visibility = Config.IS_OFFLINE ? ViewStates.Gone : ViewStates.Visible;

                FldUsername = FindViewById<EditText>(Resource.Id.fld_username);
                FldQuestion = FindViewById<EditText>(Resource.Id.fld_question);
                FldAnswer = FindViewById<EditText>(Resource.Id.fld_answer);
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
            
                TxtTitle.Text = QuarevikAMCaption.Get("Common", "TitleSecurityQuestion").ToLabel("TitleSecurityQuestion", "Security Question");
                // Both fields come from the object ForgotPasswordActivity serialized from its
                // forgot-password response.
                FldUsername.Text = UserSecurityQuestion.UserName;
                FldQuestion.Text = UserSecurityQuestion.PasswordQuestion;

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
                switch (v.Id)
                {
                    case Resource.Id.toolbar_cancel:
                        this.Finish();
                        break;
                    case Resource.Id.toolbar_save:
                        // Only emptiness is checked, so an answer made only of spaces is sent.
                        if (!string.IsNullOrEmpty(FldAnswer.Text))
                        {
                            // ResetPassword is async void and not awaited. It shows progress and
                            // reports its own errors.
                            ResetPassword();
                        }
                        else
                        {
                            DialogAlert.ShowErrorMessages(this, new List<string>() { QuarevikAMCaption.Get("Common", "MsgPasswordAnswerRequired").ToLabel("MsgPasswordAnswerRequired", Config.LOGIN_MESSAGES["PASSWORD_ANSWER_REQUIRED"])},
                               ()=> { }, "Error");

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
        private async void ResetPassword() {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                // The answer is written into the received object, so the request carries the
                // fields of the earlier response plus this answer.
                UserSecurityQuestion.PasswordAnswer = FldAnswer.Text;
                var response = await authService.ResetPassword (UserSecurityQuestion);
                if (response != null) {
                    switch (response.StatusCode)
                    {
                        case SecurityQuestionStatusCode.RESETPASSWORDSUCCESS:
                        case SecurityQuestionStatusCode.PASSWORDEMAILSENT:
                                    // Navigation happens only when the user confirms the dialog.
                                    // FinishAffinity then clears this task and leaves a new
                                    // LoginActivity.
                                    DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get("Common", "MsgPasswordEmailSent").ToLabel("MsgPasswordEmailSent", Config.LOGIN_MESSAGES["PASSWORD_EMAIL_SENT"]).ToLabel("MsgPasswordEmailSent", Config.LOGIN_MESSAGES["PASSWORD_EMAIL_SENT"]), "Success", () => {
                                    var intent = new Intent(this, typeof(LoginActivity));
                                    this.StartActivity(intent);
                                    this.FinishAffinity();
                                        });
                                    break;
                        case SecurityQuestionStatusCode.INVALIDANSWER:
                                    // This screen stays open so the user can enter another answer.
                                    DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get("Common", "MsgInvalidAnswer").ToLabel("MsgInvalidAnswer", Config.LOGIN_MESSAGES["INCORRECT_PASSWORD_ANSWER"]), "Invaild Answer.", () => { });

                                    break;
                        case SecurityQuestionStatusCode.RESETPASSWORDNOTALLOWED:

                                    // After confirmation this screen closes, returning to
                                    // ForgotPasswordActivity, which was not finished when it
                                    // started this one.
                                    DialogAlert.ShowConfirmationPositiveClick(this, QuarevikAMCaption.Get("Common", "MsgAccessDenied").ToLabel("MsgAccessDenied", Config.LOGIN_MESSAGES["ACCESS_DENIED"]).ToLabel("MsgAccessDenied", Config.LOGIN_MESSAGES["ACCESS_DENIED"]), "Error", () => { this.Finish(); });
                                    break;
                     }
                }

                    // Runs right after the dialog is shown, not after the user taps it. An
                    // unlisted code or null response only closes the progress.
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
