/*
 * Android UI helpers for the inspection and non-stock-part screens. The first view holder binds an
 * inspection row, hides empty fields and reports clicks by adapter position. The pager adapter
 * builds three inspection tabs and pushes a refreshed inspection into live fragments, locking
 * edits for closed or cancelled ones. The non-stock adapter and its holder draw part rows with a
 * tick for selected IDs. A nested-scrolling ListView and a helper that turns URLs in an EditText
 * into browser-opening links complete the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Droid.AndroidHelper;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace WelveVo.Droid
{
    /// <summary>
    /// Holds the views of one inspection list row. The three callbacks given to the constructor
    /// receive the row's layout position when clicked, and HideTextView fills the row from one
    /// inspection model.
    /// </summary>
    public class InspectionListAdapterViewHolder : RecyclerView.ViewHolder
    {
        public LinearLayout srRowView;

        private readonly Context ctx;
        public RelativeLayout Rl_Show_More { get; private set; }
        public LinearLayout Ll_Inspection_Address { get; private set; }
        public LinearLayout Ll_Dept { get; private set; }
        public LinearLayout Ll_Card { get; private set; }
        public LinearLayout Ll_Division { get; private set; }
        public LinearLayout Ll_Sr_Lead { get; private set; }
        public LinearLayout Ll_Sr_Sup { get; private set; }
        public LinearLayout Ll_Sr_Description { get; private set; }
        public RelativeLayout Rl_Card { get; private set; }

        public TextView Txt_More { get; private set; }
        public TextView Txt_Type { get; private set; }
        public TextView Txt_Status { get; private set; }
        public TextView Txt_Inspection_number { get; private set; }
        public TextView Txt_Inspection_Date { get; private set; }
        public TextView Txt_Inspection_Status { get; private set; }
        public TextView Txt_Department { get; private set; }
        public TextView Txt_Asset_Number { get; private set; }
        public TextView Txt_Division { get; private set; }
        public TextView Txt_Supervisor { get; private set; }
        public TextView Txt_Lead { get; private set; }
        public TextView Txt_Comment { get; private set; }
        public TextView Txt_Address { get; private set; }
        public TextView Txt_Map { get; set; }



        /// <summary>
        /// Views are looked up first because the icon setup and the click handlers below both use
        /// them. Each handler reads LayoutPosition at click time, not bind time, so a recycled
        /// holder always reports the row it currently shows.
        /// </summary>
        public InspectionListAdapterViewHolder(View itemview, Action<int> listener, Action<int> itemListener, Action<int> mapClick) : base(itemview)
        {
            InitViews(itemview);

            ctx = itemview.Context;
            SetDrawableLeftIcon(ctx);

            // The "more" text reports to listener, a tap anywhere on the row to itemListener, and
            // the map text to mapClick.
            Txt_More.Click += (sender, e) =>
            {
                listener(base.LayoutPosition);
            };

            itemview.Click += (sender, e) =>
            {
                itemListener(base.LayoutPosition);
            };

            Txt_Map.Click += (sender, e) =>
            {
                mapClick(base.LayoutPosition);
            };
        }

        /// <summary>
        /// Every field comes from the inflated row layout, so a missing id leaves that property
        /// null and fails later on first use.
        /// </summary>
        private void InitViews(View itemView)
        {
            Ll_Card = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Card);
            Ll_Division = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Division);
            Ll_Sr_Lead = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Sr_Lead);
            Ll_Sr_Sup = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Sr_Sup);
            srRowView = (LinearLayout)itemView.FindViewById(Resource.Id.linearLayout_otspDetailsList);
            Ll_Sr_Description = (LinearLayout)itemView.FindViewById(Resource.Id.Ll_Sr_Description);
            Ll_Dept = itemView.FindViewById<LinearLayout>(Resource.Id.Ll_Dept);
            Rl_Show_More = itemView.FindViewById<RelativeLayout>(Resource.Id.Rl_Show_More);
            Rl_Card = itemView.FindViewById<RelativeLayout>(Resource.Id.Rl_Card);
            Txt_Type = itemView.FindViewById<TextView>(Resource.Id.Txt_Type);
            Txt_Status = itemView.FindViewById<TextView>(Resource.Id.Txt_Status);
            Txt_More = itemView.FindViewById<TextView>(Resource.Id.Txt_More);
            Txt_Inspection_number = itemView.FindViewById<TextView>(Resource.Id.Txt_Inspection_number);
            Txt_Inspection_Date = itemView.FindViewById<TextView>(Resource.Id.Txt_Inspection_Date);
            // Txt_Inspection_Status and Txt_Status resolve the same id, so both properties refer
            // to one view.
            Txt_Inspection_Status = itemView.FindViewById<TextView>(Resource.Id.Txt_Status);
            Txt_Department = itemView.FindViewById<TextView>(Resource.Id.Txt_Department);
            Txt_Asset_Number = itemView.FindViewById<TextView>(Resource.Id.Txt_Asset_Number);
            Txt_Division = itemView.FindViewById<TextView>(Resource.Id.Txt_Division);
            Txt_Supervisor = itemView.FindViewById<TextView>(Resource.Id.Txt_Supervisor);
            Txt_Lead = itemView.FindViewById<TextView>(Resource.Id.Txt_Lead);
            Txt_Comment = itemView.FindViewById<TextView>(Resource.Id.Txt_Comment);
            Ll_Inspection_Address = itemView.FindViewById<LinearLayout>(Resource.Id.Ll_Inspection_Address);
            Txt_Address = itemView.FindViewById<TextView>(Resource.Id.Txt_Address);
            Txt_Map = itemView.FindViewById<TextView>(Resource.Id.Txt_Map);

            // Gives the "more" text and the card the selectable background colour resource.
            Txt_More.SetBackgroundResource(Resource.Color.amp_selectable_black_w);
            Rl_Card.SetBackgroundResource(Resource.Color.amp_selectable_black_w);

        }
        /// <summary>
        /// Puts an icon-font glyph, 16 units in size, to the left of each label. The map link uses
        /// the primary colour and every other label the 70% black colour.
        /// </summary>
        private void SetDrawableLeftIcon(Android.Content.Context ctx)
        {
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Map, Resource.String.map, Resource.Color.primaryColor, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Address, Resource.String.map, Resource.Color.black_op70, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Type, Resource.String.information, Resource.Color.black_op70, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Asset_Number, Resource.String.assetID, Resource.Color.black_op70, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Department, Resource.String.department, Resource.Color.black_op70, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Division, Resource.String.department, Resource.Color.black_op70, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Inspection_Date, Resource.String.calendar, Resource.Color.black_op70, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Lead, Resource.String.lead, Resource.Color.black_op70, 16, "quarevik.ttf");
            FontIcons.SetDrawableLeftIcon(ctx, Txt_Supervisor, Resource.String.supervisor, Resource.Color.black_op70, 16, "quarevik.ttf");
        }

        /// <summary>
        /// Fills the row and sets visibility field by field. Invisible keeps a field's space in the
        /// layout and Gone collapses it, so number, status and asset keep the row's shape while the
        /// optional detail lines drop out.
        /// </summary>
        public void HideTextView(Models.Inspection.InspectionListVM inspectionItem)
        {
            if (!string.IsNullOrWhiteSpace(inspectionItem.InspectionNumber))
            {
                Txt_Inspection_number.Visibility = ViewStates.Visible;
                Txt_Inspection_number.Text = inspectionItem.InspectionNumber;
            }
            else
            {
                Txt_Inspection_number.Visibility = ViewStates.Invisible;
            }
            if (!string.IsNullOrWhiteSpace(inspectionItem.InspectionStatus))
            {
                Txt_Status.Visibility = ViewStates.Visible;
                // Only the first three characters of the status are shown, e.g. "Open" shows as
                // "Ope".
                Txt_Status.Text = inspectionItem.InspectionStatus.Substring(0, 3);
            }
            else
            {
                Txt_Status.Visibility = ViewStates.Invisible;
            }

            // ParseColor takes a colour string such as "#FF0000". With a colour the badge is
            // tinted with it and gets white text; without one it falls back to a white badge with
            // black text.
            if (!String.IsNullOrEmpty(inspectionItem.InspectionStatusColor))
            {
                Txt_Status.BackgroundTintList = ColorStateList.ValueOf(Color.ParseColor(inspectionItem.InspectionStatusColor));
                Txt_Status.SetTextColor(ColorStateList.ValueOf(Color.White));
            }
            else
            {
                Txt_Status.BackgroundTintList = ColorStateList.ValueOf(Color.White);
                Txt_Status.SetTextColor(ColorStateList.ValueOf(Color.Black));
            }

            // A null nullable date turns into an empty string, so this branch runs exactly when
            // the date has no value, and .Value below is read only when one is present.
            if (string.IsNullOrWhiteSpace(inspectionItem.InspectionDate.ToString()))
            {
                Txt_Inspection_Date.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Inspection_Date.Visibility = ViewStates.Visible;
                // Dates show day first, e.g. 5 March 2024 becomes "05/03/2024".
                Txt_Inspection_Date.Text = inspectionItem.InspectionDate.Value.ToString("dd/MM/yyyy");
            }
            if (string.IsNullOrWhiteSpace(inspectionItem.InspectionTypeName))
            {
                Txt_Type.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Type.Text = inspectionItem.InspectionTypeName;
                Txt_Type.Visibility = ViewStates.Visible;
            }
            if (string.IsNullOrWhiteSpace(inspectionItem.ParentDivision))
            {
                Ll_Dept.Visibility = ViewStates.Gone;
            }
            else
            {
                Ll_Dept.Visibility = ViewStates.Visible;
                Txt_Department.Text = inspectionItem.ParentDivision;
            }
            if (string.IsNullOrWhiteSpace(inspectionItem.Division))
            {
                Ll_Division.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Division.Text = inspectionItem.Division;
                Ll_Division.Visibility = ViewStates.Visible;
            }
            // SupervisorName drives the Ll_Sr_Lead container and LeadWorkerName drives Ll_Sr_Sup,
            // as the code stands.
            if (string.IsNullOrWhiteSpace(inspectionItem.SupervisorName))
            {
                Ll_Sr_Lead.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Supervisor.Text = inspectionItem.SupervisorName;
                Ll_Sr_Lead.Visibility = ViewStates.Visible;
            }
            if (string.IsNullOrWhiteSpace(inspectionItem.LeadWorkerName))
            {
                Ll_Sr_Sup.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Lead.Text = inspectionItem.LeadWorkerName;
                Ll_Sr_Sup.Visibility = ViewStates.Visible;
            }
            if (string.IsNullOrWhiteSpace(inspectionItem.Comments))
            {
                Ll_Sr_Description.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Comment.Text = inspectionItem.Comments;
                Ll_Sr_Description.Visibility = ViewStates.Visible;
            }

            // The address text and its container are hidden or shown together.
            if (string.IsNullOrWhiteSpace(inspectionItem.AssetAddress))
            {
                Txt_Address.Visibility = ViewStates.Gone;
                Ll_Inspection_Address.Visibility = ViewStates.Gone;
            }
            else
            {
                Txt_Address.Visibility = ViewStates.Visible;
                Txt_Address.Text = inspectionItem.AssetAddress;
                Ll_Inspection_Address.Visibility = ViewStates.Visible;
            }

            // The inspection's own asset name takes precedence. The linked Asset's name is used
            // only when that is blank, and the field turns invisible when both are missing.
            if (!string.IsNullOrWhiteSpace(inspectionItem.InspectionAssetName))
            {
                Txt_Asset_Number.Text = inspectionItem.InspectionAssetName;
                Txt_Asset_Number.Visibility = ViewStates.Visible;
            }
            else if (inspectionItem.Asset != null && !string.IsNullOrWhiteSpace(inspectionItem.Asset.AssetName))
            {
                Txt_Asset_Number.Text = inspectionItem.Asset.AssetName;
                Txt_Asset_Number.Visibility = ViewStates.Visible;
            }
            else
            {
                Txt_Asset_Number.Visibility = ViewStates.Invisible;
            }

            // The map link collapses entirely when the map is not enabled for the item.
            Txt_Map.Visibility = inspectionItem.IsMapEnabled ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// SetPadding takes pixels; this removes all padding.
        /// </summary>
        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }

        /// <summary>
        /// Leaves only a 20-pixel bottom padding and clears the other three sides.
        /// </summary>
        public void AddPadding(View view)
        {
            view.SetPadding(0, 0, 0, 20);
        }

    }

    /// <summary>
    /// Serves the inspection detail tabs from one shared InspectionVM. canEdit is derived from the
    /// status and passed to every fragment it creates or refreshes.
    /// </summary>
    public class InspectionPagesAdapter : Android.Support.V4.App.FragmentStatePagerAdapter
    {
        int nOfTabs;
        public Models.Inspection.InspectionVM inspectionVM;
        /// <summary>
        /// Statuses are lower-cased before matching and must equal an entry exactly, e.g. "Closed"
        /// becomes "closed", is not in the list, and stays editable.
        /// </summary>
        private string[] disableStatusList = new string[] { "close", "cancel" };
        private bool canEdit = true;
        bool isUserAllowed;
        public InspectionPagesAdapter(Android.Support.V4.App.FragmentManager fm, Models.Inspection.InspectionVM _inspectionVM, int nOfTabs, bool isUserAllowed) : base(fm)
        {
            // get the number of tabs from constructor
            this.isUserAllowed = isUserAllowed;
            this.nOfTabs = nOfTabs;
            inspectionVM = _inspectionVM;
            // Reads InspectionStatus, so the model must carry a status when the adapter is built.
            canEdit = !disableStatusList.Contains(inspectionVM.InspectionStatus.ToLower());
        }
        /// <summary>
        /// The tab count comes from the caller rather than from the three cases in GetItem;
        /// positions past 2 fall back to the info tab.
        /// </summary>
        public override int Count
        {
            get { return nOfTabs; }
        }

        /// <summary>
        /// Called for each live fragment after NotifyDataSetChanged. Known fragment types get the
        /// current model and edit flag and keep their place through the base result. Any other
        /// fragment, or a failed update, returns PositionNone so the pager destroys and rebuilds it
        /// through GetItem.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object @object)
        {
            try
            {

                if (@object is InspectionInfoFragment k)
                {
                    k.UpdateInspection(inspectionVM, canEdit);
                }
                else if (@object is AssetWOFragment t)
                {
                    t.UpdateInspection(inspectionVM, canEdit);
                }
                else if (@object is InspectionUDFFragment udf)
                {
                    udf.UpdateInspection(inspectionVM,canEdit);
                }
                else { return PositionNone; }

            }
            catch (Exception ex)
            {
                QuarevikAMExceptionHelper.Handle(ex);
                return PositionNone;
            }

            return base.GetItemPosition(@object);
        }

        //System fragment is obsolete use android implementation 
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            // Position 0 is the info tab, 1 the attributes (UDF) tab and 2 the work-order list.
            // The first two also get isUserAllowed; the work-order tab gets only canEdit.
            switch (position)
            {
                case 0:
                    //Inspection Info
                    return new InspectionInfoFragment(inspectionVM, canEdit, isUserAllowed);
                case 1:
                    // Inspection Attributes
                    return new InspectionUDFFragment(inspectionVM, canEdit, isUserAllowed);

                case 2:
                    // The work-order fragment is given the tag "InspectionDetailFragment" and
                    // nulls for its first and fourth arguments.
                    return new AssetWOFragment(null, "InspectionDetailFragment", inspectionVM, null, canEdit);
                default:
                    return new InspectionInfoFragment(inspectionVM, canEdit, isUserAllowed);
            }
        }
        /// <summary>
        /// Tab titles are looked up as captions by section and key, in the same order as GetItem,
        /// and any other position gets an empty title.
        /// </summary>
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "BtnDetails"));

                case 1:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Inspection", "LblAttributes"));

                case 2:
                    //Work Orders
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "LblWorkOrder"));

                default:
                    return new Java.Lang.String("");
            }
        }

        /// <summary>
        /// Swaps in a refreshed inspection and recomputes canEdit before notifying, so
        /// GetItemPosition pushes the new state into the fragments already on screen.
        /// </summary>
        internal void UpdateInspection(Models.Inspection.InspectionVM inspectionVM)
        {
            this.inspectionVM = inspectionVM;
            canEdit = !disableStatusList.Contains(inspectionVM.InspectionStatus.ToLower());
            this.NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Lists non-stock parts. Rows whose PartID is in selectedId are drawn ticked, and a row tap
    /// raises ItemClick with its layout position. Callers are expected to keep selectedId and
    /// rebind.
    /// </summary>
    public class NonStockPartsAdapter : RecyclerView.Adapter
    {
        Activity activity;
        List<NonStockPartVM> list;
        public List<int> selectedId = new List<int>();
        public int WOID;
        public event EventHandler<int> ItemClick;

        public NonStockPartsAdapter(Activity _activity, List<NonStockPartVM> _list)
        {
            activity = _activity;
            list = _list;
        }

        public override int ItemCount => list.Count;

        /// <summary>
        /// The item id is the position itself, so ids follow the position rather than the part.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Replaces the list reference and redraws every row; an error is logged and shown to the
        /// user as a dialog.
        /// </summary>
        public void UpdateList(List<NonStockPartVM> _list)
        {
            try
            {
                list = _list;
                NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, Helpers.QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Fills the row texts and then picks the tick style. Membership in selectedId is by
        /// PartID, so the tick follows the part even if its position changes. Any failure is
        /// reported in an error dialog instead of being thrown.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            AddNonStockPartListAdapterViewHolder vh = holder as AddNonStockPartListAdapterViewHolder;
            NonStockPartVM item = default(NonStockPartVM);

            try
            {
                item = list[position];
                vh.txtNonStockNumber.Text = item.PartNumber;
                vh.txtNonStockName.Text = item.PartName;
                vh.txtManufacturer.Text = item.Manufacturer;

                if (selectedId.Contains(item.PartID))
                {
                    // Selected: a white tick glyph plus rounded style type 0.
                    FontIcons.SetDrawableLeftIcon(activity, vh.txtTick, Resource.String.tick, Resource.Color.white, 20, "quarevik.ttf");
                    CustomColor.SetRoundedTextView(activity, vh.txtTick, ShapeType.Oval, radius: 1, strokeColor: Resource.Color.amp_selectable_black_w, type: 0);
                }
                else
                {
                    // Unselected: the compound drawables are cleared so a recycled row loses an
                    // earlier tick, and style type 1 is applied.
                    vh.txtTick.SetCompoundDrawables(null, null, null, null);
                    CustomColor.SetRoundedTextView(activity, vh.txtTick, ShapeType.Oval, radius: 1, strokeColor: Resource.Color.amp_selectable_black_w, type: 1);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, Helpers.QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Inflates the row without attaching it to the parent, as RecyclerView requires. If
        /// inflation fails the error is shown and null is returned.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            AddNonStockPartListAdapterViewHolder vh = null;
            try
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.listRow_nonStockPars_list, parent, false);
                vh = new AddNonStockPartListAdapterViewHolder(itemView, OnClick);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(activity, message, Helpers.QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return vh;
        }

        /// <summary>
        /// Forwards the holder's position to subscribers; with none attached the click does
        /// nothing.
        /// </summary>
        void OnClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }

    }

    /// <summary>
    /// Looks up the four row views and reports taps on the whole row by layout position.
    /// </summary>
    public class AddNonStockPartListAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView txtNonStockNumber { get; set; }
        public TextView txtNonStockName { get; set; }
        public TextView txtManufacturer { get; set; }
        public TextView txtTick { get; set; }

        public AddNonStockPartListAdapterViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            txtNonStockNumber = itemview.FindViewById<TextView>(Resource.Id.txtNonStockNumber);
            txtNonStockName = itemview.FindViewById<TextView>(Resource.Id.txtNonStockName);
            txtManufacturer = itemview.FindViewById<TextView>(Resource.Id.txtManufacturer);
            txtTick = itemview.FindViewById<TextView>(Resource.Id.txtTick);

            itemview.Click += (sender, e) =>
            {
                listener(base.LayoutPosition);
            };

            // Starts every new row in the unselected look, the same as the unselected branch of
            // OnBindViewHolder.
            txtTick.SetCompoundDrawables(null, null, null, null);
            CustomColor.SetRoundedTextView(itemview.Context, txtTick, ShapeType.Oval, radius: 1, strokeColor: Resource.Color.amp_selectable_black_w, type: 1);

        }
    }

    /// <summary>
    /// A ListView that keeps its own scrolling inside a scrolling parent by taking every touch
    /// itself and asking the parent not to intercept while it is scrolled down.
    /// </summary>
    public class BottomSheetListViewHelper : ListView
    {
        public BottomSheetListViewHelper(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Returning true routes all touch events to this view's OnTouchEvent rather than to its
        /// child rows.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return true;
        }

        /// <summary>
        /// When the list reports it can scroll, the parent is told not to intercept the rest of the
        /// gesture, so the drag scrolls the list instead of moving the parent. Errors return false,
        /// which marks the event as not handled.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent ev)
        {
            try
            {
                if (canScrollVertically(this))
                {
                    
                        Parent.RequestDisallowInterceptTouchEvent(true);
                }
                return base.OnTouchEvent(ev);

            }
            catch(Exception)
            {
                return false;
            }
            
        }

        /// <summary>
        /// A list with no children reports false.
        /// </summary>
        public bool canScrollVertically(AbsListView view)
        {
            try
            {
                bool canScroll = false;
                if (view != null && view.ChildCount > 0)
                {
                    // True once the list has left its top, either because the first visible row is
                    // not item 0 or because the first child is offset, e.g. after scrolling down
                    // by half a row.
                    bool originalPosition = (view.FirstVisiblePosition != 0 || view.GetChildAt(0).Top != 0);
                    // This also requires originalPosition, so the final result matches
                    // originalPosition whenever there are children.
                    bool canScrollDown = (originalPosition && view.LastVisiblePosition == view.ChildCount);
                    if (originalPosition || canScrollDown)
                        canScroll = true;
                }
                return canScroll;
            }
            catch (Exception)
            {
                return false;
            }
        }


    }

    /// <summary>
    /// Makes web addresses inside an EditText tappable and opens them through CustomURLSpan.
    /// </summary>
    public static class CustomUrlHelper
    {
        public static void AddHyperLinks(EditText _edt)
        {
            //Click on a Link open web Site
            try
            {

                // Linkify marks the web URLs in a copy of the text. Each default URLSpan is then
                // swapped for a CustomURLSpan over the same range, and the text with the link
                // movement method is put back on the field.
                var span = new Android.Text.SpannableStringBuilder(_edt.Text);
                Android.Text.Util.Linkify.AddLinks(span, Android.Text.Util.MatchOptions.WebUrls);
                foreach (Android.Text.Style.URLSpan url in span.GetSpans(0, span.Length(), Java.Lang.Class.FromType(typeof(Android.Text.Style.URLSpan))))
                {
                    int start = span.GetSpanStart(url);
                    int end = span.GetSpanEnd(url);
                    span.RemoveSpan(url);
                    span.SetSpan(new CustomURLSpan(url.URL), start, end, Android.Text.SpanTypes.InclusiveInclusive);
                    // Runs inside the loop, so text without any URL is never reset and gets no
                    // movement method, although the flags below are still applied.
                    _edt.SetText(span, TextView.BufferType.Normal);
                    _edt.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                }
                // Turning off focus while keeping the field enabled and clickable lets taps reach
                // the links instead of starting an edit. Single-line mode is switched off so long
                // text wraps.
                _edt.Focusable = false;
                _edt.Enabled = true;
                _edt.Clickable = true;
                _edt.LinksClickable = true;
                _edt.SetSingleLine(false);

            }
            catch (Java.Lang.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// A URLSpan that keeps its target and opens it through Xamarin.Essentials when tapped.
        /// </summary>
        public class CustomURLSpan : Android.Text.Style.URLSpan
        {
            readonly string mTargetURL;

            public CustomURLSpan(string _url) : base(_url)
            {
                mTargetURL = _url;
            }

            /// <summary>
            /// Marked async void because the override must return void, so the open call is awaited
            /// inside it.
            /// </summary>
            public override async void OnClick(View widget)
            {
                await OnURLClick();
            }

            /// <summary>
            /// An empty target is ignored. SystemPreferred launch mode lets the platform choose its
            /// preferred browser presentation.
            /// </summary>
            async System.Threading.Tasks.Task OnURLClick()
            {
                //On URL link clicked
                if (!string.IsNullOrEmpty(mTargetURL))
                {
                    // Open URL in web browser
                    await Xamarin.Essentials.Browser.OpenAsync(mTargetURL, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                }
            }
        }



    }
}
