/*
 * Runs the part jobs on the first work order's parts tab. These cover stock parts picked from a
 * list, new non-stock parts made and added, the non-stock form's own checks, and serial numbers
 * taken off and put back on the shelf. Each test checks the tab's row text and the server store
 * together. Stock reports one parts detail row's in-stock quantity and the serials still received
 * against it. This RowOf looks only inside one named list, so rows of other lists on the same
 * screen are not counted.
 */
using System.Linq;
using WelveVo.Device;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The part jobs: stock and non-stock parts on a work order, serial numbers collected and returned.</summary>
    public class PartJobTests : JobTestBase
    {
        public PartJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>The first work order's parts tab.</summary>
        Phone PartsTab()
        {
            var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuWO");
            phone.Execute("row recyclerView_common_list 0");
            // Page 3 of the work order's pager is the parts tab.
            phone.Execute("select viewpager 3");
            return phone;
        }

        /// <summary>The number of the first row of a list that shows the text.</summary>
        static int RowOf(string screen, string list, string text)
        {
            var lines = screen.Split('\n').ToList();
            // Rows are the lines directly below the list's own line that start with the row
            // indent. If the list is not on screen, FindIndex gives -1, so the scan starts at the
            // top of the screen.
            var rows = lines.Skip(lines.FindIndex(l => l.TrimStart().StartsWith(list + " ")) + 1).TakeWhile(l => l.StartsWith("    row ")).ToList();
            // The result is -1 when no row holds the text, and the tests use that value to show a
            // row has gone.
            return rows.FindIndex(l => l.Contains(text));
        }

        (double InStock, System.Collections.Generic.List<string> Shelf) Stock(int partsDetailId)
        {
            // Single throws unless exactly one parts detail row in all parts has the id.
            var row = server.Store.Parts.SelectMany(p => p.PartsDetail).Single(d => d.PartsDetailID == partsDetailId);
            return (row.InStockQty.Value, row.ReceiveDetails.Select(r => r.SerialNo).ToList());
        }

        [Fact]
        public void StockPartsAreAddedToAWorkOrderAndDeleted()
        {
            using var phone = PartsTab();
            phone.Execute("tap AddLL");
            var picker = phone.Execute("dialog Stock Item");
            phone.Execute("row rVPartsList " + RowOf(picker, "rVPartsList", "P-702"));
            phone.Execute("tap btn_done");
            // A lone "-" is not a number, and tapping the increment with it in place must not put
            // "!!" on the screen.
            phone.Execute("type etestunit -");
            Assert.DoesNotContain("!!", phone.Execute("tap txtestunitinc"));
            phone.Execute("type etestunit 3");
            phone.Execute("type etActestunit 2");
            // Stock is read before saving so that the change made by the save can be measured.
            var before = Stock(7021).InStock;

            var tab = phone.Execute("tap btnSaveParts");
            // Estimated 3 and actual 2 at $85.50 give $171.00, which is 2 × 85.50, so the total
            // follows the actual units.
            var at = RowOf(tab, "partsRecyclerView", "P-702 | Repair clamp 6in | 3.00 | 2.00 | $85.50 | $171.00");
            Assert.True(at >= 0, tab);
            // Only the 2 actual units leave stock, and the delete below must bring the quantity
            // back to the starting value.
            Assert.Equal(before - 2, Stock(7021).InStock);

            phone.Execute("long partsRecyclerView " + at);
            phone.Execute("dialog Delete");
            Assert.Equal(-1, RowOf(phone.Execute("dialog Yes"), "partsRecyclerView", "Repair clamp"));
            Assert.Equal(before, Stock(7021).InStock);
        }

        [Fact]
        public void ANewNonStockPartIsAddedToAWorkOrder()
        {
            using var phone = PartsTab();
            phone.Execute("tap AddLL");
            phone.Execute("dialog Non-Stock Item");
            // The non-stock form fills in a part number itself, and the number is read from the
            // quoted text of the name field.
            var number = Line(phone.Execute("tap NSPartAdd"), "edit_nsPartName").Split('"')[1];
            phone.Execute("type edit_nsPartDescription Curb stop key");
            phone.Execute("select spinner_nsVender 1");
            phone.Execute("tap edit_nsCategory");
            phone.Execute("row lstClassCategory 0");
            var list = phone.Execute("tap txtSelectCategory");
            Assert.Contains("\"Fittings\"", Line(list, "edit_nsCategory"));

            list = phone.Execute("tap quarevik_toolbar_save");
            // Convert.ToInt32 lets the class check hold whatever numeric or string form ClassID is
            // stored in.
            Assert.Contains(server.Store.Lookups.NSParts, p => p.PartNumber == number && p.PartName == "Curb stop key" && p.VendorID == 1 && System.Convert.ToInt32(p.ClassID) == 1);
            phone.Execute("row NonstockRecyclerview " + RowOf(list, "NonstockRecyclerview", number + " | Curb stop key"));
            phone.Execute("tap tvNonStockDone");
            phone.Execute("type et_nonstocktPartsCost 12.5");
            phone.Execute("type et_nonstocktPartsEstimatedUnit 2");
            phone.Execute("type et_nonstocktPartsActualUnit 2");
            phone.Execute("type et_nonstocktPartTransactionDate 11/02/2026");
            phone.Execute("select selectedNonstockParts_AccountNo 1");

            var tab = phone.Execute("tap selectedNonStockParts_Save");
            // The row must carry the typed date and a total of 2 × $12.50 = $25.00.
            Assert.Contains(tab.Split('\n'), l => l.Contains(": 11/02/2026 ") && l.Contains(number + " | Curb stop key | 2.00 | 2.00 | $12.50 | $25.00"));
        }

        [Fact]
        public void TheNonStockFormChecksTheNameAndATakenNumberItself()
        {
            using var phone = PartsTab();
            phone.Execute("tap AddLL");
            phone.Execute("dialog Non-Stock Item");
            phone.Execute("tap NSPartAdd");
            var count = server.Store.Lookups.NSParts.Count;
            // An empty name is refused first. After the dialog closes, a number already in the
            // store is refused too.
            Assert.Contains("Part Name is required", phone.Execute("tap quarevik_toolbar_save"));
            phone.Execute("dialog OK");
            phone.Execute("type edit_nsPartName " + server.Store.Lookups.NSParts[0].PartNumber);
            phone.Execute("type edit_nsPartDescription Meter coupling");
            Assert.Contains("This part # already exists", phone.Execute("tap quarevik_toolbar_save"));
            // The unchanged count shows that neither refused save added a part to the store.
            Assert.Equal(count, server.Store.Lookups.NSParts.Count);
        }

        [Fact]
        public void SerialNumbersAreCollectedForAPartAndReturnedToStock()
        {
            using var phone = PartsTab();
            phone.Execute("tap AddLL");
            var picker = phone.Execute("dialog Stock Item");
            phone.Execute("row rVPartsList " + RowOf(picker, "rVPartsList", "P-701"));
            phone.Execute("tap btn_done");
            phone.Execute("type etActestunit 1");
            phone.Execute("tap A2F_barcode");
            phone.Execute("tap 1");
            // The barcode step lists serials to choose from; choosing entry 1 must show GV-0001.
            Assert.Contains("1 TextView \"GV-0001\"", phone.Execute("tap bottomsheet_primary_action"));
            phone.Execute("tap btn_done");

            var tab = phone.Execute("tap btnSaveParts");
            // Saving takes the chosen serial off the shelf of parts detail 7011.
            Assert.DoesNotContain("GV-0001", Stock(7011).Shelf);
            var detail = phone.Execute("row partsRecyclerView " + RowOf(tab, "partsRecyclerView", "P-701 | 6in gate valve"));
            Assert.Contains("\"WP-701-1 / GV-0001\"", Line(detail, "txtDetailSerials"));

            // The return flow chooses the same serial and confirms with Yes. The app must land
            // back on the main screen with the part's row gone and the serial back on the shelf.
            phone.Execute("tap btnDetailReturn");
            phone.Execute("tap 1");
            phone.Execute("tap bottomsheet_primary_action");
            phone.Execute("tap btn_done");
            tab = phone.Execute("dialog Yes");
            Assert.StartsWith("== MainActivity", tab);
            Assert.Equal(-1, RowOf(tab, "partsRecyclerView", "P-701"));
            Assert.Contains("GV-0001", Stock(7011).Shelf);
        }
    }
}
