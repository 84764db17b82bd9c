/*
 * Lists Esri runtime attachments in a RecyclerView, one row each, with the name, the size in
 * kilobytes, a thumbnail for images and a delete icon. Thumbnails are fetched asynchronously from
 * EsriAttachmentHelper by row position, and UpdateList reloads the whole list from the same
 * helper, so the rows and the helper's data have to be in the same order. The view holder maps a
 * row tap to ItemClick and a delete-icon tap to DeleteClick, and both carry the layout position.
 * The delete icon is visible only when the user has Delete permission for the helper's current
 * shape file.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    public class GisAttachmentAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {

        /// <summary>
        /// Holds the list the caller passed in until UpdateList replaces it with the helper's list.
        /// </summary>
        private List<Attachment> attachmentList;
        private readonly Android.App.Activity context;
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> DeleteClick;
        public GisAttachmentAdapter(Android.App.Activity context, List<Attachment> attachmentList)
        {
            this.attachmentList = attachmentList;
            this.context = context;
        }
        public override int ItemCount
        {
            get { return attachmentList.Count; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            try
            {
                GisAttachmentAdapterViewHolder gisAttachmentAdapterViewHolder = holder as GisAttachmentAdapterViewHolder;
                var attachment = attachmentList[position];
                gisAttachmentAdapterViewHolder.AttachmentName.Text = attachment.Name;
                // Integer division truncates the size: a 1,500-byte file shows as 1KB, and
                // anything under 1,024 bytes shows as 0KB.
                gisAttachmentAdapterViewHolder.AttachmentSize.Text = (attachment.Size / 1024).ToString() + "KB";
                // Any content type containing "image" gets a thumbnail. Other rows have their
                // image cleared.
                if (attachment.ContentType.Contains("image"))
                {
                    LoadImage(position, gisAttachmentAdapterViewHolder.AttachmentImg);
                }
                else
                {
                    gisAttachmentAdapterViewHolder.AttachmentImg.SetImageDrawable(null);
                }

            }
            catch (Exception ex)
            {
                var statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Because this is async void, OnBindViewHolder returns before the bitmap arrives, and
        /// errors are handled here instead of in the caller. The image is requested by position at
        /// 70 by 70. A null result shows a light grey image glyph of size 70 instead.
        /// </summary>
        public async void LoadImage(int pos, ImageView imageView)
        {
            try
            {
                Bitmap bitmap = await EsriAttachmentHelper.GetBitmap(pos, 70, 70);
                if (bitmap != null)
                {
                    imageView.SetImageBitmap(bitmap);
                }
                else
                    imageView.SetImageDrawable(new FontDrawable(context, QuarevikFont.Quarevik_Image, Color.LightGray, 70));

            }
            catch (Exception ex)
            {
                var statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Rereads the list from EsriAttachmentHelper instead of taking a parameter, then rebinds
        /// every row. Call it after the helper's attachments have changed.
        /// </summary>
        public void UpdateList()
        {
            attachmentList = EsriAttachmentHelper.GetAttachments();
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            GisAttachmentAdapterViewHolder vh = null;
            try
            {
                // Both callbacks go to the holder, which wires the first to the whole row and the
                // second to the delete icon. If this throws, the error dialog is shown and null is
                // returned.
                vh = new GisAttachmentAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_gis_attachments, parent, false), OnClick, DeleteAttachmentClick);
            }
            catch (Exception ex)
            {
                var statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return vh;
        }

        void OnClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }

        void DeleteAttachmentClick(int obj)
        {
            DeleteClick?.Invoke(this, obj);
        }
    }


    public class GisAttachmentAdapterViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public ImageView AttachmentImg { get; private set; }
        public ImageView AttachmentDel { get; private set; }
        public TextView AttachmentName { get; private set; }
        public TextView AttachmentSize { get; private set; }
        /// <summary>
        /// Any exception while finding views or setting up the delete icon is swallowed. The
        /// properties after the failing step then stay null, and the click handlers are not
        /// attached.
        /// </summary>
        public GisAttachmentAdapterViewHolder(View view, Action<int> listener, Action<int> delListner) : base(view)
        {
            try
            {
                AttachmentName = view.FindViewById<TextView>(Resource.Id.attachmentname);
                AttachmentSize = view.FindViewById<TextView>(Resource.Id.attachmentsize);
                AttachmentImg = view.FindViewById<ImageView>(Resource.Id.image_photo);
                AttachmentDel = view.FindViewById<ImageView>(Resource.Id.btnDelete);
                AttachmentDel.SetImageDrawable(new FontDrawable(view.Context, QuarevikFont.Quarevik_Delete2, CustomColor.GetColor(view.Context, Resource.Color.red), 20));
                // Permission is checked once, when the holder is created, against the shape file
                // ID the helper holds at that moment. Gone removes the icon from the layout
                // instead of leaving an empty gap.
                AttachmentDel.Visibility = MapPreferences.GisUserPermission(EsriAttachmentHelper.shapeFileID, "Delete") ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
                view.Click += (sender, e) => listener(base.LayoutPosition);
                // The icon handles its own click, so tapping it raises DeleteClick with the
                // position rather than the row's ItemClick.
                AttachmentDel.Click += (sender, e) => delListner(base.LayoutPosition);
            }
            catch (Exception)
            {
            }
        }


    }
}
