/*
 * Integration tests for the report endpoints of a running site, driven through Site and Shop: they
 * create products, deliveries, resika entries and sales, then check the JSON that each report
 * answers. Most tests read a report before and after their own activity and assert on the
 * difference. This isolates the test's own rows only because the assembly turns off parallel test
 * runs. Figures and Snapshot reduce a report to its grand total and its first day's kilos.
 * StockedProduct and SalesTests.Sell give each test a product with known stock and a fixed
 * two-line sale worth 220. Other tests pick out their own rows by unique town or farmer names, or
 * by fixed past dates.
 */
using System.Text.Json;

namespace POS.Tests;

public class ReportsTests
{
    /// <summary>
    /// Local date in yyyy-MM-dd, the form that the searchD and resika date fields take.
    /// </summary>
    private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Any value that is not a number counts as 0, such as a null total. This lets a report with no
    /// matching rows still be subtracted.
    /// </summary>
    private static decimal Num(JsonElement e) => e.ValueKind == JsonValueKind.Number ? e.GetDecimal() : 0;

    /// <summary>grandTotal and the day's sumOfKilos of a one-group report; 0 where it answers [].</summary>
    private static async Task<(decimal Total, decimal Kilos)> Figures(Site site, string url)
    {
        var report = await site.Json(url);
        // The reports answer an empty array for a period with nothing in it, so that case reads as
        // zero total and zero kilos.
        if (report.GetArrayLength() == 0) return (0, 0);
        var led = report[0].GetProperty("displayLed");
        // Only the first displayLed entry's kilos are taken. An empty displayLed gives 0 kilos,
        // but the total is still read.
        return (Num(report[0].GetProperty("grandTotal")), led.GetArrayLength() == 0 ? 0 : Num(led[0].GetProperty("sumOfKilos")));
    }

    /// <summary>
    /// Reads each report in turn, keyed by its url, so that two snapshots can be subtracted report
    /// by report. A repeated url keeps its last reading.
    /// </summary>
    private static async Task<Dictionary<string, (decimal Total, decimal Kilos)>> Snapshot(Site site, params string[] urls)
    {
        var figures = new Dictionary<string, (decimal, decimal)>();
        foreach (var url in urls) figures[url] = await Figures(site, url);
        return figures;
    }

    /// <summary>
    /// A category 2 product with 40 kg delivered and 20 packs of 0.5 kg on its price. That is
    /// enough for several Sell calls, each of which takes 4 kg and 2 packs.
    /// </summary>
    private static async Task<Shop.Product> StockedProduct(Site site, int categoryID = 2)
    {
        var p = await Shop.NewProduct(site, categoryID);
        await Shop.Stock(site, p, kilos: 40, packs: 20);
        return p;
    }

    [Fact]
    public async Task SalesReportsAddUpTheDaysSales()
    {
        var site = await Site.SignedIn();
        // Each report page must name the data endpoint it calls, which ties the pages to the urls
        // checked below.
        Assert.Contains("detailedLedgerReportPerMonthByMonth", await site.Text("Reports/Transaction"));
        Assert.Contains("specificDateBulkSales", await site.Text("Reports/BulkSales"));
        var month = DateTime.Now.Month;
        var urls = new[] { "Reports/loadLedger", "Reports/exampleCode", "Reports/specificDate?searchD=" + Today,
            "Reports/detailedLedgerReportPerMonth", "Reports/detailedLedgerReportPerMonthByMonth?month=" + month,
            "Reports/BulkSalesINV", "Reports/specificDateBulkSales?searchD=" + Today };
        var before = await Snapshot(site, urls);

        var veg = await StockedProduct(site);
        await SalesTests.Sell(site, veg);   // 2 packs of 0.5 kg at 50 (priced), 3 kg at 40
        // Resika entry for today of 5 kg at 20, worth 100. The reports below either leave it out
        // or add it on top of the 220 sale.
        await site.Text("Inventory/resika", ("prodID", veg.ProductID), ("txtKGresika", "5"), ("txtPriceresika", "20"), ("txtResika", "1"),
            ("txtDescriptionresika", "small"), ("txtDateResika", Today));
        var after = await Snapshot(site, urls);
        // Per-url differences cancel out every row that was already on today or this month.
        var delta = urls.ToDictionary(u => u, u => (after[u].Total - before[u].Total, after[u].Kilos - before[u].Kilos));

        // 100 = 2 packs × 50 from the priced line; 1 kg = 2 × 0.5 kg.
        Assert.Equal((100m, 1m), delta["Reports/loadLedger"]);                 // price x qty of priced lines
        // 220 = 100 + 3 kg × 40 from the line without a priceID.
        Assert.Equal((220m, 1m), delta["Reports/exampleCode"]);                // sales without resika
        Assert.Equal((220m, 1m), delta["Reports/specificDate?searchD=" + Today]);
        // 320 = the 220 sale + the 100 resika.
        Assert.Equal(320m, delta["Reports/detailedLedgerReportPerMonth"].Item1); // all but spoilage
        Assert.Equal(320m, delta["Reports/detailedLedgerReportPerMonthByMonth?month=" + month].Item1);
        Assert.Equal(100m, delta["Reports/BulkSalesINV"].Item1);                // resika only
        Assert.Equal(100m, delta["Reports/specificDateBulkSales?searchD=" + Today].Item1);
    }

