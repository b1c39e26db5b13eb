/*
 * Tests of the sale and return actions, together with Sell, the fixed two-line sale that
 * ReportsTests also uses. Sell posts the sale, keeps the JSON receipt and takes the ledger ID from
 * the resibo cookie that the site sets. The tests then read stock through Shop.Levels and the sale
 * through Return/loadLedger. VegeProductsTests checks answers that embed each entity's related
 * rows.
 */
using System.Text.Json;

namespace POS.Tests;

public class SalesTests
{
    /// <summary>
    /// The sale totals 220 and takes 1 + 3 = 4 kg off stocks and 2 packs off the price. Returns the
    /// receipt and the sale's ledger ID.
    /// </summary>
    public static async Task<(JsonElement Receipt, string LedgerID)> Sell(Site site, Shop.Product p)
    {
        // One line at the price profile (2 packs), one without a priceID (3 kg at 40).
        var response = await site.Post("Transaction/cmdSumbitTransaction",
            ("trans[0].productID", p.ProductID), ("trans[0].priceID", p.PriceID), ("trans[0].qty", "2"), ("trans[0].price", "50"),
            ("trans[0].produceKG", "0.5"), ("trans[0].minusKGinOverAllStocks", "1"),
            ("trans[1].productID", p.ProductID), ("trans[1].qty", "3"), ("trans[1].pricePerKG", "40"),
            ("trans[1].minusKGinOverAllStocks", "3"), ("CashAmount", "500"));
        // The receipt is a JSON array with one element per posted line.
        var receipt = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        // GetValues throws if no Set-Cookie header came back, and Single fails unless exactly one
        // resibo cookie was set.
        var cookie = response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("resibo="));
        // Keeps the value between the name and the first ';', so resibo=L1; path=/ gives L1.
        return (receipt, cookie.Split(';')[0]["resibo=".Length..]);
    }

    [Fact]
    public async Task SaleWritesLedgerLowersStockAndAnswersReceipt()
    {
        var site = await Site.SignedIn();
        Assert.Contains("cmdSumbitTransaction", await site.Text("Transaction/Order"));
        var p = await Shop.NewProduct(site);
        await Shop.Stock(site, p, kilos: 20, packs: 10);

        var (receipt, ledgerID) = await Sell(site, p);

        Assert.Equal(2, receipt.GetArrayLength());
        Assert.All(receipt.EnumerateArray(), line =>
        {
            Assert.Equal(ledgerID, line.GetProperty("ledgerID").GetString());
            Assert.Equal("Tester", line.GetProperty("name").GetString());
            Assert.Equal(500m, line.GetProperty("CashAmount").GetDecimal());
        });
        // Lines are found by qty because the receipt's order is not assumed.
        var priced = receipt.EnumerateArray().Single(l => l.GetProperty("qty").GetDecimal() == 2);
        Assert.Equal(50m, priced.GetProperty("price").GetDecimal());
        Assert.Equal(0.5m, priced.GetProperty("producePacksInKG")[0].GetDecimal());
        var loose = receipt.EnumerateArray().Single(l => l.GetProperty("qty").GetDecimal() == 3);
        Assert.Equal(40m, loose.GetProperty("pricePerKG").GetDecimal());
        // The line without a priceID carries pricePerKG and a null price.
        Assert.Equal(JsonValueKind.Null, loose.GetProperty("price").ValueKind);

        // 16 = 20 − (1 + 3) kg; 8 = 10 − 2 packs.
        Assert.Equal((16m, 8m), await Shop.Levels(site, p));
    }

    [Fact]
    public async Task ReturnsFindTheSaleRemoveALineAndChangeAProduct()
    {
        var site = await Site.SignedIn();
        Assert.Contains("RemoveOrder", await site.Text("Return/Purchase"));
        var p = await Shop.NewProduct(site);
        // A second product with its own price, stocked below, for the line to be changed to.
        var other = await Shop.NewProduct(site, price: 70);
        await Shop.Stock(site, p, kilos: 20, packs: 10);
        await Shop.Stock(site, other, kilos: 30, packs: 12);
        var (_, ledgerID) = await Sell(site, p);

        var sale = (await site.Json("Return/loadLedger?searchD=" + ledgerID))[0];
        // 100 and a single detail: only the priced line (2 × 50) is listed here.
        Assert.Equal(100m, sale.GetProperty("grandTotal").GetDecimal());
        var line = sale.GetProperty("details").EnumerateArray().Single();
        var lineID = line.GetProperty("ledgerDetailsID").GetString();
        Assert.Equal(2m, line.GetProperty("qty").GetDecimal());

        // Moves the line to the other product. Its 4 packs and 2 kg come off that product: 30 → 28
        // kg and 12 → 8 packs.
        Assert.Equal("Return", await site.Text("Return/changeProduct", ("ledgerDetailsID", lineID), ("priceID", other.PriceID),
            ("productID", other.ProductID), ("qty", "4"), ("minusKGinOverAllStocks", "2")));
        Assert.Equal((28m, 8m), await Shop.Levels(site, other));
        line = (await site.Json("Return/loadLedger?searchD=" + ledgerID))[0].GetProperty("details").EnumerateArray().Single();
        // The line now carries the other product's priceID and the new qty.
        Assert.Equal((other.PriceID, 4m), (line.GetProperty("priceID").GetString(), line.GetProperty("qty").GetDecimal()));

        // Removing adds qtyToAdd back to both levels: 28 + 4 = 32 kg and 8 + 4 = 12 packs.
        Assert.Equal("Deleted", await site.Text("Return/RemoveOrder", ("ledgerDetailsID", lineID), ("productID", other.ProductID),
            ("qtyToAdd", "4"), ("priceID", other.PriceID)));
        Assert.Equal((32m, 12m), await Shop.Levels(site, other));
        Assert.Empty((await site.Json("Return/loadLedger?searchD=" + ledgerID))[0].GetProperty("details").EnumerateArray());
        Assert.Contains(other.ProductID, await site.Text("Return/loadProducts"));

        // A product lists its own prices only, not another product's unstocked one.
        await Shop.NewProduct(site);
        // Find matches by name substring; unique names keep the match to p alone.
        Assert.Equal(new[] { p.PriceID }, Shop.Find(await site.Json("Return/loadProducts"), p.Name).GetProperty("pricesH").EnumerateArray()
            .Select(x => x.GetProperty("priceID").GetString()));
    }

    [Fact]
    public async Task RemovingAnUnknownLineIsAnError()
    {
        var site = await Site.SignedIn();
        // Unknown IDs still answer a success status, which Text asserts, with the error message in
        // the body.
        Assert.Equal("Error in the system", await site.Text("Return/RemoveOrder", ("ledgerDetailsID", "none"), ("productID", "none"),
            ("qtyToAdd", "1"), ("priceID", "none")));
    }

    [Fact]
    public async Task PurchasePageWithoutSessionLandsOnLogin()
    {
        // Without a session, the purchase page must end on the sign-in form.
        Assert.True(await Site.OnLogin(new Site().Get("Return/Purchase")));
    }
}

