/*
 * Turns each WorkOrderResourceVM into one row. OnCreateViewHolder inflates the row and wires its
 * click to ItemClick, OnBindViewHolder fills every field of a recycled holder from the item at
 * that position, and UpdateList swaps the list and redraws. The adapter and the holder share only
 * the holder's public view fields: the holder looks them up once, and the adapter rewrites them on
 * each bind. An error while creating or binding a row is caught and shown in a dialog on the
 * owning activity.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Droid
{
    /// <summary>
    /// Binds a work order's resources (labor, equipment, contractors) to row_wo_resource rows, like
    /// SRResourceAdapter does for service requests, with estimated and actual units and, for users
    /// allowed to see rates, unit and total cost. Labels come from the entity captions, falling
    /// back to the common captions. ItemClick carries the tapped position.
    /// </summary>
    public class WOResourceAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Owning activity. It is the context for error dialogs and for the icon drawables.
        /// </summary>
        Activity activity;
        /// <summary>
        /// Backing list. The constructor and UpdateList both replace null with an empty list, so
        /// ItemCount and indexing never see null.
        /// </summary>
        List<WorkOrderResourceVM> resources;
        /// <summary>
        /// Captions of the work order entity, searched by Caption before it falls back to the
        /// common captions.
        /// </summary>
        List<EntityCaptionVM> entityCaptions;
        /// <summary>
        /// Raised with the adapter position of the tapped row. With no subscriber, a tap does
        /// nothing.
        /// </summary>
        public event EventHandler<int> ItemClick;

        public WOResourceAdapter(Activity _activity, List<WorkOrderResourceVM> _resources, List<EntityCaptionVM> _entityCaptions)
        {
            activity = _activity;
            resources = _resources ?? new List<WorkOrderResourceVM>();
            entityCaptions = _entityCaptions ?? new List<EntityCaptionVM>();
        }

        public override int ItemCount => resources.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as WOResourceViewHolder;
            try
            {
                var item = resources[position];
                // A null name shows as empty text, so the row does not keep the title of the
                // holder's previous item.
                vh.txtName.Text = item.ResourceName ?? string.Empty;
                // The role, or the pay type for labor booked without a role.
                string role = !string.IsNullOrEmpty(item.ResourceRole) ? item.ResourceRole : item.PayType;
                // For example, an empty role with a pay type set shows the pay type. When both are
                // empty the line is hidden, so no blank gap is left in the row.
                vh.txtRole.Text = role ?? string.Empty;
                vh.txtRole.Visibility = string.IsNullOrEmpty(role) ? ViewStates.Gone : ViewStates.Visible;
                // The date line is shown only when the resource has a date, and Gone removes it
                // from the layout.
                vh.txtDate.Text = item.ResourceDate.HasValue ? item.ResourceDate.Value.ToDateTimeString() : string.Empty;
                vh.txtDate.Visibility = item.ResourceDate.HasValue ? ViewStates.Visible : ViewStates.Gone;
                // The n2 format gives two decimals with the current culture's group separator, so
                // 1234.5 shows as 1,234.50 in an English culture. A missing value shows 0.00.
                vh.txtEstUnits.Text = item.EstimatedUnits.HasValue ? item.EstimatedUnits.Value.ToString("n2") : "0.00";
                vh.txtUnits.Text = item.Units.HasValue ? item.Units.Value.ToString("n2") : "0.00";
                // Costs get a dollar sign in front of the number whatever the culture is, so a
                // missing cost shows $0.00.
                vh.txtUnitCost.Text = "$" + (item.UnitCost.HasValue ? item.UnitCost.Value.ToString("n2") : "0.00");
                vh.txtCost.Text = "$" + (item.TotalCost.HasValue ? item.TotalCost.Value.ToString("n2") : "0.00");
                // The rates block is checked against the Employee show-rates permission on every
                // bind. The unit fields stay visible either way.
                vh.llRates.Visibility = QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES) ? ViewStates.Visible : ViewStates.Gone;

                // Labels are rewritten on each bind, replacing the layout's default text.
                vh.lblEstUnits.Text = Caption("ResourceEstimatedUnits", "LblEstimatedUnits");
                vh.lblUnits.Text = Caption("ResourceActualUnits", "LblActualUnits");
                vh.lblUnitCost.Text = Caption("ResourceUnitCost", "LblUnitCost");
                vh.lblCost.Text = Caption("ResourceTotalCost", "LblTotalCost");

                // Set on every bind, so a recycled holder never keeps another type's icon.
                var icon = item.ResourceType == "Equipment" ? QuarevikFont.Quarevik_Equipment
                    : item.ResourceType == "Contractor" ? QuarevikFont.Quarevik_Vendor_Contractor
                    : QuarevikFont.Quarevik_Labor;
                // The glyph is drawn in white at size 22 from the bundled quarevik.ttf font.
                vh.imgResource.SetImageDrawable(new FontDrawable(activity, icon, Color.White, 22, "quarevik.ttf"));
            }
            catch (Exception ex)
            {
                // A failure on one row shows a dialog. Fields set before the failure keep their
                // new values, and the other rows still bind.
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The entity caption for the field when there is one, otherwise the common caption.
        /// </summary>
        string Caption(string field, string commonKey)
        {
            // WOFormHelper.Caption gets the common caption, already looked up, as its fallback
            // value.
            return WOFormHelper.Caption(entityCaptions, field, QuarevikAMCaption.Get("Common", commonKey));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            WOResourceViewHolder vh = null;
            try
            {
                // attachToRoot is false because RecyclerView adds the row view itself. The lambda
                // reads ItemClick at tap time, so handlers added after the row was created are
                // still called.
                vh = new WOResourceViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_wo_resource, parent, false),
                    p => ItemClick?.Invoke(this, p));
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return vh;
        }

        /// <summary>
        /// Takes the caller's list as is and redraws every row.
        /// </summary>
        internal void UpdateList(List<WorkOrderResourceVM> list)
        {
            // The list is not copied. Changes the caller later makes to it reach the screen only
            // on a later redraw.
            resources = list ?? new List<WorkOrderResourceVM>();
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Holds the row's views, found once per inflated row so that binding does not search the view
    /// tree again. The adapter writes these public fields directly.
    /// </summary>
    public class WOResourceViewHolder : RecyclerView.ViewHolder
    {
        public ImageView imgResource;
        /// <summary>
        /// txtMore only gets its chevron background here; nothing in this adapter sets its text.
        /// </summary>
        public TextView txtName, txtRole, txtDate, lblEstUnits, txtEstUnits, lblUnits, txtUnits, lblUnitCost, txtUnitCost, lblCost, txtCost, txtMore;
        public LinearLayout llRates;

        public WOResourceViewHolder(View view, Action<int> listener) : base(view)
        {
            imgResource = view.FindViewById<ImageView>(Resource.Id.img_wo_resc);
            txtName = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_name);
            txtRole = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_role);
            txtDate = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_date);
            lblEstUnits = view.FindViewById<TextView>(Resource.Id.lbl_wo_resc_est_units);
            txtEstUnits = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_est_units);
            lblUnits = view.FindViewById<TextView>(Resource.Id.lbl_wo_resc_units);
            txtUnits = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_units);
            llRates = view.FindViewById<LinearLayout>(Resource.Id.ll_wo_resc_rates);
            lblUnitCost = view.FindViewById<TextView>(Resource.Id.lbl_wo_resc_unit_cost);
            txtUnitCost = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_unit_cost);
            lblCost = view.FindViewById<TextView>(Resource.Id.lbl_wo_resc_cost);
            txtCost = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_cost);
            txtMore = view.FindViewById<TextView>(Resource.Id.txt_wo_resc_more);

            Context ctx = view.Context;
            // A clock glyph is drawn at the left of the date text, at size 14.
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtDate, Resource.String.awesome_clock_o, Resource.Color.awesome_color, 14, "quarevik.ttf");
            // The chevron is set as txtMore's background, in gray at size 9.
            txtMore.Background = new FontDrawable(ctx, QuarevikFont.Quarevik_Chevron_Right2, Color.Gray, 9, "quarevik.ttf");
            // LayoutPosition is read at tap time, so it follows the row as holders are recycled.
            view.Click += (sender, e) => listener(LayoutPosition);
        }
    }
}
