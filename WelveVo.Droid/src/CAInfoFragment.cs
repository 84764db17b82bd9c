/*
 * Shows the header facts of a condition assessment: address, parent division, division,
 * supervisor, assigned employee and comments. Each has a caption label, and an empty value gets a
 * "No …" placeholder in the waste colour. OnCreateView loads the ConditionAssessment captions
 * first, because both InItViews and UpdateCAInfo look labels up in them by field name. InItViews
 * then wires labels, icons and three tap handlers, and UpdateCAInfo fills the values. The
 * assessment edit opens ConditionAssessmentAddActivity through the host activity, the comment edit
 * opens EditDescNoteActivity from the fragment, and the map link hands the record to MainActivity.
 * UpdateAssessment refills the values for a new record while the view exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Services;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using Microsoft.AppCenter.Analytics;
using WelveVo.Models;
using WelveVo.Helpers;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    public class CAInfoFragment : Fragment
	{
		/// <summary>
		/// Hides the edit label when false. Together with canEdit it decides whether the editor
		/// opens and whether the comment edit link shows.
		/// </summary>
		private bool isUserAllowed = false;
		private LinearLayout linearCAEdit;
		QuarevikValidator<ConditionAssessmentVM> caValidator;
		LookupService lookupService;
		ConditionAssessmentService assessmentService;
		ConditionAssessmentVM assessmentVM;
		Android.App.ProgressDialog progress;

		/// <summary>
		/// Replaced in OnCreateView. It is searched by the Field values "Supervisor", "AssignedTo"
		/// and "Comments".
		/// </summary>
		List<EntityCaptionVM> caEntityCaptions = new List<EntityCaptionVM>();

		/// <summary>
		/// The layout ids do not follow these names: txtSupervisor is field_assetstatus, txtLead is
		/// field_assetjobtask, txtDivision is field_assetresp. InItViews shows the id for each.
		/// </summary>
		TextView txtDepartment, txtSupervisor, txtLead, txtDescription, txtDivision, txtAssetAddress, txtMap;
		TextView lblDept, lblSup, lblLead, lblDesc, lblDivision, lblAddress;
		TextView editAdress, editdesc, editAssessment;
		/// <summary>
		/// Android re-creates the fragment through this constructor, without its record.
		/// </summary>
		public CAInfoFragment()
		{
			lookupService = LookupService.Instance;
			assessmentService = ConditionAssessmentService.Instance;
		}
		/// <summary>
		/// canEdit defaults to true in its field declaration but is always overwritten here. All
		/// state arrives through this constructor, as in the list tab; a re-created one has none.
		/// </summary>
		public CAInfoFragment(ConditionAssessmentVM assessmentVM, bool canEdit, bool isUserAllowed) : this()
		{
			this.assessmentVM = assessmentVM;
			this.canEdit = canEdit;
			this.isUserAllowed = isUserAllowed;
		}

		internal void UpdateAssessment(ConditionAssessmentVM assessmentVM)
		{
			try
			{
				// As in the list tab: with no view, the new record is dropped, not stored.
				if (View != null)
				{
					this.assessmentVM = assessmentVM;
					UpdateCAInfo();
				}
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
		}

		private bool canEdit = true;
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_detail_ca_info, container, false);
			try
			{
				// If the caption fetch throws, no views are wired or filled, but the inflated view
				// is still returned after the dialog.
				caEntityCaptions = lookupService.FetchEntityCaptions("ConditionAssessment");

				InItViews(view);
				UpdateCAInfo();
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
			return view;
		}

		private void InItViews(View view)
		{
			try
			{
				txtAssetAddress = view.FindViewById<TextView>(Resource.Id.field_assetaddress);
				txtMap = view.FindViewById<TextView>(Resource.Id.txtViewMap);

				lblAddress = view.FindViewById<TextView>(Resource.Id.lbl_address);

				lblDept = view.FindViewById<TextView>(Resource.Id.lbl_assetdepartment);
				var parentDivision = lookupService.GetEntityCaption("Common", "ParentDivisionID");
				// The ?. covers only a missing caption entry, which leaves the label null. A found
				// entry with a null Caption would throw at ToUpper.
				lblDept.Text = parentDivision?.Caption.ToUpper();

				lblSup = view.FindViewById<TextView>(Resource.Id.lbl_assetupdatedby);
				// The Supervisor caption goes on the view with id lbl_assetupdatedby.
				lblSup.Text = caEntityCaptions.FirstOrDefault(s => s.Field == "Supervisor")?.Caption.ToUpper();

				lblLead = view.FindViewById<TextView>(Resource.Id.lbl_comments);
				// The AssignedTo caption goes on the view with id lbl_comments.
				lblLead.Text = caEntityCaptions.FirstOrDefault(s => s.Field == "AssignedTo")?.Caption.ToUpper();

				lblDesc = view.FindViewById<TextView>(Resource.Id.lbl_description);
				// The Comments caption goes on the view with id lbl_description.
				lblDesc.Text = caEntityCaptions.FirstOrDefault(s => s.Field == "Comments")?.Caption.ToUpper();

				lblDivision = view.FindViewById<TextView>(Resource.Id.lbl_assetresp);
				var division = lookupService.GetEntityCaption("Common", "DivisionID");
				lblDivision.Text = division?.Caption.ToUpper();

				txtDepartment = view.FindViewById<TextView>(Resource.Id.field_assetdepartment);
				txtDivision = view.FindViewById<TextView>(Resource.Id.field_assetresp);
				txtSupervisor = view.FindViewById<TextView>(Resource.Id.field_assetstatus);
				txtLead = view.FindViewById<TextView>(Resource.Id.field_assetjobtask);
				txtDescription = view.FindViewById<TextView>(Resource.Id.field_assetdescription);

				editdesc = view.FindViewById<TextView>(Resource.Id.txtEditdesc);
				linearCAEdit = view.FindViewById<LinearLayout>(Resource.Id.linear);
				editAssessment = view.FindViewById<TextView>(Resource.Id.txtEditAssessment);
				// Same colour rule as the list tab: blue when editable, grey otherwise. The label
				// shows only for allowed users.
				if (canEdit)
				{
					AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, editAssessment, Resource.String.material_edit, Resource.Color.LightBlue, 12, "quarevik.ttf");
					editAssessment.SetTextColor(Android.Graphics.Color.RoyalBlue);
				}
				else
				{
					AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, editAssessment, Resource.String.material_edit, Resource.Color.Gray, 12, "quarevik.ttf");
					editAssessment.SetTextColor(Android.Graphics.Color.LightGray);
				}
				editAssessment.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

				linearCAEdit.Click += delegate
				{
					try
					{
						if (canEdit && isUserAllowed)
						{
							// Started from the activity rather than the fragment, so the result
							// arrives at the activity's OnActivityResult with request code 496
							// unchanged.
							Android.Content.Intent intent = new Android.Content.Intent(Activity, typeof(ConditionAssessmentAddActivity));
							intent.PutExtra("conditionAssessment", JsonConvert.SerializeObject(assessmentVM));
							// The host hands the result of 496 to the assessment's detail.
							Activity.StartActivityForResult(intent, 496);
						}
					}
					catch (Exception ex)
					{
						var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
					}
				};

				// This handler checks no flags. Only editdesc's visibility, set in UpdateCAInfo,
				// keeps it from users who may not edit. The extras travel inside a Bundle stored
				// under "data".
				editdesc.Click += delegate
				{
					try
					{
						Bundle bundle = new Bundle();
						bundle.PutString("title", "Comment");
						bundle.PutString("assessmentmodel", JsonConvert.SerializeObject(assessmentVM));
						bundle.PutString("module", "ConditionAssesment");
						Android.Content.Intent intent = new Android.Content.Intent(Activity, typeof(EditDescNoteActivity));
						intent.PutExtra("data", bundle);
						StartActivityForResult(intent, 310);
					}
					catch (Exception ex)
					{
						var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
					}
				};

				txtMap.Click += delegate
				{
					try
					{
						// Does nothing unless the host is MainActivity. The record is placed in
						// the activity's public field before DisplayMap runs, with
						// CADetailFragment's name passed as the argument.
						if (Activity is MainActivity)
						{
							MainActivity mainActivity = (MainActivity)Activity;
							mainActivity.assessmentVM = assessmentVM;
							mainActivity.DisplayMap(nameof(CADetailFragment));
						}
					}
					catch (Exception ex)
					{
						var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
						DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
					}
				};

				// Runs last, because it sets icons on views found above. Each icon uses the same
				// font at size 16.
				SetDrawableLeftIcon();
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
		}

		private void SetDrawableLeftIcon()
		{
			try
			{
				AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtAssetAddress,
					Resource.String.material_location, Resource.Color.info_icon_gray, 16, "quarevik.ttf");

				AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtMap,
					Resource.String.material_address, Resource.Color.map_pin_icon, 16, "quarevik.ttf");

				AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtDepartment,
					Resource.String.material_department, Resource.Color.info_icon_gray, 16, "quarevik.ttf");

				AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtDivision,
					Resource.String.material_department, Resource.Color.info_icon_gray, 16, "quarevik.ttf");

				AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtSupervisor,
					Resource.String.material_supervisor, Resource.Color.info_icon_gray, 16, "quarevik.ttf");

				AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtLead,
					Resource.String.material_employee, Resource.Color.info_icon_gray, 16, "quarevik.ttf");
			}
			catch (Exception ex)
			{
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}

		}

		private void UpdateCAInfo()
		{
			try
			{
				// Address and its label are always shown, while the map link is hidden on every
				// refresh.
				txtAssetAddress.Visibility = ViewStates.Visible;

				lblAddress.Visibility = ViewStates.Visible;
				lblAddress.Text = QuarevikAMCaption.Get("Common", "LblAddress");

				// A non-null address with non-blank text is shown in generalColor1. Otherwise the
				// captions LblNo and LblAddress are joined with a space and shown in the waste
				// colour. A null Asset throws and ends the refresh in the catch.
				if (assessmentVM.Asset.Address != null && !string.IsNullOrWhiteSpace(assessmentVM.Asset.Address.Address))
				{
					txtAssetAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.generalColor1));
					txtAssetAddress.Text = assessmentVM.Asset.Address.Address;
				}
				else
				{
					txtAssetAddress.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.wasteColor));
					txtAssetAddress.Text = String.Join(" ", new string[] { QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblAddress") });
				}
				txtMap.Visibility = ViewStates.Gone;

				// The next five fields follow one pattern: value in generalColor1, or "No {0}" in
				// the waste colour. For an empty Division with caption "Division" this gives "No
				// Division".
				if (!String.IsNullOrEmpty(assessmentVM.ParentDivision))
				{
					txtDepartment.Text = assessmentVM.ParentDivision;
					txtDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.generalColor1));
				}
				else
				{
					txtDepartment.Text = String.Format("No {0}", lookupService.GetEntityCaption("Common", "ParentDivisionID").Caption);
					txtDepartment.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.wasteColor));
				}


				if (!String.IsNullOrEmpty(assessmentVM.Division))
				{
					txtDivision.Text = assessmentVM.Division;
					txtDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.generalColor1));
				}
				else
				{
					txtDivision.Text = String.Format("No {0}", lookupService.GetEntityCaption("Common", "DivisionID").Caption);
					txtDivision.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.wasteColor));
				}

				if (!String.IsNullOrEmpty(assessmentVM.SupervisorName))
				{
					txtSupervisor.Text = assessmentVM.SupervisorName;
					txtSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.generalColor1));
				}
				else
				{
					// Supervisor, assigned-to and comments placeholders lowercase the caption, for
					// example "No supervisor". Here FirstOrDefault has no ?., so a missing caption
					// entry throws and the fields after it keep their earlier text.
					txtSupervisor.Text = string.Format("No {0}", caEntityCaptions.FirstOrDefault(s => s.Field == "Supervisor").Caption.ToLower());
					txtSupervisor.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.wasteColor));
				}

				if (!string.IsNullOrEmpty(assessmentVM.EmployeeName))
				{
					txtLead.Text = assessmentVM.EmployeeName;
					txtLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.generalColor1));
				}
				else
				{
					txtLead.Text = string.Format("No {0}", caEntityCaptions.FirstOrDefault(s => s.Field == "AssignedTo").Caption.ToLower());
					txtLead.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.wasteColor));
				}

				if (!String.IsNullOrEmpty(assessmentVM.Comments))
				{
					txtDescription.Text = assessmentVM.Comments;
					txtDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.generalColor1));
				}
				else
				{
					txtDescription.Text = String.Format("No {0}", caEntityCaptions.FirstOrDefault(s => s.Field == "Comments").Caption.ToLower());
					txtDescription.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.wasteColor));
				}

				// The comment edit link shows only when editing is enabled and the user is
				// allowed.
				if (canEdit && isUserAllowed)
					editdesc.Visibility = editdesc.Visibility = ViewStates.Visible;
				else
					editdesc.Visibility = editdesc.Visibility = ViewStates.Gone;
			}
			catch (Exception ex)
			{
				// A failure part-way leaves the earlier fields updated and the later ones as they
				// were.
				var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
				DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
			}
		}

		/// <summary>
		/// Returns true at once when the asset has a shape file id and a non-empty unique value.
		/// Otherwise it returns true only when the address has both a latitude and a longitude.
		/// </summary>
		private bool CanAssessmentBePlotted()
		{
			bool canPlot = false;
			if (assessmentVM.Asset != null)
			{
				if (assessmentVM.Asset.ShapeFileId != null)
				{
					if (!string.IsNullOrEmpty(assessmentVM.Asset.UniqueValue))
						return true;
				}
			}
			if (assessmentVM.Asset.Address != null)
			{
				if (assessmentVM.Asset.Address.Latitude != null)
				{
					if (assessmentVM.Asset.Address.Longitude != null)
						canPlot = true;
				}
			}
			return canPlot;
		}
	}
}
