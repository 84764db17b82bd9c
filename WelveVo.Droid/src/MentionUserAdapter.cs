/*
 * Fills a ListView of users who can be mentioned and marks at most one of them as selected.
 * GetView reuses rows through a ViewHolder kept in each row's Tag. It compares each row's username
 * with selectedItem.username to decide whether to draw the filled check or the empty oval.
 * RefreshItemView changes the selection and UpdateList changes the list. Both redraw every visible
 * row.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.Lang;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    public class MentionUserAdapter : BaseAdapter<CommentMentionVM>
    {
        Android.Support.V4.App.FragmentActivity activity;
        List<CommentMentionVM> empList;
        /// <summary>
        /// A single shared field that each GetView call overwrites with the holder of the row it is
        /// binding.
        /// </summary>
        ViewHolder viewHolder;
        Context context;
        /// <summary>
        /// Matching is by username alone, so every entry with the same username as this one is
        /// drawn as checked.
        /// </summary>
        public CommentMentionVM selectedItem = new CommentMentionVM();
        public MentionUserAdapter(Android.Support.V4.App.FragmentActivity activity, List<CommentMentionVM> empList)
        {
            this.activity = activity;
            this.empList = empList;
        }

        public override long GetItemId(int position) => position;

        /// <summary>
        /// Reads empList[position] before the try, so an out-of-range position throws instead of
        /// showing the error dialog.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            var item = empList[position];
            try
            {
                // Only a newly inflated row looks up its child views. A recycled convertView gets
                // them back from its Tag.
                if (view == null)
                {
                    view = activity.LayoutInflater.Inflate(Resource.Layout.mention_user_row, parent, false);
                    viewHolder = new ViewHolder();
                    viewHolder.imgCheckMark = view.FindViewById<TextView>(Resource.Id.imgCheckMark);
                    viewHolder.txtEmpName = view.FindViewById<TextView>(Resource.Id.txtEmpName);
                    view.Tag = viewHolder;
                }
                else
                {
                    viewHolder = (ViewHolder)view.Tag;
                }

                viewHolder.txtEmpName.Text = item.username;
                // Clears any check icon left over from the row's earlier use before choosing the
                // style for this item.
                viewHolder.imgCheckMark.SetCompoundDrawables(null, null, null, null);
                // For example, after RefreshItemView is given an item with username "a", only rows
                // whose username is "a" get the check icon and the filled oval.
                if (item.username == selectedItem.username)
                {
                    AndroidHelper.FontIcons.SetDrawableLeftIcon(activity, viewHolder.imgCheckMark, Resource.String.font_awesome_check, Resource.Color.white, 20, "quarevik.ttf");
                    CustomColor.SetRoundedTextView(activity, viewHolder.imgCheckMark, ShapeType.Oval, 1.0f, Resource.Color.natGreen, Resource.Color.stroke, 0);
                }
                else
                {
                    viewHolder.imgCheckMark.SetCompoundDrawables(null, null, null, null);
                    CustomColor.SetRoundedTextView(activity, viewHolder.imgCheckMark, ShapeType.Oval, 1.0f, Resource.Color.natGreen, Resource.Color.stroke, 1);
                }

            }
            catch (System.Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }
        /// <summary>
        /// Takes the new list by reference and keeps selectedItem unchanged, so a selected user who
        /// is still in the new list stays checked.
        /// </summary>
        internal void UpdateList(List<CommentMentionVM> employeeList)
        {
            try
            {
                empList = employeeList;
                NotifyDataSetChanged();
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public override int Count => empList.Count;

        public override CommentMentionVM this[int position]
        {
            get { return empList[position]; }
        }

        /// <summary>
        /// Only records the selection and redraws. It does not notify other code of the change.
        /// </summary>
        public void RefreshItemView(CommentMentionVM item)
        {
            try
            {
                selectedItem = item;
                NotifyDataSetChanged();
            }
            catch (System.Exception)
            {

                throw;
            }
        }

        public class ViewHolder : Java.Lang.Object
        {
            public TextView txtEmpName;
            public TextView imgCheckMark;
        }
    }

}
