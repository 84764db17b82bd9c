/*
 * Builds small numeric stepper widgets in code: an EditText with minus and plus icons, either as a
 * full row with an optional label or as separate buttons wired to an existing EditText. Each plus
 * click parses the current text, adds one and writes it back with two decimals. Each minus click
 * subtracts one and floors the result at zero. The row built by setController also writes typed
 * values into an assessment list, clamps them to 0–10 and refreshes a weighted figure in the
 * WeightedACI TextView. currentInputCount follows the value after each button click; typing alone
 * does not change it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using WelveVo.Models.ConditionAssessment;

namespace WelveVo.Droid.AndroidHelper
{
    /// <summary>
    /// Holds the context and starting text shared by every widget it builds; one instance can build
    /// several steppers, and they all report through the same currentInputCount and WeightedACI.
    /// </summary>
    public class StepperController
    {
        Context _context;
        /// <summary>
        /// Starting text placed in each EditText as given, without parsing or formatting.
        /// </summary>
        string _currentCount;
        public StepperController(Context context, string currentCount)
        {
            _context = context;
            _currentCount = currentCount;

        }
        /// <summary>
        /// Read only when setController builds its label, so it must be set before that call; null
        /// shows an empty label.
        /// </summary>
        public string labelText { get; set; }
        /// <summary>
        /// Updated only by the plus and minus click handlers, which parse it back from the field
        /// text after rewriting that text.
        /// </summary>
        public double currentInputCount { get; set; }

        /// <summary>
        /// Must be assigned before the user types into a setController row with a non-null list and
        /// a non-zero condition weightage, because the TextChanged handler writes to it directly.
        /// </summary>
        public TextView WeightedACI { get; set; }

        /// <summary>
        /// Builds one row for list[_position]. The buttons and the text field get Id-based view ids
        /// so RelativeLayout rules can place them as minus, value, plus from left to right, with
        /// the label under the value. Passing a null list gives a plain stepper with no clamping
        /// and no model updates.
        /// </summary>
        public View setController(int Id, bool isEnable, int _position, System.Collections.Generic.List<AssessmentDetailVM> list)
        {

            RelativeLayout relative = new RelativeLayout(_context);

            EditText weightageEdit = new EditText(_context);
            // Only the field swaps 0 for 100; the buttons still get Id + 1 and Id + 2, so with Id
            // 0 they get 1 and 2.
            weightageEdit.Id = Id == 0 ? 100 : Id;
            weightageEdit.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
            weightageEdit.Gravity = GravityFlags.Center;
            weightageEdit.Enabled = isEnable;
            weightageEdit.Text = _currentCount;

            // This width and the margins below are raw pixels, because LayoutParams takes pixel
            // values.
            RelativeLayout.LayoutParams weightEditParams = new RelativeLayout.LayoutParams(200, ViewGroup.LayoutParams.WrapContent);
            if (list != null)
            {
                // Runs on every text change, including changes made by the button handlers and by
                // the clamp below when they set Text.
                weightageEdit.TextChanged += (sender, e) =>
                {
                    var selectedAssessment = list[_position];

                    double _text = 0;
                    // If the text does not parse, as with an empty field or a lone ".", _text
                    // stays at 0 and 0 becomes the condition value.
                    Double.TryParse(e.Text.ToString(), out _text);

                    // Setting Text here raises this handler again; the second pass parses the
                    // clamped text and falls through without rewriting it. Typing 12 stores 10.
                    if (_text > 10)
                    {
                        _text = 10;
                        weightageEdit.Text = _text.ToString("n2");
                    }
                    else if (_text < 0)
                    {
                        _text = 0;
                        weightageEdit.Text = _text.ToString("n2");
                    }

                    // The model gets the clamped value, not the raw text.
                    list[_position].ConditionValue = _text;

                    // With zero weightage, the row's earlier WeightedACI and the WeightedACI label
                    // are left as they were.
                    if (list[_position].Condition.Weightage != 0)
                    {
                        list[_position].WeightedACI = (list[_position].Condition.Weightage / 100) * list[_position].ConditionValue;
                        WeightedACI.Text = list[_position].WeightedACI == null ? "0.00" : list[_position].WeightedACI.Value.ToString("n2");

                    }

                    // AverageWeightedACI is reset to 0 here. Each keystroke recomputes it as the
                    // sum of every row's non-zero WeightedACI.
                    list[_position].AverageWeightedACI = 0;

                    // Rows with a null or zero value or weighted figure add nothing. Only the
                    // edited row gets the new total; other rows keep their older
                    // AverageWeightedACI.
                    foreach (var item in list)
                    {
                        if (item.WeightedACI != null && item.WeightedACI != 0 && item.ConditionValue != null && item.ConditionValue != 0)
                        {
                            list[_position].AverageWeightedACI = list[_position].AverageWeightedACI + item.WeightedACI;

                        }
                    }
                };
            }
            var _increment = new ImageView(_context);
            _increment.Id = Id + 1;
            _increment.SetImageDrawable(new FontDrawable(_context, QuarevikFont.Quarevik_Plus, CustomColor.GetColor(_context, Resource.Color.TextSecodaryGray), 40, "quarevik.ttf"));
            _increment.Enabled = isEnable;
            RelativeLayout.LayoutParams incParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Width = 40,
                RightMargin = 5,
                TopMargin = 10
            };
            ImageView _decrement = new ImageView(_context);
            _decrement.Id = Id + 2;
            _decrement.Enabled = isEnable;
            _decrement.SetImageDrawable(new FontDrawable(_context, QuarevikFont.Quarevik_Minus, CustomColor.GetColor(_context, Resource.Color.TextSecodaryGray), 40, "quarevik.ttf"));
            RelativeLayout.LayoutParams decParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Width = 40,
                TopMargin = 10
            };
            // Plus is pinned to the right edge, the field sits left of plus, and minus sits left
            // of the field, so all three positions depend on the ids set above.
            incParams.AddRule(LayoutRules.AlignParentRight);
            weightEditParams.AddRule(LayoutRules.LeftOf, _increment.Id);
            decParams.AddRule(LayoutRules.LeftOf, weightageEdit.Id);
            var label = new TextView(_context);
            label.Gravity = GravityFlags.Center;
            label.Text = labelText == null ? string.Empty : labelText;
            label.SetTextColor(Android.Graphics.Color.Gray);
            label.SetTypeface(null, TypefaceStyle.Italic);
            label.SetSingleLine(true);
            label.Ellipsize = TextUtils.TruncateAt.End;
            RelativeLayout.LayoutParams labelParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            labelParams.AddRule(LayoutRules.Below, weightageEdit.Id);
            labelParams.AddRule(LayoutRules.LeftOf, _increment.Id);
            labelParams.RightMargin = 5;

            _increment.Click += (sender, e) =>
            {
                double increment;
                // An empty field counts as 0, so the first click shows 1.00; from 2.50 a click
                // gives 3.50.
                Double.TryParse(string.IsNullOrEmpty(weightageEdit.Text) ? "0.00" : weightageEdit.Text, out increment);
                increment++;
                weightageEdit.Text = increment.ToString("n2");
                // Read from the rewritten text, so it holds the value after any change made by the
                // TextChanged handler.
                this.currentInputCount = Convert.ToDouble(weightageEdit.Text);

            };
            _decrement.Click += (sender, e) =>
            {
                double decrement;
                Double.TryParse(string.IsNullOrEmpty(weightageEdit.Text) ? "0" : weightageEdit.Text, out decrement);
                decrement--;
                // Any result at or below zero shows as 0.00: from 0.40 a click gives -0.60 and
                // shows 0.00, and from 3.00 it shows 2.00.
                weightageEdit.Text = decrement <= 0 ? "0.00" : decrement.ToString("n2");
                this.currentInputCount = Convert.ToDouble(weightageEdit.Text);

            };

            // The layout rules, not the order views are added, decide where they appear.
            relative.AddView(_increment, incParams);
            relative.AddView(_decrement, decParams);
            relative.AddView(weightageEdit, weightEditParams);
            relative.AddView(label, labelParams);

            return relative;
        }

        /// <summary>
        /// Wraps a caller-owned EditText in a compact stepper with smaller icons and no label or
        /// list binding. The ids are fixed at 100, 101 and 102; the layout rules only need them to
        /// be unique within the returned RelativeLayout.
        /// </summary>
        public View SimpleStepper(EditText weightageEdit)
        {
            var _relativeLayout = new RelativeLayout(_context);

            var _weightageEditId = 100;
            weightageEdit.Id = _weightageEditId;
            weightageEdit.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
            weightageEdit.Gravity = GravityFlags.Center;
            // Replaces any text the passed field held with the constructor's starting text.
            weightageEdit.Text = _currentCount;
            RelativeLayout.LayoutParams weightEditParams = new RelativeLayout.LayoutParams(120, ViewGroup.LayoutParams.WrapContent);
            var _increment = new ImageView(_context);
            _increment.Id = _weightageEditId + 1;
            _increment.SetImageDrawable(new FontDrawable(_context, QuarevikFont.Quarevik_Plus, CustomColor.GetColor(_context, Resource.Color.TextSecodaryGray), 20, "quarevik.ttf"));
            RelativeLayout.LayoutParams incParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Width = 30,
                RightMargin = 5,
                TopMargin = 25
            };
            var _decrement = new ImageView(_context);
            _decrement.Id = _weightageEditId + 2;
            _decrement.SetImageDrawable(new FontDrawable(_context, QuarevikFont.Quarevik_Minus, CustomColor.GetColor(_context, Resource.Color.TextSecodaryGray), 20, "quarevik.ttf"));
            RelativeLayout.LayoutParams decParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Width = 30,
                TopMargin = 25
            };
            incParams.AddRule(LayoutRules.AlignParentRight);
            weightEditParams.AddRule(LayoutRules.LeftOf, _increment.Id);
            decParams.AddRule(LayoutRules.LeftOf, weightageEdit.Id);

            _increment.Click += (sender, e) =>
            {
                double increment;
                Double.TryParse(string.IsNullOrEmpty(weightageEdit.Text) ? "0.00" : weightageEdit.Text, out increment);
                increment++;
                weightageEdit.Text = increment.ToString("n2");
                this.currentInputCount = Convert.ToDouble(weightageEdit.Text);

            };
            _decrement.Click += (sender, e) =>
            {
                double decrement;
                Double.TryParse(string.IsNullOrEmpty(weightageEdit.Text) ? "0" : weightageEdit.Text, out decrement);
                decrement--;
                weightageEdit.Text = decrement <= 0 ? "0.00" : decrement.ToString("n2");
                this.currentInputCount = Convert.ToDouble(weightageEdit.Text);

            };

            _relativeLayout.AddView(_increment, incParams);
            _relativeLayout.AddView(_decrement, decParams);
            _relativeLayout.AddView(weightageEdit, weightEditParams);

            return _relativeLayout;
        }
        /// <summary>
        /// Returns a container holding only a plus icon that steps the given EditText; the caller
        /// places both the container and the field. The icon is added without incParams, so its
        /// size comes from the container defaults.
        /// </summary>
        public View setIncrementButton(int Id, EditText edtxt)
        {

            var relative = new RelativeLayout(_context);
            RelativeLayout.LayoutParams weightEditParams = new RelativeLayout.LayoutParams(60, ViewGroup.LayoutParams.WrapContent);
            var _increment = new ImageView(_context);
            _increment.Id = Id + 1;
            _increment.SetImageDrawable(new FontDrawable(_context, QuarevikFont.Quarevik_Plus, CustomColor.GetColor(_context, Resource.Color.TextSecodaryGray), 20, "quarevik.ttf"));
            RelativeLayout.LayoutParams incParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Width = 30,
                RightMargin = 5,
                TopMargin = 10
            };
            _increment.Click += (sender, e) =>
            {
                // Focus moves to the field before its text changes; the minus button from
                // setDecrementButton does not do this.
                edtxt.RequestFocus();
                double increment;
                Double.TryParse(string.IsNullOrEmpty(edtxt.Text) ? "0.00" : edtxt.Text, out increment);
                increment++;
                edtxt.Text = increment.ToString("n2");
                this.currentInputCount = Convert.ToDouble(edtxt.Text);

            };

            relative.AddView(_increment);

            return relative;
        }

        /// <summary>
        /// Builds the minus counterpart of setIncrementButton, with id Id + 2 and the same floor at
        /// zero.
        /// </summary>
        public View setDecrementButton(int Id, EditText edtxt)
        {
            var relative = new RelativeLayout(_context);

            var _decrement = new ImageView(_context);
            _decrement.Id = Id + 2;

            _decrement.SetImageDrawable(new FontDrawable(_context, QuarevikFont.Quarevik_Minus, CustomColor.GetColor(_context, Resource.Color.TextSecodaryGray), 20, "quarevik.ttf"));
            RelativeLayout.LayoutParams decParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Width = 30,
                TopMargin = 10
            };
            _decrement.Click += (sender, e) =>
            {
                double decrement;
                Double.TryParse(string.IsNullOrEmpty(edtxt.Text) ? "0" : edtxt.Text, out decrement);
                decrement--;
                edtxt.Text = decrement <= 0 ? "0.00" : decrement.ToString("n2");
                this.currentInputCount = Convert.ToDouble(edtxt.Text);

            };
            relative.AddView(_decrement);
            return relative;
        }
    }
}