    [Fact]
    public async Task PastDaysReportThatDaysKilos()
    {
        // tests/seed.sql holds a sale on 2025-02-03: 4 packs of 0.25 kg at 60. Today's sales must not count.
        var site = await Site.SignedIn();
        // Sells today first, so the past-date reports below show that they ignore it.
        await SalesTests.Sell(site, await StockedProduct(site));
        // 240 and 1 kg come only from the seeded sale's packs, price and pack weight.
        Assert.Equal((240m, 1m), await Figures(site, "Reports/specificDate?searchD=2025-02-03"));
        // The resika reports leave that sale out of their kilos as out of their totals.
        Assert.Equal((0m, 0m), await Figures(site, "Reports/specificDateBulkSales?searchD=2025-02-03"));
        // Figures reads an empty answer and zero figures alike as 0, so either one passes here.
        Assert.Equal((0m, 0m), await Figures(site, "Reports/chartTableSellPerCom?startDate=2025-02-01&endDate=2025-02-05"));
        // A date with no rows must answer the literal empty array.
        Assert.Equal("[]", await site.Text("Reports/specificDate?searchD=1999-01-01"));
        Assert.Equal("[]", await site.Text("Reports/chartTableSellPerCom?startDate=1999-01-01&endDate=1999-01-31"));
    }

    [Fact]
    public async Task MonthEndReportsSumTheMonthPerProduct()
    {
        var site = await Site.SignedIn();
        Assert.Contains("inventoryEndCallByMonth", await site.Text("Reports/InventoryEnd"));
        var veg = await StockedProduct(site);
        await SalesTests.Sell(site, veg);

        // Takes the first group's first displayLed entry, whose summariesReport holds one row per
        // product for the current month.
        var rows = (await site.Json("Reports/inventoryEndCall"))[0].GetProperty("displayLed")[0].GetProperty("summariesReport").EnumerateArray();
        // Single fails if the product appears twice, so the sale's lines must be merged into one
        // row per product.
        var row = rows.Single(r => r.GetProperty("productID").GetString() == veg.ProductID);
        // tests/seed.sql holds a sale of PID-SEED in this month a year ago.
        Assert.DoesNotContain(rows, r => r.GetProperty("productID").GetString() == "PID-SEED");
        // 220 = 2 × 50 + 3 × 40 and 1 kg = 2 × 0.5; qty 2 matches the priced line's packs.
        Assert.Equal((2m, 1m, 220m), (row.GetProperty("qty").GetDecimal(), row.GetProperty("sumOfKilos").GetDecimal(),
            row.GetProperty("grandTotalSalesPerProd").GetDecimal()));

        // Both of these answer flat arrays keyed by productName, with capitalized Month and
        // SumOfKilos fields, unlike inventoryEndCall.
        foreach (var url in new[] { "Reports/inventoryEndCallByMonth?month=" + DateTime.Now.Month, "Reports/example2" })
        {
            var end = (await site.Json(url)).EnumerateArray().Single(r => r.GetProperty("productName").GetString() == veg.Name);
            Assert.Equal((DateTime.Now.Month, 1m, 220m), (end.GetProperty("Month").GetInt32(), end.GetProperty("SumOfKilos").GetDecimal(),
                end.GetProperty("totalPricerPerProd").GetDecimal()));
        }
        // A month outside 1 to 12 matches nothing and answers an empty array.
        Assert.Empty((await site.Json("Reports/inventoryEndCallByMonth?month=13")).EnumerateArray());
    }

