/*
 * Lists base maps as rows showing each entry's value, and marks the row whose key equals the
 * current selection with a check icon. Rows report taps through ItemClick with their layout
 * position, and the owner maps that position back to a key. UpdateList swaps in a new dictionary
 * and selection, then redraws all rows.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Entities;
using WelveVo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Droid
{
    public class GisBaseMapAdapter : RecyclerView.Adapter
    {
        Activity ctx;
        /// <summary>
        /// Keys identify base maps and values are the text shown. baseMap holds the selected key
        /// and is compared with string Equals, so the match is case-sensitive.
        /// </summary>
        private Dictionary<string, string> baseMaps = new Dictionary<string, string>();
        private string baseMap = "";
        public event EventHandler<int> ItemClick;
        public GisBaseMapAdapter(Activity _ctx, Dictionary<string, string> _baseMaps, string _baseMap)
        {
            ctx = _ctx;
            baseMap = _baseMap;
            baseMaps = _baseMaps;
        }
        public override int ItemCount
        {
            get { return baseMaps.Count; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var gisViewHolder = holder as GisBaseViewHolder;

            try
            {
                // The value at this position is the row text, and the key at the same position
                // decides whether the row gets the check mark.
                gisViewHolder.txtBaseMap.Text = baseMaps.ElementAt(position).Value;
                if (baseMaps.Any())
                {
                    // For example, with keys [k0, k1] and baseMap k1, row 1 gets the check and row
                    // 0 has its compound drawables cleared. A blank baseMap leaves every row
                    // unchecked. The clearing branch matters because every holder is created with
                    // the check already set.
                    if (!string.IsNullOrWhiteSpace(baseMap) && baseMap.Equals(baseMaps.ElementAt(position).Key))
                    {
                        AndroidHelper.FontIcons.SetDrawableLeftIcon(ctx, gisViewHolder.imgCellAcessory, Resource.String.quarevik_Check, Resource.Color.colorCheckSecondary, 20, "quarevik.ttf");
                        CustomColor.SetRoundedTextView(ctx, gisViewHolder.imgCellAcessory, ShapeType.Oval, 1, Resource.Color.strokeColor, Resource.Color.glyphColor, 0);
                    }
                    else
                    {
                        gisViewHolder.imgCellAcessory.SetCompoundDrawables(null, null, null, null);
                        CustomColor.SetRoundedTextView(ctx, gisViewHolder.imgCellAcessory, ShapeType.Oval, 1, Resource.Color.strokeColor, Resource.Color.glyphColor, 1);
                    }
                }
 
            }

            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(ctx,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Stays null if inflation throws, in which case the error dialog is shown and null is
            // returned.
            GisBaseViewHolder gisViewHolder = null;

            try
            {
                var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.attribut_simple_list_row_layout, parent, false);

                gisViewHolder = new GisBaseViewHolder(itemView, OnClick);
            }

            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(ctx,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return gisViewHolder;
        }
  
        /// <summary>
        /// Forwards the tapped row's position to ItemClick subscribers. With no subscriber the tap
        /// does nothing.
        /// </summary>
        void OnClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }

        /// <summary>
        /// Both fields are replaced and NotifyDataSetChanged rebinds the rows, so the check mark
        /// follows the new selection.
        /// </summary>
        internal void UpdateList(Dictionary<string, string> _baseMaps, string _baseMap)
        {
            baseMap = _baseMap;
            baseMaps = _baseMaps;
            NotifyDataSetChanged();
        }

        public class GisBaseViewHolder : RecyclerView.ViewHolder
        {
            public TextView imgCellAcessory { get; set; }
            public TextView txtBaseMap { get; set; }
            public GisBaseViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                txtBaseMap = itemview.FindViewById<TextView>(Resource.Id.txt_cell_name);
                imgCellAcessory = itemview.FindViewById<TextView>(Resource.Id.idCellAcessory);
                // Each new holder starts with the check icon, and OnBindViewHolder clears it on
                // rows that are not selected.
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(itemview.Context, imgCellAcessory, Resource.String.quarevik_Check, Resource.Color.colorCheckSecondary, 20, "quarevik.ttf");
                CustomColor.SetRoundedTextView(itemview.Context, imgCellAcessory, ShapeType.Oval, 1, Resource.Color.strokeColor, Resource.Color.glyphColor, 0);
                 

                // LayoutPosition is read at tap time, so it gives the row's current place rather
                // than its place when the holder was created.
                itemview.Click += (sender, e) => listener(this.LayoutPosition);

            }
              
        }
    }
}
