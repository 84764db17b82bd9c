/*
 * Shows a condition assessment's detail rows in a list, with the summed weighted ACI above them,
 * and lets an allowed user open the assessment editor from the header row. OnCreateView finds the
 * views, sets up the list, and then binds the rows of assessmentVM, so the record must come in
 * through the full constructor before the view is built. An edit result is deserialized and handed
 * to the parent CADetailFragment. UpdateAssessment re-binds a new record while the view exists.
 * GetCAAssessmentList reads the edited rows back from the adapter, saves them through the service
 * and returns the saved record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.App;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using Android.Util;
using Android.Graphics;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Services;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using WelveVo.Models;
using WelveVo.CustomValidator;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    public class CADetailListTabFragment : Fragment
	{
		private LinearLayout linearCA;
		private TextView txtEdit;
		private TextView txtAci;
		private CardView cardView;
		private CADetailListRecyclerAdapter caDetailListAdapter;
		/// <summary>
		/// canEdit only picks the edit label's colours. Opening the editor also needs
		/// isUserAllowed. enableADEdit hides the card and is passed on to the adapter.
		/// </summary>
		private bool canEdit = false;
		private bool enableADEdit = false;

		/// <summary>
		/// Replaced by an edit result, by UpdateAssessment and by the saved copy from
		/// GetCAAssessmentList.
		/// </summary>
		public ConditionAssessmentVM assessmentVM;

		private bool isAddNew = false;
		private bool isUserAllowed = false;

		ConditionAssessmentService conditionAssessmentService;

		/// <summary>
		/// Android re-creates the fragment through this constructor, without its record.
		/// </summary>
		public CADetailListTabFragment()
		{
			conditionAssessmentService = ConditionAssessmentService.Instance;
		}
		public CADetailListTabFragment(Android.App.Activity _context, List<AssessmentDetailVM> _list, ConditionAssessmentVM _conditionAssessmentVM, bool _isAddnew, bool _canEdit, bool _isUserAllowed,
			bool _enableADEdit = false) : this()
		{
			assessmentVM = _conditionAssessmentVM;
			canEdit = _canEdit;
			isAddNew = _isAddnew;
			isUserAllowed = _isUserAllowed;
			enableADEdit = _enableADEdit;
		}

		private RecyclerView recyclerViewCAListDetails;
		private LinearLayoutManager mLayoutManagerCADetails;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The view is inflated outside the try, so it is returned even when setup fails and
			// the error is shown in a dialog. InitView runs first because SetCADetailView writes
			// to txtAci.
			var view = inflater.Inflate(Resource.Layout.fragment_detail_list_ca, container, false);
			try
			{
				InitView(view);
				SetRecyclerView(view);
				SetCADetailView();
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
			return view;
		}

		private void InitView(View view)
		{
			try
			{
				linearCA = view.FindViewById<LinearLayout>(Resource.Id.linear);
				txtEdit = view.FindViewById<TextView>(Resource.Id.txtEditAssessment);
				txtAci = view.FindViewById<TextView>(Resource.Id.txt_avgAci);
				cardView = view.FindViewById<CardView>(Resource.Id.mCardView);
				cardView.Visibility = enableADEdit ? ViewStates.Gone : ViewStates.Visible;

				if (canEdit)
				{
					AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.material_edit, Resource.Color.LightBlue, 12, "quarevik.ttf");
					txtEdit.SetTextColor(Android.Graphics.Color.RoyalBlue);
				}
				else
				{
					AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txtEdit, Resource.String.material_edit, Resource.Color.Gray, 12, "quarevik.ttf");
					txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
				}
				// The label is hidden for users who are not allowed. The click handler checks both
				// flags again, so tapping the row does nothing unless both are true.
				txtEdit.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

				linearCA.Click += delegate
				{
					try
					{
						if (canEdit && isUserAllowed)
						{
							Android.Content.Intent intent = new Android.Content.Intent(Activity, typeof(EditAssessmentActivity));
							intent.PutExtra("conditionAssessment", JsonConvert.SerializeObject(assessmentVM));
							// Started on the fragment so that the result comes back to this
							// fragment's OnActivityResult, which matches request code 250.
							StartActivityForResult(intent, 250);
						}
					}
					catch (Exception ex)
					{
						var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
					}
				};
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}

		}

		public void SetACIOnChange(string total)
		{
			// Prefixes the caption to the total exactly as given; the total is not formatted here.
			txtAci.Text = QuarevikAMCaption.Get("ConditionAssessment", "LblAverageWeightedVal") + total;
		}

		private void SetRecyclerView(View view)
		{
			recyclerViewCAListDetails = view.FindViewById<RecyclerView>(Resource.Id.recycler_view_ca);
			((SimpleItemAnimator)recyclerViewCAListDetails.GetItemAnimator()).SupportsChangeAnimations = true;
			recyclerViewCAListDetails.HasFixedSize = true;
			mLayoutManagerCADetails = new LinearLayoutManager(Activity);
			recyclerViewCAListDetails.SetLayoutManager(mLayoutManagerCADetails);
			DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerViewCAListDetails.Context, DividerItemDecoration.Vertical);
			dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerViewCAListDetails.Context, Resource.Drawable.quarevik_recyclerview_divider_line));
			recyclerViewCAListDetails.AddItemDecoration(dividerItemDecoration);

		}

		private void SetCADetailView()
		{
			try
			{
				// With no rows, no adapter is set and the ACI line is hidden. A null row
				// collection makes Any throw, and the exception reaches the catch below.
				if (assessmentVM.CAAssessmentDetails.Any())
				{
					// The adapter gets a copied list, so its edits reach the record only through
					// GetCAAssessmentList.
					caDetailListAdapter = new CADetailListRecyclerAdapter(Activity, this, assessmentVM.CAAssessmentDetails.ToList(), assessmentVM, isAddNew, canEdit, enableADEdit);
					caDetailListAdapter.RefreshList(-1);
					recyclerViewCAListDetails.SetAdapter(caDetailListAdapter);
					txtAci.Visibility = ViewStates.Visible;
					txtAci.Text = QuarevikAMCaption.Get("ConditionAssessment", "LblAverageWeightedVal") + CalculateACI();
				}
				else
					txtAci.Visibility = ViewStates.Gone;
			}
			catch (Exception ex)
			{
				// Rethrows to the caller: OnCreateView and UpdateAssessment both catch it and show
				// a dialog.
				throw ex;
			}
		}

		public string CalculateACI()
		{
			// Rounds to two places after every addition, and a null WeightedACI counts as 0. For
			// rows of 0.004 and 0.004 each step rounds to 0, giving "0.00", although the exact sum
			// 0.008 would round to 0.01. A non-zero total uses the default ToString in the current
			// culture, so 3.5 prints as "3.5", not "3.50".
			double total = 0;
			if (assessmentVM.CAAssessmentDetails != null)
			{
				foreach (var item in assessmentVM.CAAssessmentDetails)
				{
					var rating = item.WeightedACI.HasValue ? item.WeightedACI.Value : 0;
					total = Math.Round(total + rating, 2);
				}
			}

			return total == 0 ? "0.00" : total.ToString();
		}

		public async Task<ConditionAssessmentVM> GetCAAssessmentList()
		{
			try
			{
				// Adapter rows are copied back only when the record had rows and an adapter was
				// built.
				if (assessmentVM.CAAssessmentDetails.Any() && caDetailListAdapter != null)
				{
					assessmentVM.CAAssessmentDetails = caDetailListAdapter.GetCAAssessmentList();
				}
				// ConfigureAwait(true) resumes on the UI thread, so the dialog and the caller can
				// touch views. If the save fails, the unsaved record with the copied rows is
				// returned.
				assessmentVM = await conditionAssessmentService.UpdateConditionAssessment(assessmentVM).ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
			return assessmentVM;
		}

		public async override void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			try
			{
				if (resultCode == (int)Android.App.Result.Ok && requestCode == 250)
				{
					// Reads the capitalized "ConditionAssessment" extra from the result intent. A
					// null data intent throws, and the exception is caught below.
					var ca = JsonConvert.DeserializeObject<ConditionAssessmentVM>(data.GetStringExtra("ConditionAssessment"));
					if (ca != null)
					{
						assessmentVM = ca;
						// The cast throws if the parent is another fragment type. A null parent is
						// skipped, and this tab is not rebound here.
						CADetailFragment fragment = (CADetailFragment)ParentFragment;
						if (fragment != null)
							fragment.RefreshFragment(assessmentVM);
					}
				}
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
		}

		internal void UpdateAssessment(ConditionAssessmentVM assessmentVM)
		{
			try
			{
				// Before the view exists, or after it is destroyed, the new record is dropped and
				// not stored.
				if (View != null)
				{
					this.assessmentVM = assessmentVM;
					SetCADetailView();
				}
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
		}	
    }
}
