/*
 * Lets the user drill down a tree of locations or classes and hand the chosen node back to the
 * calling screen as JSON. The caller's bundle picks which tree is shown and, for classes, a
 * starting class id. OnCreate then loads the first level into an AssetTreeAdapter. Tapping a node
 * swaps the list for that node's children when it has any, records the node in selectedParents and
 * keeps its ParentId, so the breadcrumb label can walk back up one level at a time. The Done
 * button puts the last tapped node in the result Intent and closes the activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Services;

namespace WelveVo.Droid
{
    [Activity(Label = "AIAttachLocationClassActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Landscape)]
    public class AIAttachLocationClassActivity : AppCompatActivity
	{
		/// <summary>
		/// Node returned by Done; it starts as an empty TreeVM, but Done stays hidden until a node
		/// is tapped.
		/// </summary>
		TreeVM selectedItem = new TreeVM();
		IList<TreeVM> items = new List<TreeVM>();
		/// <summary>
		/// Every tapped node in tap order, leaves included; OnBackNavigation searches it by id to
		/// restore the level above.
		/// </summary>
		IList<TreeVM> selectedParents = new List<TreeVM>();
		bool addNew = false;
		/// <summary>
		/// ParentId of the node whose children are on screen; null makes the next back step close
		/// the activity.
		/// </summary>
		int? parentId = null;
		ProgressDialog progress;
		RecyclerView recyclerView;
		AssetTreeAdapter adapter;
		TextView doneButton;
		TextView txt_filter_name;
		LookupService lookupService;
		AssetInventoryService assetInventoryService;
		Intent IntentData;
		Bundle editBundle;
		/// <summary>
		/// Either "Location" or "Class"; it stays "Location" when the caller sends no
		/// selectedtextfield, and any other value leaves items empty because neither loader runs.
		/// </summary>
		public string selectedLookup = "Location";
		public int? classId;
		public AIAttachLocationClassActivity()
		{
			lookupService = LookupService.Instance;
			assetInventoryService = AssetInventoryService.Instance;
		}
		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			try
			{
				// The theme is applied before SetContentView so the layout inflates with it.
				if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				{
					this.SetTheme(Resource.Style.AppBaseTheme);
				}
				SetContentView(Resource.Layout.ClassTree);
				// Order matters: GetIntentData sets selectedLookup for the toolbar title and the
				// loader switch, and SetToolBar finds recyclerView, which SetRecyclerView would
				// otherwise skip through its null check.
				GetIntentData();
				SetToolBar();
				SetRecyclerView();
				progress = ProgressBarLoader.show(this, "Please wait...");
				await lookupService.FetchMasterLookups(false, new String[] { "Classes", "Categories" });
				switch (selectedLookup)
				{
					case "Location":
						await SetParentLocation();
						break;

					case "Class":
						await SetParentClasses();
						break;
				}
				// SetData creates the adapter, so isClass can only be set after it.
				SetData();
				adapter.isClass = selectedLookup == "Class" ? true : false;
				ProgressBarLoader.Dismiss(progress);
			}
			catch (Exception ex)
			{
				ProgressBarLoader.Dismiss(progress);
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		private void SetRecyclerView()
		{
			try
			{
				if (recyclerView != null)
				{
					recyclerView.HasFixedSize = true;
					LinearLayoutManager l = new LinearLayoutManager(this); ;
					DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, LinearLayout.Vertical);
					dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.line_divider));
					recyclerView.AddItemDecoration(dividerItemDecoration);
					recyclerView.SetLayoutManager(l);
				}
			}
			catch (Exception ex)
			{
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		async Task SetParentLocation()
		{

			try
			{
				// On failure the error is shown and items stays the empty list it was initialised
				// with.
				var data = await assetInventoryService.GetCategories();
				items = data;
			}
			catch (Exception ex)
			{
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		async Task SetParentClasses()

		{
			try
			{
				// For example, classId 12 loads GetClasses(12); 0 (also what GetInt gives for a
				// missing key) becomes null; a negative value is passed through unchanged.
				if (classId.HasValue && classId.Value > 0)
				{
					var data = await assetInventoryService.GetClasses(classId.Value);
					items = data;
				}
				else
				{
					var data = await assetInventoryService.GetClasses(classId == 0 ? null : classId);
					items = data;
				}
			}
			catch (Exception ex)
			{
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}

		private void GetIntentData()
		{
			try
			{
				IntentData = this.Intent;//getting the data from the previous screen.
				editBundle = IntentData.GetBundleExtra("data");
				if (editBundle != null)
				{
					if (string.IsNullOrWhiteSpace(editBundle.GetString("selectedtextfield")) == false)
					{
						selectedLookup = editBundle.GetString("selectedtextfield");
						if (editBundle.GetString("selectedtextfield").Equals("Class"))
						{
							// Bundle.GetInt returns 0 when the key is absent, so classId is 0
							// rather than null in that case.
							classId = editBundle.GetInt("classId");
						}
					}
				}
			}
			catch (Exception ex)
			{
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		private void SetToolBar()
		{
			try
			{
				txt_filter_name = FindViewById<TextView>(Resource.Id.filter_path_name);
				FontIcons.SetDrawableLeftIcon(this, txt_filter_name, Resource.String.home_icon, Resource.Color.iconsColor, 20, "quarevik.ttf");
				txt_filter_name.Visibility = ViewStates.Gone;
				// The breadcrumb label goes up one level, while the toolbar navigation icon below
				// closes the screen outright.
				txt_filter_name.Click += async delegate
				{
					await OnBackNavigation();
				};

				recyclerView = FindViewById<RecyclerView>(Resource.Id.category_recyclerview);
				recyclerView.GetItemAnimator().SupportsChangeAnimations = true;
				recyclerView.Visibility = ViewStates.Visible;

				var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarTransparent);
				toolbar.Title = "";
				SetSupportActionBar(toolbar);
				if ((SupportActionBar != null))
				{
					SupportActionBar.SetDisplayHomeAsUpEnabled(true);
					SupportActionBar.SetDisplayShowHomeEnabled(true);
				}
				toolbar.NavigationClick += (sender, e) =>
				{
					Finish();
				};

				toolbar.Title = QuarevikAMCaption.Get("Common", "BtnAdd") + " " + selectedLookup;
				doneButton = FindViewById<TextView>(Resource.Id.textViewNext);
				doneButton.Visibility = ViewStates.Gone;
				doneButton.Click += async delegate
				{
					try
					{
						progress = ProgressBarLoader.show(this, "Please wait...");
						var intent = new Intent(this, typeof(AddAssetActivity));
						// Both cases return the same extras; a selectedLookup matching neither
						// only dismisses the progress dialog.
						switch (selectedLookup)
						{
							case "Location":
								intent.PutExtra("type", selectedLookup); ;
								intent.PutExtra("model", JsonConvert.SerializeObject(selectedItem));
								SetResult(Result.Ok, intent);
								Finish();
								break;

							case "Class":
								intent.PutExtra("type", selectedLookup);
								intent.PutExtra("model", JsonConvert.SerializeObject(selectedItem));
								SetResult(Result.Ok, intent);
								Finish();
								break;
						}
						ProgressBarLoader.Dismiss(progress);
					}
					catch (Exception ex)
					{
						ProgressBarLoader.Dismiss(progress);
						string strMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
					}
				};
			}
			catch (Exception ex)
			{
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		private void SetData()
		{
			try
			{
				adapter = new AssetTreeAdapter(this, items.ToList());
				recyclerView.SetAdapter(adapter);
				adapter.ItemClick += async (sender, e) =>
				{
					try
					{
						progress = ProgressBarLoader.show(this, "Please wait...");
						// e is the tapped position in items, which ReloadTableData keeps in step
						// with the adapter's list.
						if (items.Count > 0)// to avoid error of list index out of range.
						{
							doneButton.Visibility = ViewStates.Visible;
							txt_filter_name.Visibility = ViewStates.Visible;

							selectedItem = items[e];
							//if item dont have any child item then only it is selectable
							if (!await LoadChildElements(selectedItem))
							{
								// A node with no children is a leaf: the list is left as it is and
								// the adapter is marked as allowing an add.
								adapter.isAddclass = true;
							}
							// Tapping the highlighted node again clears it: with viewIds 5,
							// tapping id 5 gives 0, and tapping id 7 gives 7.
							adapter.viewIds = adapter.viewIds == selectedItem.id ? 0 : selectedItem.id;
							adapter.NotifyDataSetChanged();
						}
						ProgressBarLoader.Dismiss(progress);
					}
					catch (Exception ex)
					{
						ProgressBarLoader.Dismiss(progress);
						string strMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
					}
				};
			}
			catch (Exception ex)
			{
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
		public async Task<bool> LoadChildElements(TreeVM selectedItem)
		{
			try
			{
				// The node is recorded before its children are fetched, so leaves end up in
				// selectedParents too.
				selectedParents.Add(selectedItem);
				this.selectedItem = selectedItem;
				if (await ReloadTableData(selectedItem.id))
				{
					txt_filter_name.Text = " " + selectedItem.text;
					// Only a node that opened a new level moves parentId, which is what
					// OnBackNavigation reloads.
					parentId = selectedItem.ParentId;
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
				return false;
			}
		}
		/// <summary>
		/// Replaces items with the children of id when there are any; a null id loads the top level.
		/// </summary>
		private async Task<bool> ReloadTableData(int? id)
		{
			// Defaulting to the current items means a selectedLookup matching neither case reloads
			// the same list and returns true when it is non-empty.
			IList<TreeVM> data = items;
			switch (selectedLookup)
			{
				case "Location":
					data = await assetInventoryService.GetCategories(id);
					break;
				case "Class":
					data = await assetInventoryService.GetClasses(id);
					break;
			}
			// An empty result leaves items and the adapter untouched and returns false, which
			// callers read as "no children".
			if (data.Count > 0)
			{
				items = data;
				adapter.UpdateList(items.ToList());
				return true;
			}
			return false;
		}
		public async Task OnBackNavigation()
		{
			try
			{
				progress = ProgressBarLoader.show(this, "Please wait...");
				txt_filter_name.Visibility = ViewStates.Gone;
				doneButton.Visibility = ViewStates.Gone;
				adapter.viewIds = 0;
				// With no parent the activity finishes; the reload below still runs for null, but
				// its parentId != null test stops the rest of the block.
				if (parentId == null)
				{
					ProgressBarLoader.Dismiss(progress);
					Finish();
				}
				if (await ReloadTableData(parentId) && parentId != null)
				{
					adapter.isAddclass = false;
					// A parentId of 0 keeps Done and the breadcrumb hidden on the level it loads.
					if (parentId != 0)
					{
						doneButton.Visibility = ViewStates.Visible;
						txt_filter_name.Visibility = ViewStates.Visible;
					}
					SupportActionBar.SetDisplayHomeAsUpEnabled(true);
					SupportActionBar.SetDisplayShowHomeEnabled(true);
					// Example: tap A (id 1, ParentId 0), then B (id 4, ParentId 1), so parentId is
					// 1. Back reloads A's children, finds A here and sets parentId to 0. Back
					// again loads level 0 and, with no node of id 0 recorded, sets parentId to
					// null. A third back closes the screen.
					var item = selectedParents.FirstOrDefault(a => a.id == parentId);
					if (item != null)
					{
						this.parentId = item.ParentId;
						this.selectedItem = item;
						txt_filter_name.Text = " " + selectedItem.text;
					}
					else
					{
						this.parentId = null;
					}
				}
				ProgressBarLoader.Dismiss(progress);
			}
			catch (Exception ex)
			{
				ProgressBarLoader.Dismiss(progress);
				string strMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(this, strMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}
	}
}
