/*
 * Supplies the pages of a condition-assessment tab pager. GetItem builds one fragment per tab
 * position, and GetPageTitleFormatted gives each tab its localized caption. Both work from the
 * view model held in assessmentVM. The edit flag is worked out once in the constructor from the
 * assessment status and passed to the fragments GetItem builds. When UpdateAssessment swaps in a
 * new view model, NotifyDataSetChanged makes the pager call GetItemPosition for its live
 * fragments, which pushes the new model into them; returning the base result keeps those fragments
 * in place instead of rebuilding them.
 */
using System;
using System.Linq;

using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Java.Lang;
using WelveVo.Helpers;
using WelveVo.Models.ConditionAssessment;

namespace WelveVo.Droid.Adapters.ConditionAssessment.WelveVo.Droid
{
    public class CAPagesAdapter : FragmentStatePagerAdapter
    {
        /// <summary>
        /// Number of pages the pager shows. Positions 0 to 3 have their own fragment and title; any
        /// higher position gets the default details fragment and an empty title.
        /// </summary>
        private int nOfTabs;

        public ConditionAssessmentVM assessmentVM;
        string[] disableStatusList = { "close", "cancel" };

        public override int Count => nOfTabs;

        bool isUserAllowed;
        bool canEdit = true;
        public CAPagesAdapter(FragmentManager fm, ConditionAssessmentVM _assessmentVM, int nOfTabs, bool isUserAllowed) : base(fm)
        {
            this.isUserAllowed = isUserAllowed;

            this.nOfTabs = nOfTabs;
            assessmentVM = _assessmentVM;

            // This is an exact match after lowercasing. A status of "Cancel" gives canEdit false,
            // while "Closed" becomes "closed", which is not in the list, so the assessment stays
            // editable. A null status throws here.
            canEdit = !disableStatusList.Contains(assessmentVM.CAStatus.ToLower());
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            try
            {
                // Only the four fragment types that GetItem builds are updated; any other object
                // goes straight to the base call.
                if (@object is CAInfoFragment)
                {
                    var f = @object as CAInfoFragment;
                    f?.UpdateAssessment(assessmentVM);
                }
                else if (@object is AssetWOFragment)
                {
                    var f = @object as AssetWOFragment;
                    f?.UpdateAssessment(assessmentVM);
                }
                else if (@object is CAUDFFragment udf)
                {
                    udf.UpdateAssessment(assessmentVM);
                }
                else if (@object is CADetailListTabFragment)
                {
                    var f = @object as CADetailListTabFragment;
                    f?.UpdateAssessment(assessmentVM);

                }
            }
            catch (System.Exception ex)
            {
                // A failing update is reported through the helper and does not stop the position
                // from being returned.
                QuarevikAMExceptionHelper.Handle(ex);
            }

            // The base PagerAdapter answers POSITION_UNCHANGED, so the updated fragments are kept
            // rather than destroyed and recreated.
            return base.GetItemPosition(@object);
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new CAInfoFragment(assessmentVM,canEdit, isUserAllowed);
                case 1:
                    return new AssetWOFragment(null, "CADetailFragment", null, assessmentVM, canEdit);
                case 2:
                    return new CAUDFFragment(assessmentVM, canEdit, isUserAllowed);
                case 3:
                    // The detail list gets a new list of the assessment's detail rows, made when
                    // the page is created rather than a live view of the collection.
                    return new CADetailListTabFragment(null, assessmentVM.CAAssessmentDetails.ToList(), assessmentVM, _isAddnew: false, _canEdit: canEdit, _isUserAllowed: isUserAllowed);
                default:
                    return new CAInfoFragment(assessmentVM, canEdit, isUserAllowed);
            }
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {

            switch (position)
            {
                case 0:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "BtnDetails"));
                case 1:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "LblWorkOrder"));
                case 2:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "TtleUDF"));
                case 3:
                    return new Java.Lang.String(QuarevikAMCaption.Get("ConditionAssessment", "TitleCADetails"));
                default:
                    return new Java.Lang.String("");
            }
        }

        /// <summary>
        /// Call this after the assessment changes. Notifying the pager is what triggers
        /// GetItemPosition and so reaches the fragments already created.
        /// </summary>
        internal void UpdateAssessment(ConditionAssessmentVM assessmentVM)
        {
            this.assessmentVM = assessmentVM;
            NotifyDataSetChanged();
        }
    }
}
