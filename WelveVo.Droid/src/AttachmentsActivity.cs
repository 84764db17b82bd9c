/*
 * Shows and edits the attachments of the record named by the intent extras. entityId and
 * moduleName are read on create and again on a new intent, and every change ends by reloading the
 * list from the attachment service. The attachments field holds the list as last loaded, and list
 * rows are matched to it by position, so the rows and the field must come from the same load. Each
 * long step (load, open, delete, upload) shows a progress dialog and dismisses it both after the
 * awaited call and in its catch, before any message is shown. Uploads come back through
 * OnActivityResult, told apart by the two request codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Services;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    /// <summary>
    /// The attachments of one record, opened by the detail screens' attachment buttons with
    /// "entityId" (the record's id) and "moduleName" ("WorkOrder", "ServiceRequest",
    /// "AssetInventory", "Inspection" or "ConditionAssesment"). It lists them
    /// (AttachmentService.GetAndroidAttachmentsForModule), opens one (a link in the browser, an
    /// image or document downloaded), deletes one (DeleteImage), adds a URL through AddURLActivity
    /// ("url", "website") and a photo through ImageResizeActivity ("filePath" in, "imageName" and
    /// the resized bitmap out). The photo is an image file on the device: its path is asked for,
    /// starting in the app's Pictures folder.
    /// </summary>
    [Activity(Label = "AttachmentsActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class AttachmentsActivity : AppCompatActivity
    {
        /// <summary>
        /// OnActivityResult uses these request codes to tell a resized photo from an added link;
        /// any other code is ignored there.
        /// </summary>
        const int RequestImageResize = 401;
        const int RequestAddUrl = 402;

        /// <summary>
        /// The record whose attachments are shown; it is 0 when the intent carries no entityId, and
        /// that 0 is passed to the service unchanged.
        /// </summary>
        int entityId;
        string moduleName;
        /// <summary>
        /// Replaced on every load and never null, because a null service result becomes an empty
        /// list; ShowAttachmentActions indexes it by row position.
        /// </summary>
        IList<AttachmentVM> attachments = new List<AttachmentVM>();

        ListView lstAttachments;
        TextView txtAttachmentsEmpty;
        Button btnAddPhoto, btnAddUrl;
        AttachmentService attachmentService;
        LookupService lookupService;

        /// <summary>
        /// Takes the shared service instances once per activity object; OnActivityResult also uses
        /// the lookup service to turn moduleName into an object id.
        /// </summary>
        public AttachmentsActivity()
        {
            attachmentService = AttachmentService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Any failure while building the screen or loading ends in an error dialog, because
            // nothing can await an async void method to catch its exception.
            try
            {
                SetContentView(Resource.Layout.activity_attachments);
                // The extras must be read before LoadAttachments at the end, which sends entityId
                // and moduleName to the service.
                ReadExtras(Intent);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.Title = GetString(Resource.String.acct_attach_title);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // The up arrow finishes this screen rather than navigating to a parent screen.
                toolbar.NavigationClick += (sender, e) => Finish();

                lstAttachments = FindViewById<ListView>(Resource.Id.lstAttachments);
                txtAttachmentsEmpty = FindViewById<TextView>(Resource.Id.txtAttachmentsEmpty);
                btnAddPhoto = FindViewById<Button>(Resource.Id.btnAddPhoto);
                btnAddUrl = FindViewById<Button>(Resource.Id.btnAddUrl);

                // The position indexes the attachments field, which has the same order as the rows
                // built by LoadAttachments.
                lstAttachments.ItemClick += (sender, e) => ShowAttachmentActions(e.Position);
                // The photo path comes back with RequestImageResize and the URL screen returns
                // with RequestAddUrl; both are handled in OnActivityResult.
                btnAddPhoto.Click += (sender, e) => AttachmentHelper.AskPhotoFile(this, RequestImageResize);
                btnAddUrl.Click += (sender, e) => StartActivityForResult(new Intent(this, typeof(AddURLActivity)), RequestAddUrl);

                await LoadAttachments();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// The detail screens open this screen with ClearTop and SingleTop, so a second record's
        /// button can reach this instance with new extras.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            try
            {
                // Replacing Intent keeps later reads of the activity's Intent in step with the
                // record now shown.
                Intent = intent;
                ReadExtras(intent);
                await LoadAttachments();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// A missing moduleName becomes an empty string, so neither the service nor the lookup in
        /// OnActivityResult gets null.
        /// </summary>
        void ReadExtras(Intent intent)
        {
            entityId = intent.GetIntExtra("entityId", 0);
            moduleName = intent.GetStringExtra("moduleName") ?? string.Empty;
        }

        async Task LoadAttachments()
        {
            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                attachments = await attachmentService.GetAndroidAttachmentsForModule(entityId, moduleName) ?? new List<AttachmentVM>();
                ProgressBarLoader.Dismiss(progress);
                // Each row reads "name (kind) date". For example, FileName "pump.jpg" with IsImage
                // true and a ModifiedDate gives "pump.jpg (image label) date", with the label
                // taken from the string resources. A link label wins over the image label, a null
                // or false IsLink falls through, and DocDesc stands in when FileName is blank.
                var rows = attachments.Select(a =>
                {
                    string kind = a.IsLink == true ? GetString(Resource.String.acct_attach_link)
                        : a.IsImage ? GetString(Resource.String.acct_attach_image)
                        : GetString(Resource.String.acct_attach_file);
                    string name = !string.IsNullOrWhiteSpace(a.FileName) ? a.FileName : a.DocDesc;
                    return name + " (" + kind + ")" + (string.IsNullOrWhiteSpace(a.ModifiedDate) ? string.Empty : " " + a.ModifiedDate);
                }).ToList();
                lstAttachments.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, rows);
                // The empty-state text shows only when a load returns no attachments; after a
                // failed load, the previous rows and text stay as they were.
                txtAttachmentsEmpty.Visibility = attachments.Any() ? ViewStates.Gone : ViewStates.Visible;
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        void ShowAttachmentActions(int position)
        {
            // Guards against a position that no longer matches the list, for example after a
            // reload has replaced attachments.
            if (position < 0 || position >= attachments.Count)
                return;
            // The attachment is captured now, so the chosen action works on it even if attachments
            // is replaced before the user picks.
            AttachmentVM attachment = attachments[position];
            string[] actions = { GetString(Resource.String.acct_attach_open), GetString(Resource.String.acct_attach_delete) };
            var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle(!string.IsNullOrWhiteSpace(attachment.FileName) ? attachment.FileName : attachment.DocDesc);
            builder.SetItems(actions, async (sender, e) =>
            {
                // Item 0 is Open and any other item is Delete, matching the order of the actions
                // array.
                if (e.Which == 0)
                    await OpenAttachment(attachment);
                else
                    ConfirmDelete(attachment);
            });
            builder.SetNegativeButton(GetString(Resource.String.acct_cancel), (sender, e) => { });
            builder.Create().Show();
        }

        /// <summary>
        /// A link opens in the browser. A file is downloaded (offline, from the queued upload) and
        /// kept in the app's Attachments folder; an image is also shown.
        /// </summary>
        async Task OpenAttachment(AttachmentVM attachment)
        {
            // A link opens with no progress dialog and no download; if the browser cannot be
            // launched, the error is shown and the method returns.
            if (attachment.IsLink == true)
            {
                try
                {
                    await Browser.OpenAsync(attachment.DocPath, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                }
                return;
            }

            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                byte[] bytes = await attachmentService.GetMobileAttachmentByteArray(attachment);
                ProgressBarLoader.Dismiss(progress);
                // A missing or empty download is reported as record not found, and nothing is
                // written.
                if (bytes == null || bytes.Length == 0)
                {
                    DialogAlert.Show(this, QuarevikAMCaption.Get("Common", "MsgRecordNotFound"), QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    return;
                }
                string folder = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Attachments");
                Directory.CreateDirectory(folder);
                // GetFileName strips any folder part of FileName so the file lands directly in
                // Attachments. With no FileName, the name is "attachment_" plus DocID, for example
                // attachment_17. A file of the same name is overwritten.
                string name = System.IO.Path.GetFileName(string.IsNullOrWhiteSpace(attachment.FileName) ? "attachment_" + attachment.DocID : attachment.FileName);
                string path = System.IO.Path.Combine(folder, name);
                File.WriteAllBytes(path, bytes);

                // Images are decoded from the downloaded bytes for the dialog; other files are
                // only saved, and the toast shows where.
                if (attachment.IsImage)
                {
                    var image = new ImageView(this);
                    image.SetImageBitmap(BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));
                    new Android.Support.V7.App.AlertDialog.Builder(this)
                        .SetTitle(name)
                        .SetView(image)
                        .SetPositiveButton(GetString(Resource.String.acct_ok), (sender, e) => { })
                        .Create().Show();
                }
                else
                {
                    Toast.MakeText(this, string.Format(GetString(Resource.String.acct_attach_saved_to), path), ToastLength.Long).Show();
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Deletion runs only after the user confirms; the second callback does nothing on cancel.
        /// </summary>
        void ConfirmDelete(AttachmentVM attachment)
        {
            string name = !string.IsNullOrWhiteSpace(attachment.FileName) ? attachment.FileName : attachment.DocDesc;
            DialogAlert.ShowConfirmation(this, string.Format(GetString(Resource.String.acct_attach_delete_confirm), name),
                GetString(Resource.String.acct_attach_delete), async () => await DeleteAttachment(attachment), () => { });
        }

        async Task DeleteAttachment(AttachmentVM attachment)
        {
            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                // DocID identifies the attachment to the service. On false the list is left as it
                // is; on true it is reloaded so the deleted row disappears.
                bool deleted = await attachmentService.DeleteImage(attachment.DocID);
                ProgressBarLoader.Dismiss(progress);
                if (!deleted)
                {
                    DialogAlert.Show(this, GetString(Resource.String.acct_attach_delete_failed), QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    return;
                }
                await LoadAttachments();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Cancelled results and results without data return before any progress dialog is
            // shown.
            if (resultCode != Result.Ok || data == null)
                return;
            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                // The object id of the record's module, as the comments screen sends it.
                var quarevikObject = lookupService.GetQuarevikObject(moduleName);
                // The object id is 0 when moduleName matches no object.
                int objectId = quarevikObject != null ? quarevikObject.ObjectID : 0;
                AttachmentVM saved = null;
                if (requestCode == RequestImageResize)
                {
                    string imageName = data.GetStringExtra("imageName");
                    byte[] image = null;
                    // The resized bitmap is read from ImageResizeActivity's static field, not from
                    // the intent, and is re-encoded as a JPEG at quality 100. When the field is
                    // null, nothing is uploaded, saved stays null, and an upload failure is
                    // reported.
                    if (ImageResizeActivity.resizedImage != null)
                    {
                        using (var stream = new MemoryStream())
                        {
                            ImageResizeActivity.resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                            image = stream.ToArray();
                        }
                    }
                    if (image != null && image.Length > 0)
                        saved = await attachmentService.UploadAttachmentImage(image, entityId, objectId, imageName?.Trim());
                }
                else if (requestCode == RequestAddUrl)
                {
                    string url = data.GetStringExtra("url");
                    string website = data.GetStringExtra("website");
                    // The link is stored as an attachment with IsLink true, so choosing it later
                    // opens the browser; the website text serves as both the file name and the
                    // description that the list shows.
                    var link = new AttachmentVM
                    {
                        DocPath = url,
                        FileName = website,
                        DocDesc = website,
                        EntityId = entityId,
                        ObjectId = objectId,
                        IsLink = true,
                        IsImage = false
                    };
                    saved = await attachmentService.UploadAttachmentUrl(link);
                }
                else
                {
                    // An unknown request code only closes the progress dialog.
                    ProgressBarLoader.Dismiss(progress);
                    return;
                }
                ProgressBarLoader.Dismiss(progress);

                // A null result from either upload means it failed; on success the list is
                // reloaded to show the new attachment.
                if (saved == null)
                {
                    DialogAlert.Show(this, GetString(Resource.String.acct_attach_upload_failed), QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    return;
                }
                await LoadAttachments();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
