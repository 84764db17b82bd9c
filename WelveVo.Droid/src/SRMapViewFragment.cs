/*
 * Shows one service request's details in a bottom-sheet dialog, using the request handed to the
 * constructor. OnCreate closes the sheet when no request is held. OnCreateView inflates the layout
 * and InitViews looks up the views, draws icons and starts with the extra section collapsed.
 * OnActivityCreated then runs SetView, which fills each field from the request, hides blank rows
 * and wires the chevron that expands or collapses the extra section by moving bottom padding
 * between two containers. Errors at each stage go to the exception helper and are shown in an
 * error dialog instead of propagating.
 */
#region

using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;
using Android.Support.V7.Widget;

#endregion

namespace WelveVo.Droid
{
    public class SRMapViewFragment : Android.Support.Design.Widget.BottomSheetDialogFragment
    {
        /// <summary>
        /// View references filled in by InitViews; they stay null until OnCreateView has run, and
        /// SetView relies on them being set.
        /// </summary>
        public RelativeLayout Rl_Show_More, Rl_Card;

        public LinearLayout Ll_Sr_Address, Ll_Card, Ll_Division, Ll_Sr_Lead, Ll_Sr_Sup, Ll_Sr_Description, srRowView;

        public TextView Txt_Priority, Txt_More, Txt_SrId, Txt_Sr_Type, Txt_Sr_Date, Txt_Sr_Priority, Txt_Address, Txt_Sr_Div, Txt_Map,
            Txt_Sr_Lead, Txt_Sr_Sup, Txt_Cname, Txt_Sr_Status, Txt_Sr_Description, TxtDescription;

        /// <summary>
        /// Null when the parameterless constructor was used; OnCreate and OnActivityCreated both
        /// check it before any field is read.
        /// </summary>
        readonly ServiceRequestListVM srrequest;

        public SRMapViewFragment(ServiceRequestListVM _srrequest)
        {
            this.srrequest = _srrequest;
        }

