/*
 * Hosts an asset tree picker that returns one chosen asset to the activity that started it.
 * OnCreate reads the work order's asset ids, its id, a module name and a multi-select flag from
 * the launching intent into static fields. ReplaceFragment then shows an AssetTreeFragment, handed
 * those ids, in the frame layout. AttachAssets sends the first selected asset back as JSON and
 * closes the screen, while ReplaceView pops the top back-stack entry and either shows its fragment
 * again or finishes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;

namespace WelveVo.Droid
{
    [Activity(Label = "AttachAssetActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class AttachAssetActivity : AppCompatActivity
    {

        /// <summary>
        /// Static, so the value belongs to the class rather than to one activity instance and is
        /// overwritten on every OnCreate.
        /// </summary>
        public static int wOID;
        /// <summary>
        /// Assigned by reference to the fragment's assetIds in ReplaceFragment, so both see the
        /// same list instance.
        /// </summary>
        static List<int> workOrderAssetIds = new List<int>();
        public static bool isMultiSelect;
        static string moduleName = string.Empty;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    this.SetTheme(Resource.Style.AppTheme_NoActionBar);
                }
                SetContentView(Resource.Layout.LocationTreeLayout);
                // If the launching intent has no such extra, GetIntArrayExtra returns null, ToList
                // throws, and the catch shows the error dialog before any fragment is added.
                workOrderAssetIds = Intent.GetIntArrayExtra("WorkOrderAssetIds").ToList();
                // Missing extras fall back to 0 for the work order id and false for multi-select.
                wOID = Intent.GetIntExtra("WorkOrderID", 0);
                moduleName = Intent.GetStringExtra("moduleName");
                isMultiSelect = Intent.GetBooleanExtra("isMultiSelect", false);
                ReplaceFragment();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        private void ReplaceFragment()
        {
            try
            {
                AssetTreeFragment locationTreeFragment = new AssetTreeFragment();
                // The flag and the id list must be set before the transaction commits, because the
                // fragment receives them only through these fields.
                locationTreeFragment.isInspectionAssetAdd = true;
                locationTreeFragment.assetIds = workOrderAssetIds;
                // The transaction goes on the back stack with a null name, and the fragment is
                // tagged "AssetTreeFragment" so it can be found later with FindFragmentByTag.
                SupportFragmentManager.BeginTransaction().AddToBackStack(null).Replace(Resource.Id.frameLayout, locationTreeFragment, "AssetTreeFragment").Commit();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.menu_location_tree_select, menu);
                // The tree-select menu is reused here, so these eight items are hidden and any
                // other item in it stays as inflated.
                menu.FindItem(Resource.Id.action_show_as_list).SetVisible(false);
                menu.FindItem(Resource.Id.action_search).SetVisible(false);
                menu.FindItem(Resource.Id.action_map).SetVisible(false);
                menu.FindItem(Resource.Id.menu_work_order).SetVisible(false);
                menu.FindItem(Resource.Id.txtMenuCancel).SetVisible(false);
                menu.FindItem(Resource.Id.txtSave).SetVisible(false);
                menu.FindItem(Resource.Id.action_sort).SetVisible(false);
                menu.FindItem(Resource.Id.action_organization).SetVisible(false);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
            return base.OnCreateOptionsMenu(menu);
        }
        public void ReplaceView()
        {
            try
            {
                // BackStackEntryCount - 1 is the index of the most recent entry; the entry's name
                // is then used as a fragment tag.
                Android.Support.V4.App.FragmentManager.IBackStackEntry entry = SupportFragmentManager.GetBackStackEntryAt(SupportFragmentManager.BackStackEntryCount - 1);
                Android.Support.V4.App.Fragment frag = SupportFragmentManager.FindFragmentByTag(entry.Name);
                if (entry != null)
                {
                    // PopBackStackInclusive removes the named entry itself, together with anything
                    // above it.
                    SupportFragmentManager.PopBackStack(entry.Id, Android.Support.V4.App.FragmentManager.PopBackStackInclusive);
                }
                // A fragment found by the entry's name goes back into the frame without a new
                // back-stack entry; otherwise the activity closes.
                if (frag != null)
                {
                    SupportFragmentManager.BeginTransaction().Replace(Resource.Id.frameLayout, frag).Commit();
                }
                else
                {
                    Finish();
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        internal void AttachAssets(List<AssetListVM> selectedAssets)
        {
            try
            {
                var intent = new Intent();
                // Only the first selected asset is returned, even in multi-select mode; with an
                // empty list, FirstOrDefault gives null and Newtonsoft serializes it as "null".
                intent.PutExtra("asset", JsonConvert.SerializeObject(selectedAssets.FirstOrDefault()));
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
    }
}
