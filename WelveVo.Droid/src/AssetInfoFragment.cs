/*
 * Shows the stored details of one asset in an Android support fragment, with optional entry points
 * for editing it. OnCreateView inflates the layout and then calls three methods in order:
 * InItViews finds the widgets and wires the click handlers, SetDrawableLeft adds font icons, and
 * SetView fills each field from the held AssetVM. UpdateAsset can later swap in a new asset and
 * render again. The isUserAllowed flag controls editing: when it is false the edit, description
 * and notes links are hidden, and when it is true, taps open EditDescNoteActivity or
 * AddAssetActivity with the asset serialized to JSON. Each of these steps catches its own
 * exceptions and shows them in an error dialog instead of letting them propagate.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;
using WelveVo.Models.AssetInventory;
using Android.App;
using Android.Content;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using Newtonsoft.Json;
using Android.Support.V7.Widget;

namespace WelveVo.Droid
{
    public class AssetInfoFragment : Fragment
    {
        /// <summary>
        /// Set only by the two-argument constructor, so it stays false after the parameterless one.
        /// InItViews reads it once for visibility and styling, and the edit-row handler reads it
        /// again on every tap.
        /// </summary>
        bool isUserAllowed;
        LinearLayout linearAssetEdit;
        SwitchCompat switchLoto, switchPMRequied;
        /// <summary>
        /// The model being displayed. SetView and the click handlers read its members with no null
        /// check, so it must be assigned before the view is created.
        /// </summary>
        AssetVM asset;
        TextView txt_class, txt_dept, txt_location, txt_division, txt_purchase_date, txt_purchase_cost, txt_install_date, txt_warranty_exp, txt_replace_cost,
            txt_qr_code, txt_address, txt_desc, txt_notes, editAsset, txtMap, lblDesc, lblNotes;

        /// <summary>
        /// Leaves asset null and isUserAllowed false. If the fragment is created this way, SetView
        /// throws on its first member access and the user sees the error dialog.
        /// </summary>
        public AssetInfoFragment()
        {
        }


        /// <summary>
        /// Stores the model and the edit permission that InItViews and SetView read later, when the
        /// view is built.
        /// </summary>
        public AssetInfoFragment(AssetVM asset, bool isUserAllowed)
        {
            this.asset = asset;
            this.isUserAllowed = isUserAllowed;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.AssetDetailInfoFragmentLayout, container, false);
            try
            {
                // The order matters: SetDrawableLeft and SetView use the widget fields that
                // InItViews assigns. If they ran first, they would hit null TextViews.
                InItViews(view);
                SetDrawableLeft();
                SetView();
                return view;
            }
            catch(Exception ex)
            {
                string err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
            }
            // Reached only after a caught failure. The inflated view is still returned, so the
            // fragment shows whatever was filled in before the error.
            return view;
        }

        /// <summary>
        /// Adds a left-side font icon to each display field. The map link uses the sky-blue color
        /// and the other fields use dark blue. The description, notes and edit views get no icon
        /// here; the edit view's icon is set in InItViews because its color depends on the
        /// permission.
        /// </summary>
        private void SetDrawableLeft()
        {
            try
            {
                FontIcons.SetDrawableLeftIcon(Activity, txtMap, Resource.String.icon_map, Resource.Color.skyBlueThemeColor);

                FontIcons.SetDrawableLeftIcon(Activity, txt_class, Resource.String.icon_asset__status, Resource.Color.main_dark_blue);
                FontIcons.SetDrawableLeftIcon(Activity, txt_dept, Resource.String.icon_workgroup, Resource.Color.main_dark_blue);
                FontIcons.SetDrawableLeftIcon(Activity, txt_location, Resource.String.icon_map, Resource.Color.main_dark_blue);

                FontIcons.SetDrawableLeftIcon(Activity, txt_division, Resource.String.icon_workgroup, Resource.Color.main_dark_blue);
                FontIcons.SetDrawableLeftIcon(Activity, txt_purchase_cost, Resource.String.icon_budget, Resource.Color.main_dark_blue);
                FontIcons.SetDrawableLeftIcon(Activity, txt_purchase_date, Resource.String.icon_calendar, Resource.Color.main_dark_blue);

                FontIcons.SetDrawableLeftIcon(Activity, txt_install_date, Resource.String.icon_calendar, Resource.Color.main_dark_blue);
                FontIcons.SetDrawableLeftIcon(Activity, txt_warranty_exp, Resource.String.icon_calendar, Resource.Color.main_dark_blue);
                FontIcons.SetDrawableLeftIcon(Activity, txt_replace_cost, Resource.String.icon_budget, Resource.Color.main_dark_blue);
                FontIcons.SetDrawableLeftIcon(Activity, txt_qr_code, Resource.String.icon_qrcode_scan, Resource.Color.main_dark_blue);

                FontIcons.SetDrawableLeftIcon(Activity, txt_address, Resource.String.icon_home, Resource.Color.main_dark_blue);
            }
            catch (Exception ex)
            {
                string err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
            }

        }


        /// <summary>
        /// Replaces the model and renders again. The click handlers read the asset field when
        /// tapped, not when they were attached, so later taps send the new asset. Calling this
        /// before the view exists makes SetView fail on null widgets; that failure is caught and
        /// shown as an error.
        /// </summary>
        internal void UpdateAsset(AssetVM asset)
        {
            this.asset = asset;
            SetView();
        }

        private void InItViews(View view)
        {
            try
            {
                txtMap = view.FindViewById<TextView>(Resource.Id.txtMap);
                // Acts only when the host is MainActivity. It hands the asset over by setting the
                // activity's assetVM field before calling DisplayMap, which receives the name of
                // AssetDetailFragment.
                txtMap.Click += (sender, e) =>
                {
                    try
                    {
                        if (Activity is MainActivity _activity)
                        {
                            _activity.assetVM = asset;
                            _activity.DisplayMap(nameof(AssetDetailFragment));
                        }
                    }
                    catch (Exception ex)
                    {
                        string err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
                    }
                };

                switchLoto = view.FindViewById<SwitchCompat>(Resource.Id.switchLoto);
                switchPMRequied = view.FindViewById<SwitchCompat>(Resource.Id.switchPMRequied);

                txt_class = view.FindViewById<TextView>(Resource.Id.txt_class);
                txt_dept = view.FindViewById<TextView>(Resource.Id.txt_dept);
                txt_location = view.FindViewById<TextView>(Resource.Id.txt_location);
                txt_division = view.FindViewById<TextView>(Resource.Id.txt_division);

                txt_purchase_date = view.FindViewById<TextView>(Resource.Id.txt_purchase_date);
                txt_purchase_cost = view.FindViewById<TextView>(Resource.Id.txt_purchase_cost);

                txt_install_date = view.FindViewById<TextView>(Resource.Id.txt_install_date);
                txt_warranty_exp = view.FindViewById<TextView>(Resource.Id.txt_warranty_exp);
                txt_replace_cost = view.FindViewById<TextView>(Resource.Id.txt_replace_cost);
                txt_qr_code = view.FindViewById<TextView>(Resource.Id.txt_qr_code);

                txt_address = view.FindViewById<TextView>(Resource.Id.txt_address);


                txt_desc = view.FindViewById<TextView>(Resource.Id.txt_desc);
                txt_notes = view.FindViewById<TextView>(Resource.Id.txt_notes);


                lblDesc = view.FindViewById<TextView>(Resource.Id.lblDescription);
                // Opens EditDescNoteActivity with a bundle stored under the "data" extra: a title,
                // the asset as JSON, and a module tag. It is started from the fragment itself with
                // request code 809, so the result is delivered to this fragment rather than only
                // to the host activity.
                lblDesc.Click += (sender, e) =>
                {
                    try
                    {
                        Bundle bundle = new Bundle();
                        bundle.PutString("title", "Description");
                        bundle.PutString("assetmodel", JsonConvert.SerializeObject(asset));
                        bundle.PutString("module", "AssetDetailInfo");

                        Intent intent2 = new Intent(Activity, typeof(EditDescNoteActivity));
                        intent2.PutExtra("data", bundle);
                        StartActivityForResult(intent2, 809);
                    }
                    catch (Exception ex)
                    {
                        string err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
                    }
                };

                lblNotes = view.FindViewById<TextView>(Resource.Id.lblNotes);
                // Same launch as the description label, with the same request code 809 and module
                // tag. The two requests differ only in the "title" string.
                lblNotes.Click += (sender, e) =>
                {
                    try
                    {
                        Bundle bundle = new Bundle();
                        bundle.PutString("title", "Notes");
                        bundle.PutString("assetmodel", JsonConvert.SerializeObject(asset));
                        bundle.PutString("module", "AssetDetailInfo");

                        Intent intent2 = new Intent(Activity, typeof(EditDescNoteActivity));
                        intent2.PutExtra("data", bundle);
                        StartActivityForResult(intent2, 809);
                    }
                    catch (Exception ex)
                    {
                        string err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
                    }
                };

                linearAssetEdit = view.FindViewById<LinearLayout>(Resource.Id.linearAssetEdit);

                editAsset = view.FindViewById<TextView>(Resource.Id.editAsset);
                // With permission, the edit view gets a blue icon and RoyalBlue text. Without it,
                // the icon uses the inputBorder color and the text is LightGray.
                if (isUserAllowed)
                {
                    FontIcons.SetDrawableLeftIcon(Activity, editAsset, Resource.String.icon_edit_row, Resource.Color.main_blue, 12);
                    editAsset.SetTextColor(Android.Graphics.Color.RoyalBlue);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(Activity, editAsset, Resource.String.icon_edit_row, Resource.Color.inputBorder, 12);
                    editAsset.SetTextColor(Android.Graphics.Color.LightGray);
                }
                editAsset.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

                // The description and notes labels are the only way into EditDescNoteActivity, so
                // hiding them removes those edit paths for users who lack permission.
                lblNotes.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                lblDesc.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

                // The container row stays clickable even when the edit text inside it is hidden,
                // so the permission is checked again here. The bundle opens AddAssetActivity in
                // edit mode, with addNew and addNewChild both false, address cells shown, and the
                // asset JSON under "model". It is started from the host Activity with request code
                // 210, so that activity's result handler receives it, not this fragment.
                linearAssetEdit.Click += (sender, e) =>
                {
                    try
                    {
                        if (isUserAllowed)
                        {
                            Bundle bundle = new Bundle();
                            bundle.PutBoolean("addNew", false);
                            bundle.PutBoolean("addNewChild", false);
                            bundle.PutBoolean("showUpdateAddressCells", true);
                            bundle.PutString("model", JsonConvert.SerializeObject(asset));
                            Intent intent = new Intent(Activity, typeof(AddAssetActivity));
                            intent.PutExtra("data", bundle);
                            Activity.StartActivityForResult(intent, 210);
                        }
                    }
                    catch (Exception ex)
                    {
                        string err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                string err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
            }
        }

        /// <summary>
        /// Each field follows one pattern. When the value is present, it is shown in the text
        /// color. When it is missing, a placeholder made of the "No" caption plus the field's label
        /// is shown in the inputIcon color. For example, a null or empty AMClass makes txt_class
        /// show the LblNo and LblClass captions joined by one space.
        /// </summary>
        public void SetView()
        {
            try
            {
                // The map link is hidden on every render, whatever the asset contains.
                txtMap.Visibility = ViewStates.Gone;

                if (string.IsNullOrEmpty(asset.AMClass))
                {
                    txt_class.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_class.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.Common, "LblClass"));
                }
                else
                {
                    txt_class.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                    txt_class.Text = asset.AMClass;
                }

                // ParentDivision fills the view named for the department, and its placeholder uses
                // the AssetInventory department caption.
                if (string.IsNullOrEmpty(asset.ParentDivision))
                {

                    txt_dept.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_dept.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.AssetInventory, "LblAssetDepartment"));
                }
                else
                {
                    txt_dept.Text = asset.ParentDivision;
                    txt_dept.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));

                }

                if (string.IsNullOrEmpty(asset.Division))
                {
                    txt_division.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.Common, "LblDivision"));
                    txt_division.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                }
                else
                {
                    txt_division.Text = asset.Division;
                    txt_division.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                }

                // The location view shows asset.Category, and its placeholder uses the
                // asset-location caption.
                if (string.IsNullOrEmpty(asset.Category))
                {
                    txt_location.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.AssetInventory, "PLblAssetLocation"));
                    txt_location.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                }
                else
                {
                    txt_location.Text = asset.Category;
                    txt_location.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                }

                if (string.IsNullOrEmpty(asset.ScanCodeNo))
                {
                    txt_qr_code.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.WarehouseInventory, "LblQRCode"));
                    txt_qr_code.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                }
                else
                {
                    txt_qr_code.Text = asset.ScanCodeNo;
                    txt_qr_code.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                }

                // A missing cost shows the literal "0.00" in the placeholder color instead of a
                // "No …" caption. A present cost uses the value's default ToString with no fixed
                // two-decimal format, so it may not match that pattern.
                if (asset.PurchaseCost != null)
                {
                    txt_purchase_cost.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                    txt_purchase_cost.Text = asset.PurchaseCost.ToString();
                }
                else
                {
                    txt_purchase_cost.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_purchase_cost.Text = "0.00";
                }

                // Dates are shown with their default ToString and no explicit format string. The
                // three date fields differ only in which caption group supplies the placeholder.
                if (asset.PurchaseDate != null)
                {
                    txt_purchase_date.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                    txt_purchase_date.Text = asset.PurchaseDate.ToString();
                }
                else
                {
                    txt_purchase_date.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_purchase_date.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.WarehouseInventory, "PLblAssetPurchaseDate"));
                }

                if (asset.WarrantyExpiryDate != null)
                {
                    txt_warranty_exp.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                    txt_warranty_exp.Text = asset.WarrantyExpiryDate.ToString();
                }
                else
                {
                    txt_warranty_exp.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_warranty_exp.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.Common, "LblwarrantyDate"));
                }

                if (asset.InstallDate != null)
                {
                    txt_install_date.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                    txt_install_date.Text = asset.InstallDate.ToString();
                }
                else
                {
                    txt_install_date.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_install_date.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.WorkOrder, "TitleAssetInstallDate"));
                }


                // Same rule as the purchase cost: a null replacement cost shows the literal "0.00"
                // in the placeholder color.
                if (asset.ReplCost != null)
                {
                    txt_replace_cost.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                    txt_replace_cost.Text = asset.ReplCost.ToString();
                }
                else
                {
                    txt_replace_cost.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_replace_cost.Text = "0.00";
                }

                // Both the Address object and its Address string must be present, and the string
                // must not be blank. An address of only spaces therefore falls to the empty
                // branch.
                if (asset.Address != null && !string.IsNullOrWhiteSpace(asset.Address.Address))
                {
                    txt_address.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                    txt_address.Text = asset.Address.Address;
                }
                else
                {
                    txt_address.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                    txt_address.Text = string.Empty;
                }

                // Runs only after the empty branch above, because a non-blank address leaves the
                // text non-empty. It replaces the blank text with the "No address" placeholder, so
                // the address view never shows as empty.
                if (string.IsNullOrEmpty(txt_address.Text))
                {
                    txt_address.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.Common, "LblAddress"));
                    txt_address.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                }


                // The description view shows SecondaryName. Unlike the address, a string of only
                // whitespace counts as present and is displayed as it is.
                if (!string.IsNullOrEmpty(asset.SecondaryName))
                {
                    txt_desc.Text = asset.SecondaryName;
                    txt_desc.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                }
                else
                {
                    txt_desc.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.Common, "LblDescription"));
                    txt_desc.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                }

                if (!string.IsNullOrEmpty(asset.Notes))
                {
                    txt_notes.Text = asset.Notes;
                    txt_notes.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.text));
                }
                else
                {
                    txt_notes.Text = string.Join(" ", QuarevikAMCaption.Get(ResType.Common, "LblNo"), QuarevikAMCaption.Get(ResType.WarehouseInventory, "PLblAssetNotes"));
                    txt_notes.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.inputIcon));
                }

                // The switches are set last. If any earlier field throws, the switches keep their
                // previous state while the error dialog appears.
                switchLoto.Checked = asset.LOTO;
                switchPMRequied.Checked = asset.PMRequired;
            }
            catch (Exception ex)
            {
                // The message comes from QuarevikAMExceptionHelper.Handle, and the dialog title is
                // the common TitleError caption. The same pairing is used in every catch block in
                // this class.
                string err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, err, QuarevikAMCaption.Get(ResType.Common, "TitleError"));
            }
        }
    }
}
