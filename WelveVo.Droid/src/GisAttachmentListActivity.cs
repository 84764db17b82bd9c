/*
 * Keeps a list screen in step with attachment state held statically by EsriAttachmentHelper: the
 * current feature, its attachment list and a thumbnail cache in imageBytes. Control runs from
 * OnCreate to LoadAttachments and then to ShowAttachments, which builds the adapter once and
 * afterwards only refreshes it. Row and delete taps come back from the adapter as positions, which
 * are looked up again in GetAttachments, so the adapter and the helper must share one order. A new
 * photo comes back through OnActivityResult as the bitmap in ImageResizeActivity's static field,
 * is JPEG-encoded and uploaded, and each successful change empties the thumbnail cache before
 * redrawing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using Xamarin.Essentials;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// The attachments of the map feature that EsriAttachmentHelper holds (found by
    /// EsriAttachmentHelper.HasAttachment for the asset's GIS tab), opened by GISAttributesFragment's
    /// attachment link with no extras. It lists them (LoadAttachments, GisAttachmentAdapter), shows
    /// an image attachment, deletes one (DeleteAttachment; the row's delete shows with the layer's
    /// Delete permission) and adds a photo (Addattachment, with the layer's Add permission): the
    /// image file is asked for, starting in the app's Pictures folder, and sized in
    /// ImageResizeActivity ("filePath" in, "imageName" and the resized bitmap out). Each change is
    /// sent to the feature service at once.
    /// </summary>
    [Activity(Label = "GisAttachmentListActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class GisAttachmentListActivity : AppCompatActivity
    {
        /// <summary>
        /// Request code passed to the photo picker and checked again in OnActivityResult, so
        /// results of other requests are ignored.
        /// </summary>
        private const int RequestImageResize = 411;

        private GisAttachmentAdapter adapter;
        private RecyclerView recyclerView;
        private TextView txtEmpty, btnBack;
        private Button btnAdd;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_gis_attachment_list);
                FindViewById<Toolbar>(Resource.Id.gisAttachToolbar).SetBackgroundColor(Color.ParseColor("#2979C3"));
                TextView title = FindViewById<TextView>(Resource.Id.gisAttachTitle);
                title.Text = QuarevikAMCaption.Get("Common", "LblAttachment").ToLabel("LblAttachment", GetString(Resource.String.map_title_attachments));
                title.SetTextColor(Color.White);
                btnBack = FindViewById<TextView>(Resource.Id.gisAttachBack);
                btnBack.Text = QuarevikAMCaption.Get("Common", "BtnClose").ToLabel("BtnClose", GetString(Resource.String.map_btn_close));
                btnBack.SetTextColor(Color.White);
                btnBack.Click += (sender, e) => Finish();
                btnAdd = FindViewById<Button>(Resource.Id.gisAttachAdd);
                // Only starts the picker; the chosen and resized image arrives later in
                // OnActivityResult under RequestImageResize.
                btnAdd.Click += (sender, e) => AttachmentHelper.AskPhotoFile(this, RequestImageResize);
                txtEmpty = FindViewById<TextView>(Resource.Id.gisAttachEmpty);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.gisAttachRecycler);
                // Row changes do not resize the RecyclerView itself, so refreshing the list does
                // not trigger a new layout pass of its parent.
                recyclerView.HasFixedSize = true;
                var divider = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                divider.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider_line));
                recyclerView.AddItemDecoration(divider);
                recyclerView.SetLayoutManager(new LinearLayoutManager(this));

                // With no feature, the screen shows only the empty message, never loads
                // attachments and leaves the Add button as the layout defines it.
                if (EsriAttachmentHelper.arcGISFeature == null)
                {
                    txtEmpty.Text = GetString(Resource.String.map_msg_no_feature);
                    txtEmpty.Visibility = ViewStates.Visible;
                    recyclerView.Visibility = ViewStates.Gone;
                    return;
                }
                // All three must hold: the app is online, the feature allows attachment edits, and
                // the layer's shapeFileID grants the "Add" permission; otherwise the button is
                // removed.
                btnAdd.Visibility = !Config.IS_OFFLINE && EsriAttachmentHelper.arcGISFeature.CanEditAttachments && MapPreferences.GisUserPermission(EsriAttachmentHelper.shapeFileID, "Add")
                    ? ViewStates.Visible : ViewStates.Gone;

                // OnCreate is async void, so Android regains control at this await and the screen
                // is drawn while the attachments are still loading.
                await LoadAttachments();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The link opens this screen with ClearTop and SingleTop, so a later tap can reach this
        /// instance; the feature's attachments are read again.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            try
            {
                // Replaces the stored Intent, so later reads of Intent see this launch instead of
                // the first one.
                Intent = intent;
                if (EsriAttachmentHelper.arcGISFeature != null)
                {
                    await LoadAttachments();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Reads the feature's attachments again. The thumbnail cache follows the list's order, so it
        /// is emptied first.
        /// </summary>
        private async Task LoadAttachments()
        {
            var progress = ProgressBarLoader.show(this, GetString(Resource.String.map_please_wait));
            try
            {
                EsriAttachmentHelper.imageBytes.Clear();
                await EsriAttachmentHelper.LoadAttachments();
                // The progress dialog is dismissed before drawing; on failure the catch dismisses
                // it instead and the list keeps its previous contents.
                ProgressBarLoader.Dismiss(progress);
                ShowAttachments();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ShowAttachments()
        {
            var attachments = EsriAttachmentHelper.GetAttachments();
            // The adapter and its click handlers are created only on the first call; later calls
            // refresh the same adapter so the handlers are not attached twice.
            if (adapter == null)
            {
                adapter = new GisAttachmentAdapter(this, attachments);
                adapter.ItemClick += async (sender, position) => await ShowAttachment(position);
                adapter.DeleteClick += (sender, position) => ConfirmDelete(position);
                recyclerView.SetAdapter(adapter);
            }
            else
            {
                adapter.UpdateList();
            }
            // An empty list shows the empty message and hides the RecyclerView; a non-empty one
            // does the reverse.
            txtEmpty.Visibility = attachments.Any() ? ViewStates.Gone : ViewStates.Visible;
            recyclerView.Visibility = attachments.Any() ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>An image opens in a dialog; other files are only named.</summary>
        private async Task ShowAttachment(int position)
        {
            try
            {
                // A position beyond the current list, for example 3 on a list of three after a
                // delete, yields null and the tap does nothing.
                var attachment = EsriAttachmentHelper.GetAttachments().ElementAtOrDefault(position);
                if (attachment == null)
                {
                    return;
                }
                // The match is case-sensitive on the content type: "image/jpeg" is previewed,
                // while "application/pdf" only shows the no-preview message naming that type.
                if (!attachment.ContentType.Contains("image"))
                {
                    DialogAlert.Show(this, string.Format(GetString(Resource.String.map_msg_no_preview), attachment.ContentType), attachment.Name);
                    return;
                }
                var progress = ProgressBarLoader.show(this, GetString(Resource.String.map_please_wait));
                Bitmap bitmap = await EsriAttachmentHelper.GetBitmap(position, 800, 800);
                ProgressBarLoader.Dismiss(progress);
                // A failed decode is reported like a non-image instead of opening an empty dialog.
                if (bitmap == null)
                {
                    DialogAlert.Show(this, string.Format(GetString(Resource.String.map_msg_no_preview), attachment.ContentType), attachment.Name);
                    return;
                }
                var image = new ImageView(this);
                image.SetImageBitmap(bitmap);
                // The close button has an empty handler; the dialog closes through the builder's
                // default dismissal.
                new Android.Support.V7.App.AlertDialog.Builder(this)
                    .SetTitle(attachment.Name)
                    .SetView(image)
                    .SetPositiveButton(GetString(Resource.String.map_btn_close), (s, e) => { })
                    .Create().Show();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ConfirmDelete(int position)
        {
            // The delete runs only in the confirm callback; the empty cancel action leaves the
            // attachment and the list untouched.
            DialogAlert.ShowConfirmation(this, GetString(Resource.String.map_msg_delete_attachment), GetString(Resource.String.map_title_delete_attachment), async () =>
            {
                var progress = ProgressBarLoader.show(this, GetString(Resource.String.map_please_wait));
                try
                {
                    bool deleted = await EsriAttachmentHelper.DeleteAttachment(position);
                    ProgressBarLoader.Dismiss(progress);
                    // A false result means the service did not remove the attachment, so the list
                    // is not refreshed and the not-editable message is shown.
                    if (!deleted)
                    {
                        DialogAlert.Show(this, GetString(Resource.String.map_msg_attachment_not_editable), QuarevikAMCaption.Get("Common", "TitleError"));
                        return;
                    }
                    Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Delete", QuarevikAMCaption.Get("Common", "LblAttachment")), ToastLength.Short).Show();
                    // Deleting shifts the positions, so a thumbnail cached for position 1 would
                    // otherwise be drawn for the row that moves to position 0.
                    EsriAttachmentHelper.imageBytes.Clear();
                    // The list is redrawn from GetAttachments without calling LoadAttachments
                    // again.
                    ShowAttachments();
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            }, () => { });
        }

        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Ignores other request codes, a cancelled picker, a missing result intent and a
            // resize that left no bitmap.
            if (requestCode != RequestImageResize || resultCode != Result.Ok || data == null || ImageResizeActivity.resizedImage == null)
            {
                return;
            }
            var progress = ProgressBarLoader.show(this, GetString(Resource.String.map_please_wait));
            try
            {
                byte[] image;
                using (var stream = new MemoryStream())
                {
                    // Encodes at JPEG quality 100 in memory, and these bytes are what gets
                    // uploaded.
                    ImageResizeActivity.resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                    image = stream.ToArray();
                }
                // A missing extra becomes empty, and trimming makes a name of only spaces fall
                // through to the default name.
                string name = (data.GetStringExtra("imageName") ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(name))
                {
                    // The default is "Photo_" followed by 14 digits, from the local year down to
                    // the second.
                    name = "Photo_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                // "site" becomes "site.jpg"; a name that already has an extension keeps it
                // unchanged.
                if (string.IsNullOrEmpty(System.IO.Path.GetExtension(name)))
                {
                    name += ".jpg";
                }
                // If the upload throws, the catch dismisses the progress dialog and shows the
                // error, and the list is not redrawn.
                await EsriAttachmentHelper.Addattachment(name, image);
                ProgressBarLoader.Dismiss(progress);
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Create", QuarevikAMCaption.Get("Common", "LblAttachment")), ToastLength.Short).Show();
                // Like a delete, the new attachment changes the list order, so cached thumbnails
                // are dropped before redrawing.
                EsriAttachmentHelper.imageBytes.Clear();
                ShowAttachments();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
