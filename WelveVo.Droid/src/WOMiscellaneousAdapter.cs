/*
 * Shows a work order's miscellaneous costs in a RecyclerView, one row per cost. OnCreateViewHolder
 * inflates a row and gives its holder a callback that raises ItemClick, and OnBindViewHolder fills
 * that holder from the cost at the position. UpdateList swaps the list, and ItemCount and every
 * later bind read the new one. An exception while creating or binding a row is turned into a
 * message by QuarevikAMExceptionHelper and shown as an error alert on the activity.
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
using WelveVo.Models.WorkOrder;

namespace WelveVo.Droid
{
    /// <summary>
    /// Binds a work order's miscellaneous costs to row_wo_misc rows: description, purchase date,
    /// asset, units, unit and total cost, and comments. ItemClick carries the tapped position.
    /// </summary>
    public class WOMiscellaneousAdapter : RecyclerView.Adapter
    {
        Activity activity;
        List<MiscCostVM> miscCosts;
        public event EventHandler<int> ItemClick;

        public WOMiscellaneousAdapter(Activity _activity, List<MiscCostVM> _miscCosts)
        {
            activity = _activity;
            // A null list becomes an empty one, so ItemCount and the indexing in OnBindViewHolder
            // never meet null.
            miscCosts = _miscCosts ?? new List<MiscCostVM>();
        }

        public override int ItemCount => miscCosts.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as WOMiscellaneousViewHolder;
            try
            {
                var item = miscCosts[position];
                vh.txtDescription.Text = item.Description ?? string.Empty;
                // ToShortDateString uses the device culture's short date pattern. A missing date
                // passes null, so SetText hides the line.
                SetText(vh.txtDate, item.PurchaseDate.HasValue ? item.PurchaseDate.Value.ToShortDateString() : null);
                SetText(vh.txtAsset, item.AssetName);
                SetText(vh.txtComments, item.Comments);
                // Missing amounts show as zero rather than being hidden, so a row always reads
                // units x unit cost = total.
                vh.txtUnits.Text = item.MiscUnits.HasValue ? item.MiscUnits.Value.ToString("n2") : "0.00";
                // "n2" gives group separators and two decimals in the current culture, so 1234.5
                // shows as "1,234.50" under en-US. The "$" sign is fixed and does not follow the
                // culture.
                vh.txtUnitCost.Text = "$" + (item.MiscUnitCost.HasValue ? item.MiscUnitCost.Value.ToString("n2") : "0.00");
                vh.txtTotalCost.Text = "$" + (item.MiscTotalCost.HasValue ? item.MiscTotalCost.Value.ToString("n2") : "0.00");
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Visibility is set again on every bind because holders are recycled. A holder that hid
        /// its asset line for one row must show it again when it is rebound to a row that has an
        /// asset.
        /// </summary>
        static void SetText(TextView view, string text)
        {
            view.Text = text ?? string.Empty;
            view.Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            WOMiscellaneousViewHolder vh = null;
            try
            {
                // attachToRoot is false because RecyclerView adds the row itself. The lambda reads
                // ItemClick when the row is tapped, so handlers added after the holder was created
                // are still called.
                vh = new WOMiscellaneousViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_wo_misc, parent, false),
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
        internal void UpdateList(List<MiscCostVM> list)
        {
            // The list is kept by reference. Later changes the caller makes to it are read at the
            // next bind, but the RecyclerView only redraws after a notify call like the one below.
            miscCosts = list ?? new List<MiscCostVM>();
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Looks up the row's text views once, when the holder is created, and sets their icons, so
    /// binding only has to set text and visibility.
    /// </summary>
    public class WOMiscellaneousViewHolder : RecyclerView.ViewHolder
    {
        public TextView txtDescription, txtDate, txtAsset, txtUnits, txtUnitCost, txtTotalCost, txtComments, txtMore;

        public WOMiscellaneousViewHolder(View view, Action<int> listener) : base(view)
        {
            txtDescription = view.FindViewById<TextView>(Resource.Id.txt_misc_description);
            txtDate = view.FindViewById<TextView>(Resource.Id.txt_misc_date);
            txtAsset = view.FindViewById<TextView>(Resource.Id.txt_misc_asset);
            txtUnits = view.FindViewById<TextView>(Resource.Id.txt_misc_units);
            txtUnitCost = view.FindViewById<TextView>(Resource.Id.txt_misc_unit_cost);
            txtTotalCost = view.FindViewById<TextView>(Resource.Id.txt_misc_total_cost);
            txtComments = view.FindViewById<TextView>(Resource.Id.txt_misc_comments);
            txtMore = view.FindViewById<TextView>(Resource.Id.txt_misc_more);

            Context ctx = view.Context;
            // The icons are glyphs from quarevik.ttf at size 16 in color_on_background. The
            // chevron on txtMore is a gray size-9 glyph set as the view's background.
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtDate, Resource.String.quarevik_calendar, Resource.Color.color_on_background, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtAsset, Resource.String.md_assets, Resource.Color.color_on_background, 16, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, txtComments, Resource.String.md_comments, Resource.Color.color_on_background, 16, "quarevik.ttf");
            txtMore.Background = new FontDrawable(ctx, QuarevikFont.Quarevik_Chevron_Right2, Color.Gray, 9, "quarevik.ttf");
            // LayoutPosition is read when the row is tapped, not when the holder is built, because
            // one holder is rebound to different positions as the list scrolls.
            view.Click += (sender, e) => listener(LayoutPosition);
        }
    }
}
