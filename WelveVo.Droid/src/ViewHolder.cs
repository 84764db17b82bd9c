/*
 * Looks up the views of one inflated work order list row and keeps them in properties, so the
 * adapter can fill a recycled row without searching the layout again. At construction it also sets
 * each field's left-hand icon. It then wires three click handlers (the whole row, the more-detail
 * text and the address pin) to callbacks supplied by the adapter. Each handler passes the row's
 * layout position at the moment of the click.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using System;
using View = Android.Views.View;

namespace WelveVo.Droid
{
    public class ViewHolder : RecyclerView.ViewHolder
    {
        public TextView txt_status { get; set; }
        public TextView txt_number { get; set; }
        public TextView txt_task { get; set; }
        public TextView txt_date { get; set; }
        public TextView txt_type { get; set; }
        public TextView txt_priority { get; set; }
        public TextView txt_address { get; set; }
        public TextView txt_address_pin { get; set; }
        public TextView txt_dept { get; set; }
        public TextView txt_asset { get; set; }
        public TextView txt_sup { get; set; }
        public TextView txt_lead { get; set; }
        public TextView txt_desc { get; set; }
        public TextView Lbl_desc { get; set; }
        public TextView txt_more_detail { get; set; }

        public RelativeLayout rel_wo_address { get; set; }
        public RelativeLayout rel_wo_Dept { get; set; }
        public RelativeLayout rel_wo_Asset { get; set; }
        public RelativeLayout rel_wo_sup { get; set; }
        public RelativeLayout rel_wo_lead { get; set; }
        public LinearLayout linear_show_more { get; set; }

        /// <summary>
        /// Each lookup runs once per holder, and binding then writes through these cached
        /// references. txt_more_detail and txt_address_pin must exist in the row layout, because
        /// handlers are attached to them below.
        /// </summary>
        public ViewHolder(View itemview, Action<int> listener, Action<int> woClick, Action<int> mapClick) : base(itemview)
        {
            txt_status = itemview.FindViewById<TextView>(Resource.Id.txt_status);
            txt_number = itemview.FindViewById<TextView>(Resource.Id.txt_number);
            txt_task = itemview.FindViewById<TextView>(Resource.Id.txt_task);
            txt_date = itemview.FindViewById<TextView>(Resource.Id.txt_date);
            txt_type = itemview.FindViewById<TextView>(Resource.Id.txt_type);
            txt_priority = itemview.FindViewById<TextView>(Resource.Id.txt_priority);
            txt_address = itemview.FindViewById<TextView>(Resource.Id.txt_address);
            txt_address_pin = itemview.FindViewById<TextView>(Resource.Id.txt_address_pin);
            txt_dept = itemview.FindViewById<TextView>(Resource.Id.txt_dept);
            txt_asset = itemview.FindViewById<TextView>(Resource.Id.txt_asset);
            txt_sup = itemview.FindViewById<TextView>(Resource.Id.txt_sup);
            txt_lead = itemview.FindViewById<TextView>(Resource.Id.txt_lead);
            txt_desc = itemview.FindViewById<TextView>(Resource.Id.txt_desc);
            Lbl_desc = itemview.FindViewById<TextView>(Resource.Id.Lbl_desc);
            txt_more_detail = itemview.FindViewById<TextView>(Resource.Id.txt_more_detail);
            rel_wo_address = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_address);
            rel_wo_Dept = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_Dept);
            rel_wo_Asset = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_Asset);
            rel_wo_sup = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_sup);
            rel_wo_lead = itemview.FindViewById<RelativeLayout>(Resource.Id.rel_wo_lead);
            linear_show_more = itemview.FindViewById<LinearLayout>(Resource.Id.linear_show_more);
            // Must come after the lookups, since it decorates the fields assigned above.
            SetDrawableLeftIcon(itemview.Context);

            // LayoutPosition is read when the click happens, not when the holder is built. A
            // holder reused for another row therefore reports that row's index. The whole row goes
            // to woClick, the more-detail text to listener, and the pin to mapClick.
            itemview.Click += (sender, e) => woClick(base.LayoutPosition);
            txt_more_detail.Click += (sender, e) => listener(base.LayoutPosition);
            txt_address_pin.Click += (sender, e) => mapClick(base.LayoutPosition);

        }
        /// <summary>
        /// All icons are blue at size 16 except the address pin, which is red. Department and asset
        /// share the building icon. The priority icon set here is only a default, because the
        /// adapter replaces it on every bind.
        /// </summary>
        private void SetDrawableLeftIcon(Context context)
        {
            FontIcons.SetDrawableLeftIcon(context, txt_date, Resource.Drawable.drawabletype_icocalendar, Resource.Color.blue, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_type, Resource.Drawable.drawabletype_icotoolbox, Resource.Color.blue, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_priority, Resource.Drawable.drawabletype_icowarning, Resource.Color.blue, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_address, Resource.Drawable.drawabletype_icomapmarkeroutline, Resource.Color.blue, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_address_pin, Resource.Drawable.drawabletype_icomapmarkeroutline, Resource.Color.red, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_asset, Resource.Drawable.drawabletype_icobuilding, Resource.Color.blue, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_sup, Resource.Drawable.drawabletype_icoprofile, Resource.Color.blue, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_lead, Resource.Drawable.drawabletype_icousers, Resource.Color.blue, 16);
            FontIcons.SetDrawableLeftIcon(context, txt_dept, Resource.Drawable.drawabletype_icobuilding, Resource.Color.blue, 16);
        }
    }
}
