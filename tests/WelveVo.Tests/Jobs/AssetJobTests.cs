/*
 * Drives the asset screens on a booted phone through text commands and checks what they show
 * against the server fixture's store. Each test boots behind the log-in and opens MainActivity,
 * then walks the asset menu by tapping, picking rows, typing and scanning. Every Execute returns
 * the screen text, which Line and Rows cut into single view lines and row counts. Expected values
 * are computed from server.Store, and some tests add a record to it before booting so that the
 * device loads it with the rest.
 */
using System.Linq;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The asset jobs (tree and list, scan, detail and delete, create, meter readings) on the device against the server stand-in.</summary>
    public class AssetJobTests : JobTestBase
    {
        public AssetJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Returns the id followed by the ids of every category below it, found by recursing on
        /// ParentCategoryID; a root 1 with child 2 and grandchild 3 gives [1, 2, 3], and a category
        /// with no children gives just [id].
        /// </summary>
        int[] CategoryAndBelow(int id) =>
            new[] { id }.Concat(server.Store.Lookups.Categories.Where(c => c.ParentCategoryID == id).SelectMany(c => CategoryAndBelow(c.CategoryID))).ToArray();

        [Fact]
        public void TheTreeCountsALocationsAssetsAndItsLeafListsThem()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            // Single needs exactly one top-level category in domain 1, and the next line exactly
            // one child under it; otherwise the test throws before any screen is checked.
            var root = server.Store.Lookups.Categories.Single(c => c.DomainID == 1 && c.ParentCategoryID == null);
            var child = server.Store.Lookups.Categories.Single(c => c.ParentCategoryID == root.CategoryID);
            Assert.Contains(root.CategoryName, Line(phone.Execute("menu mnuAssets"), "row 0:"));

            var node = phone.Execute("row recyclerView 0");
            var inRoot = server.Store.Assets.Count(a => a.DomainID == 1 && CategoryAndBelow(root.CategoryID).Contains(a.CategoryID));
            Assert.Contains("\"" + inRoot + "\"", Line(node, "txtFilterCount"));

            // A second tap on row 0 goes down to the child's list, which counts only active assets
            // filed directly under the child category, so this count can be smaller than the
            // root's.
            var list = phone.Execute("row recyclerView 0");
            Assert.Equal(server.Store.Assets.Count(a => a.DomainID == 1 && a.CategoryID == child.CategoryID && a.IsActive), Rows(list, "recyclerView_id"));
        }

        [Fact]
        public void ALeafListsMapPlotsItsAssets()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuAssets");
            phone.Execute("row recyclerView 0");
            // The leaf list's row count is what the map must then report as its number of
            // graphics.
            var rows = Rows(phone.Execute("row recyclerView 0"), "recyclerView_id");

            Assert.Contains("graphics " + rows, Line(phone.Execute("menu action_Map"), "map:"));
        }

        [Fact]
        public void ScanningACodeOpensItsAsset()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuAssets");
            phone.Execute("menu itemAssetInventory_BarCodeSearch");
            // The scan code of asset VLV-0002 in domain 1 is what the scan command feeds to the
            // barcode search.
            var asset = server.Store.Assets.First(a => a.DomainID == 1 && a.AssetNumber == "VLV-0002");

            var detail = phone.Execute("scan " + asset.ScanCodeNo);

            // The first screen line names the shown fragment, so this shows the scan went straight
            // to the asset detail.
            Assert.Contains("AssetDetailFragment", detail.Split('\n')[0]);
            Assert.Contains("\"" + asset.AssetName + "\"", Line(detail, "txt_assetname"));
            // Page 6 of the detail pager shows the asset number in a disabled EditText, so the
            // number is displayed but cannot be edited.
            Assert.Contains("EditText \"" + asset.AssetNumber + "\" [disabled]", phone.Execute("select viewpager 6"));
        }

        [Fact]
        public void AnAssetOpenedFromTheListIsDeleted()
        {
            // Asset 900 goes into the store before the phone boots, so the device loads it with
            // the other hydrants of category 2.
            var asset = new WelveVo.Models.AssetInventory.AssetVM { AssetID = 900, DomainID = 1, AssetNumber = "HYD-0900", AssetName = "Hydrant To Remove", ClassID = 2, AMClass = "Hydrant", CategoryID = 2, Category = "Fire Protection", IsActive = true };
            server.Store.Assets.Add(asset);
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuAssets");
            phone.Execute("row recyclerView 0");
            var list = phone.Execute("row recyclerView 0");
            var rows = list.Split('\n').Where(l => l.StartsWith("    row ") && l.Contains(" | Hydrant ")).ToList();
            var row = rows.FindIndex(l => l.Contains(asset.AssetNumber + " |"));

            var detail = phone.Execute("row recyclerView_id " + row);
            Assert.Contains("\"" + asset.AssetName + "\"", Line(detail, "txt_assetname"));
            // The delete menu must first raise a confirmation dialog; only the OK answer removes
            // the asset, which is then checked in the store by AssetID.
            Assert.Contains("-- dialog", phone.Execute("menu menu_asset_delete"));
            phone.Execute("dialog OK");

            Assert.DoesNotContain(server.Store.Assets, a => a.AssetID == asset.AssetID);
        }

        [Fact]
        public void ANewAssetGetsItsClasssNextNumberAndOpens()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuAssets");
            phone.Execute("tap fab_add_asset");
            phone.Execute("tap edtAssetClass");
            phone.Execute("row category_recyclerview 0");
            phone.Execute("row category_recyclerview 1");
            var form = phone.Execute("tap textViewNext");
            // The number is the text between the first pair of quotes on the edtAssetNumber line.
            var number = Line(form, "edtAssetNumber").Split('"')[1];
            // The expected number is the highest VLV- suffix in the store plus one, padded to four
            // digits: if VLV-0007 is the highest, the form must offer VLV-0008.
            Assert.Equal("VLV-" + (server.Store.Assets.Where(a => a.AssetNumber.StartsWith("VLV-")).Max(a => int.Parse(a.AssetNumber.Substring(4))) + 1).ToString("0000"), number);
            phone.Execute("tap edtAssetCategory");
            phone.Execute("row category_recyclerview 0");
            phone.Execute("tap textViewNext");
            phone.Execute("type edtAssetName Valve Shore Rd");
            phone.Execute("tap btnAssetScan");
            phone.Execute("scan SHORE-1");

            var detail = phone.Execute("tap btnSaveAsset");

            // Assert.Single also shows that the save wrote only one asset with that number.
            var created = Assert.Single(server.Store.Assets, a => a.AssetNumber == number);
            Assert.Equal(("Valve Shore Rd", 3, "SHORE-1", 1), (created.AssetName, created.ClassID, created.ScanCodeNo, created.DomainID));
            Assert.Contains("\"Valve Shore Rd\"", Line(detail, "txt_assetname"));
        }

        [Fact]
        public void AMeterReadingIsAddedResetCorrectedAndDeleted()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            // The meter reading screen is opened directly, with asset id 4 passed as an int extra.
            phone.Execute("start AssetMeterReadingActivity AssetId:int=4");
            phone.Execute("select spnMeterType 1");
            phone.Execute("type edtMeterReading 120");
            Assert.Contains("| 120 | Hours", Line(phone.Execute("tap btnSaveReading"), "row 0:"));

            phone.Execute("select spnMeterType 1");
            phone.Execute("type edtMeterReading 100");
            // 100 is below the saved 120, so the save is refused with a message; it is accepted
            // after the meter reset below.
            Assert.Contains("at least the last reading", phone.Execute("tap btnSaveReading"));
            phone.Execute("dialog OK");
            // The reset picks the first entry of the list and saves it before the lower reading is
            // tried again.
            phone.Execute("tap btnResetMeter");
            phone.Execute("row lvwGenericMMT 0");
            phone.Execute("tap txtSave");
            Assert.Contains("| 100 | Hours", Line(phone.Execute("tap btnSaveReading"), "row 0:"));

            // Tapping the newest reading offers Edit and Delete, and the edit raises it to 130.
            phone.Execute("row lvMeterReadings 0");
            phone.Execute("dialog Edit");
            phone.Execute("type edtMeterReading 130");
            Assert.Contains("| 130 | Hours", Line(phone.Execute("tap btnSaveReading"), "row 0:"));

            phone.Execute("row lvMeterReadings 0");
            phone.Execute("dialog Delete");
            // After the delete is confirmed, the readings list must show a single row.
            Assert.Equal(1, Rows(phone.Execute("dialog Yes"), "lvMeterReadings"));
        }
    }
}
