using System;
using Android.Support.V7.Widget;

namespace WelveVo.Droid.AndroidHelper
{
    /// <summary>
    /// Endless scrolling for the list screens: raises LoadMoreEvent each time the list is scrolled
    /// down to its last row. Whether there is another page is the handler's business.
    /// </summary>
    public class RecyclerOnScroll : RecyclerView.OnScrollListener
    {
        readonly LinearLayoutManager layoutManager;

        public event EventHandler LoadMoreEvent;

        public RecyclerOnScroll(LinearLayoutManager layoutManager)
        {
            this.layoutManager = layoutManager;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);
            if (dy <= 0)
                return;
            var manager = layoutManager ?? recyclerView.GetLayoutManager() as LinearLayoutManager;
            int total = manager?.ItemCount ?? 0;
            if (total > 0 && manager.FindLastVisibleItemPosition() >= total - 1)
                LoadMoreEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
