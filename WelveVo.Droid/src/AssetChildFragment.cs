using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using WelveVo.Helpers;
using WelveVo.Mappers;
using Newtonsoft.Json;
using WelveVo.Models.AssetInventory;

namespace WelveVo.Droid
{
	/// <summary>
	/// Lists the child assets of one asset, opens a detail screen when a row is tapped, and expands
	/// or collapses a row when its show-more control is tapped.
	/// </summary>
	public class AssetChildFragment : Android.Support.V4.App.Fragment
	{
		bool isUserAllowed;
		TextView emptyView;
		ProgressBar progressBar;
		RecyclerView recyclerView;
		LinearLayoutManager mLayoutManager;
		List<AssetListVM> assetList = new List<AssetListVM>();
		/// <summary>
		/// Static, so one counter is shared by every instance; each detail opened bumps it so
		/// back-stack names stay distinct, e.g. "AssetDetailFragment0", then
		/// "AssetDetailFragment1".
		/// </summary>
		static int backStackID;
		AssetVM asset;
		AssetListAdapter assetListAdapter;
		/// <summary>
		/// Android needs a public no-argument constructor to re-create the fragment, which then
		/// restores the asset in OnCreate.
		/// </summary>
		public AssetChildFragment()
		{
		}
		/// <summary>
		/// Keeps the asset in memory and also as JSON in the arguments bundle, which survives the
		/// fragment being re-created.
		/// </summary>
		public AssetChildFragment(AssetVM _asset)
		{
			asset = _asset;
			var args = new Bundle();
			args.PutString("asset", JsonConvert.SerializeObject(_asset));
			Arguments = args;
		}
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// A fragment recreated by Android takes its asset back from its arguments.
			if (asset == null && Arguments != null)
			{
				asset = JsonConvert.DeserializeObject<AssetVM>(Arguments.GetString("asset"));
			}
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.AssetListFragment, container, false);

			// Setup failures are shown in an error dialog, and the inflated view is still
			// returned.
			try
			{
				InItViews(view);
				// Without view permission the adapter is never built, so the list stays unbound.
				if (isUserAllowed)
				{
					SetAssetChildList();
				}
			}
			catch (Exception ex)
			{
				string exMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, exMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}



			return view;
		}

		private void InItViews(View view)
		{
			isUserAllowed = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW);
			emptyView = view.FindViewById<TextView>(Resource.Id.emptyView);
			progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
			recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;

		}

		void SetAssetChildList()
		{
			try
			{
				recyclerView.HasFixedSize = true;
				mLayoutManager = new LinearLayoutManager(Activity);
				recyclerView.SetLayoutManager(mLayoutManager);
				DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context,DividerItemDecoration.Vertical);
				dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.line_divider));
				recyclerView.AddItemDecoration(dividerItemDecoration);

				// Mapping keeps the child order, so an adapter position is also an index into
				// assetList in both click handlers.
				assetList = asset.ChildAssets.ToList().Select(a => AssetMapper.Map_AssetListVM_AssetVM(a)).ToList();


				assetListAdapter = new AssetListAdapter(Activity, assetList, false, false);
				recyclerView.SetAdapter(assetListAdapter);
				// An empty child list hides the list and shows the empty-state text instead.
				if (assetList.Count > 0)
				{
					recyclerView.Visibility = ViewStates.Visible;
					emptyView.Visibility = ViewStates.Gone;
				}
				else
				{
					recyclerView.Visibility = ViewStates.Gone;
					emptyView.Visibility = ViewStates.Visible;
				}

				// e is the tapped row's position in the adapter.
				assetListAdapter.ItemClick += (sender, e) =>
				{

					try
					{
						var assetDetailFragment = new AssetDetailFragment(assetList[e].AssetID);
						var transection = Activity.SupportFragmentManager.BeginTransaction();
						// Adding to the back stack lets Back return to this list after the detail
						// fragment replaces the main content.
						transection.AddToBackStack("AssetDetailFragment" + backStackID++.ToString()).Replace(Resource.Id.mainContent, assetDetailFragment, "AssetDetailFragmentChild").Commit();

					}
					catch (Exception ex)
					{
						string exMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(Activity, exMessage, QuarevikAMCaption.Get("Common", "TitleError"));
					}

				};

				// viewIds holds the AssetIDs of expanded rows: the first tap adds the ID, a second
				// tap removes it, and only that row is then redrawn.
				assetListAdapter.ShowMoreClick += (sender, e) =>
				{
					try
					{
						if (assetListAdapter.viewIds.Contains(assetList[e].AssetID))
						{

							assetListAdapter.viewIds.Remove(assetList[e].AssetID);
						}
						else
						{
							assetListAdapter.viewIds.Add(assetList[e].AssetID);
						}
						assetListAdapter.NotifyItemChanged(e);

					}
					catch (Exception ex)
					{
						string exMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(Activity, exMessage, QuarevikAMCaption.Get("Common", "TitleError"));
					}
				};
			}
			catch (Exception ex)
			{
				string exMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, exMessage, QuarevikAMCaption.Get("Common", "TitleError"));
			}
		}

		/// <summary>
		/// Rebuilds the rows from a new asset. It relies on SetAssetChildList having already
		/// created the adapter and views. The click handlers read the assetList field, so after
		/// this call they index the new list.
		/// </summary>
		internal void UpdateAsset(AssetVM asset)
		{
			this.asset = asset;
			assetList = asset.ChildAssets.ToList().Select(a => AssetMapper.Map_AssetListVM_AssetVM(a)).ToList();
			assetListAdapter.UpdateList(assetList);
			if (assetList.Count > 0)
			{
				recyclerView.Visibility = ViewStates.Visible;
				emptyView.Visibility = ViewStates.Gone;
			}
			else
			{
				recyclerView.Visibility = ViewStates.Gone;
				emptyView.Visibility = ViewStates.Visible;
			}
		}

	}
}
