using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;

namespace WelveVo.Droid.Adapters
{
    /// <summary>
    /// Rows (row_selected_nonstock_part) for the non-stock parts picked for a work order, each
    /// with unit cost, estimated units, actual units and transaction date to fill in before saving.
    /// SelectedNonStockActivity reads those fields back from the row views in the order of
    /// selectedList, so every field starts with a value it can parse: the part's cost, 0 units and
    /// today's date. Values typed for a part are kept by PartID, so removing another part does
    /// not clear them. RemoveClick carries the position of the row whose remove icon was tapped.
    /// </summary>
    public class SelectedNonStockPartAdapter : RecyclerView.Adapter
    {
        Activity activity;
        /// <summary>The parts shown, in row order.</summary>
        public List<NonStockPartVM> selectedList;
        /// <summary>
        /// With controlled inventory, parts are used through the warehouse, so actual units cannot
        /// be entered here and stay 0.
        /// </summary>
        bool isControlledInventory;
        List<EntityCaptionVM> captions;
        readonly Dictionary<int, string[]> enteredValues = new Dictionary<int, string[]>();
        public event EventHandler<int> RemoveClick;

        public SelectedNonStockPartAdapter(Activity _activity, List<NonStockPartVM> _parts, bool _isControlledInventory, List<EntityCaptionVM> _captions)
        {
            activity = _activity;
            selectedList = _parts ?? new List<NonStockPartVM>();
            isControlledInventory = _isControlledInventory;
            captions = _captions ?? new List<EntityCaptionVM>();
        }

        public override int ItemCount => selectedList.Count;

        /// <summary>
        /// The values of a part: cost, estimated units, actual units, transaction date.
        /// </summary>
        string[] ValuesOf(NonStockPartVM part)
        {
            if (!enteredValues.TryGetValue(part.PartID, out var values))
            {
                values = new[] { part.Cost.ToString("0.00", CultureInfo.CurrentCulture), "0", "0", DateTime.Now.ToString("MM/dd/yyyy") };
                enteredValues[part.PartID] = values;
            }
            return values;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as SelectedNonStockPartViewHolder;
            try
            {
                var part = selectedList[position];
                // Cleared first, so filling the fields below does not write into the previous
                // part's values.
                vh.values = null;
                vh.txtPartNumber.Text = part.PartNumber ?? string.Empty;
                vh.txtPartName.Text = part.PartName ?? string.Empty;
                vh.txtUOM.Text = part.UOM ?? string.Empty;
                vh.txtUOM.Visibility = string.IsNullOrEmpty(part.UOM) ? ViewStates.Gone : ViewStates.Visible;
                vh.lblCost.Text = Caption("ResourceUnitCost", "LblUnitCost");
                vh.lblEstimatedUnits.Text = Caption("ResourceEstimatedUnits", "LblEstimatedUnits");
                vh.lblActualUnits.Text = Caption("ResourceActualUnits", "LblActualUnits");
                vh.lblTransactionDate.Text = Caption("ResourceDate", "LblTransactionDate");

                var values = ValuesOf(part);
                if (isControlledInventory) values[2] = "0";
                vh.etCost.Text = values[0];
                vh.etEstimatedUnits.Text = values[1];
                vh.etActualUnits.Text = values[2];
                vh.etActualUnits.Enabled = !isControlledInventory;
                vh.etTransactionDate.Text = values[3];
                vh.values = values;
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        string Caption(string field, string commonKey)
        {
            var caption = captions.FirstOrDefault(c => c.Field == field);
            return caption != null && !string.IsNullOrEmpty(caption.Caption) ? caption.Caption : QuarevikAMCaption.Get("Common", commonKey);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            SelectedNonStockPartViewHolder vh = null;
            try
            {
                vh = new SelectedNonStockPartViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_selected_nonstock_part, parent, false),
                    p => RemoveClick?.Invoke(this, p), PickDate);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return vh;
        }

        /// <summary>
        /// Opens the date picker for a row's transaction date; the picked date is written as
        /// month/day/year, which the save parses.
        /// </summary>
        void PickDate(EditText field)
        {
            if (activity is Android.Support.V4.App.FragmentActivity fragmentActivity)
            {
                var dialog = DatePickerHelper.NewInstance(time =>
                {
                    field.Text = time.ToString("MM/dd/yyyy");
                }, false);
                dialog.Show(fragmentActivity.SupportFragmentManager, null);
            }
        }

        /// <summary>
        /// Takes the caller's list (after a part was removed) and redraws every row. Values typed
        /// for parts still in the list are kept.
        /// </summary>
        public void UpdateList(List<NonStockPartVM> parts)
        {
            selectedList = parts ?? new List<NonStockPartVM>();
            foreach (var id in enteredValues.Keys.Where(k => !selectedList.Any(p => p.PartID == k)).ToList())
            {
                enteredValues.Remove(id);
            }
            NotifyDataSetChanged();
        }
    }

