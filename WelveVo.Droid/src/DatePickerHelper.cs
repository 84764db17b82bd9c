using System;
using Android.App;
using Android.OS;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace WelveVo.Droid
{
    /// <summary>
    /// A date picker dialog fragment that opens on today and hands the picked date to the caller.
    /// With withTime a time picker follows, and the caller gets the date at the picked time.
    /// </summary>
    public class DatePickerHelper : DialogFragment
    {
        Action<DateTime> onDateSelected = delegate { };
        bool withTime;

        public static DatePickerHelper NewInstance(Action<DateTime> onDateSelected, bool withTime)
        {
            return new DatePickerHelper { onDateSelected = onDateSelected ?? delegate { }, withTime = withTime };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var today = DateTime.Now;
            return new DatePickerDialog(Activity, OnDateSet, today.Year, today.Month - 1, today.Day);
        }

        void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            var date = e.Date;
            if (!withTime)
            {
                onDateSelected(date);
                return;
            }
            TimePickerHelper.NewInstance(time => onDateSelected(date.Date + time.TimeOfDay)).Show(FragmentManager, null);
        }
    }
}
