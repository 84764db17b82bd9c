/*
 * Shows a list of addresses in a RecyclerView and draws a filled check mark on rows whose
 * MasterAddressID equals masterAddressId. The view holder turns a row tap into its layout
 * position, and the adapter raises it again as ItemClick. The owner then calls
 * UpdateSelectedAddress with the chosen ID and position, which redraws the old and new selected
 * rows. UpdateList swaps in a new list and redraws every row. Failures in binding, creating rows
 * or updating are passed to the shared exception helper and shown in an error dialog.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    public class AddressPickerAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        List<MasterAddressVM> masterAddressList;
        readonly Activity context;
        public event System.EventHandler<int> ItemClick;
        /// <summary>
        /// ID of the selected address. It starts at -1, so no row is checked unless an address has
        /// that ID. It is public, so a caller can preselect an address before the rows are bound.
        /// </summary>
        public int masterAddressId = -1;
        public AddressPickerAdapter(Activity context, List<MasterAddressVM> _masterAddressList)
        {
             masterAddressList = _masterAddressList;
            this.context = context;
        }

        public override int ItemCount
        {
            get { return masterAddressList.Count; }
        }
        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            AddressPickerAdapterViewHolder Vholder = holder as AddressPickerAdapterViewHolder;
            try
            {
                // Null or empty addresses are shown as empty text. This also overwrites whatever a
                // reused holder showed before.
                Vholder.LblAddress.Text = !string.IsNullOrEmpty(masterAddressList[position].Address) ? masterAddressList[position].Address : string.Empty;
                // A selected row gets an orange check icon on the left and a styled oval. An
                // unselected row has its drawables cleared, because holders are reused and a
                // recycled row could still carry the check. The oval is still drawn, with an extra
                // final argument of 1.
                if (masterAddressId == masterAddressList[position].MasterAddressID)
                {
                    FontIcons.SetDrawableLeftIcon(context, Vholder.ImgCheckMark, Resource.String.checked_, Resource.Color.orange, 20);
                    CustomColor.SetRoundedTextView(context, Vholder.ImgCheckMark, ShapeType.Oval, 1f, Resource.Color.fab1, Resource.Color.orange);

                }
                else
                {
                    Vholder.ImgCheckMark.SetCompoundDrawables(null, null, null, null);
                    CustomColor.SetRoundedTextView(context, Vholder.ImgCheckMark, ShapeType.Oval, 1f, Resource.Color.fab1, Resource.Color.orange, 1);

                }

            }
            catch (System.Exception ex)
            {
                string statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// The row that shows the old ID has to be found before masterAddressId is overwritten,
        /// because the lookup searches by that field. For example, with the old ID 7 at index 2 and
        /// a tap on index 5 with ID 9, only rows 2 and 5 are redrawn. The caller must pass an ID
        /// and a position that belong to the same row.
        /// </summary>
        internal void UpdateSelectedAddress(int _masterAddressID , int currentPosition)
        {
            try
            {
                int previousPosition = masterAddressList.FindIndex(p => p.MasterAddressID == masterAddressId);
                if (previousPosition != -1)
                {
                    NotifyItemChanged(previousPosition);
                }
                masterAddressId = _masterAddressID;
                NotifyItemChanged(currentPosition);

            }
            catch (System.Exception ex)
            {
                string statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Replaces the list reference and rebinds every row. masterAddressId is kept, so the check
        /// still shows if the new list contains that ID.
        /// </summary>
        internal void UpdateList(List<MasterAddressVM> _masterAddressList)
        {
            try
            {
                masterAddressList = _masterAddressList;
                NotifyDataSetChanged();

            }
            catch (System.Exception ex)
            {
                string statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            AddressPickerAdapterViewHolder ACItemVH = null;
            try
            {
                // The row is inflated with attachToRoot false because RecyclerView attaches rows
                // itself. If inflation throws, the error dialog is shown and null is returned.
                ACItemVH = new AddressPickerAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_address, parent, false), OnClick);
            }
            catch (System.Exception ex)
            {
                string statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return ACItemVH;
        }
        void OnClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }
    }

    public class AddressPickerAdapterViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public TextView LblAddress { get; private set; }
        public TextView ImgCheckMark { get; private set; }
        public AddressPickerAdapterViewHolder(View itemView, System.Action<int> listener) : base(itemView)
        {
            LblAddress = itemView.FindViewById<TextView>(Resource.Id.LblAddress);
            ImgCheckMark = itemView.FindViewById<TextView>(Resource.Id.ImgCheckMark);
            // LayoutPosition is read when the tap happens, not when the holder is created, so a
            // reused holder reports the row it shows now.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }


    }
}
