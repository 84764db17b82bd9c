/*
 * Builds a screen where a user picks a warehouse part number and serial number for each row of a
 * part transaction, then saves or hands back those picks by transaction type. OnCreateView reads
 * the `collectedParts` argument, sets up the toolbar and builds one row of two tappable cells per
 * requested row. OnActivityCreated loads `CollectPartList` from the warehouse service, which later
 * feeds the bottom-sheet pickers and the lookups that fill the paired cell. Tapping Done reads
 * every row back into detail lists and goes through `SaveCollectPartsDetail`. Each branch either
 * posts to the warehouse service, updates the host activity, or just navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using FluentValidation.Results;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;
using WelveVo.Services;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// Row and picker state is kept in fields shared across the click handlers. So a cell tap, the
    /// bottom-sheet Done handler and the save path all act on the same selected cells and loaded
    /// part list.
    /// </summary>
    public class CollectPartsDetailFragment : BaseListFragment
    {
        ProgressDialog progress;
        /// <summary>
        /// One horizontal layout per row, in row order. `GenerateIssueDetails` and
        /// `GenerateReceiveDetails` rebuild the detail lists by walking this list and finding cells
        /// by their numeric IDs.
        /// </summary>
        private List<LinearLayout> CollectPartsDetailCell;
        private TextView serialNumberLabel;
        private TextView warehousePartLabel1;
        private TextView warehousePartLabel2;
        /// <summary>
        /// Tells the bottom-sheet Done handler which picker the user opened. 1 means the
        /// serial-number cell was tapped and 2 means the warehouse-part cell; the initial 0 makes
        /// Done change nothing.
        /// </summary>
        private int clickedItem = 0;
        private TextView bottomSheetDone;
        /// <summary>
        /// These two hold the serial and warehouse cells of the row last tapped. The Done handler
        /// and the two `On...Changed` methods write into them.
        /// </summary>
        private TextView txtSerialNumber;
        private TextView txtWareHouseNumber;
        /// <summary>
        /// Rebuilt by `SetLayout` on every cell tap, so each open shows pickers built from the
        /// current `CollectPartList`.
        /// </summary>
        private BottomSheetDialog Dialog;
        private NumberPicker serialnumber_picker;
        private NumberPicker warehousepartnumber_picker;
        private WarehouseInventoryService warehouseService;
        /// <summary>
        /// Deserialized from the fragment arguments in OnCreateView. It supplies the row count,
        /// prefill values, transaction type and IDs used by the rest of the class.
        /// </summary>
        private CollectedPartDetails collectedParts;
        private QuarevikValidator<UpdateInventoryVM> updateInventoryValidator = new QuarevikValidator<UpdateInventoryVM>();
        /// <summary>
        /// Shared by `ReceivePart` and `IssuePart`, which fill its receive or issue details before
        /// `UpdateTransaction` validates and posts it.
        /// </summary>
        private UpdateInventoryVM UpdateInventoryVM = new UpdateInventoryVM();
        public PartDetailVM PartDetails = new PartDetailVM();
        /// <summary>
        /// Receives both detail lists in `UpdateTransferEntity`, but it is validated before they
        /// are assigned.
        /// </summary>
        private PartTransferVM partTransferVM = new PartTransferVM();
        private QuarevikValidator<PartTransferVM> transferPartValidator = new QuarevikValidator<PartTransferVM>();
        
        private LinearLayout mainLayout;
        private AppCompatActivity activity;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private TextView emptyView;
        private ProgressBar progressBar;
        /// <summary>
        /// Starts empty and is replaced by `RefreshView`. Until that load finishes, the pickers
        /// built in `SetLayout` hold only the blank first entry.
        /// </summary>
        private List<CollectPartDTO> CollectPartList = new List<CollectPartDTO>();
        private TextView Btn_Done;
        
        public CollectPartsDetailFragment()
        {
            // Uses the service's shared `Instance`, so every fragment of this type calls the same
            // service object.
            warehouseService = WarehouseInventoryService.Instance;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.collect_parts_issue_detail_fragment, container, false);

            try
            {
                var fragmentCollectDetail = Arguments;
                // Needs an Arguments bundle with a `collectedParts` JSON string. If it is missing
                // or unparsable, the exception lands in the catch below, an error dialog is shown
                // and a view with no rows is still returned.
                this.collectedParts = JsonConvert.DeserializeObject<CollectedPartDetails>(fragmentCollectDetail.GetString("collectedParts"));

                this.mainLayout = view.FindViewById<LinearLayout>(Resource.Id.issue_part_items);
                this.Btn_Done = view.FindViewById<TextView>(Resource.Id.btn_done);

                // The Done button is the only entry point to saving; the handler awaits the
                // per-type save.
                Btn_Done.Click += async (s, e) =>
                {
                    await SaveCollectPartsDetail();
                };

                this.collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar_part_detail);
                this.appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.collect_parts_detail_appbar);
                this.emptyView = view.FindViewById<TextView>(Resource.Id.empty_txt_part_detail);
                this.progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar_part_detail);

                var toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbarParts_detail);
                toolbar.Title = string.Empty;
                activity = (AppCompatActivity)Activity;
                activity.SetSupportActionBar(toolbar);
                if (activity.SupportActionBar != null)
                {
                    activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // The toolbar's up arrow behaves like the device back button.
                toolbar.NavigationClick += (sender, e) => { activity.OnBackPressed(); };

                CustomColor.SetToolbarBgColor(Activity, Resource.Color.partToolbarColor, toolbar);

                this.collapsingToolbarLayout.TitleEnabled = true;
                this.collapsingToolbarLayout.Title = collectedParts.Title;
                this.collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.CollapseExpanded);

                //Labels
                warehousePartLabel1 = view.FindViewById<TextView>(Resource.Id.warehousePart_lbl);
                serialNumberLabel = view.FindViewById<TextView>(Resource.Id.serial_number_lbl);

                warehousePartLabel1.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblWarehousePartNumbers").ToUpper();
                serialNumberLabel.Text = QuarevikAMCaption.Get("Common", "TitleSerialNo").ToUpper();

                // Hooks the app bar offset listener; it must run after `appBarLayout` is found
                // above.
                SetCollapsingToolbarTitle();

                CustomColor.SetToolbarBgColor(activity, Resource.Color.partToolbarColor, toolbar);
                // Rows are built only after `collectedParts` and `activity` are set, since
                // `GenerateLayout` reads the row count and prefill data and creates views with
                // `activity` as their context.
                GenerateLayout(view);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }
        
        /// <summary>
        /// Adds `collectedParts.numberOfRows` rows to the container, each with a warehouse-part
        /// cell followed by a serial-number cell. Each row is also recorded in
        /// `CollectPartsDetailCell` so the save path can read it back.
        /// </summary>
        private void GenerateLayout(View view)
        {
            try
            {
                CollectPartsDetailCell = new List<LinearLayout>();
                for (int i = 0; i < collectedParts.numberOfRows; i++)
                {
                    // This local row shadows the `mainLayout` field. The click lambdas below
                    // capture this row, so the paired-cell lookup stays inside the row that was
                    // tapped.
                    LinearLayout mainLayout = new LinearLayout(this.activity);
                    LinearLayout.LayoutParams layoutMain = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    mainLayout.LayoutParameters = layoutMain;

                    TableLayout.LayoutParams param = new TableLayout.LayoutParams(TableLayout.LayoutParams.MatchParent, TableLayout.LayoutParams.WrapContent, 1f);
                    param.SetMargins(20, 10, 10, 10);

                    var targetValue = new TextView(this.activity);
                    targetValue.SetTextColor(Android.Graphics.Color.Black);
                    // Row i gets warehouse cell ID i and serial cell ID i+1, so the pair differ by
                    // one. For example, row 2 holds IDs 2 and 3. The same ID appears in two
                    // neighbouring rows, which is why lookups go through the row layout rather
                    // than the whole view.
                    targetValue.Id = i;
                    targetValue.LayoutParameters = param;
                    targetValue.Text = "";
                    targetValue.Gravity = GravityFlags.Center;
                    targetValue.SetPadding(5, 20, 5, 20);
                    // Tapping the warehouse cell records both cells of this row, rebuilds the
                    // bottom sheet, hides the serial picker and shows only the warehouse picker.
                    targetValue.Click += (sender, e) =>
                    {
                        clickedItem = 2;
                        txtWareHouseNumber = (TextView)sender;
                        // The serial partner is found as the cell whose ID is one higher within
                        // the same row.
                        txtSerialNumber = mainLayout.FindViewById<TextView>(txtWareHouseNumber.Id + 1);
                        SetLayout();
                        serialnumber_picker.Visibility = ViewStates.Gone;
                        Dialog.Show();
                    };

                    TableLayout.LayoutParams param1 = new TableLayout.LayoutParams(TableLayout.LayoutParams.MatchParent, TableLayout.LayoutParams.WrapContent, 1f);
                    param1.SetMargins(20, 10, 10, 10);

                    var serialValue = new TextView(this.activity);
                    serialValue.SetTextColor(Android.Graphics.Color.Black);
                    serialValue.Id = i+1;
                    serialValue.LayoutParameters = param1;
                    serialValue.Text = "";
                    serialValue.Gravity = GravityFlags.Center;
                    serialValue.SetPadding(5, 20, 5, 20);
                    // Mirrors the warehouse handler: it records the pair, hides the warehouse
                    // picker and marks `clickedItem` as 1.
                    serialValue.Click += (sender, e) =>
                    {
                        clickedItem = 1;
                        txtSerialNumber = (TextView)sender;
                        // The warehouse partner is the cell whose ID is one lower within this row.
                        txtWareHouseNumber = mainLayout.FindViewById<TextView>(txtSerialNumber.Id - 1);
                        SetLayout();
                        warehousepartnumber_picker.Visibility = ViewStates.Gone;
                        Dialog.Show();
                    };

                    // Prefills row i from the i-th issue detail when one exists. With 3 rows and 2
                    // issue details, rows 0 and 1 are filled and row 2 stays blank.
                    if (collectedParts.PartDetails.IssueDetails != null && collectedParts.PartDetails.IssueDetails.Any() && collectedParts.PartDetails.IssueDetails.Count() > i)
                    {
                        targetValue.Text = collectedParts.PartDetails.IssueDetails.ElementAt(i).WarehousePartNo;
                        serialValue.Text = collectedParts.PartDetails.IssueDetails.ElementAt(i).SerialNo;
                    }

                    CustomColor.SetRoundedTextView(this.activity, targetValue, ShapeType.Rectangle, 8, Resource.Color.partToolbarColor, Resource.Color.primaryColor,2);
                    CustomColor.SetRoundedTextView(this.activity, serialValue, ShapeType.Rectangle, 8, Resource.Color.partToolbarColor, Resource.Color.primaryColor,2);

                    // Both views are inserted at index 0, so the later insert ends up first: the
                    // warehouse cell sits left and the serial cell right.
                    mainLayout.AddView(serialValue, 0);
                    mainLayout.AddView(targetValue, 0);

                    this.CollectPartsDetailCell.Add(mainLayout);
                    this.mainLayout.AddView(mainLayout);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Dispatches on `collectedParts.TransactionType`. Types other than the five listed fall
        /// through and do nothing. On an exception, the error dialog is given a callback that runs
        /// this whole save again.
        /// </summary>
        private async Task SaveCollectPartsDetail()
        {
            try
            {
                switch (collectedParts.TransactionType)
                {
                    case "PAdj":
                        await ReceivePart();
                        break;
                    case "NAdj":
                        await IssuePart();
                        break;
                    case "WO":
                        await IssueWOPart();
                        break;
                    case "Transfer":
                        await TransferPart();
                        break;
                    case "Return":
                        await ReturnPart();
                        break;
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"), null, async () => {
                    await SaveCollectPartsDetail();
                });
            }
        }

        /// <summary>
        /// Validates the rows and, unless the screen is modal, passes them to the hosting
        /// `PartActivity` along with the part detail ID, then navigates back. Nothing is posted to
        /// the service here.
        /// </summary>
        public async Task IssueWOPart()
        {
            try
            {
                var listCollectDetail = GenerateIssueDetails();
                // A null list means `GenerateIssueDetails` found two rows with the same serial
                // text.
                if (listCollectDetail == null)
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblEnterValidSerialNumber"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                }
                else if (listCollectDetail.Any(s => string.IsNullOrWhiteSpace(s.SerialNo) && string.IsNullOrWhiteSpace(s.WarehousePartNo)))
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblCannotBeEmpty"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                }
                else
                {
                    if (!collectedParts.IsModal)
                    {
                        // The hand-off happens only when the host is a `PartActivity`. With any
                        // other host the screen still closes without passing the rows on.
                        if (activity is PartActivity)
                        {
                            ((PartActivity)Activity).UpdateView(listCollectDetail, collectedParts.PartsDetailID);
                        }
                    }
                    activity.OnBackPressed();
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Creates a fresh bottom sheet with two pickers filled from `CollectPartList`, each with a
        /// blank entry at index 0. Its Done button writes the picked text into the tapped cell and
        /// fills the partner cell. For "PAdj" nothing is built, so `Dialog` stays as it was.
        /// </summary>
        public void SetLayout()
        {
            try
            {
                if (collectedParts.TransactionType != "PAdj")
                {
                    Dialog = new BottomSheetDialog(activity);
                    Dialog.SetContentView(Resource.Layout.collect_parts_detail);
                    var serialNumberCollection = new List<LookupVM>();
                    serialNumberCollection = CollectPartList.Select(s => new LookupVM { Text = s.SerialNumber }).ToList();
                    // Index 0 is a blank entry, so a user can clear a cell. With parts A and B
                    // loaded, the displayed values become "", A, B and MaxValue is 2.
                    serialNumberCollection.Insert(0, new LookupVM { Id = 0, Text = string.Empty });
                    serialnumber_picker = Dialog.FindViewById<NumberPicker>(Resource.Id.serial_number_dropdown);
                    serialnumber_picker.MaxValue = serialNumberCollection.Count() - 1;
                    string[] serialNumberString = new string[serialNumberCollection.Count()];
                    for (int i = 0; i < serialNumberCollection.Count(); i++)
                        serialNumberString[i] = serialNumberCollection[i].Text;
                    serialnumber_picker.SetDisplayedValues(serialNumberString);
                    // Starts on index 1, the first loaded part, rather than on the blank entry.
                    serialnumber_picker.Value = 1;

                    var warehouseInventoryCollection = new List<LookupVM>();
                    warehouseInventoryCollection = CollectPartList.Select(s => new LookupVM { Text = s.WarehousePartNumber }).ToList();
                    warehouseInventoryCollection.Insert(0, new LookupVM { Id = 0, Text = string.Empty });
                    warehousepartnumber_picker = Dialog.FindViewById<NumberPicker>(Resource.Id.warehouse_part_number_dropdown);
                    warehousepartnumber_picker.MaxValue = warehouseInventoryCollection.Count() - 1;

                    string[] warehouseTechnicianString = new string[warehouseInventoryCollection.Count()];
                    for (int i = 0; i < warehouseInventoryCollection.Count(); i++)
                        warehouseTechnicianString[i] = warehouseInventoryCollection[i].Text;
                    warehousepartnumber_picker.SetDisplayedValues(warehouseTechnicianString);
                    // The warehouse picker uses the same layout, a blank at 0 and the first part
                    // at 1. Picker index k therefore maps to `CollectPartList[k-1]` in both
                    // pickers.
                    warehousepartnumber_picker.Value = 1;


                    bottomSheetDone = Dialog.FindViewById<TextView>(Resource.Id.bottomsheet_primary_action);
                    // The handler closes over this call's string arrays, so it reads the values
                    // displayed by this sheet and no earlier one.
                    bottomSheetDone.Click += (sender, e) =>
                    {
                        if (clickedItem == 1)
                        {
                            txtSerialNumber.Text = serialNumberString[serialnumber_picker.Value];
                            // After the serial cell is set, the matching part's warehouse number
                            // is copied into the partner cell. A blank pick matches no part and
                            // leaves the partner unchanged.
                            OnSerialNumberChanged(serialNumberString[serialnumber_picker.Value]);
                        }
                        else if (clickedItem == 2)
                        {
                            txtWareHouseNumber.Text = warehouseTechnicianString[warehousepartnumber_picker.Value];
                            OnWarehousePartNumberChanged(warehouseTechnicianString[warehousepartnumber_picker.Value]);
                        }
                        Dialog.Dismiss();
                    };

                    TextView bottomSheetCancel = Dialog.FindViewById<TextView>(Resource.Id.bottomsheet_secondary_action);
                    bottomSheetCancel.Click += (sender, e) =>
                    {
                        Dialog.Dismiss();
                    };
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Builds both issue and receive lists from the same rows, checks the issue list for
        /// duplicates and fully blank rows, then shows the progress bar and hands both lists to
        /// `UpdateTransferEntity`. The bar is hidden again on every path.
        /// </summary>
        public async Task TransferPart()
        {
            try
            {
                var listIssueDetail = GenerateIssueDetails();
                var listReceiveDetail = GenerateReceiveDetails();
                if (listIssueDetail == null)
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblEnterValidSerialNumber"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                }
                else if (listIssueDetail.Any(s => string.IsNullOrWhiteSpace(s.SerialNo) && string.IsNullOrWhiteSpace(s.WarehousePartNo)))
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"), QuarevikAMCaption.Get("WarehouseInventory", "LblCannotBeEmpty"));
                }
                else
                {
                    progressBar.Visibility = ViewStates.Visible;
                    await UpdateTransferEntity(listReceiveDetail, listIssueDetail);
                }
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Runs `transferPartValidator` on `partTransferVM` as it stands, then attaches the two
        /// detail lists and calls `SaveTransaction` only when validation passes. On failure the
        /// messages are gathered into a local list.
        /// </summary>
        public async Task UpdateTransferEntity(List<PartReceiveDetailVM> partReceiveDetailList, List<PartIssueDetailVM> partIssueDetailList)
        {
            try
            {
                ValidationResult results = transferPartValidator.Validate(this.partTransferVM);
                if (results.IsValid)
                {
                    partTransferVM.PartReceiveDetail = partReceiveDetailList;
                    partTransferVM.PartsIssueDetail = partIssueDetailList;
                    await SaveTransaction();
                }
                else
                {
                    List<string> Errors = new List<string>();
                    foreach (var failure in results.Errors)
                    {
                        Errors.Add(failure.ErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Applies the same duplicate and both-blank checks as the other issue paths and then only
        /// navigates back. Nothing is sent to the service or the activity here.
        /// </summary>
        public async Task ReturnPart()
        {
            try
            {
                var listCollectDetail = GenerateIssueDetails();
                if (listCollectDetail == null)
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblEnterValidSerialNumber"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                }
                else if (listCollectDetail.Any(s => string.IsNullOrWhiteSpace(s.SerialNo) && string.IsNullOrWhiteSpace(s.WarehousePartNo)))
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblCannotBeEmpty"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                }
                else
                {
                   activity.OnBackPressed();
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Reads each row's warehouse cell (ID i) and serial cell (ID i+1) in row order. It returns
        /// null on the first repeated serial text. Blank serials count as repeats too, so two rows
        /// with empty serials return null.
        /// </summary>
        public List<PartIssueDetailVM> GenerateIssueDetails()
        {
            int i = 0;
            List<PartIssueDetailVM> ret = new List<PartIssueDetailVM>();
            foreach (LinearLayout bg in CollectPartsDetailCell)
            {
                var mainLayouts = bg;
                
                // `i` advances once per row, which matches the ID scheme in `GenerateLayout`. Row
                // 0 reads IDs 0 and 1, row 1 reads 1 and 2, each inside its own row layout.
                TextView txtWarehousePartNo = mainLayouts.FindViewById<TextView>(i);
                i++;
                TextView txtSerialNumber = mainLayouts.FindViewById<TextView>(i);
                if (ret.Any(r => r.SerialNo == txtSerialNumber.Text))
                    return null;
                ret.Add(new PartIssueDetailVM
                {
                    SerialNo = txtSerialNumber.Text,
                    WarehousePartNo = txtWarehousePartNo.Text
                });
            }
            return ret;
        }

        /// <summary>
        /// Receiving is the strictest path: every row needs a non-blank serial. It stores the rows
        /// as receive details on `UpdateInventoryVM` and posts them through `UpdateTransaction`.
        /// </summary>
        public async Task ReceivePart()
        {
            try
            {
                            var listCollectDetail = GenerateReceiveDetails();
                            if (listCollectDetail == null)
                            {
                                DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblEnterValidSerialNumber"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                            }
                            else if (listCollectDetail.Any(s => string.IsNullOrWhiteSpace(s.SerialNo)))
                            {
                                DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblSerialNumberReq"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                            }
                            else
                            {
                                // `UpdateTransaction` shows another loader and reassigns
                                // `this.progress`. Later Dismiss calls on this field therefore
                                // target that newer loader.
                                this.progress = ProgressBarLoader.show(Activity, "Please wait...");
                                this.UpdateInventoryVM.PartReceiveDetail = listCollectDetail;
                                await UpdateTransaction();
                            }
                            ProgressBarLoader.Dismiss(this.progress);
                
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(this.progress);
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Shows a loader, validates `UpdateInventoryVM` and, when valid and online, posts it with
        /// the part detail ID via `UpdateInStock`. When offline it shows a no-connection alert;
        /// when invalid it lists every validation message in one dialog.
        /// </summary>
        public async Task UpdateTransaction()
        {
            this.progress = ProgressBarLoader.show(Activity, "Please wait...");
            ValidationResult results = updateInventoryValidator.Validate(this.UpdateInventoryVM);
            if (results.IsValid)
            {
                if (QuarevikAMConnectivity.IsConnected())
                {
                    await this.warehouseService.UpdateInStock(collectedParts.PartsDetailID, this.UpdateInventoryVM);
                    ProgressBarLoader.Dismiss(this.progress);
                }
                else
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("Common", "LblNoInternetConnection"), QuarevikAMCaption.Get("Common", "TitleNotConnected"));
                }
                // Dismiss runs again here after the connected branch has already dismissed the
                // loader, so both the online and offline paths end with it closed.
                ProgressBarLoader.Dismiss(this.progress);
            }
            else
            {
                List<string> Errors = new List<string>();
                foreach (var failure in results.Errors)
                {
                    Errors.Add(failure.ErrorMessage);
                }
                ProgressBarLoader.Dismiss(this.progress);
                if (Errors.Any())
                {
                    DialogAlert.ShowErrorMessages(Activity, Errors, () =>
                    {
                    }, "Error");
                }
            }
        }


        /// <summary>
        /// Stores the rows as issue details on `UpdateInventoryVM` and posts them through
        /// `UpdateTransaction`. Only rows with both fields blank are refused here.
        /// </summary>
        public async Task IssuePart()
        {
            try
            {
                var listCollectDetail = GenerateIssueDetails();

                // `GenerateIssueDetails` returns null on duplicate serials; here that null reaches
                // `Any`, and the resulting exception is handled by the catch below.
                if (listCollectDetail.Any(s => string.IsNullOrWhiteSpace(s.SerialNo) && string.IsNullOrWhiteSpace(s.WarehousePartNo)))
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblCannotBeEmpty"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
                }
                else
                {
                    this.UpdateInventoryVM.PartsIssueDetail = listCollectDetail;
                    await UpdateTransaction();
                }
                ProgressBarLoader.Dismiss(this.progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(this.progress);
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Works the same as `GenerateIssueDetails`, including the null result on any repeated
        /// serial text, but builds receive-detail items.
        /// </summary>
        public List<PartReceiveDetailVM> GenerateReceiveDetails()
        {
            int i = 0;
            List<PartReceiveDetailVM> ret = new List<PartReceiveDetailVM>();
            foreach (LinearLayout bg in CollectPartsDetailCell)
            {
                var targetValue = bg;

                TextView txtWarehousePartNo = targetValue.FindViewById<TextView>(i);
                i++;
                TextView txtSerialNumber = targetValue.FindViewById<TextView>(i);
                if (ret.Any(r => r.SerialNo == txtSerialNumber.Text))
                    return null;
                ret.Add(new PartReceiveDetailVM
                {
                    SerialNo = txtSerialNumber.Text,
                    WarehousePartNo = txtWarehousePartNo.Text
                });
            }
            return ret;
        }

        private void OnSerialNumberChanged(string serialNumber)
        {
            try
            {
                // Looks up the first loaded part with this exact serial. Its warehouse number goes
                // into the partner cell; when no part matches, the partner cell stays as it was.
                var selectedPart = CollectPartList.FirstOrDefault(s => s.SerialNumber == serialNumber);
                if (selectedPart != null)
                {
                    txtWareHouseNumber.Text = selectedPart.WarehousePartNumber;
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void OnWarehousePartNumberChanged(string warehousePartNumber)
        {
            try
            {
                // Takes the first loaded part with this warehouse number. If several parts share
                // it, the first one's serial is used.
                var selectedPartDetail = CollectPartList.FirstOrDefault(s => s.WarehousePartNumber == warehousePartNumber);
                if (selectedPartDetail != null)
                {
                    txtSerialNumber.Text = selectedPartDetail.SerialNumber;
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Allows the transfer only when `TransferQty` does not exceed the available quantity,
        /// counting a null `Avalaible` as 0. For example, with `Avalaible` null and `TransferQty`
        /// 1, the check 1 &lt;= 0 fails and the quantity alert is shown.
        /// </summary>
        public async Task SaveTransaction()
        {
            if (partTransferVM.TransferQty <= (PartDetails.Avalaible.HasValue ? PartDetails.Avalaible.Value : 0))
            {
                if (QuarevikAMConnectivity.IsConnected())
                {
                    // Posts the transfer for `PartDetails.PartID` and looks up the response entry
                    // matching this part detail ID.
                    var response = await this.warehouseService.TransferPart(PartDetails.PartID, partTransferVM);
                    var removeEntryList = response.FirstOrDefault(r => r.PartsDetailID == PartDetails.PartsDetailID);
                    progressBar.Visibility = ViewStates.Gone;
                }
                else
                {
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("Common", "LblNoInternetConnection"), QuarevikAMCaption.Get("Common", "TitleNotConnected"));
                }
            }
            else
            {
                progressBar.Visibility = ViewStates.Gone;
                DialogAlert.Show(Activity, QuarevikAMCaption.Get("WarehouseInventory", "LblAvailableQtyCheck"), QuarevikAMCaption.Get("WarehouseInventory", "LblInvalidData"));
            }
        }

        /// <summary>
        /// Listens to app bar scrolling. `scrollRange` is captured by the lambda and set once, on
        /// the first offset event.
        /// </summary>
        private void SetCollapsingToolbarTitle()
        {
            int scrollRange = -1;
            try
            {
                this.appBarLayout.OffsetChanged += (sender, args) => {
                    if (scrollRange == -1)
                    {
                        scrollRange = this.appBarLayout.TotalScrollRange;
                    }
                    int Delta = Math.Abs(args.VerticalOffset);
                    int Total = this.appBarLayout.TotalScrollRange;
                    // Gives the collapsed fraction of the app bar. An offset of -120 with a total
                    // range of 240 gives 0.5.
                    float Per = (float)Delta / (float)Total;
                    };
            }
            catch (Exception ex)
            {
                String error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Starts the part list load once the activity exists. Because this override is async void,
        /// the catch here is what stops a failed load from escaping.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                await this.RefreshList();
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override async Task RefreshList()
        {
            try
            {
                // Loads only when the fragment's view exists, since `RefreshView` uses
                // `progressBar` from that view.
                if (View != null)
                    await RefreshView();
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Replaces `CollectPartList` and so decides which serials and warehouse numbers the
        /// pickers offer. Returns use the part detail and work order IDs; every other type loads by
        /// part ID.
        /// </summary>
        private async Task RefreshView()
        {
            progressBar.Visibility = ViewStates.Visible;
            try
            {
                if (collectedParts.TransactionType == "Return")
                {
                    this.CollectPartList = await this.warehouseService.GetCollectPartDetailsForReturn(collectedParts.PartsDetailID, collectedParts.WOID);
                }
                else
                {
                    this.CollectPartList = await this.warehouseService.GetCollectPartDetailsEntity(collectedParts.PartID);
                }
                progressBar.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
