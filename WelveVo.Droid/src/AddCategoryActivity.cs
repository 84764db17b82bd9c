/*
 * Lets the user drill through a tree of PI classes and return one of them as the chosen category.
 * SetViews shows the top level from GetPIClasses(0, null). Tapping a row calls LoadChildElements,
 * which makes that row the selection and, through ReloadTableData, replaces the list with the
 * row's children. OnBackNavigation walks up using parentId and the rows kept in selectedParents.
 * Select returns the current selectedItem as JSON in the "selectedItem" extra, while Cancel
 * finishes with no result.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    [Activity(Label = "AddCategoryActivity")]
    public class AddCategoryActivity : AppCompatActivity
    {
        /// <summary>
        /// Id of the node whose children Back reloads. Null means no higher level is known, and
        /// Back is hidden then.
        /// </summary>
        int? parentId;
        public int? classId;
        TextView btnBack;
        TextView txtCancel;
        TextView txtSelect;
        TextView txtTitle;
        ListView lstClassCategory;
        IList<TreeVM> items = new List<TreeVM>();
        WarehouseInventoryService warehouseService;
        /// <summary>
        /// Every row tapped, in order. Back looks a parent up here by id, so a parent is found only
        /// if the user tapped it on the way down.
        /// </summary>
        IList<TreeVM> selectedParents = new List<TreeVM>();
        /// <summary>
        /// Starts as an empty TreeVM so ReloadTableData can read its id and Level before any tap.
        /// Pressing Select before tapping returns this empty object.
        /// </summary>
        TreeVM selectedItem = new TreeVM();
        public string selectedLookup = "Category";

        public AddCategoryActivity()
        {
            warehouseService = WarehouseInventoryService.Instance;
        }

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AddCategoryActivity);
            InItViews();
            await SetViews();
        }

        async Task SetViews()
        {
            selectedParents = new List<TreeVM>();

            btnBack.SetCompoundDrawables(new FontDrawable(this, QuarevikFont.Quarevik_Chevron_Left2, CustomColor.GetColor(this, Resource.Color.colorPrimary), 15, "quarevik.ttf"), null, null, null);
            btnBack.Text = QuarevikAMCaption.Get("Common", "BtnBack");
            btnBack.Visibility = ViewStates.Gone;

            // items must be loaded before the adapter is built, because the click handler maps a
            // row position back through items[e.Position].
            await SetParentCategories();
            var array = items.Select(c => c.text).ToArray();
            lstClassCategory.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItemSingleChoice, array);
            lstClassCategory.ItemClick += async (sender, e) =>
            {
                await LoadChildElements(items[e.Position]);
            };
            lstClassCategory.ChoiceMode = ChoiceMode.Single;
            lstClassCategory.SetSelector(Resource.Color.colorCommon);

            txtTitle.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblCategory");
            txtSelect.Click += async (sender, e) =>
            {
                try
                {
                    Intent intent = new Intent(this, typeof(MainActivity));
                    // The caller that started this activity for a result reads the "selectedItem"
                    // extra. The intent's target class plays no part in delivering it.
                    intent.PutExtra("selectedItem", JsonConvert.SerializeObject(selectedItem));
                    SetResult(Result.Ok, intent);
                    Finish();
                }
                catch (Exception)
                {

                }
            };
            btnBack.Click += async (sender, e) =>
            {
                await OnBackNavigation();
            };
            txtCancel.Click += (sender, e) => { Finish(); };
        }

        void InItViews()
        {
            txtCancel = FindViewById<TextView>(Resource.Id.txtCancelCategory);
            btnBack = FindViewById<TextView>(Resource.Id.btn_toolbar_backCategory);
            txtSelect = FindViewById<TextView>(Resource.Id.txtSelectCategory);
            txtTitle = FindViewById<TextView>(Resource.Id.txtParentCategory);
            lstClassCategory = FindViewById<ListView>(Resource.Id.lstClassCategory);
        }

        async Task SetParentCategories()
        {
            var classes = await warehouseService.GetPIClasses(0, null);
            items = classes;
        }

        /// <summary>
        /// The row is recorded and made the selection before the reload, so a leaf with no children
        /// still becomes the selection while the list stays as it is and false is returned. For
        /// example, tapping id 7 at Level 2 requests GetPIClasses(3, 7); if rows come back, Back is
        /// shown and parentId becomes 7's ParentId.
        /// </summary>
        public async Task<bool> LoadChildElements(TreeVM selectedItem)
        {
            selectedParents.Add(selectedItem);
            this.selectedItem = selectedItem;
            if (await ReloadTableData(selectedItem.id))
            {
                btnBack.Visibility = ViewStates.Visible;
                parentId = selectedItem.ParentId;
                return true;
            }

            return false;
        }

        public async Task OnBackNavigation()
        {
            try
            {
                if (!parentId.HasValue)
                {
                    btnBack.Visibility = ViewStates.Gone;
                }

                // Reloads the parent's children, which are the siblings of selectedItem, so the
                // request asks for the level of the current selection.
                if (await ReloadTableData(parentId) && parentId.HasValue)
                {
                    // For example, with parentId 4 the siblings of the selection are shown. If row
                    // 4 was tapped earlier, it becomes the selection and parentId moves to its
                    // ParentId; otherwise Back is hidden.
                    var parent = selectedParents.FirstOrDefault(a => a.id == parentId);
                    if (parent != null)
                    {
                        parentId = parent.ParentId;
                        selectedItem = parent;
                    }
                    else
                    {
                        btnBack.Visibility = ViewStates.Gone;
                    }
                }

            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async Task<bool> ReloadTableData(int? id)
        {
            try
            {
                IList<TreeVM> classes = null;
                // Children of the selected node are requested one level below it; any other id is
                // its parent, whose children sit at the selected node's level. An empty
                // result keeps the current list and reports false.
                classes = await warehouseService.GetPIClasses(id == selectedItem.id ? selectedItem.Level + 1 : selectedItem.Level, id);
                // The callers change parentId and Back visibility only when true comes back.
                if (classes.Count <= 0)
                {
                    return false;
                }
                items = classes;
                var array = items.Select(c => c.text).ToArray();
                lstClassCategory.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItemSingleChoice, array);
                return true;
            }
            catch (Exception ex)
            {
                // Errors are shown here and turned into false, so callers never receive an
                // exception from the reload.
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                return false;
            }
        }
    }
}
