/*
 * Shows a bottom sheet listing users who can be mentioned, with a search box that narrows the list
 * by name prefix. The host fills employeeList before the view is created, and SetData binds it to
 * a MentionUserAdapter and wires the search events. The first submitted query saves the full list
 * in tempEmp, and clearing the search text restores it. Tapping a user passes that user to the
 * hosting CommentActivity, refreshes the row and closes the sheet. The keyboard is raised only
 * when the host is a CommentActivity.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace WelveVo.Droid
{
    public class MentionUserFragment : BottomSheetDialogFragment
    {
        /// <summary>
        /// Created on the first SetData call that has data; every later list change goes through
        /// its UpdateList.
        /// </summary>
        private MentionUserAdapter employeeAdapter;
        private BottomSheetListViewHelper listView;

        /// <summary>
        /// Read once in OnCreateView, so it must be filled before the sheet is shown; after a
        /// search it points to a new filtered list, not to the list the caller gave.
        /// </summary>
        public List<CommentMentionVM> employeeList = new List<CommentMentionVM>();

        /// <summary>
        /// Holds the full list after the first search; it stays empty until then, which also tells
        /// QueryTextChange that there is nothing to restore.
        /// </summary>
        private List<CommentMentionVM> tempEmp = new List<CommentMentionVM>();
        private SearchView searchView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.mention_user, container, false);
            try
            {
                // Views must be found before SetData and ShowKeyboard, because both use listView
                // and searchView.
                InItViews(view);
                SetData();
                // Focus is cleared first, and ShowKeyboard then requests it again before forcing
                // the soft keyboard open.
                searchView.ClearFocus();
                ShowKeyboard();
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }

        private void InItViews(View view)
        {
            try
            {
                listView = view.FindViewById<BottomSheetListViewHelper>(Resource.Id.employee_list);
                searchView = view.FindViewById<SearchView>(Resource.Id.employeeSearchView);
                searchView.DispatchSetActivated(true);
                searchView.OnActionViewExpanded();
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        public void ShowKeyboard()
        {
            try
            {
                // Under any other host the keyboard is not shown.
                if (this.Activity is CommentActivity)
                {
                    CommentActivity commentActivity = (CommentActivity)this.Activity;
                    if (commentActivity != null)
                    {
                        InputMethodManager inputMethodManager = (InputMethodManager)commentActivity.GetSystemService("input_method");

                        // The soft keyboard is shown only for a view that has focus, so focus is
                        // requested first.
                        if (!searchView.HasFocus)
                        {
                            searchView.RequestFocus();
                        }

                        inputMethodManager.ShowSoftInput(searchView, ShowFlags.Forced);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void SetData()
        {
            try
            {
                // With an empty list, no adapter is set and no item click handler is added, so the
                // search handlers below skip their work because Adapter is null.
                if (employeeList.Any())
                {
                    if (listView.Adapter == null)
                    {
                        employeeAdapter = new MentionUserAdapter(this.Activity, employeeList);
                        listView.Adapter = employeeAdapter;
                    }
                    else
                    {
                        employeeAdapter.UpdateList(employeeList);
                    }

                    // Added only in this branch, so taps are handled only when there was data to
                    // show.
                    listView.ItemClick += ListView_ItemClick;
                }

                searchView.QueryTextSubmit += (object s, SearchView.QueryTextSubmitEventArgs e) =>
                {
                    try
                    {
                        // An empty query leaves the list as it is.
                        if (!string.IsNullOrEmpty(e.Query) && listView.Adapter != null)
                        {
                            // The snapshot is taken on the first submit only, so it keeps the full
                            // list; a second search still narrows the result already filtered.
                            if (tempEmp.Count == 0)
                            {
                                tempEmp.AddRange(employeeList);
                            }
                            // A user matches when the first or the last space-separated word of
                            // the username starts with the query, ignoring case; for "Ana Lima",
                            // the queries "an" and "li" both match, while "ima" does not.
                            employeeList = employeeList.Where(t => t.username.Split(' ').First().ToLower().StartsWith(e.Query.ToLower(), StringComparison.InvariantCultureIgnoreCase) ||
                                                              t.username.Split(' ').Last().ToLower().StartsWith(e.Query.ToLower(), StringComparison.InvariantCultureIgnoreCase)
                                                              ).ToList();

                            employeeAdapter.UpdateList(employeeList);
                        }
                        searchView.ClearFocus();
                    }
                    catch (Exception ex)
                    {
                        var errorMessage = ex.Handle();
                        DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }

                };

                searchView.QueryTextChange += (object sender, SearchView.QueryTextChangeEventArgs e) =>
                {
                    // Restoring happens only when the text is cleared after at least one submit.
                    if (string.IsNullOrEmpty(e.NewText) && listView.Adapter != null && tempEmp.Count > 0)
                    {
                        // Clearing here affects only the filtered copy made by ToList, so the
                        // saved tempEmp stays intact and can be used again on the next search.
                        employeeList.Clear();
                        employeeList.AddRange(tempEmp);
                        if (listView.Adapter != null)
                        {
                            employeeAdapter.UpdateList(employeeList);
                        }
                        searchView.ClearFocus();
                    }
                };
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // The adapter was given this same list, so a row position indexes the list that is
                // currently shown, including a filtered one.
                CommentMentionVM employee = employeeList[e.Position];

                if (this.Activity is CommentActivity)
                {
                    ((CommentActivity)this.Activity).UpdateMentionUser(employee);
                }
                ((MentionUserAdapter)employeeAdapter).RefreshItemView(employee);

                // The sheet closes after every successful pick.
                this.Dialog.Dismiss();
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Handle();
                DialogAlert.Show(this.Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
