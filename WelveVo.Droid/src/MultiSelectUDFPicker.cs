/*
 * Shows a dialog that lists custom field options as a checkable list and hands the chosen options
 * back to the fragment that opened it. The caller builds the picker with the options and a title,
 * may fill currentIds to preselect entries, and sets a target fragment. OnCreateView binds the
 * views, then OnActivityCreated sorts the options, builds the adapter and wires the buttons. Each
 * tap toggles an option ID in the adapter's currentItems, which is the same list object passed in
 * as currentIds, and toggles the matching option object in itemSelectionList. Save passes
 * itemSelectionList to the target and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using Environment = System.Environment;
using Fragment = Android.Support.V4.App.Fragment;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace WelveVo.Droid
{
    //Description   : Custom Multi Select Picker

    public class MultiSelectUDFPicker : DialogFragment
    {
        private ListView ItemListView;
        private Button btnSave, btnCancel;
        private SearchView searchView;
        private TextView txtTitle;
        public MultiSelectAdapter adapter;
        /// <summary>
        /// Chosen option objects in the order they were picked: preselected ones first, in
        /// currentIds order, then each tapped option. This list, not the ID list, is what Save
        /// hands back.
        /// </summary>
        private List<CustomFieldOptionVM> itemSelectionList = new List<CustomFieldOptionVM>();
        /// <summary>
        /// IDs to show as already checked; it must be filled before the dialog is shown. LoadList
        /// gives this same list instance to the adapter, so later taps add to it and remove from it
        /// too.
        /// </summary>
        public List<int> currentIds = new List<int>();
        public List<CustomFieldOptionVM> itemList = new List<CustomFieldOptionVM>();
        public string dilogTitle;

        public MultiSelectUDFPicker()
        {
        }

        /// <summary>
        /// The options must arrive as a List&lt;CustomFieldOptionVM&gt;, because the as-cast yields
        /// null for any other IList implementation.
        /// </summary>
        public MultiSelectUDFPicker(IList<CustomFieldOptionVM> _itemList, string _dilogTitle)
        {
            itemList = _itemList as List<CustomFieldOptionVM>;
            dilogTitle = _dilogTitle;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The options and title are held only in memory, so a recreated picker has nothing to show.
            if (savedInstanceState != null)
                DismissAllowingStateLoss();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.CustomPickerTemplate, container, false);
            try
            {
                Dialog.SetContentView(Resource.Layout.CustomPickerTemplate);
                InitView(view);
            }
            catch (Exception e)
            {
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var progressLoader = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                // Stretches the dialog window to the full screen width, while its height follows
                // the content.
                Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent,
                                        ViewGroup.LayoutParams.WrapContent);

                LoadList();

                txtTitle.Text = dilogTitle;

                btnCancel.Click += CustomerToolbarCancel_Click;
                ItemListView.ItemClick += listView_ItemClick;

                // Save reads itemSelectionList as the taps left it; closing with Cancel sends
                // nothing back.
                btnSave.Click += (sender, e) =>
                {
                    string selectedValue = string.Empty;

                    if (itemSelectionList.Count() > 0)
                    {
                        foreach (var item in itemSelectionList)
                        {
                            // A preselected ID with no matching option puts a null in
                            // itemSelectionList (see LoadList), so nulls are skipped here. For
                            // options Red and Blue the text becomes "Red, Blue, ", with a trailing
                            // separator.
                            if (item != null)
                                selectedValue = selectedValue + item.FieldOptionValue + ", ";
                        }
                    }

                    var targetFragment = TargetFragment;
                    // Only these two fragment types receive the selection. With any other target,
                    // or none, the dialog closes without delivering anything.
                    switch (targetFragment)
                    {
                        case CustomFieldsFragment x:
                            x.setItem(itemSelectionList);
                            break;
                        case CustomAttributeFragment x:
                            x.setItem(itemSelectionList);
                            break;
                    }
                    Dialog.Dismiss();
                };
                ProgressBarLoader.Dismiss(progressLoader);
            }
            catch (Exception e)
            {
                ProgressBarLoader.Dismiss(progressLoader);

                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InitView(View view)
        {
            try
            {
                txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
                ItemListView = view.FindViewById<ListView>(Resource.Id.ItemListView);
                TypedValue outValue = new TypedValue();
                // Resolves the theme's selectableItemBackground so that both buttons get the
                // theme's standard pressed-state background.
                Activity.Theme.ResolveAttribute(Resource.Attribute.selectableItemBackground, outValue, true);
                btnCancel = view.FindViewById<Button>(Resource.Id.btnCancel);
                btnCancel.SetBackgroundResource(outValue.ResourceId);
                btnSave = view.FindViewById<Button>(Resource.Id.btnSave);
                btnSave.SetBackgroundResource(outValue.ResourceId);
                searchView = (SearchView)view.FindViewById(Resource.Id.searchView);
                // The search box in the shared layout is hidden, so this picker offers no
                // filtering.
                searchView.Visibility = ViewStates.Gone;
            }
            catch (Exception e)
            {
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void LoadList()
        {
            var progressBarDialog = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                // The sort must happen before the adapter is built, because the adapter and
                // listView_ItemClick both index this same list by row position. For option IDs 9,
                // 2, 5, row 0 is ID 2 in both places.
                itemList = itemList.OrderBy(t => t.FieldOptionID).ToList();
                adapter = new MultiSelectAdapter(this, itemList);

                if (currentIds.Any())
                {
                    adapter.currentItems = currentIds;
                    foreach (var FieldOptionId in adapter.currentItems)
                    {
                        // An ID with no matching option yields null from FirstOrDefault, and that
                        // null is added as well. This is why the Save loop checks for null.
                        var data = itemList.Where(arg => arg.FieldOptionID == FieldOptionId).FirstOrDefault();
                        itemSelectionList.Add(data);
                    }
                }

                ItemListView.Adapter = adapter;
                ProgressBarLoader.Dismiss(progressBarDialog);
            }
            catch (Exception e)
            {
                ProgressBarLoader.Dismiss(progressBarDialog);
                string message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // Toggles the tapped row. With sorted IDs 2, 5, 9, a tap on position 2 looks up ID
                // 9: if 9 is already checked, it is removed from both lists; otherwise it is added
                // to both.
                if (adapter.currentItems.Contains(itemList.ElementAt(e.Position).FieldOptionID))
                {
                    adapter.currentItems.Remove(itemList.ElementAt(e.Position).FieldOptionID);
                    // Removal finds the entry by reference, which works because preselected
                    // entries were taken from itemList itself.
                    itemSelectionList.Remove(itemList.ElementAt(e.Position));
                }
                else
                {
                    adapter.currentItems.Add(itemList.ElementAt(e.Position).FieldOptionID);
                    itemSelectionList.Add(itemList.ElementAt(e.Position));
                }
                // Redraws the visible rows so that their check marks follow currentItems.
                adapter.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void CustomerToolbarCancel_Click(object sender, EventArgs e)
        {
            Dialog.Dismiss();
        }
    }

    /// <summary>
    /// Draws each option as a row and shows a check mark when the option's FieldOptionID is in
    /// currentItems. It holds the picker's list by reference, so it sees the sort that LoadList
    /// applied before building it.
    /// </summary>
    public class MultiSelectAdapter : BaseAdapter<CustomFieldOptionVM>
    {
        private MultiSelectUDFPicker fragment;
        private List<CustomFieldOptionVM> list;
        public List<int> currentItems = new List<int>();
        public MultiSelectAdapter(MultiSelectUDFPicker _fragment, List<CustomFieldOptionVM> _list)
        {
            fragment = _fragment;
            list = _list;
        }
        public override CustomFieldOptionVM this[int position] { get => list[position]; }

        public override int Count { get => list.Count; }

        public override long GetItemId(int position)
        {
            // The row position doubles as the item ID; this holds only while the list order stays
            // fixed.
            return position;
        }

        /// <summary>
        /// Holds whichever holder the last GetView call used. Each call reassigns it before use, so
        /// it carries nothing from one row to the next.
        /// </summary>
        private ViewHolder viewHolder;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available
            try
            {
                CustomFieldOptionVM item = this[position];

                if (view == null)
                {
                    // A fresh row stores its holder in Tag, so recycled rows skip the FindViewById
                    // lookups.
                    view = ((Activity)fragment.Activity).LayoutInflater.Inflate(Resource.Layout.CustomMultiselectTemplate, parent, false);
                    viewHolder = new ViewHolder()
                    {
                        imgCheckMark = view.FindViewById<TextView>(Resource.Id.imgCheckMark),
                        txtEmpName = view.FindViewById<TextView>(Resource.Id.txtEmpName),
                    };
                    view.Tag = viewHolder;
                }
                else
                {
                    // re-use an existing view
                    viewHolder = (ViewHolder)view.Tag;
                }
                
                // The check state comes only from currentItems, so a recycled row is redrawn for
                // its new option rather than keeping its old state.
                if (currentItems.Contains(item.FieldOptionID))
                {
                    FontIcons.SetDrawableLeftIcon(fragment.Activity, viewHolder.imgCheckMark, Resource.String.font_check, Resource.Color.White, 20);
                    CustomColor.SetRoundedTextView(fragment.Activity, viewHolder.imgCheckMark, ShapeType.Oval, 1f, Resource.Color.corner_background_color, Resource.Color.colorAccent, 0);
                }
                else
                {
                    // Clears the check icon so a recycled row that was checked does not keep it.
                    // Apart from that, the only difference from the checked style is the final
                    // SetRoundedTextView argument.
                    viewHolder.imgCheckMark.SetCompoundDrawables(null, null, null, null);
                    CustomColor.SetRoundedTextView(fragment.Activity, viewHolder.imgCheckMark, ShapeType.Oval, 1f, Resource.Color.corner_background_color, Resource.Color.colorAccent, 1);
                }

                viewHolder.txtEmpName.Text = item.FieldOptionValue;
            }
            catch (Exception)
            {
            }
            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag can only hold Java objects.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public TextView txtEmpName;
            public TextView imgCheckMark;
        }
    }
}