    [Fact]
    public async Task InventoryLogsGroupByPlaceWithTheirTotals()
    {
        var site = await Site.SignedIn();
        Assert.Contains("loadInventoryLogsPasalubongDate", await site.Text("Reports/Inventory"));
        var day = "2024-05-10";
        // The unique town keeps this test's group apart from earlier runs on the same fixed dates.
        var town = Site.Unique("Town ");
        var veg = await Shop.NewProduct(site);
        var gift = await Shop.NewProduct(site, categoryID: 1);
        await Shop.Deliver(site, veg.ProductID, 10, day, town, "Farmer One", "F-1", amount: 3);
        await Shop.Deliver(site, veg.ProductID, 20, day, town, "Farmer Two", "F-2", amount: 2);
        await Shop.Deliver(site, gift.ProductID, 5, day, town, "Maker", "", amount: 8);
        await Shop.Deliver(site, gift.ProductID, 1, "2024-05-11", town, "Maker", "", amount: 8);   // the next day

        var place = (await site.Json($"Reports/loadInventoryLogs?startDate={day}&endDate={day}")).EnumerateArray()
            .Single(g => g.GetProperty("municipalityName").GetString() == town);
        // 70 = 10 kg × 3 + 20 kg × 2. The category 1 gift's 40 is not part of this total.
        Assert.Equal(70m, place.GetProperty("grandTotal").GetDecimal());
        // One entry per farmer, 30 and 40, sorted because the answer's order is not asserted.
        Assert.Equal(new[] { 30m, 40m }, place.GetProperty("listArr").EnumerateArray().Select(g => g.GetProperty("perBeneficiary").GetDecimal()).OrderBy(x => x));

        // Both Pasalubong reports see only the gift on that day: 5 × 8 = 40.
        foreach (var url in new[] { $"Reports/loadInventoryLogsPasalubong?startDate={day}&endDate={day}", "Reports/loadInventoryLogsPasalubongDate?searchD=" + day })
        {
            var gifts = (await site.Json(url)).EnumerateArray().Single(g => g.GetProperty("municipalityName").GetString() == town);
            Assert.Equal(40m, gifts.GetProperty("grandTotal").GetDecimal());
            Assert.Equal(gift.Name, gifts.GetProperty("listArr")[0].GetProperty("listMun")[0].GetProperty("productName").GetString());
        }
        // A range with no deliveries answers the literal empty array.
        Assert.Equal("[]", await site.Text("Reports/loadInventoryLogs?startDate=1999-01-01&endDate=1999-01-02"));
    }

    [Fact]
    public async Task BuyingChartsRankProducersAndCommodities()
    {
        var site = await Site.SignedIn();
        Assert.Contains("chartTopBeneByCom", await site.Text("Reports/ChartsBuying"));
        var day = "2024-06-15";
        var range = $"startDate={day}&endDate={day}";
        var veg = await Shop.NewProduct(site);
        // Unique farmer names keep the rankings to this test's deliveries.
        var (one, two) = (Site.Unique("Farmer "), Site.Unique("Farmer "));
        await Shop.Deliver(site, veg.ProductID, 10, day, "T", one, "F-1", amount: 1);
        await Shop.Deliver(site, veg.ProductID, 50, day, "T", one, "F-1", amount: 1, classType: "Sack");
        await Shop.Deliver(site, veg.ProductID, 30, day, "T", two, "F-2", amount: 1);

        var commodities = (await site.Json("Reports/chartTopPurCommodity?" + range)).EnumerateArray()
            .ToDictionary(r => r.GetProperty("classType").GetString(), r => r.GetProperty("sum").GetDecimal());
        // A = 10 + 30 from both farmers; Sack = 50 from farmer one alone.
        Assert.Equal(new Dictionary<string, decimal> { ["A"] = 40m, ["Sack"] = 50m }, commodities);

        // Sacks and bundles are left out of the producers' ranking, not out of the per-commodity one.
        var top = (await site.Json("Reports/chartTopBene?" + range)).EnumerateArray()
            .Select(r => (r.GetProperty("producerName").GetString(), r.GetProperty("sum").GetDecimal()));
        // Highest sum first: two's 30 ahead of one's 10, because one's 50 kg Sack does not count
        // here.
        Assert.Equal(new[] { (two, 30m), (one, 10m) }, top);
        var byCom = (await site.Json("Reports/chartTopBeneByCom?" + range)).EnumerateArray().ToList();
        // The expected order is one, then two.
        Assert.Equal(new[] { one, two }, byCom.Select(r => r.GetProperty("producerName").GetString()));
        // Farmer one's per-commodity entries keep the Sack 50 beside the A 10.
        Assert.Equal(new[] { 10m, 50m }, byCom[0].GetProperty("perCom").EnumerateArray().Select(r => r.GetProperty("sum").GetDecimal()).OrderBy(x => x));
    }

