using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.App;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    /// <summary>
    /// Lists the comments of a record (row_comment): author, date and body. Bodies are stored with
    /// mentions as "{{u:ID}}" tokens and may be wrapped in HTML ("&lt;p&gt;hi&amp;nbsp;{{u:7}}&lt;/p&gt;");
    /// they are shown as plain text with each token turned back into "@username". The signed-in
    /// user's own comments are shaded.
    /// </summary>
    public class CommentsAdapter : BaseAdapter<CommentsVM>
    {
        Activity activity;
        IList<CommentsVM> comments;
        List<CommentMentionVM> mentionList;
        int userID;

        public CommentsAdapter(Activity activity, IList<CommentsVM> comments, int userID, List<CommentMentionVM> mentionList)
        {
            this.activity = activity;
            this.comments = comments ?? new List<CommentsVM>();
            this.userID = userID;
            this.mentionList = mentionList ?? new List<CommentMentionVM>();
        }

        public override int Count => comments.Count;

        public override CommentsVM this[int position] => comments[position];

        public override long GetItemId(int position) => comments[position].CommentID;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            try
            {
                ViewHolder holder;
                if (view == null)
                {
                    view = activity.LayoutInflater.Inflate(Resource.Layout.row_comment, parent, false);
                    holder = new ViewHolder
                    {
                        llRow = view.FindViewById<LinearLayout>(Resource.Id.ll_comment_row),
                        txtUser = view.FindViewById<TextView>(Resource.Id.txt_comment_user),
                        txtDate = view.FindViewById<TextView>(Resource.Id.txt_comment_date),
                        txtBody = view.FindViewById<TextView>(Resource.Id.txt_comment_body)
                    };
                    view.Tag = holder;
                }
                else
                {
                    holder = (ViewHolder)view.Tag;
                }

                var item = comments[position];
                holder.txtUser.Text = item.UserName ?? string.Empty;
                holder.txtDate.Text = item.CreatedDate.HasValue ? item.CreatedDate.Value.ToString("MM/dd/yyyy hh:mm tt") : string.Empty;
                holder.txtBody.Text = ToDisplayText(item.Body, mentionList);
                // Both branches are set because the row view is reused for other comments.
                holder.llRow.SetBackgroundResource(item.UserID == userID ? Resource.Color.VeryLightGray : Resource.Color.common_white);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// "{{u:7}}" becomes "@" + the username of mention 7 (a token with no known user is left
        /// as it is), line breaks and paragraphs become new lines, other tags are dropped and
        /// entities such as "&amp;nbsp;" are decoded.
        /// </summary>
        public static string ToDisplayText(string body, List<CommentMentionVM> mentions)
        {
            if (string.IsNullOrEmpty(body)) return string.Empty;
            string text = Regex.Replace(body, @"\{\{u:(\d+)\}\}", m =>
            {
                var user = mentions?.FirstOrDefault(u => u.id.ToString() == m.Groups[1].Value);
                return user != null ? "@" + user.username : m.Value;
            });
            text = Regex.Replace(text, @"<br\s*/?>|</p>\s*<p[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", string.Empty);
            return WebUtility.HtmlDecode(text).Replace('\u00A0', ' ').Trim();
        }

        /// <summary>
        /// Swaps in the reloaded comments and the current mention list and redraws the rows.
        /// </summary>
        internal void UpdateList(IList<CommentsVM> list, List<CommentMentionVM> mentions)
        {
            comments = list ?? new List<CommentsVM>();
            mentionList = mentions ?? new List<CommentMentionVM>();
            NotifyDataSetChanged();
        }

        class ViewHolder : Java.Lang.Object
        {
            public LinearLayout llRow;
            public TextView txtUser, txtDate, txtBody;
        }
    }
}
