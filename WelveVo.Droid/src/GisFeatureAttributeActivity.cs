using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// Edits the attributes of one map feature (EsriAttachmentHelper.arcGISFeature) and saves them
    /// to its feature table. The callers fill the two static members before starting it:
    /// <see cref="attributes"/> is the feature's own attribute dictionary, and
    /// <see cref="editableAttributeFields"/> names the fields to show, keyed by attribute name
    /// (allowedit, type, length, alias). GisFragment.ProcessFeature lists every attribute of a
    /// feature picked or made on the map, and GisFragment.SaveFeature adds or updates it and
    /// refreshes the map. AssetGISAttributesFragment lists the layer's display fields of the
    /// asset's feature (EsriAttachmentHelper.featureTable) and starts it for request 987; that
    /// save is EsriAttachmentHelper.ApplyEditAsync. The answer is "attributesUpdated" true with
    /// Result.Ok.
    /// </summary>
    [Activity(Label = "GisFeatureAttributeActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class GisFeatureAttributeActivity : AppCompatActivity
    {
        /// <summary>The feature's attributes; the form writes into this same dictionary.</summary>
        public static IDictionary<string, object> attributes;
        /// <summary>The fields to show, keyed by attribute name. The callers clear and refill it for each feature.</summary>
        public static Dictionary<string, DisplayFieldVM> editableAttributeFields = new Dictionary<string, DisplayFieldVM>();

        /// <summary>Ids given to the inputs made in code, far from the generated resource ids.</summary>
        private const int FirstFieldViewId = 0x00C00001;
        private const string DateFormat = "MM/dd/yy";

        /// <summary>Input view id (as text) -> attribute name, type, editable, is a spinner; the shape EsriAttachmentHelper.GetUpdatedCustomFields reads.</summary>
        private Dictionary<string, Tuple<string, string, bool, bool>> fieldViews = new Dictionary<string, Tuple<string, string, bool, bool>>();
        private Dictionary<string, string> fieldLabels = new Dictionary<string, string>();
        private ArcGISFeature feature;
        private LinearLayout fieldLayout;
        private TextView txtEmpty, btnSave, btnCancel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_gis_feature_attribute);
                FindViewById<Toolbar>(Resource.Id.gisFeatureToolbar).SetBackgroundColor(Color.ParseColor("#2979C3"));
                TextView title = FindViewById<TextView>(Resource.Id.gisFeatureTitle);
                title.Text = QuarevikAMCaption.Get("Common", "LblGISAttributes").ToLabel("LblGISAttributes", GetString(Resource.String.map_title_feature_attributes));
                title.SetTextColor(Color.White);
                btnSave = FindViewById<TextView>(Resource.Id.gisFeatureSave);
                btnSave.Text = QuarevikAMCaption.Get("Common", "BtnSave").ToLabel("BtnSave", GetString(Resource.String.map_btn_save));
                btnSave.SetTextColor(Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.gisFeatureCancel);
                btnCancel.Text = QuarevikAMCaption.Get("Common", "BtnCancel").ToLabel("BtnCancel", GetString(Resource.String.map_btn_cancel));
                btnCancel.SetTextColor(Color.White);
                txtEmpty = FindViewById<TextView>(Resource.Id.gisFeatureEmpty);
                fieldLayout = FindViewById<LinearLayout>(Resource.Id.gisFeatureFields);

                btnCancel.Click += (sender, e) => Finish();
                btnSave.Click += async (sender, e) => await SaveAttributes();

                feature = EsriAttachmentHelper.arcGISFeature;
                if (feature == null || attributes == null)
                {
                    btnSave.Visibility = ViewStates.Gone;
                    txtEmpty.Text = GetString(Resource.String.map_msg_no_feature);
                    txtEmpty.Visibility = ViewStates.Visible;
                    return;
                }
                BuildFields();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// One caption and one input per listed field the feature has. The layer's type field is a
        /// spinner of its feature types; dates are picked; fields that cannot be edited are shown
        /// disabled.
        /// </summary>
        private void BuildFields()
        {
            var table = feature.FeatureTable as ArcGISFeatureTable;
            var typeOptions = EsriAttachmentHelper.GetOptionValue();
            int nextId = FirstFieldViewId;

            foreach (var entry in editableAttributeFields)
            {
                string name = entry.Key;
                if (string.IsNullOrEmpty(name) || !attributes.ContainsKey(name))
                {
                    continue;
                }
                DisplayFieldVM field = entry.Value ?? new DisplayFieldVM();
                string label = !string.IsNullOrWhiteSpace(field.alias) ? field.alias : name;
                string type = string.IsNullOrWhiteSpace(field.type) ? "String" : field.type;
                object value = attributes[name];
                int viewId = nextId++;

                var caption = new TextView(this) { Text = label, TextSize = 16f };
                caption.SetTextColor(Color.Gray);
                fieldLayout.AddView(caption);

                var typeKey = typeOptions.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                if (typeKey != null)
                {
                    var names = typeOptions[typeKey].Select(o => o.Text ?? string.Empty).ToList();
                    var spinner = new Spinner(this) { Id = viewId, Enabled = field.allowedit };
                    spinner.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, names);
                    int current = CurrentTypeIndex(table, value, names);
                    if (current >= 0)
                    {
                        // A new adapter selects its first item once the current work is done, so
                        // the feature's own type is selected after that.
                        spinner.Post(() => spinner.SetSelection(current));
                    }
                    fieldLayout.AddView(spinner);
                    // The spinner gives the type's name; SaveAttributes turns it into the type's id.
                    fieldViews.Add(viewId.ToString(), Tuple.Create(name, "String", field.allowedit, true));
                }
                else
                {
                    var input = new EditText(this) { Id = viewId, Text = FormatValue(value), Enabled = field.allowedit, TextSize = 14f };
                    if (IsNumber(type))
                    {
                        input.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | (IsInteger(type) ? 0 : Android.Text.InputTypes.NumberFlagDecimal);
                    }
                    else if (type == "Date")
                    {
                        input.Hint = GetString(Resource.String.map_hint_date);
                        input.Focusable = false;
                        input.InputType = Android.Text.InputTypes.Null;
                        input.Click += (sender, e) =>
                        {
                            DatePickerHelper picker = DatePickerHelper.NewInstance(delegate (DateTime date)
                            {
                                input.Text = date.ToString(DateFormat, CultureInfo.InvariantCulture);
                            }, false);
                            picker.Show(SupportFragmentManager, null);
                        };
                    }
                    fieldLayout.AddView(input);
                    fieldViews.Add(viewId.ToString(), Tuple.Create(name, type, field.allowedit, false));
                }
                fieldLabels[viewId.ToString()] = label;
            }

            bool any = fieldViews.Any();
            txtEmpty.Visibility = any ? ViewStates.Gone : ViewStates.Visible;
            btnSave.Visibility = any && fieldViews.Values.Any(v => v.Item3) ? ViewStates.Visible : ViewStates.Gone;
        }

        private static int CurrentTypeIndex(ArcGISFeatureTable table, object value, List<string> names)
        {
            if (value == null || table?.FeatureTypes == null)
            {
                return -1;
            }
            var type = table.FeatureTypes.FirstOrDefault(t => Equals(t.Id?.ToString(), value.ToString()));
            return type == null ? -1 : names.IndexOf(type.Name);
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case DateTimeOffset d: return d.LocalDateTime.ToString(DateFormat, CultureInfo.InvariantCulture);
                case DateTime d: return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        private static bool IsInteger(string type) => type == "Integer" || type == "Int16" || type == "Int32" || type == "Int64";
        private static bool IsNumber(string type) => IsInteger(type) || type == "Float" || type == "Float32" || type == "Float64" || type == "Double" || type == "Double64";

        /// <summary>
        /// The checks GetUpdatedCustomFields would otherwise fail on (numbers and dates in the form
        /// it parses) and the field lengths (the display field's, else the table field's).
        /// </summary>
        private List<string> ValidateFields()
        {
            var messages = new List<string>();
            var table = feature.FeatureTable as ArcGISFeatureTable;
            foreach (var entry in fieldViews.Where(f => f.Value.Item3 && !f.Value.Item4))
            {
                string name = entry.Value.Item1, type = entry.Value.Item2, label = fieldLabels[entry.Key];
                string text = (fieldLayout.FindViewById<EditText>(int.Parse(entry.Key)).Text ?? string.Empty).Trim();
                Field tableField = table?.Fields?.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(text))
                {
                    // GetUpdatedCustomFields keeps the old value of an emptied input.
                    continue;
                }
                if (IsInteger(type) && !long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out _)
                    || IsNumber(type) && !IsInteger(type) && !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
                {
                    messages.Add(string.Format(GetString(Resource.String.map_msg_invalid_number), label));
                }
                else if (type == "Date" && !DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    messages.Add(string.Format(GetString(Resource.String.map_msg_invalid_date), label));
                }
                else
                {
                    int? length = editableAttributeFields.TryGetValue(name, out var field) && field?.length > 0 ? field.length : (tableField != null && tableField.Length > 0 && tableField.FieldType == FieldType.Text ? tableField.Length : (int?)null);
                    if (length.HasValue && !IsNumber(type) && type != "Date" && text.Length > length.Value)
                    {
                        messages.Add(string.Format(GetString(Resource.String.map_msg_too_long), label, length.Value));
                    }
                }
            }
            return messages;
        }

        private async Task SaveAttributes()
        {
            var messages = ValidateFields();
            if (messages.Any())
            {
                DialogAlert.ShowErrorMessages(this, messages, null, QuarevikAMCaption.Get("Common", "TitleError"));
                return;
            }
            var progress = ProgressBarLoader.show(this, GetString(Resource.String.map_please_wait));
            // The form writes into the feature itself; a save that fails puts the old values back.
            var before = attributes.ToList();
            try
            {
                EsriAttachmentHelper.GetUpdatedCustomFields(fieldViews, fieldLayout);
                SetTypeIds();

                if (EsriAttachmentHelper.featureTable != null && ReferenceEquals(EsriAttachmentHelper.featureTable, feature.FeatureTable))
                {
                    // The asset's feature (AssetGISAttributesFragment): update it and send the edit.
                    await EsriAttachmentHelper.ApplyEditAsync();
                }
                else
                {
                    var gisFragment = (QuarevikApplication.getContext() as MainActivity)?.SupportFragmentManager.FindFragmentByTag("GisFragment") as GisFragment;
                    if (gisFragment != null && ReferenceEquals(gisFragment.newFeature, feature))
                    {
                        // A feature picked or made on the map: the map adds or updates it and redraws.
                        await gisFragment.SaveFeature();
                    }
                    else
                    {
                        await SaveToTable();
                    }
                }
                ProgressBarLoader.Dismiss(progress);

                Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Update", QuarevikAMCaption.Get("Common", "LblGISAttributes").ToLabel("LblGISAttributes", GetString(Resource.String.map_title_feature_attributes))), ToastLength.Short).Show();
                var intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("attributesUpdated", true);
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                foreach (var pair in before)
                {
                    attributes[pair.Key] = pair.Value;
                }
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>The type spinner gave the type's name; the attribute holds the type's id.</summary>
        private void SetTypeIds()
        {
            var table = feature.FeatureTable as ArcGISFeatureTable;
            foreach (var entry in fieldViews.Where(f => f.Value.Item3 && f.Value.Item4))
            {
                string selected = fieldLayout.FindViewById<Spinner>(int.Parse(entry.Key)).SelectedItem?.ToString();
                var type = table?.FeatureTypes?.FirstOrDefault(t => t.Name == selected);
                if (type != null)
                {
                    attributes[entry.Value.Item1] = type.Id;
                }
            }
        }

        /// <summary>A feature of neither caller's table: updated in its own service table.</summary>
        private async Task SaveToTable()
        {
            var table = feature.FeatureTable as ServiceFeatureTable;
            if (table == null)
            {
                throw new InvalidOperationException(GetString(Resource.String.map_msg_no_feature));
            }
            await table.UpdateFeatureAsync(feature);
            var results = await table.ApplyEditsAsync();
            var failed = results?.FirstOrDefault(r => r.CompletedWithErrors);
            if (failed != null)
            {
                throw new InvalidOperationException(string.Format(GetString(Resource.String.map_msg_edit_failed), failed.Error?.Message));
            }
            feature.Refresh();
        }
    }
}
