/*
 * Drives stock movements through the Inventory, Product, Return and Reports endpoints and checks
 * the figures they give back: deliveries, productions, spoilage, resika sales, and the place and
 * beneficiary lookups. Each test signs in through Site, makes fresh products with Shop.NewProduct,
 * and reads stock back through Shop.Levels or the JSON feeds. Rows are logged under today's date,
 * so report queries over today's range include them.
 */
using System.Text.Json;

namespace POS.Tests;

public class InventoryTests
{
    /// <summary>
    /// Local date as yyyy-MM-dd. The same string serves as each row's log date and as both ends of
    /// the report range, so rows a test logs fall inside that range.
    /// </summary>
    private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Gives the first element of list whose productID matches, or null when none does. The cast to
    /// JsonElement? makes FirstOrDefault yield null rather than a default JsonElement of Undefined
    /// kind.
    /// </summary>
    private static JsonElement? Row(JsonElement list, string productID) =>
        list.EnumerateArray().Where(e => e.GetProperty("productID").GetString() == productID).Cast<JsonElement?>().FirstOrDefault();

    [Fact]
    public async Task DeliveryRaisesStocksAndLogsEachRow()
    {
        var site = await Site.SignedIn();
        // The form posts its rows as inventLogs[i] fields, which MVC binds into a list by index.
        Assert.Contains("inventLogs[0].producerID", await site.Text("Inventory/AddStocks"));
        var veg = await Shop.NewProduct(site);
        var gift = await Shop.NewProduct(site, categoryID: 1);
        var farmer = Site.Unique("Farmer ");

        // Two rows go in one post. Row 0 carries a producer ID: 40 in stock worth 12. Row 1 has no
        // producer ID but has a priceID and 6 producePacks.
        Assert.Equal("\"success\"", await site.Text("Inventory/updateStocksOverAll",
            ("inventLogs[0].productID", veg.ProductID), ("inventLogs[0].stocks", "40"), ("inventLogs[0].amount", "12"),
            ("inventLogs[0].producerID", "F-1"), ("inventLogs[0].producerName", farmer), ("inventLogs[0].cityMunicipality", "TEST TOWN"),
            ("inventLogs[0].barangay", "POBLACION"), ("inventLogs[0].classType", "A"), ("inventLogs[0].logDate", Today),
            ("inventLogs[0].brgyCode", "9000101"),
            ("inventLogs[1].productID", gift.ProductID), ("inventLogs[1].stocks", "6"), ("inventLogs[1].amount", "100"),
            ("inventLogs[1].priceID", gift.PriceID), ("inventLogs[1].producePacks", "6"), ("inventLogs[1].producerName", farmer),
            ("inventLogs[1].cityMunicipality", "OTHER TOWN"), ("inventLogs[1].barangay", "MABINI"), ("inventLogs[1].logDate", Today)));

        // Levels gives stock, then packs. The farm row adds 40 to stock and no packs; the gift row
        // adds 6 to both.
        Assert.Equal((40m, 0m), await Shop.Levels(site, veg));
        Assert.Equal((6m, 6m), await Shop.Levels(site, gift));
        var products = await site.Json("Product/loadProducts");
        var giftPrice = Shop.Find(products, gift.Name).GetProperty("pricesH")[0];
        Assert.Equal(("pcs", 1m), (giftPrice.GetProperty("unit").GetString(), giftPrice.GetProperty("producePacksInKG").GetDecimal()));
        // Each product lists the amounts of its deliveries.
        Assert.Equal(12m, Shop.Find(products, veg.Name).GetProperty("amount")[0].GetDecimal());
        Assert.Equal(100m, Shop.Find(await site.Json("Generate/loadProducts"), gift.Name).GetProperty("amount")[0].GetDecimal());

        var range = $"startDate={Today}&endDate={Today}";
        // The log groups rows by municipality and barangay, and each producer's listMun holds that
        // producer's rows. Single fails if the place or the farmer shows up more than once.
        var place = (await site.Json("Reports/loadInventoryLogs?" + range)).EnumerateArray()
            .Single(g => g.GetProperty("municipalityName").GetString() == "TEST TOWN" && g.GetProperty("barangayName").GetString() == "POBLACION");
        var logged = place.GetProperty("listArr").EnumerateArray().Single(l => l.GetProperty("producerName").GetString() == farmer)
            .GetProperty("listMun")[0];
        Assert.Equal((40m, 12m, "A", "Tester"), (logged.GetProperty("deposit").GetDecimal(), logged.GetProperty("amount").GetDecimal(),
            logged.GetProperty("classType").GetString(), logged.GetProperty("name").GetString()));

        // The row without producerID is logged as a Pasalubong delivery, which the buying chart leaves out.
        Assert.Contains(gift.Name, await site.Text("Reports/loadInventoryLogsPasalubong?" + range));
        var chart = await site.Json("Reports/chartTopPurCommodity?" + range);
        // Row gives null for a product absent from the chart, so the gift's null shows it was left
        // out.
        Assert.NotNull(Row(chart, veg.ProductID));
        Assert.Null(Row(chart, gift.ProductID));
    }

