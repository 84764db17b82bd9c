/*
 * A ViewPager that ignores swipe gestures unless paging has been enabled through a flag.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace WelveVo.Droid
{
    public class CustomViewPager : ViewPager
    {
        /// <summary>
        /// Defaults to false, so a newly inflated pager ignores swipes until setPagingEnabled(true)
        /// is called.
        /// </summary>
        private bool enabled;
        public CustomViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Short-circuits, so the base swipe handling never runs while disabled.
            return this.enabled && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Returning false while disabled leaves touches to child views.
            return this.enabled && base.OnInterceptTouchEvent(ev);
        }

        public void setPagingEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool isPagingEnabled()
        {
            return this.enabled;
        }
    }
}
