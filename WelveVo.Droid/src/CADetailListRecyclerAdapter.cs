using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.ConditionAssessment;

namespace WelveVo.Droid
{
    /// <summary>
    /// Lists the conditions of one assessment (row_ca_detail): name, weightage, a stepper for the
    /// condition value (0 to 10) and the weighted value. Scoring a row updates the row's
    /// AssessmentDetailVM in place (StepperController) and reports the new weighted total to the
    /// host: the detail tab (fragment) or ConditionAssessmentAddActivity (context).
    /// </summary>
    public class CADetailListRecyclerAdapter : RecyclerView.Adapter
    {
        Activity context;
        CADetailListTabFragment fragment;
        List<AssessmentDetailVM> details;
        ConditionAssessmentVM assessment;
        bool isAddNew, isReadOnly, enableADEdit;

        /// <summary>
        /// Rows can be scored only when enableADEdit is set (the add/edit screen) and isReadOnly is
        /// not (an existing assessment the user may not change). The detail tab passes
        /// enableADEdit false, so its rows are read-only and editing goes through its edit link.
        /// </summary>
        public CADetailListRecyclerAdapter(Activity _context, CADetailListTabFragment _fragment, List<AssessmentDetailVM> _details,
            ConditionAssessmentVM _assessment, bool _isAddNew, bool _isReadOnly, bool _enableADEdit)
        {
            context = _context;
            fragment = _fragment;
            details = _details ?? new List<AssessmentDetailVM>();
            assessment = _assessment;
            isAddNew = _isAddNew;
            isReadOnly = _isReadOnly;
            enableADEdit = _enableADEdit;
        }

        public override int ItemCount => details.Count;

        bool CanScore => enableADEdit && !isReadOnly;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as CADetailViewHolder;
            try
            {
                var item = details[position];
                vh.txtName.Text = item.Condition?.ConditionName ?? string.Empty;
                vh.txtWeightage.Text = item.Condition?.Weightage != null ? QuarevikAMCaption.Get("ConditionAssessment", "LblWeightage") + ": " + item.Condition.Weightage.Value.ToString("n2") + "%" : string.Empty;
                vh.txtWeightedACI.Text = item.WeightedACI.HasValue ? item.WeightedACI.Value.ToString("n2") : "0.00";

                // A new stepper is built per bind, bound to this position. An unscored condition of
                // a new assessment starts empty; otherwise the value shows with two decimals.
                string current = item.ConditionValue.HasValue ? item.ConditionValue.Value.ToString("n2") : (isAddNew ? string.Empty : "0.00");
                var stepper = new StepperController(context, current)
                {
                    WeightedACI = vh.txtWeightedACI,
                    labelText = item.PreviousACI.HasValue ? QuarevikAMCaption.Get("ConditionAssessment", "LblPreviousACI") + ": " + item.PreviousACI.Value.ToString("n2") : string.Empty
                };
                View stepperView = stepper.setController(100, CanScore, position, CanScore ? details : null);
                var valueEdit = stepperView.FindViewById<EditText>(100);
                if (valueEdit != null && CanScore)
                {
                    // Runs after the stepper's own handler has written the value into the row.
                    valueEdit.TextChanged += (sender, e) => ReportTotal();
                }
                vh.llValue.RemoveAllViews();
                vh.llValue.AddView(stepperView);
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            CADetailViewHolder vh = null;
            try
            {
                vh = new CADetailViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_ca_detail, parent, false));
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return vh;
        }

        /// <summary>
        /// Works the weighted value out again from the condition value and weightage (a
        /// percentage: weightage 25 with value 8 gives 2.00) for one row, or for every row when
        /// position is -1, redraws those rows and reports the new total to the host.
        /// </summary>
        public void RefreshList(int position)
        {
            var rows = position < 0 ? details : details.Skip(position).Take(1).ToList();
            foreach (var item in rows)
            {
                if (item.ConditionValue.HasValue && item.Condition?.Weightage != null && item.Condition.Weightage != 0)
                {
                    item.WeightedACI = (item.Condition.Weightage / 100) * item.ConditionValue;
                }
            }
            if (position < 0) NotifyDataSetChanged(); else NotifyItemChanged(position);
            ReportTotal();
        }

        /// <summary>
        /// The rows as edited, to be saved with the assessment. They are tied to this assessment,
        /// and the rows of a new assessment are sent as new records.
        /// </summary>
        public List<AssessmentDetailVM> GetCAAssessmentList()
        {
            foreach (var item in details)
            {
                if (assessment != null && assessment.AssesmentID > 0) item.AssesmentID = assessment.AssesmentID;
                if (isAddNew) item.AssesmentDetailID = 0;
            }
            return details;
        }

        /// <summary>
        /// Sums the rows' weighted values the way the hosts' CalculateACI does: nulls count as 0,
        /// rounded to 2 places after each step, and a zero total reads "0.00".
        /// </summary>
        string CalculateACI()
        {
            double total = 0;
            foreach (var item in details)
            {
                total = Math.Round(total + (item.WeightedACI ?? 0), 2);
            }
            return total == 0 ? "0.00" : total.ToString();
        }

        void ReportTotal()
        {
            string total = CalculateACI();
            if (fragment != null) fragment.SetACIOnChange(total);
            else if (context is ConditionAssessmentAddActivity activity) activity.SetACIOnChange(total);
        }
    }

    public class CADetailViewHolder : RecyclerView.ViewHolder
    {
        public TextView txtName, txtWeightage, txtWeightedACI;
        public LinearLayout llValue;

        public CADetailViewHolder(View itemview) : base(itemview)
        {
            txtName = itemview.FindViewById<TextView>(Resource.Id.txt_ca_condition_name);
            txtWeightage = itemview.FindViewById<TextView>(Resource.Id.txt_ca_condition_weightage);
            txtWeightedACI = itemview.FindViewById<TextView>(Resource.Id.txt_ca_weighted_aci);
            llValue = itemview.FindViewById<LinearLayout>(Resource.Id.ll_ca_condition_value);
        }
    }
}