    [Fact]
    public async Task SellingTableSumsTheRangesResika()
    {
        var site = await Site.SignedIn();
        Assert.Contains("chartTableSellPerCom", await site.Text("Reports/ChartsSelling"));
        var veg = await StockedProduct(site);
        var day = "2024-07-20";
        // Resika on a fixed past day: 5 kg at 20 = 100.
        await site.Text("Inventory/resika", ("prodID", veg.ProductID), ("txtKGresika", "5"), ("txtPriceresika", "20"), ("txtResika", "1"),
            ("txtDescriptionresika", "small"), ("txtDateResika", day));
        // Bulk resiko of class B: 4 kg at amount 15 = 60, which brings the day to 160.
        await site.Text("Inventory/bulkResiko", ("br[0].productID", veg.ProductID), ("br[0].txtKGresiko", "4"), ("br[0].txtResiko", "2"),
            ("br[0].txtAmount", "15"), ("br[0].txtDateResika", day), ("br[0].classType", "B"));

        var table = (await site.Json($"Reports/chartTableSellPerCom?startDate={day}&endDate={day}"))[0];
        Assert.Equal(160m, table.GetProperty("grandTotal").GetDecimal());
        // ToString turns the resika's null classType into an empty string, so it sorts ahead of B.
        var rows = table.GetProperty("displayLed")[0].GetProperty("summariesReport").EnumerateArray()
            .Select(r => (r.GetProperty("classType").ToString(), r.GetProperty("qty").GetDecimal(), r.GetProperty("resikoKG").GetDecimal()));
        // qty carries the kilos (5, 4), and resikoKG carries the txtResika and txtResiko counts
        // (1, 2).
        Assert.Equal(new[] { ("", 5m, 1m), ("B", 4m, 2m) }, rows.OrderBy(r => r.Item1));
    }

    [Fact]
    public async Task BririraReportsCountPasalubongOnly()
    {
        var site = await Site.SignedIn();
        Assert.Contains("specificDate", await site.Text("BRIRIRAReport/Transaction"));
        Assert.Contains("inventoryEndCall", await site.Text("BRIRIRAReport/InventoryEnd"));
        // Reports/exampleCode is read too, as the counterpart that leaves Pasalubong out.
        var urls = new[] { "BRIRIRAReport/exampleCode", "BRIRIRAReport/specificDate?searchD=" + Today, "Reports/exampleCode" };
        var before = await Snapshot(site, urls);

        // Category 1 is the Pasalubong product that the BRIRIRA reports count.
        var gift = await StockedProduct(site, categoryID: 1);
        await SalesTests.Sell(site, gift);
        await SalesTests.Sell(site, gift);
        await SalesTests.Sell(site, await StockedProduct(site));
        var after = await Snapshot(site, urls);

        // 440 = two gift sales of 220 each; the category 2 sale adds nothing here.
        Assert.Equal(440m, after["BRIRIRAReport/exampleCode"].Total - before["BRIRIRAReport/exampleCode"].Total);
        Assert.Equal(440m, after[urls[1]].Total - before[urls[1]].Total);
        // Reports/exampleCode sees only the single category 2 sale.
        Assert.Equal(220m, after["Reports/exampleCode"].Total - before["Reports/exampleCode"].Total);
        // Kilos come from the priced lines only, 1 kg per gift sale.
        Assert.Equal(2m, after["BRIRIRAReport/exampleCode"].Kilos - before["BRIRIRAReport/exampleCode"].Kilos);   // 2 packs of 0.5 kg a sale
        // A date with no pasalubong sales answers the literal empty array.
        Assert.Equal("[]", await site.Text("BRIRIRAReport/specificDate?searchD=1999-01-01"));
    }

    [Fact]
    public async Task GuardedReportPagesWithoutSessionLandOnLogin()
    {
        // A new Site has no session cookie, so each guarded page must end on the sign-in form once
        // redirects are followed.
        foreach (var page in new[] { "Transaction", "BulkSales", "Inventory", "InventoryEnd", "ChartsBuying", "ChartsSelling" })
            Assert.True(await Site.OnLogin(new Site().Get("Reports/" + page)));
    }
}
