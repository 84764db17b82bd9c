/*
 * Builds an Android form at runtime from a list of asset attributes and reads the edited values
 * back as validated custom fields. OnActivityCreated walks the attributes. Zone entries become
 * section headers, and every other entry goes to CreateLayout, which adds a caption and an input
 * control chosen by the field type. Each control gets a random view id, and its kind is recorded
 * in customFieldDictionary under that id. GetUpdatedCustomFields later looks up each control by
 * that id and matches it to its field through the control's Tag. It writes the value in, validates
 * it, and returns the fields together with any failures. ListBox values go through
 * MultiSelectUDFPicker, which reports the chosen options back via setItem.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Views;
using FluentValidation.Results;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    /// <summary>
    /// Each field control's Tag holds its FieldID. GetUpdatedCustomFields compares the Tag and the
    /// FieldID as strings to find which CustomFieldVM a view edits.
    /// </summary>
    public class CustomAttributeFragment : Fragment
    {
        /// <summary>
        /// The container from the inflated layout. Every header and field row is appended to it in
        /// the order of assetAttributes.
        /// </summary>
        public LinearLayout customFieldLayout;
        /// <summary>
        /// The source list. Entries with IsZone set become headers; the others supply the
        /// CustomFieldVM that is rendered.
        /// </summary>
        public List<AssetAttributesVM> assetAttributes;
        /// <summary>
        /// The validation failures collected by UpdateCustomField during one GetUpdatedCustomFields
        /// call. It is reset at the start of each call.
        /// </summary>
        private List<ValidationFailure> Errors = new List<ValidationFailure>();
        /// <summary>
        /// The non-zone fields in render order. GetUpdatedCustomFields returns an empty result
        /// while this list is empty.
        /// </summary>
        public List<CustomFieldVM> customFields;
        /// <summary>
        /// The fields written back during the current GetUpdatedCustomFields call, in the order
        /// customFieldDictionary is enumerated.
        /// </summary>
        private List<CustomFieldVM> UpdatedCustomFields = new List<CustomFieldVM>();

        /// <summary>
        /// The result holder. It always has exactly one entry after GetUpdatedCustomFields: the
        /// updated fields mapped to their failures.
        /// </summary>
        public Dictionary<List<CustomFieldVM>, List<ValidationFailure>> updatedCustomFieldOutput = new Dictionary<List<CustomFieldVM>, List<ValidationFailure>>();
        /// <summary>
        /// The ListBox EditText that was tapped most recently. setItem writes the picker's
        /// selection into it.
        /// </summary>
        public EditText listBoxText;
        private bool isAddNew;
        /// <summary>
        /// Maps each generated view id to a kind tag: "CheckBox", "Strings", "AutoComplete",
        /// "DropDown" or "ListBox". The "Strings" tag covers all EditText-based types, including
        /// Date and Time. Dictionary.Add throws if an id repeats.
        /// </summary>
        public Dictionary<int, string> customFieldDictionary;
        /// <summary>
        /// Set only by GetUpdatedCustomFields. UpdateCustomField needs it to be assigned before it
        /// runs.
        /// </summary>
        private CustomFieldValidator customFieldValidator;
        /// <summary>
        /// The blank entry placed at index 0 of a DropDown's options so the spinner can show no
        /// choice.
        /// </summary>
        public CustomFieldOptionVM defaultCustomFieldOption;
        /// <summary>
        /// The dialog opened by the ListBox click handler. setItem adds the chosen option ids to
        /// it.
        /// </summary>
        private MultiSelectUDFPicker picker;

        /// <summary>
        /// The prior values keyed by field caption. It is replaced in the constructor, so it must
        /// be filled after construction and before OnActivityCreated for the bracketed old value to
        /// appear.
        /// </summary>
        public Dictionary<string, string> previousCustomFields = new Dictionary<string, string>();

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its attributes.
        /// </summary>
        public CustomAttributeFragment() : this(new List<AssetAttributesVM>(), false)
        {
        }
        /// <summary>
        /// _isAddNew controls whether inputs are enabled. When it is false, every control is
        /// disabled and string values containing "http" are rendered as links.
        /// </summary>
        public CustomAttributeFragment(List<AssetAttributesVM> customAttributes, bool _isAddNew)
        {
            isAddNew = _isAddNew;
            assetAttributes = customAttributes;
            customFields = new List<CustomFieldVM>();
            customFieldDictionary = new Dictionary<int, string>();
            previousCustomFields = new Dictionary<string, string>();
            defaultCustomFieldOption = new CustomFieldOptionVM() { FieldOptionValue = string.Empty };
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// The inflated layout must contain customFieldLayout, because OnActivityCreated looks it
        /// up by id.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            return inflater.Inflate(Resource.Layout.FragmentCustomAttribute, container, false);
        }
        /// <summary>
        /// The form is built here rather than in OnCreateView because View must already exist for
        /// FindViewById. Any exception stops the loop and shows an error dialog, so fields after
        /// the failing one are not rendered.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // A single Random produces every view id in this build. RelativeLayout rules such
                // as Below need the ids, and customFieldDictionary uses them as keys.
                var ids = new System.Random();
                customFieldLayout = View.FindViewById<LinearLayout>(Resource.Id.customFieldLayout);
                foreach (var customAttributes in assetAttributes)
                {
                    if (customAttributes != null)
                    {
                        // A zone entry produces a titled header with a divider line below it. It
                        // adds nothing to customFields, so it is never read back.
                        if (customAttributes.IsZone)
                        {
                            RelativeLayout container = new RelativeLayout(Activity);
                            RelativeLayout.LayoutParams containerLayoutParam =
                                new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                            container.LayoutParameters = containerLayoutParam;

                            TextView zoneTitleTextView = new TextView(Activity);
                            RelativeLayout.LayoutParams zoneTitleTextViewLayoutParam =
                            new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                            zoneTitleTextViewLayoutParam.SetMargins(10, 5, 0, 0);
                            zoneTitleTextView.LayoutParameters = zoneTitleTextViewLayoutParam;
                            zoneTitleTextView.TextSize = 18f;
                            // The title needs an id before the divider's Below rule can reference
                            // it.
                            zoneTitleTextView.Id = ids.Next();
                            zoneTitleTextView.SetTypeface(null, TypefaceStyle.Bold);
                            AndroidHelper.FontIcons.SetTVTextColor(Activity, zoneTitleTextView, Resource.Color.brandHighlightTextGray);
                            // When Name is null or empty, the header falls back to a localized
                            // default caption.
                            zoneTitleTextView.Text = !string.IsNullOrEmpty(customAttributes.Name) ? customAttributes.Name : QuarevikAMCaption.Get("AssetInventory", "TitleAssetAttribute");

                            // Add child view to parent view
                            container.AddView(zoneTitleTextView);


                            View headerExtension = new View(Activity);
                            // A height of 1 makes this a thin horizontal rule spanning the width.
                            RelativeLayout.LayoutParams headerExtensionParam =
                                new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1);
                            // Add rule to draw below the title in RelativeLayout view.
                            headerExtensionParam.AddRule(LayoutRules.Below, zoneTitleTextView.Id);

                            headerExtension.SetBackgroundColor(CustomColor.GetColor(Activity, Resource.Color.brandDefaultBlack));
                            headerExtensionParam.SetMargins(10, 5, 10, 5);
                            headerExtension.LayoutParameters = headerExtensionParam;
                            container.AddView(headerExtension);

                            customFieldLayout.AddView(container);
                        }
                        else
                        {
                            var customField = customAttributes.Field;
                            // The control is built before the field is recorded. If CreateLayout
                            // throws, the field is not added to customFields.
                            CreateLayout(customField, ids);
                            customFields.Add(customField);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"),
                    null, null);
            }
        }

        /// <summary>
        /// Builds one row: a caption, an optional "[ previous ]" label to its right, and one input
        /// control positioned below the caption. It registers the control's id and kind in
        /// customFieldDictionary so GetUpdatedCustomFields can find it. An unrecognized FieldType
        /// produces a row with only the caption.
        /// </summary>
        private void CreateLayout(CustomFieldVM customField, Random ids)
        {
            // A row is shown only when IsHidden has a value and that value is false. If IsHidden
            // is null or true, the row is set to Gone.
            ViewStates viewState = customField.IsHidden.HasValue && !customField.IsHidden.Value ? ViewStates.Visible : ViewStates.Gone;
            // Create the parent view for field
            RelativeLayout subLayout = new RelativeLayout(Activity);

            // Create the containing view for field
            RelativeLayout.LayoutParams subLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            subLayout.LayoutParameters = subLayoutParam;

            // Create the text view
            TextView txt = new TextView(Activity);
            RelativeLayout.LayoutParams txtParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            txtParam.SetMargins(10, 5, 0, 0);
            txt.LayoutParameters = txtParam;
            txt.TextSize = 16f;
            txt.Id = ids.Next();
            txt.Text = customField.Caption;

            // Add text view to parent
            subLayout.AddView(txt);
            txt.Visibility = viewState;

            // Previous values are matched by Caption, not by FieldID. Two fields with the same
            // caption would show the same old value.
            if (previousCustomFields != null && previousCustomFields.Count() > 0 &&
                previousCustomFields.ContainsKey(customField.Caption))
            {
                TextView previousTextView = new TextView(Activity);
                previousTextView.SetTextColor(Android.Graphics.Color.Black);

                // If the stored previous value is "5", the label reads "  [ 5 ]".
                previousTextView.Text = "  [ " + previousCustomFields[customField.Caption] + " ]";
                previousTextView.TextSize = 16f;
                RelativeLayout.LayoutParams previousParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                previousParam.AddRule(LayoutRules.RightOf, txt.Id);
                subLayout.AddView(previousTextView, previousParam);
                previousTextView.Visibility = viewState;
            }

            // Determines which controls to add based on FieldType
            switch (customField.FieldType)
            {
                // CheckBox
                case "CheckBox":
                    var checkbox = new CheckBox(Activity);
                    bool isChecked = false;

                    RelativeLayout.LayoutParams checkboxParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    checkboxParam.AddRule(LayoutRules.Below, txt.Id);
                    checkboxParam.SetMargins(10, 0, 10, 5);

                    checkbox.LayoutParameters = checkboxParam;

                    // bool.TryParse ignores case, so a stored "True" or "true" checks the box.
                    // Anything unparsable leaves it unchecked.
                    if (customField.CustomFieldData.Any())
                    {
                        bool.TryParse(customField.CustomFieldData[0].FieldValue, out isChecked);
                    }

                    checkbox.Checked = isChecked;
                    // The control is editable only in add-new mode and when the field allows
                    // edits. Every other control type follows the same rule.
                    checkbox.Enabled = isAddNew && customField.IsEditable;
                    checkbox.Visibility = viewState;
                    checkbox.Id = ids.Next();
                    checkbox.Tag = customField.FieldID;
                    subLayout.AddView(checkbox);

                    // The tag is "CheckBox", so GetUpdatedCustomFields later stores
                    // Checked.ToString(), which is "True" or "False".
                    customFieldDictionary.Add(checkbox.Id, "CheckBox");
                    break;
                case "TextBox":
                case "MultiLine":
                case "Date":
                case "Time":
                case "DateTime":
                    var textbox = new EditText(Activity);

                    // These params are assigned to the textbox only at the end of this case. The
                    // later SetMargins calls, which widen the right margin to 40 for the icon,
                    // still take effect.
                    RelativeLayout.LayoutParams textboxParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    textboxParam.AddRule(LayoutRules.Below, txt.Id);
                    textboxParam.SetMargins(10, 0, 10, 0);

                    textbox.Tag = customField.FieldID;
                    textbox.Enabled = isAddNew && customField.IsEditable;
                    textbox.Visibility = viewState;
                    textbox.TextSize = 18f;
                    // The FieldType blocks below run before the FieldDataType blocks. A matching
                    // data-type block therefore overwrites the Text and InputType set by the type
                    // block.
                    textbox.Id = ids.Next();
                    // Multiline addition
                    if (customField.FieldType == "MultiLine")
                    {
                        // The icon added below sits at the parent's right edge. The 40-unit right
                        // margin keeps the textbox from running under it.
                        textbox.InputType = InputTypes.TextFlagMultiLine;
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                        textbox.Focusable = true;
                        textboxParam.SetMargins(10, 0, 40, 0);

                        var calcButton = new ImageView(Activity);
                        RelativeLayout.LayoutParams calcButtonParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                        calcButtonParam.AddRule(LayoutRules.Below, txt.Id);
                        calcButtonParam.SetMargins(0, 0, 10, 0);
                        calcButtonParam.AddRule(LayoutRules.AlignParentRight);
                        calcButton.Tag = customField.FieldID;
                        calcButton.Enabled = customField.IsEditable;
                        calcButton.Visibility = viewState;
                        calcButton.LayoutParameters = calcButtonParam;
                        calcButton.Id = ids.Next();
                        calcButton.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Identify, CustomColor.GetColor(Activity, Resource.Color.brandNeutralRGBA), 24, "quarevik.ttf"));

                        calcButton.Click += ((sender, e) =>
                        {
                            
                        });

                        textbox.Click += ((sender, e) =>
                        {
                            
                        });
                    }
                    // Focus is turned off so a tap opens the date picker instead of the keyboard.
                    if (customField.FieldType == "Date")
                    {
                        textbox.Focusable = false;
                        textbox.InputType = InputTypes.DatetimeVariationDate;
                        if (customField.CustomFieldData.Any() && !string.IsNullOrWhiteSpace(customField.CustomFieldData[0].FieldValue))
                        {
                            DateTime date;
                            // If parsing fails, date keeps DateTime.MinValue, and that value is
                            // what gets displayed.
                            DateTime.TryParse(customField.CustomFieldData[0].FieldValue, out date);
                            textbox.Text = date.ToShortDateString();
                        }

                        textbox.Click += (sender, e) =>
                        {
                            DateSelect_OnClick(sender, e, textbox);
                        };
                    }

                    if (customField.FieldType == "DateTime")
                    {
                        textbox.InputType = Android.Text.InputTypes.Null;
                        textbox.Focusable = false;
                        if (customField.CustomFieldData.Any() && !string.IsNullOrWhiteSpace(customField.CustomFieldData[0].FieldValue))
                        {
                            DateTime date;
                            // The exact "MM/dd/yyyy hh:mm tt" format is tried first in the current
                            // culture, then in the invariant culture, and finally with a general
                            // parse. This matches the format DateTimeSelect_OnClick writes.
                            if (!DateTime.TryParseExact(customField.CustomFieldData[0].FieldValue, "MM/dd/yyyy hh:mm tt", CultureInfo.CurrentCulture, DateTimeStyles.None, out date) &&
                                !DateTime.TryParseExact(customField.CustomFieldData[0].FieldValue, "MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                DateTime.TryParse(customField.CustomFieldData[0].FieldValue, out date);
                            // The display uses the culture's default ToString, not the format used
                            // for parsing.
                            textbox.Text = date.ToString();
                        }

                        textbox.Click += (sender, e) =>
                        {
                            DateTimeSelect_OnClick(sender, e, textbox);
                        };
                    }

                    if (customField.FieldType == "Time")
                    {

                        textbox.Focusable = false;
                        textbox.InputType = InputTypes.DatetimeVariationTime;
                        if (customField.CustomFieldData.Any() && !string.IsNullOrWhiteSpace(customField.CustomFieldData[0].FieldValue))
                        {
                            DateTime date;
                            DateTime.TryParse(customField.CustomFieldData[0].FieldValue, out date);
                            // Only the time part of the parsed value is shown.
                            textbox.Text = date.ToShortTimeString();
                        }

                        textbox.Click += (sender, e) =>
                        {
                            TimeSelect_OnClick(sender, e, textbox);
                        };
                    }

                    if (customField.FieldDataType == "Integer" || customField.FieldDataType == "Decimal")
                    {
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;

                        // "Decimal" allows a decimal point on the numeric keyboard. "Integer"
                        // allows digits only.
                        textbox.InputType = customField.FieldDataType == "Decimal" ? InputTypes.ClassNumber | InputTypes.NumberFlagDecimal : InputTypes.ClassNumber;
                    }

                    if (customField.FieldDataType == "String")
                    {
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                        textbox.InputType = InputTypes.ClassText;

                        // Links are added only for read-only viewing of a non-empty value. The
                        // check for "http" ignores case.
                        if (!isAddNew && !string.IsNullOrEmpty(textbox.Text))
                        {
                            if (textbox.Text.ToLower().Contains("http"))
                            {
                                textbox.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.LightGray));
                                CustomUrlHelper.AddHyperLinks(textbox);
                            }
                        }
                    }


                    if (customField.FieldDataType == "AutoComplete")
                    {
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                    }

                    if (customField.FieldDataType == "Number")
                    {
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                    }

                    // Single-line string text boxes get the same right-edge icon as MultiLine
                    // boxes.
                    if (customField.FieldDataType == "String" && customField.FieldType == "TextBox")
                    {
                        textboxParam.SetMargins(10, 0, 40, 0);

                        var calcButton = new ImageView(Activity);
                        RelativeLayout.LayoutParams calcButtonParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                        calcButtonParam.AddRule(LayoutRules.Below, txt.Id);
                        calcButtonParam.SetMargins(0, 0, 10, 0);
                        calcButtonParam.AddRule(LayoutRules.AlignParentRight);
                        calcButton.Tag = customField.FieldID;
                        calcButton.Enabled = customField.IsEditable;
                        calcButton.Visibility = viewState;
                        calcButton.LayoutParameters = calcButtonParam;
                        calcButton.Id = ids.Next();
                        calcButton.SetImageDrawable(new FontDrawable(Activity, QuarevikFont.Identify, CustomColor.GetColor(Activity, Resource.Color.brandNeutralRGBA), 24, "quarevik.ttf"));

                        calcButton.Click += ((sender, e) =>
                        {
                            
                        });
                    }

                    // The params are assigned here, after all the margin changes above, so the
                    // final margins apply.
                    textbox.LayoutParameters = textboxParam;
                    subLayout.AddView(textbox);

                    // Every EditText-based type shares the "Strings" tag and is read back as plain
                    // Text. Dates and times return their displayed form.
                    customFieldDictionary.Add(textbox.Id, "Strings");
                    break;
                // AutoComplete
                case "AutoComplete":
                    var autocomplete = new AutoCompleteTextView(Activity);

                    RelativeLayout.LayoutParams autocompleteParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    autocompleteParam.AddRule(LayoutRules.Below, txt.Id);
                    autocompleteParam.SetMargins(10, 0, 10, 0);

                    autocomplete.Tag = customField.FieldID;
                    autocomplete.Enabled = isAddNew && customField.IsEditable;
                    autocomplete.Visibility = viewState;
                    autocomplete.LayoutParameters = autocompleteParam;
                    autocomplete.TextSize = 18f;
                    autocomplete.Id = ids.Next();
                    // The suggestions are the option values in list order. The stored value is
                    // shown as typed text, whether or not it matches an option.
                    var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleDropDownItem1Line,
                        customField.CustomFieldOptions.Select(s => s.FieldOptionValue).ToList());

                    adapter.SetDropDownViewResource(Resource.Layout.FragmentFieldSpinnerItem);
                    autocomplete.Adapter = adapter;
                    autocomplete.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                    autocomplete.InputType = InputTypes.ClassText;

                    subLayout.AddView(autocomplete);

                    // AutoCompleteTextView derives from EditText. GetUpdatedCustomFields reads it
                    // through the same EditText path as "Strings".
                    customFieldDictionary.Add(autocomplete.Id, "AutoComplete");
                    break;
                // DropDown
                case "DropDown":
                    var spinner = new Spinner(Activity);

                    RelativeLayout.LayoutParams spinnerParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    spinnerParam.AddRule(LayoutRules.Below, txt.Id);
                    spinnerParam.SetMargins(10, 0, 10, 0);

                    spinner.LayoutParameters = spinnerParam;
                    spinner.Enabled = isAddNew && customField.IsEditable;
                    spinner.Visibility = viewState;
                    spinner.Tag = customField.FieldID;
                    spinner.Id = ids.Next();

                    if (customField.CustomFieldOptions != null && customField.CustomFieldOptions.Any())
                    {
                        // This takes whether the first option's value is non-blank. For options
                        // ["Red","Blue"] it yields true, and the list becomes ["","Red","Blue"].
                        // If the first option is already blank, nothing is inserted.
                        var firstItemNotBlank = customField.CustomFieldOptions
                            .Select(a => a.FieldOptionValue.Trim().Length != 0)
                            .FirstOrDefault();
                        if (firstItemNotBlank)
                        {
                            // This inserts into the field's own option list, so the blank entry is
                            // also part of CustomFieldOptions after rendering.
                            customField.CustomFieldOptions.Insert(0, defaultCustomFieldOption);
                        }
                    }

                    // The adapter is built after the insertion, so position 0 is the blank choice
                    // when one was added.
                    var source = new ArrayAdapter<string>(Activity, Resource.Layout.FragmentFieldSpinnerItem,
                                                          customField.CustomFieldOptions.Select(s => s.FieldOptionValue).ToList());
                    source.SetDropDownViewResource(Resource.Layout.FragmentFieldSpinnerItem);
                    spinner.Adapter = source;

                    subLayout.AddView(spinner);

                    // Selection is restored only for a non-empty stored value. Otherwise the
                    // spinner stays at position 0.
                    if (!string.IsNullOrEmpty(customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty))
                    {
                        // GetPosition looks up the stored text among the adapter's option values.
                        var position = source.GetPosition(customField.CustomFieldData[0].FieldValue);
                        spinner.SetSelection(position);
                    }

                    customFieldDictionary.Add(spinner.Id, "DropDown");
                    break;
                // ListBox
                case "ListBox":
                    var EditTextListBox = new EditText(Activity);

                    RelativeLayout.LayoutParams EditTextListBoxParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    EditTextListBoxParam.AddRule(LayoutRules.Below, txt.Id);
                    EditTextListBoxParam.SetMargins(10, 0, 10, 0);

                    EditTextListBox.LayoutParameters = EditTextListBoxParam;
                    EditTextListBox.Enabled = isAddNew && customField.IsEditable;
                    EditTextListBox.Visibility = viewState;
                    EditTextListBox.Tag = customField.FieldID;
                    EditTextListBox.Id = ids.Next();
                    EditTextListBox.Focusable = false;
                    // Stored values are pipe-separated. "A|B|" becomes "A, B, ", and the trims
                    // below turn it into "A, B".
                    string lstString = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue.Replace("|", ", ") : string.Empty;
                    lstString = lstString.TrimEnd().TrimEnd(',');
                    EditTextListBox.Text = lstString;
                    try
                    {
                        EditTextListBox.Click += delegate
                        {
                            // Recording the tapped box lets setItem know which ListBox to fill
                            // when the picker returns.
                            listBoxText = EditTextListBox;
                            picker = new MultiSelectUDFPicker(customField.CustomFieldOptions, customField.Caption);

                            foreach (var item in EditTextListBox.Text.Split(',').ToList())
                            {
                                if (item.Trim().Length > 0)
                                {
                                    // Spaces are removed on both sides before comparing. The
                                    // displayed "Red Car" matches the option "Red Car", and also
                                    // one stored as "RedCar".
                                    var currentItem = (customField.CustomFieldOptions.Where(arg => arg.FieldOptionValue.Trim().Replace(" ", "").Equals(item.Trim().Replace(" ", "")))).FirstOrDefault();

                                    if (currentItem != null)
                                    {
                                        // The matched ids are preloaded so the dialog opens with
                                        // the current selections marked.
                                        picker.currentIds.Add(currentItem.FieldOptionID);
                                    }
                                }
                            }

                            var transaction = FragmentManager.BeginTransaction();
                            picker.SetStyle(DialogFragment.StyleNormal, Resource.Style.MultiSelectDialog);
                            // Making this fragment the target lets the picker reach it and deliver
                            // the chosen options through setItem.
                            picker.SetTargetFragment(this, 1);
                            picker.Show(transaction, "MultiSelectUDFPicker");
                        };
                    }
                    catch (Exception ex)
                    {

                    }
                    subLayout.AddView(EditTextListBox);

                    customFieldDictionary.Add(EditTextListBox.Id, "ListBox");
                    break;
            }
            // Adds sub layout to the parent view
            customFieldLayout.AddView(subLayout);
        }

        /// <summary>
        /// Opens a date picker. The callback writes the chosen day in the culture's short date
        /// form, the same form used when the field was loaded.
        /// </summary>
        private void DateSelect_OnClick(object sender, EventArgs eventArgs, EditText field)
        {
            System.Action<DateTime> action = time =>
            {
                field.Text = time.ToShortDateString();
            };
            DatePickerHelper frag =
               DatePickerHelper.NewInstance(action, false);

            frag.Show(FragmentManager, null);
        }

        /// <summary>
        /// Opens a time picker. The callback writes the culture's short time string into the field.
        /// </summary>
        private void TimeSelect_OnClick(object sender, EventArgs eventArgs, EditText field)
        {

            System.Action<DateTime> action =
                            time =>
                            {
                                field.Text = time.ToShortTimeString();
                            };
            TimePickerHelper frag = TimePickerHelper.NewInstance(action);



            frag.Show(FragmentManager, null);
        }

        /// <summary>
        /// Chains two pickers: choosing a date opens a time picker, and the second callback joins
        /// the two parts. A time of 14:30 on the chosen day is written as "… 02:30 PM" after the
        /// MM/dd/yyyy date.
        /// </summary>
        private void DateTimeSelect_OnClick(object sender, EventArgs eventArgs, EditText field)
        {

            System.Action<DateTime> action =
                            date =>
                            {
                                TimePickerHelper timeFrag = TimePickerHelper.NewInstance(time =>
                                {
                                    // date.Date drops any time already in the date value, so only
                                    // the time picker's TimeOfDay is added.
                                    field.Text = date.Date.Add(time.TimeOfDay).ToString("MM/dd/yyyy hh:mm tt");
                                });
                                timeFrag.Show(FragmentManager, null);
                            };
            DatePickerHelper frag = DatePickerHelper.NewInstance(action, false);



            frag.Show(FragmentManager, null);
        }

        /// <summary>
        /// Call this only after OnActivityCreated, because it reads the live views by id. Each call
        /// clears the previous errors and results, copies every control's value into its field's
        /// first data entry, and returns one entry mapping the updated fields to all validation
        /// failures.
        /// </summary>
        public Dictionary<List<CustomFieldVM>, List<ValidationFailure>> GetUpdatedCustomFields(CustomFieldValidator customFieldValidator)
        {
            Errors = new List<ValidationFailure>();
            updatedCustomFieldOutput = new Dictionary<List<CustomFieldVM>, List<ValidationFailure>>();
            UpdatedCustomFields = new List<CustomFieldVM>();

            this.customFieldValidator = customFieldValidator;
            // Without rendered fields, the method skips the loop and returns one entry with two
            // empty lists.
            if (customFields.Any())
            {
                foreach (KeyValuePair<int, string> item in customFieldDictionary)
                {
                    switch (item.Value)
                    {
                        case "Strings":
                        case "AutoComplete":
                            // A view whose Tag matches no field yields null, and UpdateCustomField
                            // then skips it.
                            var currentField1 = (customFields.ToList().FirstOrDefault(s => s.FieldID.ToString() == View.FindViewById<EditText>(item.Key).Tag.ToString()));
                            UpdateCustomField(currentField1, View.FindViewById<EditText>(item.Key).Text);
                            break;

                        case "DropDown":
                            var currentField2 = customFields.FirstOrDefault(s => s.FieldID.ToString() == View.FindViewById<Spinner>(item.Key).Tag.ToString());
                            // The blank default option has an empty string as its value, so
                            // choosing it stores "".
                            UpdateCustomField(currentField2, (View.FindViewById<Spinner>(item.Key).SelectedItem == null) ? string.Empty : View.FindViewById<Spinner>(item.Key).SelectedItem.ToString());
                            break;

                        case "CheckBox":
                            var currentField3 = customFields.FirstOrDefault(s => s.FieldID.ToString() == View.FindViewById<CheckBox>(item.Key).Tag.ToString());
                            UpdateCustomField(currentField3, View.FindViewById<CheckBox>(item.Key).Checked.ToString());
                            break;

                        case "ListBox":
                            var currentField4 =
                                   customFields.FirstOrDefault(s => s.FieldID.ToString() == View.FindViewById<EditText>(item.Key).Tag.ToString());

                            // This reverses the display form: "A, B" becomes "A|B". Only the
                            // spaces around each option are trimmed, so an option such as
                            // "Red Car" keeps its inner space.
                            UpdateCustomField(currentField4, string.Join("|", View.FindViewById<EditText>(item.Key).Text.ToString().Split(',').Select(s => s.Trim())));
                            break;
                    }
                }
            }

            updatedCustomFieldOutput.Add(UpdatedCustomFields, Errors);
            return updatedCustomFieldOutput;
        }

        /// <summary>
        /// This mutates the passed field in place. The value goes into CustomFieldData[0], or a new
        /// first entry is created when the list is empty. The field is then validated, any failures
        /// are appended to Errors, and the field is added to UpdatedCustomFields whether or not it
        /// is valid. A null field is ignored.
        /// </summary>
        public void UpdateCustomField(CustomFieldVM field, string value)
        {
            if (field != null)
            {
                if (field.CustomFieldData.Count > 0)
                {
                    field.CustomFieldData[0].FieldValue = value;
                }
                else
                {
                    field.CustomFieldData.Add(
                            new CustomFieldDataVM()
                            {
                                FieldValue = value
                            });
                }

                // customFieldValidator is assigned in GetUpdatedCustomFields. Calling this method
                // before that has no validator to run.
                ValidationResult customFieldValidationResult = customFieldValidator.Validate(field);

                if (!customFieldValidationResult.IsValid)
                {
                    Errors.AddRange(customFieldValidationResult.Errors);
                }

                UpdatedCustomFields.Add(field);
            }
        }
        /// <summary>
        /// Receives the picker's chosen options and writes them, comma-joined, into the ListBox box
        /// recorded in listBoxText. Options "A" and "B" build "A,B,", and the trims give "A,B". An
        /// empty list clears the box. It depends on the click handler having set listBoxText and
        /// picker.
        /// </summary>
        public void setItem(List<CustomFieldOptionVM> items)
        {
            try
            {
                string tbstring = null;

                if (items.Count() != 0)
                {
                    foreach (CustomFieldOptionVM item in items)
                    {
                        tbstring = tbstring + item.FieldOptionValue + ",";
                        // Each chosen id is also appended to the picker's currentIds.
                        picker.currentIds.Add(item.FieldOptionID);
                    }
                }

                // tbstring stays null when items is empty, and that case becomes an empty string.
                listBoxText.Text = tbstring == null ? string.Empty : tbstring.TrimEnd().TrimEnd(',');
            }
            catch (Exception ex)
            {
                // Any failure, including the case where no ListBox has been tapped yet, is shown
                // as an error dialog instead of being thrown.
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"),
                    null, null);
            }

        }
    }
}
