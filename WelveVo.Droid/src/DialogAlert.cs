using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;

namespace WelveVo.Droid
{
    /// <summary>
    /// The app's message boxes: an alert dialog with the title, the message and the buttons the
    /// caller asks for. Button texts come from the Common captions, with English defaults.
    /// </summary>
    public static class DialogAlert
    {
        /// <summary>
        /// A message with an OK button. With a retry action the dialog also offers Retry, which runs
        /// it (exceptionType names the failure that is retried; it does not change the dialog).
        /// </summary>
        public static AlertDialog Show(Context context, string message, string title, string exceptionType = null, Action retryEvent = null)
        {
            var builder = new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(Label("BtnOk", "OK"), (s, e) => { });
            if (retryEvent != null)
                builder.SetNegativeButton(Label("BtnRetry", "Retry"), (s, e) => retryEvent());
            return builder.Show();
        }

        /// <summary>Yes runs positiveClick, No runs negativeClick.</summary>
        public static AlertDialog ShowConfirmation(Context context, string message, string title, Action positiveClick, Action negativeClick)
        {
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(Label("BtnYes", "Yes"), (s, e) => positiveClick?.Invoke())
                .SetNegativeButton(Label("BtnNo", "No"), (s, e) => negativeClick?.Invoke())
                .Show();
        }

        /// <summary>A message whose only button, OK, runs positiveClick.</summary>
        public static AlertDialog ShowConfirmationPositiveClick(Context context, string message, string title, Action positiveClick)
        {
            return new AlertDialog.Builder(context)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(Label("BtnOk", "OK"), (s, e) => positiveClick?.Invoke())
                .Show();
        }

        /// <summary>Validation messages, one a line; OK runs onOk.</summary>
        public static AlertDialog ShowErrorMessages(Context context, List<string> messages, Action onOk, string title = "Error")
        {
            var text = string.Join("\n", (messages ?? new List<string>()).Where(m => !string.IsNullOrWhiteSpace(m)));
            return ShowConfirmationPositiveClick(context, text, title, onOk);
        }

        static string Label(string key, string defaultText) => QuarevikAMCaption.Get("Common", key).ToLabel(key, defaultText);
    }
}