/// <summary>
/// loadVegeProducts, UpdatePic and loadInventoryLogsSpecificDate serialize entities with every related
/// row through lazy loading, and the answer grows with every path through the rows; run.sh runs this class alone on a fresh database,
/// before the other tests.
/// </summary>
[Trait("Database", "fresh")]
public class VegeProductsTests
{
    [Fact]
    public async Task LoadVegeProductsAnswersProductsWithTheirRelatedRows()
    {
        var site = await Site.SignedIn();
        var p = await Shop.NewProduct(site);
        await Shop.Stock(site, p, kilos: 20, packs: 10);
        await SalesTests.Sell(site, p);

        // Single picks this test's product out of every product answered.
        var product = (await site.Json("Transaction/loadVegeProducts")).EnumerateArray()
            .Single(e => e.GetProperty("productID").GetString() == p.ProductID);
        // Category 2 is expected to be Kaagapay, read through the nested category object.
        Assert.Equal("Kaagapay", product.GetProperty("category").GetProperty("catName").GetString());
        var statuses = product.GetProperty("ledgerDetails").EnumerateArray().Select(d => d.GetProperty("transactionStatusID").GetInt32());
        // One ledgerDetails row per line of the sale, sorted so that the lines' order does not
        // matter.
        Assert.Equal(new[] { 1002, 1003 }, statuses.OrderBy(s => s));
        // The prices appear under the capitalized key ProductPrices here, not pricesH as in
        // loadProducts.
        Assert.Equal(p.PriceID, product.GetProperty("ProductPrices")[0].GetProperty("priceID").GetString());
    }

    [Fact]
    public async Task UpdatePicStoresThePicture()
    {
        var site = await Site.SignedIn();
        var p = await Shop.NewProduct(site);
        var bytes = new byte[] { 0xFF, 0xD8, 0xFF, 9, 8, 7 };
        Assert.Contains(p.ProductID, await (await ProductTests.UpdatePic(site, p.ProductID, bytes)).Content.ReadAsStringAsync());
        // The stored picture must come back byte for byte.
        Assert.Equal(bytes, await (await site.Get("Product/RetrieveImage?id=" + p.ProductID)).Content.ReadAsByteArrayAsync());
    }

    [Fact]
    public async Task InventoryLogsOfADayListTheirEntries()
    {
        var site = await Site.SignedIn();
        var veg = await Shop.NewProduct(site);
        var town = Site.Unique("Town ");
        foreach (var (kilos, amount) in new[] { (10m, 3m), (20m, 2m) })
            await Shop.Deliver(site, veg.ProductID, kilos, "2024-08-01", town, amount: amount);

        var place = (await site.Json("Reports/loadInventoryLogsSpecificDate?searchD=2024-08-01")).EnumerateArray()
            .Single(g => g.GetProperty("municipalityName").GetString() == town);
        // 70 = 10 × 3 + 20 × 2.
        Assert.Equal(70m, place.GetProperty("grandTotal").GetDecimal());
        Assert.Equal(2, place.GetProperty("listArr").GetArrayLength());
        // listMun's deposit values are the delivered kilos, sorted because the answer's order is
        // not asserted.
        Assert.Equal(new[] { 10m, 20m }, place.GetProperty("listMun").EnumerateArray().Select(l => l.GetProperty("deposit").GetDecimal()).OrderBy(x => x));
    }
}