    [Fact]
    public async Task FirstDeliveryOnANullStockSetsIt()
    {
        var site = await Site.SignedIn();
        await Shop.Deliver(site, "PID-NULLSTOCK", 7);
        // The stock must read 7 after a delivery of 7, rather than staying null as SQL's NULL + 7
        // would leave it.
        Assert.Equal(7m, (await site.Json("Product/ManualModeGetStocks?pid=PID-NULLSTOCK"))[0].GetProperty("stocks").GetDecimal());
    }

    [Fact]
    public async Task ProductionAddsPacksAndSpoilageIsCleared()
    {
        var site = await Site.SignedIn();
        Assert.Contains("removeSpoilagePerPrice", await site.Text("Inventory/Details"));
        var p = await Shop.NewProduct(site);
        // 6 packs delivered ready-made (a row without producer): 1 kg a pack, in pcs.
        await site.Text("Inventory/updateStocksOverAll", ("inventLogs[0].productID", p.ProductID), ("inventLogs[0].stocks", "30"),
            ("inventLogs[0].priceID", p.PriceID), ("inventLogs[0].producePacks", "6"), ("inventLogs[0].logDate", Today));

        // Reads p's price row from the Return feed afresh on each call, so every assertion sees
        // the state after the requests before it.
        async Task<JsonElement> Price() =>
            Row(Shop.Find(await site.Json("Return/loadProducts"), p.Name).GetProperty("pricesH"), p.ProductID).Value;

        // A new price has no spoilage count yet: each production adds to the figures all the same.
        foreach (var pp in new[] { "10", "4" })
            await site.Text("Inventory/updateStocks", ("priceID", p.PriceID), ("productID", p.ProductID), ("PP", pp), ("SP", "2"),
                ("description", "packed"), ("productInKg", "0.25"), ("productUnit", "tray"));

        var price = await Price();
        // Packs are 6 delivered plus 10 and 4 produced, giving 20. Spoilage is 2 plus 2, giving 4.
        // Kg a pack moves from 1 to 1.5, and the unit takes the last one posted, tray.
        Assert.Equal((20m, 4m, 1.5m, "tray"), (price.GetProperty("producePacks").GetDecimal(), price.GetProperty("spoilageInPacks").GetDecimal(),
            price.GetProperty("producePacksInKG").GetDecimal(), price.GetProperty("unit").GetString()));
        // Across the two productions, stock falls from the 30 delivered to 26 while packs stand at
        // 20.
        Assert.Equal((26m, 20m), await Shop.Levels(site, p));

        // A page of another site can make the browser send a GET, or a POST without the form's token: neither clears it.
        await site.Get("Inventory/removeSpoilagePerPrice?priceID=" + p.PriceID);
        await site.Post("Inventory/removeSpoilagePerPrice", Site.Form(("priceID", p.PriceID)));
        Assert.Equal(4m, (await Price()).GetProperty("spoilageInPacks").GetDecimal());

        // Only this third request may clear the count, and it must answer with the JSON string
        // succes exactly.
        Assert.Equal("\"succes\"", await site.Text("Inventory/removeSpoilagePerPrice", ("priceID", p.PriceID)));
        Assert.Equal(0m, (await Price()).GetProperty("spoilageInPacks").GetDecimal());
    }

    [Fact]
    public async Task SpoilageLowersStockAndIsLedgered()
    {
        var site = await Site.SignedIn();
        Assert.Contains("removeSpoilageByKg", await site.Text("Inventory/Spoilage"));
        var p = await Shop.NewProduct(site);
        await Shop.Stock(site, p, kilos: 20, packs: 10);

        await site.Text("Inventory/removeSpoilageItems", ("priceID", p.PriceID), ("prodID", p.ProductID), ("txtSpoilageItems", "2"),
            ("itemCount", "1"), ("txtDescriptionByItem", "bruised"));
        await site.Text("Inventory/removeSpoilageByKg", ("prodID", p.ProductID), ("txtKG", "3"), ("txtDescription", "rotten"));

        // Starting from 20 and 10, stock drops by 4, of which 3 are the kilos removed directly,
        // and packs drop by the 2 spoiled items. totalSpoil below counts the same 4.
        Assert.Equal((16m, 8m), await Shop.Levels(site, p));
        var row = Shop.Find(await site.Json("Product/loadProducts"), p.Name);
        Assert.Equal(4m, row.GetProperty("totalSpoil").GetDecimal());
        Assert.Equal(1m, row.GetProperty("pricesH")[0].GetProperty("spoilageInPacks").GetDecimal());
    }