        // Used by the system when it recreates the fragment; the request is then not known.
        public SRMapViewFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // DismissAllowingStateLoss does not throw if the fragment's state has already been
            // saved, so it can be called this early in the lifecycle.
            if (srrequest == null)
                DismissAllowingStateLoss();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the dialog fragment attaches the returned view itself.
            var view = inflater.Inflate(Resource.Layout.srmapview, container, false);
            try
            {
                InitViews(view);
            }
            catch (System.Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // OnActivityCreated runs after OnCreateView, so the views found by InitViews
                // already exist here. If InitViews stopped partway, some of them are null, and
                // SetView's NullReferenceException lands in the catch below.
                if (srrequest != null)
                    SetView();

            }
            catch (System.Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void InitViews(View view)
        {
            try
            {
                Ll_Card = (LinearLayout)view.FindViewById(Resource.Id.ll_Card);
                Ll_Division = (LinearLayout)view.FindViewById(Resource.Id.ll_Sr_Div);
                Ll_Sr_Lead = (LinearLayout)view.FindViewById(Resource.Id.ll_Sr_Lead);
                Ll_Sr_Sup = (LinearLayout)view.FindViewById(Resource.Id.ll_Sr_Sup);
                srRowView = (LinearLayout)view.FindViewById(Resource.Id.SrRowView);
                Ll_Sr_Description = (LinearLayout)view.FindViewById(Resource.Id.ll_Sr_Description);
                Txt_Cname = view.FindViewById<TextView>(Resource.Id.txt_Cname);
                Txt_Priority = view.FindViewById<TextView>(Resource.Id.txt_Cname);
                Txt_More = view.FindViewById<TextView>(Resource.Id.txt_More);
                Txt_SrId = view.FindViewById<TextView>(Resource.Id.txt_sr1);
                Ll_Sr_Address = view.FindViewById<LinearLayout>(Resource.Id.ll_Sr_Address);
                Rl_Show_More = view.FindViewById<RelativeLayout>(Resource.Id.rl_Show_More);
                Rl_Card = view.FindViewById<RelativeLayout>(Resource.Id.rl_Card);
                Txt_Sr_Type = view.FindViewById<TextView>(Resource.Id.txt_Sr);
                Txt_Sr_Date = view.FindViewById<TextView>(Resource.Id.txt_Date);
                Txt_Sr_Priority = view.FindViewById<TextView>(Resource.Id.txt_Priority);
                Txt_Address = view.FindViewById<TextView>(Resource.Id.txt_Address);
                Txt_Sr_Div = view.FindViewById<TextView>(Resource.Id.txt_Sr_Div);
                Txt_Map = view.FindViewById<TextView>(Resource.Id.txt_Map);
                Txt_Sr_Lead = view.FindViewById<TextView>(Resource.Id.txt_Sr_Lead);
                Txt_Sr_Sup = view.FindViewById<TextView>(Resource.Id.txt_Sr_Sup);
                Txt_Sr_Status = view.FindViewById<TextView>(Resource.Id.txt_Status);
                Txt_Sr_Description = view.FindViewById<TextView>(Resource.Id.txt_Sr_Description);
                TxtDescription = view.FindViewById<TextView>(Resource.Id.txt_Description);
                Txt_More.SetBackgroundResource(Resource.Drawable.border);
                Rl_Card.SetBackgroundResource(Resource.Drawable.border);
                // The map link is always hidden in this sheet; nothing later makes it visible
                // again.
                Txt_Map.Visibility = ViewStates.Gone;

                // Each call draws a font glyph of size 16 in the FontIcon colour to the left of
                // the text. The priority icon is set later in SetView because its colour depends
                // on the request.
                FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Sr_Date, Resource.String.Quarevik_Calendar, Resource.Color.FontIcon, 16);
                FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Cname, Resource.String.Quarevik_User, Resource.Color.FontIcon, 16);
                FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Address, Resource.String.Quarevik_Debtors, Resource.Color.FontIcon, 16);
                FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Sr_Lead, Resource.String.Quarevik_User, Resource.Color.FontIcon, 16);
                FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Sr_Sup, Resource.String.Quarevik_User, Resource.Color.FontIcon, 16);
                FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Sr_Div, Resource.String.Quarevik_StackExchange, Resource.Color.FontIcon, 16);

                // This replaces the border background set above with a gray downward chevron,
                // which marks the collapsed state. The click handler in SetView swaps it for an
                // upward chevron.
                Txt_More.Background = new FontDrawable(this.Activity, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9);
                // Starting as Gone matters because the click handler tests for Gone to decide
                // whether to expand, so the first tap always expands.
                Rl_Show_More.Visibility = ViewStates.Gone;
            }
            catch (System.Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void SetView()
        {
            try
            {
                // Only the first three characters are shown, in upper case. For example "Open"
                // becomes "OPE" and "ip" becomes "IP". When the status is blank the label is made
                // Invisible, not Gone, so its layout space is kept.
                if (!string.IsNullOrWhiteSpace(srrequest.StatusInitial))
                {
                    Txt_Sr_Status.Visibility = ViewStates.Visible;
                    Txt_Sr_Status.Text = srrequest.StatusInitial.Length > 3 ? srrequest.StatusInitial.Substring(0, 3).ToUpper() : srrequest.StatusInitial.ToUpper();
                }
                else
                {
                    Txt_Sr_Status.Text = string.Empty;
                    Txt_Sr_Status.Visibility = ViewStates.Invisible;
                }
                if (!string.IsNullOrEmpty(srrequest.StatusColor))
                {
                    // Color.ParseColor throws on a string it cannot read. The outer catch then
                    // stops SetView, which leaves the later fields unfilled and the click handler
                    // unattached.
                    Txt_Sr_Status.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(srrequest.StatusColor));
                    Txt_Sr_Status.SetTextColor(ColorStateList.ValueOf(Color.White));
                }
                else
                {
                    Txt_Sr_Status.BackgroundTintList = ColorStateList.ValueOf(Color.White);
                    Txt_Sr_Status.SetTextColor(ColorStateList.ValueOf(Color.Black));
                }
                if (string.IsNullOrWhiteSpace(srrequest.Division))
                {
                    Ll_Division.Visibility = ViewStates.Gone;
                    Txt_Sr_Div.Visibility = ViewStates.Gone;
                }
                else
                {
                    Ll_Division.Visibility = ViewStates.Visible;
                    Txt_Sr_Div.Text = srrequest.Division;
                    Txt_Sr_Div.Visibility = ViewStates.Visible;
                }

                // When a nullable value has no value, ToString returns an empty string, so a
                // missing date hides the row and .Value below is only reached when a date exists.
                // In the format, "/" is replaced by the current culture's date separator.
                if (string.IsNullOrWhiteSpace(srrequest.SRDate.ToString()))
                {
                    Txt_Sr_Date.Visibility = ViewStates.Gone;
                }
                else
                {
                    Txt_Sr_Date.Visibility = ViewStates.Visible;
                    Txt_Sr_Date.Text = srrequest.SRDate.Value.ToString("dd/MM/yyyy");
                }

                // The id is hidden only when its string form is blank; otherwise that same string
                // is shown.
                if (string.IsNullOrWhiteSpace(srrequest.SRNumber.ToString()))
                {
                    Txt_SrId.Visibility = ViewStates.Gone;
                }
                else
                {
                    Txt_SrId.Visibility = ViewStates.Visible;
                    Txt_SrId.Text = srrequest.SRNumber.ToString();
                }

                if (string.IsNullOrWhiteSpace(srrequest.CustomerName))
                {
                    Txt_Cname.Visibility = ViewStates.Gone;
                }
                else
                {
                    Txt_Cname.Visibility = ViewStates.Visible;
                    Txt_Cname.Text = srrequest.CustomerName;
                }
                // Invisible rather than Gone keeps the type label's space, so the neighbouring
                // views do not shift.
                if (string.IsNullOrWhiteSpace(srrequest.SRType))
                {
                    Txt_Sr_Type.Visibility = ViewStates.Invisible;
                }
                else
                {
                    Txt_Sr_Type.Visibility = ViewStates.Visible;
                    Txt_Sr_Type.Text = srrequest.SRType;
                }
                if (!string.IsNullOrEmpty(srrequest.PriorityColor))
                {
                    // The icon and the text both take the request's colour, parsed from a string.
                    // The fallback branch uses the app's icon and text colour resources instead.
                    FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Sr_Priority, Resource.String.Quarevik_Digger, srrequest.PriorityColor, 16);
                    Txt_Sr_Priority.SetTextColor(Color.ParseColor(srrequest.PriorityColor));
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(this.Activity, Txt_Sr_Priority, Resource.String.Quarevik_Digger, Resource.Color.FontIcon, 16);
                    Txt_Sr_Priority.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.FontText));
                }
                // The label is hidden only when both values are empty. PriorityText wins over
                // Priority: with PriorityText "" and Priority "High", the label shows "High".
                if (string.IsNullOrEmpty(srrequest.PriorityText) && string.IsNullOrEmpty(srrequest.Priority))
                {
                    Txt_Sr_Priority.Visibility = ViewStates.Invisible;
                }
                else
                {
                    Txt_Sr_Priority.Visibility = ViewStates.Visible;
                    Txt_Sr_Priority.Text = !string.IsNullOrEmpty(srrequest.PriorityText) ? srrequest.PriorityText : srrequest.Priority;
                }
                // The row, its heading label and the value text are hidden or shown together, so
                // no heading is ever left without a description.
                if (string.IsNullOrWhiteSpace(srrequest.Description))
                {
                    Ll_Sr_Description.Visibility = ViewStates.Gone;
                    TxtDescription.Visibility = ViewStates.Gone;
                    Txt_Sr_Description.Visibility = ViewStates.Gone;
                }
                else
                {
                    Ll_Sr_Description.Visibility = ViewStates.Visible;
                    TxtDescription.Visibility = ViewStates.Visible;
                    Txt_Sr_Description.Visibility = ViewStates.Visible;
                    Txt_Sr_Description.Text = srrequest.Description;
                }
                // The lead worker and supervisor rows follow the same pattern: the container and
                // its text are hidden together when the name is blank.
                if (string.IsNullOrWhiteSpace(srrequest.LeadWorker))
                {
                    Ll_Sr_Lead.Visibility = ViewStates.Gone;
                    Txt_Sr_Lead.Visibility = ViewStates.Gone;
                }
                else
                {
                    Ll_Sr_Lead.Visibility = ViewStates.Visible;
                    Txt_Sr_Lead.Text = srrequest.LeadWorker;
                    Txt_Sr_Lead.Visibility = ViewStates.Visible;
                }

                if (string.IsNullOrWhiteSpace(srrequest.Supervisor))
                {
                    Ll_Sr_Sup.Visibility = ViewStates.Gone;
                    Txt_Sr_Sup.Visibility = ViewStates.Gone;
                }
                else
                {
                    Ll_Sr_Sup.Visibility = ViewStates.Visible;
                    Txt_Sr_Sup.Text = srrequest.Supervisor;
                    Txt_Sr_Sup.Visibility = ViewStates.Visible;
                }
                // Only the address container is toggled; the text view inside it is left visible.
                if (string.IsNullOrWhiteSpace(srrequest.IncidentAddress))
                {
                    Ll_Sr_Address.Visibility = ViewStates.Gone;
                }
                else
                {
                    Txt_Address.Text = srrequest.IncidentAddress.ToString();
                    Ll_Sr_Address.Visibility = ViewStates.Visible;
                }
                // The handler is attached here rather than in InitViews, so each SetView call adds
                // one more handler. If SetView ran twice, each tap would toggle twice and end up
                // back where it started.
                Txt_More.Click += delegate
                {
                    try
                    {
                        // Gone means collapsed, so this branch expands. The 20-pixel bottom
                        // padding moves from the inner card layout to the outer card, which places
                        // the spacing below the newly shown section.
                        if (Rl_Show_More.Visibility == ViewStates.Gone)
                        {
                            Txt_More.Background = new FontDrawable(this.Activity, QuarevikFont.Quarevik_Chevron_Top, Color.Gray, 9);
                            Rl_Show_More.Visibility = ViewStates.Visible;
                            ClearPadding(Ll_Card);
                            AddPadding(Rl_Card);
                            // On expand the section fades in to full opacity. On collapse it is
                            // already Gone before the fade to 0 starts, so the fade-out cannot be
                            // seen.
                            Rl_Show_More.Animate().Alpha(1);
                        }
                        else
                        {
                            // Collapsing reverses the expand branch: the downward chevron comes
                            // back and the bottom padding returns to the inner card layout.
                            Txt_More.Background = new FontDrawable(this.Activity, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9);
                            Rl_Show_More.Visibility = ViewStates.Gone;
                            AddPadding(Ll_Card);
                            ClearPadding(Rl_Card);
                            Rl_Show_More.Animate().Alpha(0);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        var msg = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (System.Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// All four sides are set to 0, so any padding the layout gave this view is lost.
        /// </summary>
        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }
        /// <summary>
        /// Only the bottom gets 20, in raw pixels rather than density-independent units; the left,
        /// top and right padding are reset to 0.
        /// </summary>
        public void AddPadding(View view)
        {
            view.SetPadding(0, 0, 0, 20);
        }
    }
}
