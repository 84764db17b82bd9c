/*
 * Binds a list of work order view models to rows of a RecyclerView. Each bind first recomputes the
 * item's map-availability flag. It then fills the status badge, date, type and priority, and shows
 * or hides each detail section depending on whether its data is present. Expansion of a row's
 * extra details is driven by the WOID set in viewIds, unless woFromAsset forces the collapsed
 * layout. Clicks arrive from each ViewHolder as positions and are re-raised as the adapter's three
 * events. Any exception during creation or binding is shown in an error dialog instead of
 * propagating.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.WorkOrder;
using System;
using System.Collections.Generic;
using View = Android.Views.View;

namespace WelveVo.Droid
{
    public class WorkOrderListAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Holds the caller's list reference; UpdateList swaps it for another list.
        /// </summary>
        IList<WorkOrderListVM> workOrders;
        Activity context;
        /// <summary>
        /// woFromAsset is read on every bind, so changing it affects rows only as they are rebound.
        /// </summary>
        public bool woFromAsset, mapViewEnabled;
        /// <summary>
        /// WOIDs of rows whose detail section is expanded. It is matched by ID rather than by
        /// position, so expansion follows the work order when the list is replaced.
        /// </summary>
        public List<int> viewIds = new List<int>();

        /// <summary>
        /// Each event carries the clicked row's position. ItemClick fires from the more-detail
        /// text, woClick from the whole row, and mapClick from the address pin.
        /// </summary>
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> woClick;
        public event EventHandler<int> mapClick;

        public WorkOrderListAdapter(Activity _context, IList<WorkOrderListVM> _workOrders, bool _mapViewEnabled = false)
        {
            context = _context;
            workOrders = _workOrders;
            mapViewEnabled = _mapViewEnabled;
        }

        public override int ItemCount => workOrders.Count;

        /// <summary>
        /// Every branch below sets both visibility and content, because recycled holders keep
        /// whatever the previous item left in them. If an exception is thrown partway through, the
        /// row stays partly bound and a dialog is shown.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ViewHolder viewHolder = holder as ViewHolder;
            try
            {
                // Runs first so that IsMapEnabed is current when the pin's visibility is set at
                // the end.
                MapEnabled(position);
                // The badge prefers the status initial over the full status and keeps at most
                // three upper-cased characters. For example, "Open" becomes "OPE" and "ok" becomes
                // "OK".
                if (!string.IsNullOrWhiteSpace(workOrders[position].WOStatusInitial))
                {
                    viewHolder.txt_status.Visibility = ViewStates.Visible;
                    viewHolder.txt_status.Text = (workOrders[position].WOStatusInitial.Length > 3) ? workOrders[position].WOStatusInitial.Substring(0, 3).ToUpper() : workOrders[position].WOStatusInitial.ToUpper();
                }
                else if (!string.IsNullOrWhiteSpace(workOrders[position].WOStatus))
                {
                    viewHolder.txt_status.Text = (workOrders[position].WOStatus.Length > 3) ? workOrders[position].WOStatus.Substring(0, 3).ToUpper() : workOrders[position].WOStatus.ToUpper();
                    viewHolder.txt_status.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Reached when both values are null or whitespace; Invisible keeps the badge's
                    // space in the row.
                    viewHolder.txt_status.Text = workOrders[position].WOStatus == null ? string.Empty : (workOrders[position].WOStatus.Length > 3) ? workOrders[position].WOStatus.Substring(0, 3).ToUpper() : workOrders[position].WOStatus.ToUpper();
                    viewHolder.txt_status.Visibility = ViewStates.Invisible;
                }

                // The empty check skips parsing. TryParseColor returns false for any string that
                // Color.ParseColor rejects.
                if (!string.IsNullOrEmpty(workOrders[position].WOStatusColor) && TryParseColor(workOrders[position].WOStatusColor, out Color statusColor))
                {
                    // A malformed string such as "red1" is treated like an empty one and uses
                    // the white badge below.
                    viewHolder.txt_status.BackgroundTintList = ColorStateList.ValueOf(statusColor);
                    viewHolder.txt_status.SetTextColor(ColorStateList.ValueOf(Android.Graphics.Color.White));
                }
                else
                {
                    viewHolder.txt_status.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.White);
                    viewHolder.txt_status.SetTextColor(ColorStateList.ValueOf(Android.Graphics.Color.Black));
                }

                viewHolder.txt_task.Text = workOrders[position].WOMainTask;
                viewHolder.txt_number.Text = workOrders[position].WONumber;
                // Uses the current culture's short date format. Invisible, unlike Gone, keeps the
                // space reserved so the row does not shift.
                if (workOrders[position].WODate.HasValue)
                {
                    viewHolder.txt_date.Visibility = viewHolder.txt_date.Visibility = ViewStates.Visible;
                    viewHolder.txt_date.Text = workOrders[position].WODate == null ? string.Empty : workOrders[position].WODate.Value.ToShortDateString();
                }
                else
                {
                    viewHolder.txt_date.Visibility = viewHolder.txt_date.Visibility = ViewStates.Invisible;
                }

                if (!string.IsNullOrEmpty(workOrders[position].WOType))
                {
                    viewHolder.txt_type.Visibility = ViewStates.Visible;
                    viewHolder.txt_type.Text = workOrders[position].WOType;
                }
                else
                {
                    viewHolder.txt_type.Visibility = ViewStates.Invisible;
                }

                // On success, the raw string goes to FontIcons for the icon and the parsed color
                // tints the text. Otherwise both are reset to blue, so a recycled row does not
                // keep the previous item's priority color.
                if(!string.IsNullOrEmpty(workOrders[position].WOPriorityColor) && TryParseColor(workOrders[position].WOPriorityColor, out Color priorityColor))
                {
                    FontIcons.SetDrawableLeftIcon(context, viewHolder.txt_priority, Resource.Drawable.drawabletype_icowarning, workOrders[position].WOPriorityColor, 16);
                    viewHolder.txt_priority.SetTextColor(priorityColor);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(context, viewHolder.txt_priority, Resource.Drawable.drawabletype_icowarning, Resource.Color.blue, 16);
                    viewHolder.txt_priority.SetTextColor(CustomColor.GetColor(context, Resource.Color.blue_dark));
                }
               
                // Hidden only when both values are empty; WOPriorityText wins when both are set.
                if (string.IsNullOrEmpty(workOrders[position].WOPriorityText) && string.IsNullOrEmpty(workOrders[position].WOPriority))
                {
                    viewHolder.txt_priority.Visibility = ViewStates.Invisible;
                }
                else
                { 
                    viewHolder.txt_priority.Visibility = ViewStates.Visible;
                    viewHolder.txt_priority.Text = !string.IsNullOrEmpty(workOrders[position].WOPriorityText) ? workOrders[position].WOPriorityText : workOrders[position].WOPriority; 
                }
                // Unlike the fields above, detail sections use Gone, so empty ones take no space.
                if (!string.IsNullOrEmpty(workOrders[position].WOAddress))
                {
                    viewHolder.rel_wo_address.Visibility = ViewStates.Visible;
                    viewHolder.txt_address.Text = workOrders[position].WOAddress;
                }
                else
                {
                    viewHolder.rel_wo_address.Visibility = ViewStates.Gone;
                }

                if (!string.IsNullOrEmpty(workOrders[position].ParentDivision))
                {
                    viewHolder.rel_wo_Dept.Visibility = ViewStates.Visible;
                    viewHolder.txt_dept.Text = workOrders[position].ParentDivision;
                }
                else
                {
                    viewHolder.rel_wo_Dept.Visibility = ViewStates.Gone;
                }
                // A null IncompleteAsset hides the section just like an empty name.
                if (workOrders[position].IncompleteAsset != null && !string.IsNullOrEmpty(workOrders[position].IncompleteAsset.AssetName))
                {
                    viewHolder.rel_wo_Asset.Visibility = ViewStates.Visible;
                    viewHolder.txt_asset.Text = workOrders[position].IncompleteAsset.AssetName;
                }
                else
                {
                    viewHolder.rel_wo_Asset.Visibility = ViewStates.Gone;
                }
                if (!string.IsNullOrEmpty(workOrders[position].Supervisor))
                {
                    viewHolder.rel_wo_sup.Visibility = ViewStates.Visible;
                    viewHolder.txt_sup.Text = workOrders[position].Supervisor;
                }
                else
                {
                    viewHolder.rel_wo_sup.Visibility = ViewStates.Gone;
                }
                if (!string.IsNullOrEmpty(workOrders[position].Leadworker))
                {
                    viewHolder.rel_wo_lead.Visibility = ViewStates.Visible;
                    viewHolder.txt_lead.Text = workOrders[position].Leadworker;
                }
                else
                {
                    viewHolder.rel_wo_lead.Visibility = ViewStates.Gone;
                }
                // The value and its label are shown or hidden together.
                if (!string.IsNullOrEmpty(workOrders[position].WODescription))
                {
                    viewHolder.txt_desc.Visibility = ViewStates.Visible;
                    viewHolder.Lbl_desc.Visibility = ViewStates.Visible;
                    viewHolder.txt_desc.Text = workOrders[position].WODescription;
                }
                else
                {
                    viewHolder.txt_desc.Visibility = ViewStates.Gone;
                    viewHolder.Lbl_desc.Visibility = ViewStates.Gone;
                }
                // From an asset, the row is always collapsed with a right chevron and no padding.
                // Otherwise an expanded row shows an up chevron with no padding. A collapsed row
                // shows a down chevron and gets 20 pixels of top padding.
                if (woFromAsset)
                {
                    viewHolder.txt_more_detail.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Right2, Color.Gray, 9);
                    viewHolder.linear_show_more.Visibility = ViewStates.Gone;
                    ClearPadding(viewHolder.linear_show_more);
                }
                else
                {
                    if (viewIds.Contains(workOrders[position].WOID))
                    {
                        viewHolder.txt_more_detail.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Top, Color.Gray, 9);
                        viewHolder.linear_show_more.Visibility = ViewStates.Visible;
                        ClearPadding(viewHolder.linear_show_more);
                    }
                    else
                    {
                        viewHolder.txt_more_detail.Background = new FontDrawable(context, QuarevikFont.Quarevik_Chevron_Bottom, Color.Gray, 9);
                        viewHolder.linear_show_more.Visibility = ViewStates.Gone;
                        AddPadding(viewHolder.linear_show_more);
                    }
                }
                // Shows the pin only when the flag computed by MapEnabled is true.
                viewHolder.txt_address_pin.Visibility = workOrders[position].IsMapEnabed == true ? ViewStates.Visible : ViewStates.Gone;
             
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Writes the result onto the model itself, so the flag stays on the list item after
        /// binding. The three sources are checked in order: an asset with a ShapeFileId and a
        /// non-empty UniqueValue, then the asset's address with both coordinates, then the work
        /// order's own address with both coordinates. For example, an asset without a ShapeFileId
        /// but with a latitude and longitude still enables the map through the second branch.
        /// </summary>
        private void MapEnabled(int position)
        {
            try
            {
                if (workOrders[position].IncompleteAsset != null && workOrders[position].IncompleteAsset.ShapeFileId != null && (workOrders[position].IncompleteAsset.UniqueValue != null && workOrders[position].IncompleteAsset.UniqueValue != ""))
                {
                    workOrders[position].IsMapEnabed = true;
                }
                else if (workOrders[position].IncompleteAsset != null && workOrders[position].IncompleteAsset.Address != null && workOrders[position].IncompleteAsset.Address.Latitude != null && workOrders[position].IncompleteAsset.Address.Longitude != null)
                {
                    workOrders[position].IsMapEnabed = true;
                }
                else if (workOrders[position].Address != null && workOrders[position].Address.Latitude != null && workOrders[position].Address.Longitude != null)
                {
                    workOrders[position].IsMapEnabed = true;
                }
                else
                {
                    workOrders[position].IsMapEnabed = false;
                }
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Turns a ParseColor exception into false. The white fallback is never used by callers,
        /// since they only read the color on success.
        /// </summary>
        private static bool TryParseColor(string value, out Color color)
        {
            try
            {
                color = Color.ParseColor(value);
                return true;
            }
            catch (Exception)
            {
                color = Color.White;
                return false;
            }
        }

        public void ClearPadding(View view)
        {
            view.SetPadding(0, 0, 0, 0);
        }

        public void AddPadding(View view)
        {
            // SetPadding takes pixels, so the 20 is not scaled for screen density.
            view.SetPadding(0, 20, 0, 0);
        }

        /// <summary>
        /// Replaces the whole list and rebinds every visible row. viewIds is left untouched, so
        /// expanded WOIDs stay expanded.
        /// </summary>
        internal void UpdateList(List<WorkOrderListVM> list)
        {
            workOrders = list;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Inflates with attachToRoot false, because RecyclerView attaches the row itself. The
        /// three private relays become the holder's click callbacks. If inflation throws, the error
        /// is shown and viewHolder stays null.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            ViewHolder viewHolder = null;
            try
            {
                viewHolder = new ViewHolder(LayoutInflater.From(parent.Context).
                              Inflate(Resource.Layout.WorkOrderListItem, parent, false), OnClick, WOClick, MapClick);
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return viewHolder;
        }

        /// <summary>
        /// The null-conditional makes a click with no subscribers a no-op; the same holds for the
        /// two relays below.
        /// </summary>
        void OnClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }

        private void WOClick(int obj)
        {
            woClick?.Invoke(this, obj);
        }

        private void MapClick(int obj)
        {
            mapClick?.Invoke(this, obj);
        }
    }
}
