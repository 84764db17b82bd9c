/*
 * Binds a list of tree nodes to recycler rows and reports taps by row position. TreeViewHolder
 * finds the row's views, gives the show-more cell a right-arrow icon and passes each row click, as
 * its layout position, to a callback. The adapter supplies OnItemClick as that callback, which
 * raises ItemClick. Binding writes the node's text, picks the class or category icon from isClass
 * and, only inside AIAttachLocationClassActivity, sets the show-more cell from isAddclass and
 * viewIds.
 */
namespace WelveVo.Droid
{
    using Android.Support.V7.Widget;
    using Android.Views;
    using WelveVo.Droid.AndroidHelper;
    using WelveVo.Droid;
    using WelveVo.Models.Common;
    using System;
    using System.Collections.Generic;
    using View = Android.Views.View;

    public class AssetTreeAdapter : RecyclerView.Adapter
    {
        private IList<TreeVM> items;
        private Android.App.Activity context;
        /// <summary>
        /// Inside AIAttachLocationClassActivity, true clears the show-more icon on every row and
        /// false shows the right arrow.
        /// </summary>
        internal bool isAddclass;
        /// <summary>
        /// Id of the row marked with a check and an oval background inside
        /// AIAttachLocationClassActivity. Rows with other ids get their default background back.
        /// </summary>
        public int viewIds;
        /// <summary>
        /// True gives every row the class icon; false gives the category icon.
        /// </summary>
        public bool isClass;

        public AssetTreeAdapter(Android.App.Activity _context, List<TreeVM> _items)
        {
            context = _context;
            items = _items;
        }

        public override int ItemCount
        {
            get
            {
                return items.Count;
            }
        }



        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as TreeViewHolder;
            try
            {
                viewHolder.SetView(items[position]);
                if (isClass)
                {
                    FontIcons.SetDrawableLeftIcon(context, viewHolder.imgLocClass, Resource.String.quarevik_class, Resource.Color.tavendo_White, 20, "quarevik.ttf");
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(context, viewHolder.imgLocClass, Resource.String.quarevik_category, Resource.Color.tavendo_White, 20, "quarevik.ttf");
                }
                // Show-more changes apply only in AIAttachLocationClassActivity. Elsewhere the
                // arrow set when the holder was created stays.
                if (context is AIAttachLocationClassActivity)
                {
                    if (isAddclass)
                    {
                        viewHolder.imgShowMore.SetCompoundDrawables(null, null, null, null);
                    }
                    else
                    {
                        FontIcons.SetDrawableLeftIcon(context, viewHolder.imgShowMore, Resource.String.quarevik_arrowa_right, Resource.Color.tavendo_White, 20, "quarevik.ttf");
                    }
                    // Example: viewIds 12 marks only the row whose node id is 12. Its check icon
                    // replaces the arrow or empty icon set just above.
                    if (viewIds == items[position].id)
                    {
                        FontIcons.SetDrawableLeftIcon(context, viewHolder.imgShowMore, Resource.String.quarevik_check, Resource.Color.Secondary, 20, "quarevik.ttf");
                        CustomColor.SetRoundedTextView(context, viewHolder.imgShowMore, Android.Graphics.Drawables.ShapeType.Oval, 1, Resource.Color.tree_show_more_stroke, Resource.Color.Primary, 0);
                    }
                    else
                    {
                        // Rows are recycled, so a holder that showed the oval for the matched id
                        // gets its inflated background back here.
                        viewHolder.imgShowMore.Background = viewHolder.defaultShowMoreBackground;
                    }
                }
            }
            catch (Exception e)
            {
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(context, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        public event EventHandler<int> ItemClick;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            TreeViewHolder viewHolder = null;
            try
            {
                viewHolder = new TreeViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.treeview_row, parent, false), OnItemClick);
            }
            catch (Exception e)
            {
                var errorText = Helpers.QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(context, errorText, Helpers.QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return viewHolder;
        }
        /// <summary>
        /// Receives the row's layout position from the holder and raises ItemClick with it; with no
        /// subscriber nothing happens.
        /// </summary>
        private void OnItemClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }

        /// <summary>
        /// The list reference is replaced rather than copied, and every row is rebound because no
        /// changed range is reported.
        /// </summary>
        internal void UpdateList(List<TreeVM> list)
        {
            items = list;
            NotifyDataSetChanged();
        }
    }

    public class TreeViewHolder : RecyclerView.ViewHolder
    {
        public Android.Widget.TextView txtFilterName { get; private set; }
        public Android.Widget.TextView imgLocClass { get; private set; }
        public Android.Widget.TextView imgShowMore { get; private set; }
        public Android.Content.Context ctx;
        public Android.Graphics.Drawables.Drawable defaultShowMoreBackground;

        public TreeViewHolder(View itemview, Action<int> itemListener)
        : base(itemview)
        {
            InitViews(itemview);
            ctx = itemview.Context;
            SetDrawableIcon();
            // LayoutPosition is read at click time, so the reported index follows the row's
            // current place, not its place at creation.
            itemview.Click += (sender, e) =>
            {
                itemListener(base.LayoutPosition);
            };
        }

        private void InitViews(View itemView)
        {
            txtFilterName = (Android.Widget.TextView)itemView.FindViewById(Resource.Id.txtFilterName);
            imgLocClass = (Android.Widget.TextView)itemView.FindViewById(Resource.Id.imgLocClass);
            imgShowMore = (Android.Widget.TextView)itemView.FindViewById(Resource.Id.imgShowMore);
            // Kept so that OnBindViewHolder can restore it after the oval background was applied.
            defaultShowMoreBackground = imgShowMore.Background;
        }

        private void SetDrawableIcon()
        {
            FontIcons.SetDrawableLeftIcon(ctx, imgShowMore, Resource.String.quarevik_arrowa_right, Resource.Color.tavendo_White, 20, "quarevik.ttf");
        }

        public void SetView(TreeVM treeVM)
        {
            txtFilterName.Text = treeVM.text;
        }
    }
}
