/*
 * Shows the customers of a service request in a RecyclerView, one row per SRCustomerVM.
 * OnCreateViewHolder inflates a row and gives the holder two private callbacks. They forward a
 * tapped phone number to callHandler and the tapped menu's row position to optionHandler.
 * OnBindViewHolder fills the holder from the list item at that position, and UpdateList swaps the
 * whole list and asks for a full redraw. Errors while creating or binding a row become a message
 * shown in an error dialog on the activity instead of being thrown.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;
using System;
using System.Collections.Generic;

namespace WelveVo.Droid
{
    public class SRCustomerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Raised with a phone number, trimmed and with commas removed, when either phone view in a
        /// row is tapped; while null, taps do nothing.
        /// </summary>
        public EventHandler<string> callHandler;
        /// <summary>
        /// Raised with the current layout position of the row whose menu icon was tapped.
        /// </summary>
        public EventHandler<int> optionHandler;
        /// <summary>
        /// Row positions from RecyclerView are used directly as indexes into this list.
        /// </summary>
        List<SRCustomerVM> srCustomers;
        Activity activity;
        /// <summary>
        /// Overwritten on every bind, so it only ever refers to the most recently bound holder.
        /// </summary>
        ViewHolder viewHolder;
        public SRCustomerAdapter(Activity _activity, List<SRCustomerVM> _srCustomers)
        {
            activity = _activity;
            srCustomers = _srCustomers;
        }

        /// <summary>
        /// Read from the current list each time, so after UpdateList the count follows the new
        /// list.
        /// </summary>
        public override int ItemCount => srCustomers.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast gives null for a holder of any other type, and SetRowView then throws into
            // the catch below.
            viewHolder = holder as ViewHolder;
            try
            {
                viewHolder.SetRowView(srCustomers[position]);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            ViewHolder holder = null;
            try
            {
                // attachToRoot is false because RecyclerView attaches the row itself; the parent
                // is still passed so the row's layout params are resolved against it.
                holder =
                new ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.SR_customer_row, parent, false),
                CallOnClick, OptionClick);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return holder;
        }


        public void UpdateList(List<SRCustomerVM> _srCustomers)
        {
            srCustomers = _srCustomers;
            // Treated as a change to the whole data set, so every visible row is rebound with no
            // per-item animation.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The holder only knows these Actions, so the adapter is the sender the fragment sees; the
        /// null check makes a tap harmless before a handler is set.
        /// </summary>
        void CallOnClick(string obj)
        {
            callHandler?.Invoke(this, obj);
        }

        void OptionClick(int obj)
        {
            optionHandler?.Invoke(this, obj);
        }
        /// <summary>
        /// Finds the row's views and wires their clicks once, when the holder is created; the
        /// per-customer content is set later by SetRowView on each bind.
        /// </summary>
        public class ViewHolder : RecyclerView.ViewHolder
        {
            public ImageView imgCust, imgCustMenu;
            public TextView txtCustName, txtCustLocation;
            public RelativeLayout relativePhone;
            public TextView txtCustPhone1, txtCustPhone2;
            Context ctx;
            Action<string> phoneListener;
            Action<int> optionListener;
            public ViewHolder(View view, Action<string> _phoneListener, Action<int> _optionListener) : base(view)
            {
                phoneListener = _phoneListener;
                optionListener = _optionListener;
                // Must run before SetDrawableIcon and the click wiring, which both use the fields
                // InitViews fills.
                InitViews(view);
                ctx = view.Context;
                SetDrawableIcon(ctx);
                // Commas are stripped because SetRowView adds a separator comma to the first phone
                // when a second exists, e.g. "5551234," is passed on as "5551234". The text is
                // read at tap time, so it matches the latest bind.
                txtCustPhone1.Click += (sender, e) => { phoneListener(txtCustPhone1.Text.Trim().Replace(",", "")); };
                txtCustPhone2.Click += (sender, e) => { phoneListener(txtCustPhone2.Text.Trim().Replace(",", "")); };
                // LayoutPosition is read when tapped, so a recycled holder reports the row it
                // shows now, not the one it was created for.
                imgCustMenu.Click += (sender, e) => { optionListener(base.LayoutPosition); };
            }
            private void SetDrawableIcon(Context ctx)
            {
                // Only the location and the first phone get a left icon; the second phone has
                // none.
                FontIcons.SetDrawableLeftIcon(ctx, txtCustLocation, Resource.String.font_icon_location, Resource.Color.FontIcon, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(ctx, txtCustPhone1, Resource.String.font_icon_phone, Resource.Color.FontIcon, 16, "quarevik.ttf");
                imgCustMenu.SetImageDrawable(
                    new FontDrawable(ctx, QuarevikFont.Quarevik_More, Color.LightGray, 10, "quarevik.ttf"));
                imgCust.SetImageDrawable(
                new FontDrawable(ctx, QuarevikFont.Quarevik_Customer, Color.White, 5, "quarevik.ttf"));
            }
            void InitViews(View view)
            {
                imgCust = view.FindViewById<ImageView>(Resource.Id.img_cust);
                imgCustMenu = view.FindViewById<ImageView>(Resource.Id.img_cust_menu);
                txtCustName = view.FindViewById<TextView>(Resource.Id.tv_cust_name);
                relativePhone = view.FindViewById<RelativeLayout>(Resource.Id.rel_phone);
                txtCustLocation = view.FindViewById<TextView>(Resource.Id.tv_cust_location);
                txtCustPhone1 = view.FindViewById<TextView>(Resource.Id.tv_cust_phone1);
                txtCustPhone2 = view.FindViewById<TextView>(Resource.Id.tv_cust_phone2);
            }
            /// <summary>
            /// Holders are reused, so every visibility has to be set on each bind. When Address is
            /// null, the location and both phone views are hidden.
            /// </summary>
            public void SetRowView(SRCustomerVM customerVM)
            {
                txtCustName.Text = customerVM.Customer;
                if (customerVM.Address != null)
                {
                    txtCustLocation.Visibility = ViewStates.Visible;
                    txtCustLocation.Text = customerVM.Address.Address;
                    if (!string.IsNullOrEmpty(customerVM.Address.Phone1))
                    {
                        txtCustPhone1.Visibility = ViewStates.Visible;
                        txtCustPhone1.Text = customerVM.Address.Phone1;
                    }
                    else
                    {
                        txtCustPhone1.Visibility = ViewStates.Gone;
                    }
                    if (!string.IsNullOrEmpty(customerVM.Address.Phone2))
                    {
                        // Separates the two numbers on screen, e.g. "5551234," followed by
                        // "5559876"; the click handlers remove the comma again.
                        txtCustPhone1.Text = txtCustPhone1.Text + ",";
                        txtCustPhone2.Visibility = ViewStates.Visible;
                        txtCustPhone2.Text = customerVM.Address.Phone2;
                    }
                    else
                    {
                        txtCustPhone2.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    txtCustLocation.Visibility = ViewStates.Gone;
                    txtCustPhone1.Visibility = ViewStates.Gone;
                    txtCustPhone2.Visibility = ViewStates.Gone;
                }
            }
        }
    }
}
