/*
 * Builds an editable form at run time from a list of custom field models and reads the entered
 * values back for saving. OnActivityCreated walks the list, and for each field CreateLayout adds a
 * row with a caption label and an input view chosen by FieldType. Each view gets a random id,
 * which is recorded with a kind tag in customFieldDictionary. GetUpdatedCustomFields later walks
 * that dictionary, finds each view by id, matches it to its model by the caption kept in the
 * view's Tag, then writes and validates the value through UpdateCustomField. ListBox fields open a
 * multi-select picker whose choice returns through setItem, and date and time fields open picker
 * dialogs that fill their box.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation.Results;

using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Content.Res;
using Android.Text.Method;
using Android.Content.PM;

namespace WelveVo.Droid
{
    public class CustomFieldsFragment : Fragment
    {
        /// <summary>
        /// Container that receives one row per field. It is looked up in OnActivityCreated and must
        /// be set before CreateLayout runs.
        /// </summary>
        public LinearLayout customFieldLayout;
        /// <summary>
        /// The ListBox box whose picker was opened last. setItem writes the picked values into this
        /// box, so it must have been set by a click first.
        /// </summary>
        public EditText listBoxText;
        /// <summary>
        /// The field models shown by the form. They are changed in place: a blank option can be
        /// inserted into dropdown options, and UpdateCustomField overwrites the stored value.
        /// </summary>
        public List<CustomFieldVM> customFileds;
        /// <summary>
        /// Set by GetUpdatedCustomFields and used by UpdateCustomField. UpdateCustomField needs it
        /// to be non-null.
        /// </summary>
        CustomFieldValidator customFieldValidator;
        List<CustomFieldVM> UpdatedCustomFields = new List<CustomFieldVM>();
        List<ValidationFailure> Errors = new List<ValidationFailure>();
        /// <summary>
        /// Holds one entry after each GetUpdatedCustomFields call: the list of updated fields as
        /// key, with the validation failures found for them as value.
        /// </summary>
        public Dictionary <List<CustomFieldVM>, List<ValidationFailure>> updatedCustomFieldOutput = new Dictionary<List<CustomFieldVM>, List<ValidationFailure>>();
        bool isAddNew;
        /// <summary>
        /// Maps each input view's id to a kind tag: "CheckBox", "Strings", "AutoComplete",
        /// "DropDown" or "ListBox". The tag decides which view type and property
        /// GetUpdatedCustomFields reads back.
        /// </summary>
        public Dictionary<int, string> customFieldDictionary;
        /// <summary>
        /// One shared blank option. It is inserted at the head of every dropdown whose first option
        /// is not blank, so a spinner can show "nothing chosen".
        /// </summary>
        public CustomFieldOptionVM defaultCustomFieldOption;
        /// <summary>
        /// The picker dialog opened for the last ListBox click. setItem adds the chosen option ids
        /// to its currentIds.
        /// </summary>
        MultiSelectUDFPicker picker;

        /// <summary>
        /// Used by Android when it recreates the fragment: no fields are known then, and the
        /// screen that holds it adds its own again.
        /// </summary>
        public CustomFieldsFragment() : this(new List<CustomFieldVM>(), false)
        {
        }

        /// <summary>
        /// The flag says whether the form is for a new record. It enables inputs, picks the spinner
        /// item layouts and turns off link styling for text that holds "http".
        /// </summary>
        public CustomFieldsFragment(List<CustomFieldVM> customFileds ,bool _isAddNew)
        {
            isAddNew = _isAddNew;
            this.customFileds = customFileds;
            customFieldDictionary = new Dictionary<int, string>();
            defaultCustomFieldOption = new CustomFieldOptionVM
            {
                FieldOptionValue = string.Empty
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager places the returned view in the
            // container itself.
            return inflater.Inflate(Resource.Layout.fragment_customfields, container, false);
        }
        /// <summary>
        /// Rows are built here rather than in OnCreateView, because View and the container inside
        /// it only exist once the layout has been inflated.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            try
            {
                // One Random supplies every view id in this pass. The dictionary keys and the
                // later FindViewById lookups both depend on these ids being different from each
                // other.
                var current = new System.Random();
                base.OnActivityCreated(savedInstanceState);
                customFieldLayout = View.FindViewById<LinearLayout>(Resource.Id.fragment_opportunity_new_customFieldLL);
                // Rows are added in list order, so the form shows fields in the order of
                // customFileds.
                foreach (CustomFieldVM field in customFileds)
                {
                    CreateLayout(field, current, isAddNew);
                }
            }
            catch (Exception exception)
            {
                // Any failure while building, such as a value that cannot be parsed, stops the
                // remaining rows and shows an error dialog instead.
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Builds one row: a RelativeLayout with the caption label on top and the input view placed
        /// below it by the label's id. isAllow receives isAddNew. When it is false every input is
        /// disabled. When it is true, the field's IsEditable decides.
        /// </summary>
        void CreateLayout(CustomFieldVM customField, Random ids, bool isAllow)
        {
            var root = new RelativeLayout(Activity);
            var rootParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            root.LayoutParameters = rootParams;

            var label = new TextView(Activity);
            var labelParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            labelParams.SetMargins(10, 10, 0, 0);
            label.LayoutParameters = labelParams;
            label.TextSize = 16;
            // The input view is placed with a Below rule that names this id, so the label needs
            // its id before the input is laid out.
            label.Id = ids.Next();
            label.SetTextColor(Android.Graphics.Color.DarkGray);
            label.Text = customField.Caption;
            root.AddView(label);


            switch (customField.FieldType)
            {
                case "CheckBox":
                    var checkbox = new CheckBox(Activity);
                    bool checkvalue = false;
                    var checkboxParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    checkboxParams.AddRule(LayoutRules.Below, label.Id);
                    checkboxParams.SetMargins(15, 0, 10, 5);
                    checkbox.LayoutParameters = checkboxParams;
                    // Reads as "false when isAllow is false, otherwise IsEditable". For example,
                    // isAllow true with IsEditable false gives a disabled box.
                    checkbox.Enabled = !isAllow ? isAllow : customField.IsEditable;
                    if (customField.CustomFieldData.Any())
                        bool.TryParse(customField.CustomFieldData[0].FieldValue, out checkvalue);
                    checkbox.Checked = checkvalue;
                    // This assignment replaces the TryParse result above. An empty stored value
                    // counts as "false". Convert.ToBoolean takes only "true" or "false", in any
                    // case, so the "True"/"False" text written back by GetUpdatedCustomFields
                    // round-trips.
                    checkbox.Checked = customField.CustomFieldData.Any() ? Convert.ToBoolean(customField.CustomFieldData[0].FieldValue.Equals("") ? "false" : customField.CustomFieldData[0].FieldValue) : false;
                    // Only IsHidden == true hides the input. Null or false leave it visible, and
                    // the caption label stays visible in every case.
                    checkbox.Visibility =customField.IsHidden.HasValue? customField.IsHidden.Value?ViewStates.Gone:ViewStates.Visible:ViewStates.Visible;
                    checkbox.Id = ids.Next();
                    // The Tag holds the caption. GetUpdatedCustomFields uses it to find the
                    // matching model, so captions need to differ between fields.
                    checkbox.Tag = customField.Caption;
                    root.AddView(checkbox);
                    customFieldDictionary.Add(checkbox.Id, "CheckBox");
                   // A 1-pixel gray line under the checkbox, used as a row divider.
                   var  view = new View(Activity);
                    var viewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,1);
                    viewParams.AddRule(LayoutRules.Below, checkbox.Id);
                    view.SetBackgroundColor(Android.Graphics.Color.LightGray);
                    viewParams.SetMargins(10, 0, 10, 10);
                    view.LayoutParameters = viewParams;
                    root.AddView(view);
                    break;

                case "TextBox":
                case "MultiLine":
                case "Date":
                case "Time":
                case "DateTime":
                    var textbox = new EditText(Activity);
                    var textboxParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    textboxParams.AddRule(LayoutRules.Below, label.Id);
                    textboxParams.SetMargins(15, 0, 10, 0);
                    textbox.Tag = customField.Caption;
                    textbox.Enabled = !isAllow ? isAllow : customField.IsEditable;
                    textbox.Visibility = customField.IsHidden.HasValue ? customField.IsHidden.Value ? ViewStates.Gone : ViewStates.Visible : ViewStates.Visible;
                    textbox.LayoutParameters = textboxParams;
                    textbox.TextSize = 18;
                    textbox.Id = ids.Next();
                    // The FieldType checks below set picker behaviour, and the FieldDataType
                    // checks after them run later. Where both match, the later ones overwrite Text
                    // and InputType.
                    SetBackgroundtint(textbox);

                    if (customField.FieldType == "MultiLine")
                    {
                        textbox.InputType = Android.Text.InputTypes.TextFlagMultiLine;

                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                    }
                    if (customField.FieldType == "Date")
                    {
                        // With focus turned off, a tap raises Click instead of opening the
                        // keyboard. Here that opens the date dialog, and the box is filled only
                        // from the picker.
                        textbox.Focusable = false;
                        textbox.InputType = Android.Text.InputTypes.DatetimeVariationDate;

                        if (customField.CustomFieldData.Any() && !string.IsNullOrWhiteSpace(customField.CustomFieldData[0].FieldValue))
                        {
                            textbox.Text = customField.CustomFieldData[0].FieldValue;
                        }
                        textbox.Click += (sender, eventArgs) => DateSelect_OnClick(sender, eventArgs, textbox);
                    }

                    if (customField.FieldType == "DateTime")
                    {
                        textbox.InputType = Android.Text.InputTypes.Null;
                        textbox.Focusable = false;


                        if (customField.CustomFieldData.Any() && !string.IsNullOrWhiteSpace(customField.CustomFieldData[0].FieldValue))
                        {
                            textbox.Text = customField.CustomFieldData[0].FieldValue;
                        }
                        textbox.Click += (sender, eventArgs) => DateTimeSelect_OnClick(sender, eventArgs, textbox);
                    }
                    if (customField.FieldType == "Time")
                    {
                        textbox.Focusable = false;
                        textbox.InputType = Android.Text.InputTypes.DatetimeVariationTime;


                        if (customField.CustomFieldData.Any() && !string.IsNullOrWhiteSpace(customField.CustomFieldData[0].FieldValue))
                        {
                            textbox.Text = customField.CustomFieldData[0].FieldValue;
                        }
                        textbox.Click += (sender, eventArgs) => TimeSelect_OnClick(sender, eventArgs, textbox);
                    }

                    // FieldDataType sets the stored text and the keyboard. A "TextBox" whose data
                    // type matches none of these four checks keeps empty text.
                    if (customField.FieldDataType == "Integer")
                    {
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                        textbox.InputType = Android.Text.InputTypes.ClassNumber;                       
                    }
                    if (customField.FieldDataType == "Decimal")
                    {
                        if (customField.CustomFieldData.Any())
                        {
                            decimal d;
                           
                            if (Decimal.TryParse(customField.CustomFieldData[0].FieldValue,out d))
                            {
                                // Whole numbers are shown with two decimals using the current
                                // culture. For example, "5" becomes "5.00" and "1234" becomes
                                // "1,234.00" in an English culture. A value like "2.5" is shown as
                                // stored, and unparsable text is shown unchanged.
                                textbox.Text = ((d % 1) == 0) ? d.ToString("N2") : customField.CustomFieldData[0].FieldValue;
                            }
                            else
                            {
                                textbox.Text = customField.CustomFieldData[0].FieldValue;
                            }
                        }
                        else
                        {
                            textbox.Text =string.Empty;
                        }

                        // SetRawInputType sets the keyboard to digits with a decimal point,
                        // leaving the other InputType values set on this box unchanged.
                        textbox.SetRawInputType(Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.ClassNumber);
                    }
                    if (customField.FieldDataType == "String")
                    {
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                        textbox.InputType = Android.Text.InputTypes.ClassText;
                        // Only on existing records, any text holding "http" in any case is greyed
                        // and made into links by CustomUrlHelper.AddHyperLinks.
                        if (!isAddNew && !string.IsNullOrEmpty(textbox.Text) && textbox.Text.ToLower().Contains("http"))
                        {
                            textbox.SetTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.LightGray));
                            CustomUrlHelper.AddHyperLinks(textbox);
                        }
                            
                    }

                    if (customField.FieldDataType == "AutoComplete")
                    {
                        textbox.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                    }
                    root.AddView(textbox);
                    // Every box from this group is tagged "Strings", so its Text is read back as
                    // it is, whatever its FieldType.
                    customFieldDictionary.Add(textbox.Id, "Strings");
                    break;

                case "AutoComplete":
                    var autoTextView = new AutoCompleteTextView(Activity);
                    var autoTextViewParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    autoTextViewParams.AddRule(LayoutRules.Below, label.Id);
                    autoTextViewParams.SetMargins(15, 0, 10, 0);
                    autoTextView.Tag = customField.Caption;
                    autoTextView.Enabled = !isAllow ? isAllow : customField.IsEditable;
                    autoTextView.Visibility = customField.IsHidden.HasValue ? customField.IsHidden.Value ? ViewStates.Gone : ViewStates.Visible : ViewStates.Visible;
                    autoTextView.LayoutParameters = autoTextViewParams;
                    autoTextView.TextSize = 18;
                    // Suggestions from the option list appear after the first typed character.
                    autoTextView.Threshold = 1;
                    autoTextView.Id = ids.Next();
                    SetBackgroundtint(autoTextView);

                    var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleDropDownItem1Line,
                         customField.CustomFieldOptions.Select(s => s.FieldOptionValue).ToList());
                    adapter.SetDropDownViewResource(Resource.Layout.support_simple_spinner_dropdown_item);
                    autoTextView.Adapter = adapter;
                    autoTextView.Text = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty;
                    autoTextView.InputType = Android.Text.InputTypes.ClassText;
                    root.AddView(autoTextView);
                    customFieldDictionary.Add(autoTextView.Id, "AutoComplete");
                    break;
                case "DropDown":
                    var spinner = new Spinner(Activity);
                    var spinnerParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    spinnerParams.AddRule(LayoutRules.Below, label.Id);
                    spinnerParams.SetMargins(15, 0, 10, 0);
                    spinner.LayoutParameters = spinnerParams;
                    spinner.Enabled = !isAllow ? isAllow : customField.IsEditable;
                    spinner.Visibility = customField.IsHidden.HasValue ? customField.IsHidden.Value ? ViewStates.Gone : ViewStates.Visible : ViewStates.Visible;
                    spinner.Tag = customField.Caption;
                    spinner.Id = ids.Next();
                    SetBackgroundtint(spinner);

                    if(customField.CustomFieldOptions!=null && customField.CustomFieldOptions.Any())
                    {
                        // The Select yields, for the first option only, whether its value has
                        // non-blank text. A blank head is therefore never inserted twice, even if
                        // the same option list is built again.
                        if(customField.CustomFieldOptions.Select(a=>a.FieldOptionValue.Trim().Length>0).FirstOrDefault())
                        {
                            customField.CustomFieldOptions.Insert(0, defaultCustomFieldOption);
                        }
                    }

                    ArrayAdapter<string> arrayAdapter = null;

                    // New records and existing ones use different item layouts for the closed
                    // spinner and its drop-down list.
                    if (isAddNew)
                    {
                        arrayAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.spinner_default_item, Resource.Id.spinner_default_text, customField.CustomFieldOptions.Select(s=>s.FieldOptionValue).ToList());
                        arrayAdapter.SetDropDownViewResource(Resource.Layout.spinner_default_item);
                    }
                    else
                    {
                        arrayAdapter = new ArrayAdapter<string>(Activity, Resource.Layout.spinner_enabled_item, Resource.Id.spinner_enabled_text, customField.CustomFieldOptions.Select(s => s.FieldOptionValue).ToList());
                        arrayAdapter.SetDropDownViewResource(Resource.Layout.spinner_enabled_item);
                    }

  
                    spinner.Adapter = arrayAdapter;
                    root.AddView(spinner);
                    // GetPosition finds the stored value among the option strings by equality.
                    // When nothing is stored, the spinner stays on its first item, which is the
                    // blank option inserted above.
                    if (!string.IsNullOrEmpty(customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue : string.Empty))
                    {
                        var pos = arrayAdapter.GetPosition(customField.CustomFieldData[0].FieldValue);
                        spinner.SetSelection(pos);
                    }


                    var view1 = new View(Activity);
                    var viewParams1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 1);
                    viewParams1.AddRule(LayoutRules.Below, spinner.Id);
                    view1.SetBackgroundColor(Android.Graphics.Color.LightGray);
                    viewParams1.SetMargins(10, 0, 10, 0);
                    view1.LayoutParameters = viewParams1;
                    root.AddView(view1);

                    // Read back through SelectedItem, so the blank option saves an empty string.
                    customFieldDictionary.Add(spinner.Id, "DropDown");
                    break;




                case "ListBox":
                    var listbox = new EditText(Activity);
                    var listboxParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    listboxParams.AddRule(LayoutRules.Below, label.Id);
                    listboxParams.SetMargins(15, 0, 10, 0);
                    listbox.LayoutParameters = listboxParams;
                    listbox.Enabled = !isAllow ? isAllow : customField.IsEditable;
                    listbox.Visibility = customField.IsHidden.HasValue ? customField.IsHidden.Value ? ViewStates.Gone : ViewStates.Visible : ViewStates.Visible;
                    listbox.Tag = customField.Caption;
                    listbox.Id = ids.Next();
                    // Focus is turned off so a tap opens the picker dialog rather than the
                    // keyboard.
                    listbox.Focusable = false;
                    SetBackgroundtint(listbox);

                    // Stored values are pipe-separated and shown comma-separated. For example,
                    // "A|B|" becomes "A, B, ", then "A, B," after TrimEnd, then "A, B" after
                    // TrimEnd(',').
                    var items = customField.CustomFieldData.Any() ? customField.CustomFieldData[0].FieldValue.Replace("|", ", ") : string.Empty;
                    items = items.TrimEnd().TrimEnd(',');
                    listbox.Text = items;
                    try
                    {
                        // Each tap records this box in listBoxText, so setItem writes back to the
                        // box that was tapped.
                        listbox.Click += (sender, e) =>
                    {
                        listBoxText = listbox;
                        picker = new MultiSelectUDFPicker(customField.CustomFieldOptions, customField.Caption);

                        foreach (var value in listbox.Text.Split(',').ToList())
                        {

                            if (value.Trim().Length > 0)
                            {
                                var t = value.Trim();
                                // Each shown value is matched to its option by exact text to
                                // preselect it in the picker. Text with no matching option adds
                                // the default of the id type.
                                var fieldID = customField.CustomFieldOptions.Where(arg => arg.FieldOptionValue.Equals(t)).Select(arg => arg.FieldOptionID).FirstOrDefault();
                                picker.currentIds.Add(fieldID);
                            }

                        }

                        FragmentTransaction transaction = FragmentManager.BeginTransaction();
                        picker.SetStyle(DialogFragment.StyleNormal, Resource.Style.Base_Theme_AppCompat_Light_Dialog);
                        // This fragment is set as the picker's target with request code 1, so the
                        // picker can reach this fragment. setItem is the method here that takes a
                        // picked list.
                        picker.SetTargetFragment(this, 1);
                        picker.Show(transaction, "MultiSelectUDFPicker");
                    };
                    }
                    catch(Exception)
                    {

                    }

                    root.AddView(listbox);
                    customFieldDictionary.Add(listbox.Id, "ListBox");
                    break;

            }
            
            // The finished row is appended below the rows already in the container.
            customFieldLayout.AddView(root);
        }

        private void DateSelect_OnClick(object sender, EventArgs eventArgs, EditText field)
        {
            // The picked value is written into the box as month/day/year text in the current
            // culture. It goes through the box's Text, which GetUpdatedCustomFields reads back.
            var dialog = DatePickerHelper.NewInstance(time => {
                field.Text = time.ToString("MM/dd/yyyy");
            },false);
            dialog.Show(FragmentManager, null);
        }

        private void TimeSelect_OnClick(object sender, EventArgs eventArgs, EditText field)
        {
            var dialog = TimePickerHelper.NewInstance(time => {
                // Time is shown in a 12-hour form with an AM/PM designator, for example "03:05
                // PM".
                field.Text = time.ToString("hh:mm tt");
            });
            dialog.Show(FragmentManager, null);
        }

        private void DateTimeSelect_OnClick(object sender, EventArgs eventArgs, EditText field)
        {
            var dialog = DatePickerHelper.NewInstance(time => {
                // Date and time together use a 24-hour clock, for example "07/14/2021 15:05".
                field.Text = time.ToString("MM/dd/yyyy HH:mm");
            },true);
            dialog.Show(FragmentManager, null);
        }

        /// <summary>
        /// Reads every recorded input view back into its model and validates it. The fields are
        /// found through customFieldDictionary, so OnActivityCreated must have built the views
        /// first. It returns a single-entry dictionary whose key lists the updated fields and whose
        /// value lists their failures.
        /// </summary>
        public Dictionary<List<CustomFieldVM>,List<ValidationFailure>> GetUpdatedCustomFields(CustomFieldValidator customFieldValidator)
        {
            try
            {
                // The three collections are replaced on each call, so results from earlier calls
                // do not pile up.
                Errors = new List<ValidationFailure>();
                updatedCustomFieldOutput = new Dictionary<List<CustomFieldVM>, List<ValidationFailure>>();

                UpdatedCustomFields = new List<CustomFieldVM>();
                this.customFieldValidator = customFieldValidator;
                // With no fields, the result is still one entry with an empty list and no errors.
                if (customFileds.Any())
                {
                    foreach (var item in customFieldDictionary)
                    {
                        CustomFieldVM field;
                        switch (item.Value)
                        {
                            case "Strings":
                            case "AutoComplete":
                                // FirstOrDefault returns the first model whose caption equals the
                                // view's Tag. A view with no matching model gives null, which
                                // UpdateCustomField skips.
                                field = customFileds.FirstOrDefault(s => s.Caption == View.FindViewById<EditText>(item.Key).Tag.ToString());
                                UpdateCustomField(field, View.FindViewById<EditText>(item.Key).Text);
                                break;

                            case "DropDown":
                                field = customFileds.FirstOrDefault(s => s.Caption == View.FindViewById<Spinner>(item.Key).Tag.ToString());
                                UpdateCustomField(field,   View.FindViewById<Spinner>(item.Key).SelectedItem == null ? string.Empty: View.FindViewById<Spinner>(item.Key).SelectedItem.ToString());
                                break;

                            case "CheckBox":
                                field = customFileds.FirstOrDefault(s => s.Caption == View.FindViewById<CheckBox>(item.Key).Tag.ToString());

                                // bool.ToString gives "True" or "False", which Convert.ToBoolean
                                // in CreateLayout reads back.
                                UpdateCustomField(field, View.FindViewById<CheckBox>(item.Key).Checked.ToString());
                                break;

                            case "ListBox":
                                // Text left by setItem ends with a comma, so "A, B," is stored as
                                // "A|B|". CreateLayout's TrimEnd(',') hides that trailing
                                // separator when it shows the value again.
                                field = customFileds.FirstOrDefault(s => s.Caption == View.FindViewById<EditText>(item.Key).Tag.ToString());
                                // This reverses the display format: "A, B" becomes "A|B". Spaces
                                // around each value are trimmed, and spaces inside option values
                                // are kept.
                                UpdateCustomField(field, string.Join("|", View.FindViewById<EditText>(item.Key).Text.ToString().Split(',').Select(s => s.Trim())));

                                break;
                        }

                    }
                }


                updatedCustomFieldOutput.Add(UpdatedCustomFields, Errors);
            }
            catch (Exception exception)
            {
                // When reading fails after the reset, the caller gets the fresh dictionary with no
                // entries, and an error dialog is shown.
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return updatedCustomFieldOutput;
        }
        /// <summary>
        /// Writes a value into the field's first data entry, or adds an entry when none exists. It
        /// then validates the field. The field is added to the updated list whether or not it
        /// passes, and its failures go to Errors.
        /// </summary>
        public void UpdateCustomField(CustomFieldVM field, string value)
        {
            if (field != null)
            {
                if (field.CustomFieldData.Count > 0)
                    field.CustomFieldData[0].FieldValue = value;
                else
                    field.CustomFieldData.Add(new CustomFieldDataVM { FieldValue = value });
                // The validator comes from GetUpdatedCustomFields, so calling this first would
                // find it unset.
                var result = customFieldValidator.Validate(field);


                if (!result.IsValid)
                    Errors.AddRange(result.Errors);

                UpdatedCustomFields.Add(field);
            }
        }

    
        /// <summary>
        /// Takes the list of options picked in the picker dialog and writes their values into the
        /// box saved in listBoxText. It adds their ids to the open picker's currentIds. Both
        /// listBoxText and picker are set by a ListBox click, so one must come first.
        /// </summary>
        public void setItem(List<CustomFieldOptionVM> items)
        {
            try
            { 
                string value = null;
                if (items != null)
                {
                    foreach (var it in items)
                    {

                        // Null entries are skipped, so they add neither text nor an id.
                        if (it != null)
                        {
                            // Selected items are joined as "A, B, ". The TrimEnd below trims only
                            // whitespace, giving "A, B,". The trailing comma is dropped when the
                            // text is split on the next picker open, because empty pieces are
                            // skipped.
                            value = value + it.FieldOptionValue + ", ";
                            picker.currentIds.Add(it.FieldOptionID);
                        }
                    }
                }


                // A null list, or one with only null entries, leaves value null, which clears the
                // box.
                listBoxText.Text = value == null ? string.Empty : value.TrimEnd();

            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Tints an input view with the app's dark primary colour. On API 23 and later the overload
        /// that takes a theme is used, here with no theme. Older versions only offer the
        /// single-argument overload.
        /// </summary>
        void SetBackgroundtint(View view)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                view.BackgroundTintList = Resources.GetColorStateList(Resource.Color.primaryColorDark, null);
            }
            else
            {
                view.BackgroundTintList = Resources.GetColorStateList(Resource.Color.primaryColorDark);
            }
                
        }
    }

}
