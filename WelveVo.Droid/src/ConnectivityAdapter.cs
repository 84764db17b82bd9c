/*
 * Fills the connectivity screen's ListViews with one row per QueueDTO, showing entity type,
 * process type, entity number and a status icon. GetView reuses the convertView supplied by the
 * ListView and keeps the row's child views in a ViewHolder stored in the view's Tag. Because of
 * this, FindViewById runs only when a row is first inflated. Type and process labels come from
 * Config lookup tables keyed by enum names, and the icon is a font glyph chosen by status.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using WelveVo.Entities;
using WelveVo.Helpers;
using View = Android.Views.View;

namespace WelveVo.Droid
{
    public class ConnectivityAdapter : BaseAdapter<QueueDTO>
    {

        Activity activity;
        /// <summary>
        /// The caller's list is kept by reference and read on every Count and GetView call. Changes
        /// the caller makes to it therefore appear once the ListView redraws.
        /// </summary>
        List<QueueDTO> list;
        /// <summary>
        /// Holds the holder of whichever row GetView handled last. GetView assigns it before every
        /// use, so it carries nothing from one row to the next.
        /// </summary>
        ViewHolder viewHolder;
        List<int> sectionHeader = new List<int>();

        public ConnectivityAdapter(Activity _activity, List<QueueDTO> _list)
        {
            this.activity = _activity; this.list = _list;
        }
        public override int Count
        {
            get { return this.list.Count; }
        }
        /// <summary>
        /// The row position serves as the item id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override QueueDTO this[int index]
        {
            get { return this.list[index]; }
        }
        public override View GetView(int position, View convertView, Android.Views.ViewGroup parent)
        {
            View view = convertView;
            QueueDTO singleItem = list[position];
            try
            {
                // A null convertView means there is no recycled row, so a new row is inflated and
                // its children are cached. Otherwise the holder saved in Tag is reused.
                if (view == null)
                {
                    view = activity.LayoutInflater.Inflate(Resource.Layout.row_connectivity, parent, false);
                    viewHolder = new ViewHolder();
                    viewHolder.EntityType = view.FindViewById<TextView>(Resource.Id.entityTypeText);
                    viewHolder.ProcessType = view.FindViewById<TextView>(Resource.Id.processTypeText);
                    viewHolder.EntityNum = view.FindViewById<TextView>(Resource.Id.entityNumText);
                    viewHolder.StatusImg = view.FindViewById<ImageView>(Resource.Id.statusImg);
                    view.Tag = viewHolder;
                }
                else
                {
                    viewHolder = (ViewHolder)view.Tag;
                }


                // The lookups use the enum value's name as the key. For example, an EntityType
                // named X reads Config.EntityType["X"].
                viewHolder.EntityType.Text = Config.EntityType[singleItem.EntityType.ToString()];
                viewHolder.ProcessType.Text = Config.ProcessType[singleItem.ProcessType.ToString()];
                // A null or empty number leaves the text blank instead of showing a lone "# ". For
                // example, "42" is shown as "# 42".
                viewHolder.EntityNum.Text = !String.IsNullOrEmpty(singleItem.EntityNumber) ? $"# {singleItem.EntityNumber}" : System.String.Empty;

                // Matches on the enum name. Success shows a check, Failure a cross and Pending a
                // notice glyph, all taken from quarevik.ttf. Any other status leaves StatusImg as
                // it was.
                switch (singleItem.Status.ToString())
                {
                    case "Success":
                        viewHolder.StatusImg.SetImageDrawable(new FontDrawable(activity,
                             QuarevikFont.Quarevik_Check,
                             CustomColor.GetColor(activity, Resource.Color.colorCheckSecondary)
                             , 15, "quarevik.ttf"));
                        break;

                    case "Failure":
                        viewHolder.StatusImg.SetImageDrawable(new FontDrawable(activity,
                           QuarevikFont.Quarevik_Cross,
                            CustomColor.GetColor(activity, Resource.Color.colorCrossPrimary)
                           , 15, "quarevik.ttf"));
                        break;
                    case "Pending":
                        viewHolder.StatusImg.SetImageDrawable(new FontDrawable(activity,
                              QuarevikFont.Quarevik_Notice,
                              CustomColor.GetColor(activity, Resource.Color.colorNoticeSecondary)
                              , 15, "quarevik.ttf"));
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                // Errors show a dialog with the fixed caption "Error". The row view is still
                // returned, filled as far as it got.
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(activity,
                    message,
                    "Error");
            }
            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that an instance can be stored in View.Tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public TextView EntityType;
            public TextView ProcessType;
            public ImageView StatusImg;
            public TextView EntityNum;
        }
    }
}