    public class SelectedNonStockPartViewHolder : RecyclerView.ViewHolder
    {
        public TextView txtPartNumber, txtPartName, txtUOM, txtRemove, lblCost, lblEstimatedUnits, lblActualUnits, lblTransactionDate;
        public EditText etCost, etEstimatedUnits, etActualUnits, etTransactionDate;
        /// <summary>The values of the part this row shows; typing writes into it.</summary>
        public string[] values;

        public SelectedNonStockPartViewHolder(View view, Action<int> removeListener, Action<EditText> dateListener) : base(view)
        {
            txtPartNumber = view.FindViewById<TextView>(Resource.Id.txt_nonstockPartNumber);
            txtPartName = view.FindViewById<TextView>(Resource.Id.txt_nonstockPartName);
            txtUOM = view.FindViewById<TextView>(Resource.Id.txt_nonstockPartUOM);
            txtRemove = view.FindViewById<TextView>(Resource.Id.txt_nonstockPartRemove);
            lblCost = view.FindViewById<TextView>(Resource.Id.lbl_nonstocktPartsCost);
            lblEstimatedUnits = view.FindViewById<TextView>(Resource.Id.lbl_nonstocktPartsEstimatedUnit);
            lblActualUnits = view.FindViewById<TextView>(Resource.Id.lbl_nonstocktPartsActualUnit);
            lblTransactionDate = view.FindViewById<TextView>(Resource.Id.lbl_nonstocktPartTransactionDate);
            etCost = view.FindViewById<EditText>(Resource.Id.et_nonstocktPartsCost);
            etEstimatedUnits = view.FindViewById<EditText>(Resource.Id.et_nonstocktPartsEstimatedUnit);
            etActualUnits = view.FindViewById<EditText>(Resource.Id.et_nonstocktPartsActualUnit);
            etTransactionDate = view.FindViewById<EditText>(Resource.Id.et_nonstocktPartTransactionDate);

            AndroidHelper.FontIcons.SetDrawableLeftIcon(view.Context, txtRemove, Resource.String.fa_close, Resource.Color.red, 18, "quarevik.ttf");
            AndroidHelper.FontIcons.SetDrawableLeftIcon(view.Context, etTransactionDate, Resource.String.quarevik_calendar, Resource.Color.color_on_background, 16, "quarevik.ttf");

            etCost.TextChanged += (sender, e) => { if (values != null) values[0] = etCost.Text; };
            etEstimatedUnits.TextChanged += (sender, e) => { if (values != null) values[1] = etEstimatedUnits.Text; };
            etActualUnits.TextChanged += (sender, e) => { if (values != null) values[2] = etActualUnits.Text; };
            etTransactionDate.TextChanged += (sender, e) => { if (values != null) values[3] = etTransactionDate.Text; };
            etTransactionDate.Click += (sender, e) => dateListener(etTransactionDate);
            // LayoutPosition is read at tap time, so it names the row as it is now.
            txtRemove.Click += (sender, e) => removeListener(LayoutPosition);
        }
    }
}