    [Fact]
    public async Task ResikaLowersStockAndIsLedgeredOnItsDate()
    {
        var site = await Site.SignedIn();
        Assert.Contains("bulkResiko", await site.Text("Inventory/Selling"));
        var p = await Shop.NewProduct(site);
        await Shop.Stock(site, p, kilos: 50, packs: 0);
        // Both sales name this fixed day, and the reports below are queried for that day alone.
        var day = "2025-03-07";

        await site.Text("Inventory/resika", ("prodID", p.ProductID), ("txtKGresika", "5"), ("txtPriceresika", "20"), ("txtResika", "1"),
            ("txtDescriptionresika", "small"), ("txtDateResika", day));
        await site.Text("Inventory/bulkResiko", ("br[0].productID", p.ProductID), ("br[0].txtKGresiko", "4"), ("br[0].txtResiko", "2"),
            ("br[0].txtAmount", "15"), ("br[0].txtDateResika", day), ("br[0].classType", "B"));

        // The two sales take 11 from the 50 in stock.
        Assert.Equal(39m, (await Shop.Levels(site, p)).Stocks);
        // Sums kilos by class. JsonElement.ToString gives an empty string for a null or empty
        // class, so the resika, posted without a class, comes under "" with its 5 kg and the bulk
        // row under B with 4.
        var sold = (await site.Json($"Reports/chartSellTopPurCommodity?startDate={day}&endDate={day}")).EnumerateArray()
            .Where(r => r.GetProperty("productID").GetString() == p.ProductID)
            .ToDictionary(r => r.GetProperty("classType").ToString(), r => r.GetProperty("sum").GetDecimal());
        Assert.Equal(5m, sold[""]);
        Assert.Equal(4m, sold["B"]);
        // The day's ledger keys each line by price per kg. The resika's price of 20 carries its
        // txtResika of 1, and the bulk row's txtAmount of 15 carries its txtResiko of 2, both read
        // back as resikoKG.
        var lines = (await site.Json("Reports/specificDateBulkSales?searchD=" + day))[0].GetProperty("displayLed")[0]
            .GetProperty("summariesReport").EnumerateArray().Where(r => r.GetProperty("productID").GetString() == p.ProductID)
            .ToDictionary(r => r.GetProperty("pricePerKG").GetDecimal(), r => r.GetProperty("resikoKG").GetDecimal());
        Assert.Equal(new Dictionary<decimal, decimal> { [20m] = 1m, [15m] = 2m }, lines);
    }

    [Fact]
    public async Task PlacesProducersAndBeneficiaries()
    {
        var site = await Site.SignedIn();
        Assert.Contains("OTHER TOWN", await site.Text("Inventory/trefMun"));
        var barangays = await site.Json("Inventory/trefBrgy?munCode=90001");
        Assert.Equal(new[] { "POBLACION", "SAN ISIDRO" }, barangays.EnumerateArray().Select(b => b.GetProperty("brgyDesc").GetString()).OrderBy(b => b));

        var producer = Site.Unique("Maker ");
        await site.Text("Producer/cmdSaveProducers", ("producerName", producer));
        var prodID = (await site.Json("Product/getProducers")).EnumerateArray().Single(x => x.GetProperty("producerName").GetString() == producer)
            .GetProperty("prodID").GetInt32();
        var gift = await Shop.NewProduct(site, categoryID: 1, prodID: prodID);
        // The product's ID goes in the prodID parameter, and the reply names the producer given to
        // NewProduct.
        Assert.Equal(producer, (await site.Json("Inventory/searchPasalubongProducer?prodID=" + gift.ProductID))[0].GetProperty("producerName").GetString());

        var last = Site.Unique("Cruz");
        Assert.Equal("\"success\"", await site.Text("Inventory/cmdAddNonVerifiedBeneficiary", ("firstname", "Maria"), ("middlename", "S"),
            ("lastname", last), ("brgyCode", "9000102")));
        Assert.Equal("S", (await site.Json($"Inventory/filterDuplicateNVB?fname=Maria&lname={last}"))[0].GetProperty("middlename").GetString());
        // Searches by the last name from its fifth character on, so the match is partial.
        var found = (await site.Json("Inventory/searchNVB?search=" + last[4..]))[0];
        Assert.Equal(("SAN ISIDRO", "TEST TOWN"), (found.GetProperty("brgyDesc").GetString(), found.GetProperty("cityMunDesc").GetString()));
    }

    [Fact]
    public async Task GuardedStockPagesWithoutSessionLandOnLogin()
    {
        // Each request comes from a new Site with no sign-in, the POST included.
        Assert.True(await Site.OnLogin(new Site().Get("Inventory/AddStocks")));
        Assert.True(await Site.OnLogin(new Site().Get("Inventory/Details")));
        Assert.True(await Site.OnLogin(new Site().Post("Inventory/removeSpoilagePerPrice", ("priceID", "none"))));
    }
}
