using System;
using Android.App;
using Android.OS;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace WelveVo.Droid
{
    /// <summary>A time picker dialog fragment that opens on the current time and hands today at the picked time to the caller.</summary>
    public class TimePickerHelper : DialogFragment
    {
        Action<DateTime> onTimeSelected = delegate { };

        public static TimePickerHelper NewInstance(Action<DateTime> onTimeSelected)
        {
            return new TimePickerHelper { onTimeSelected = onTimeSelected ?? delegate { } };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var now = DateTime.Now;
            return new TimePickerDialog(Activity, OnTimeSet, now.Hour, now.Minute, false);
        }

        void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            onTimeSelected(DateTime.Today.AddHours(e.HourOfDay).AddMinutes(e.Minute));
        }
    }
}
