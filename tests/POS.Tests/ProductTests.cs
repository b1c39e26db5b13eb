/*
 * Checks products, prices, pictures and producers through the Product, Producer and Generate
 * endpoints, signing in through Site and creating fresh rows with Shop.NewProduct or unique names.
 * Picture builds the multipart body the photo endpoints take, and UpdatePic sends it with the
 * antiforgery token. One test also sends requests that a page of another site could cause, and
 * expects them to save nothing.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace POS.Tests;

public class ProductTests
{
    /// <summary>
    /// Each name-value pair becomes a text part. The bytes become one file part named by field,
    /// with file name picture.jpg and type image/jpeg, as a browser sends a form with a file input.
    /// </summary>
    private static MultipartFormDataContent Picture(string field, byte[] bytes, params (string Name, string Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        var file = new ByteArrayContent(bytes);
        file.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
        form.Add(file, field, "picture.jpg");
        return form;
    }

    /// <summary>
    /// __RequestVerificationToken is the form field that ASP.NET MVC's antiforgery check reads;
    /// Site.Token supplies its value.
    /// </summary>
    public static async Task<HttpResponseMessage> UpdatePic(Site site, string productID, byte[] bytes) =>
        await site.Post("Product/UpdatePic", Picture("picture", bytes, ("productID", productID), ("__RequestVerificationToken", await site.Token())));

    [Fact]
    public async Task SavedProductIsListedAndFoundOnceStocked()
    {
        var site = await Site.SignedIn();
        Assert.Contains("cmdSaveProduct", await site.Text("Product/Add"));
        var p = await Shop.NewProduct(site, price: 55);

        var row = Shop.Find(await site.Json("Product/loadProducts"), p.Name);
        Assert.Equal("Kaagapay", row.GetProperty("categoryList").GetProperty("catName").GetString());
        var price = row.GetProperty("pricesH")[0];
        Assert.Equal((55m, p.Barcode), (price.GetProperty("price").GetDecimal(), price.GetProperty("barcodeID").GetString()));
        // checkBarcode gives productName as an array, hence the [0].
        Assert.Equal(p.Name, (await site.Json("Product/checkBarcode?barcodeID=" + p.Barcode))[0].GetProperty("productName")[0].GetString());
        // Before any stock, the barcode and text searches must find nothing.
        Assert.Empty((await site.Json("Product/BarcodeloadProducts?bCode=" + p.Barcode)).EnumerateArray());
        Assert.Empty((await site.Json("Product/TextloadProducts?searchCode=" + p.Name)).EnumerateArray());

        await Shop.Stock(site, p, kilos: 12, packs: 6);
        // After stocking 12 kg in 6 packs, both searches must return the product's price row with
        // those 6 packs.
        foreach (var lookup in new[] { "Product/BarcodeloadProducts?bCode=" + p.Barcode, "Product/TextloadProducts?searchCode=" + p.Name })
        {
            var found = (await site.Json(lookup))[0];
            Assert.Equal((p.PriceID, 6m), (found.GetProperty("priceID").GetString(), found.GetProperty("producePacks").GetDecimal()));
        }
        Assert.Equal(12m, (await site.Json("Product/ManualModeGetStocks?pid=" + p.ProductID))[0].GetProperty("stocks").GetDecimal());
        Assert.Contains(p.ProductID, await site.Text("Product/loadProductsKaagapayOnly"));
    }

    [Fact]
    public async Task PasalubongProductTakesTheUploadedPhoto()
    {
        var site = await Site.SignedIn();
        var p = await Shop.NewProduct(site, categoryID: 1);
        // The bytes open with FF D8 FF, the start of a JPEG, and the rest is filler.
        var bytes = new byte[] { 0xFF, 0xD8, 0xFF, 1, 2, 3, 4 };
        var form = Picture("img", bytes, ("__RequestVerificationToken", await site.Token()));
        var upload = new HttpRequestMessage(HttpMethod.Post, "Product/UploadPhoto") { Content = form };
        // The Referer names the Add page, as a browser posting that page's form would send. The
        // upload itself names no product.
        upload.Headers.Referrer = new Uri(Site.Url + "/Product/Add");
        Assert.True((await site.Send(upload)).IsSuccessStatusCode);

        // Still, p's image must now return exactly the uploaded bytes.
        Assert.Equal(bytes, await (await site.Get("Product/RetrieveImage?id=" + p.ProductID)).Content.ReadAsByteArrayAsync());
        Assert.Contains(p.ProductID, await site.Text("Generate/loadProducts"));
        // As a category 1 product it shows in the Generate feed but not in the Kaagapay-only list.
        Assert.DoesNotContain(p.ProductID, await site.Text("Product/loadProductsKaagapayOnly"));
    }

    [Fact]
    public async Task ProductWithoutPictureGetsThePlaceholder()
    {
        var site = await Site.SignedIn();
        var p = await Shop.NewProduct(site);
        var image = await site.Get("Product/RetrieveImage?id=" + p.ProductID);
        Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
        // The first four bytes open the PNG signature: 0x89, then P, N and G.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await image.Content.ReadAsByteArrayAsync())[..4]);
    }

    [Fact]
    public async Task StatusesAndPricesChange()
    {
        var site = await Site.SignedIn();
        Assert.Contains("cmdAddProductPrices", await site.Text("Product/CheckList"));
        var p = await Shop.NewProduct(site);

        // Status true must move the product from loadProducts to loadProductsDeactivated; false
        // must take it off the deactivated list again.
        await site.Text("Product/cmdChangeProductStatus", ("productID", p.ProductID), ("status", "true"));
        Assert.DoesNotContain(p.ProductID, await site.Text("Product/loadProducts"));
        Assert.Contains(p.ProductID, await site.Text("Product/loadProductsDeactivated"));
        await site.Text("Product/cmdChangeProductStatus", ("productID", p.ProductID), ("status", "false"));
        Assert.DoesNotContain(p.ProductID, await site.Text("Product/loadProductsDeactivated"));

        await site.Text("Product/cmdUpdatePriceStatus", ("priceID", p.PriceID), ("status", "true"));
        // The price was deactivated first, and editing it to 61 leaves it inactive; the added
        // price of 75 is active.
        Assert.Equal("Updated", await site.Text("Product/updateProductPrice", ("priceID", p.PriceID), ("price", "61")));
        await site.Text("Product/cmdAddProductPrices", ("prod_ID", p.ProductID), ("price", "75"), ("barcodeID", Site.Unique("b")), ("cost", "40"));

        var prices = Shop.Find(await site.Json("Product/loadProducts"), p.Name).GetProperty("pricesH").EnumerateArray()
            .ToDictionary(x => x.GetProperty("price").GetDecimal(), x => x);
        Assert.False(prices[61m].GetProperty("isActive").GetBoolean());
        Assert.True(prices[75m].GetProperty("isActive").GetBoolean());
        // A Kaagapay product's new price carries no unit.
        Assert.Equal(System.Text.Json.JsonValueKind.Null, prices[75m].GetProperty("unit").ValueKind);
    }

    [Fact]
    public async Task PasalubongProductsNewPriceTakesTheProductsUnit()
    {
        var site = await Site.SignedIn();
        var p = await Shop.NewProduct(site, categoryID: 1);
        await site.Text("Product/cmdAddProductPrices", ("prod_ID", p.ProductID), ("price", "90"), ("barcodeID", Site.Unique("b")), ("cost", "40"));
        var added = Shop.Find(await site.Json("Product/loadProducts"), p.Name).GetProperty("pricesH").EnumerateArray()
            .Single(x => x.GetProperty("price").GetDecimal() == 90m);
        Assert.Equal("kg", added.GetProperty("unit").GetString());
    }

    [Fact]
    public async Task SavedProducerIsListedAndSearched()
    {
        var site = await Site.SignedIn();
        Assert.Contains("cmdSaveProducers", await site.Text("Producer/Register"));
        var name = Site.Unique("Farm ");
        Assert.Equal("\"success\"", await site.Text("Producer/cmdSaveProducers", ("producerName", name), ("owner", "Ana"), ("legalStatus", "2")));

        var listed = (await site.Json("Producer/loadProducers")).EnumerateArray().Single(x => x.GetProperty("producerName").GetString() == name);
        var prodID = listed.GetProperty("prodID").GetInt32();
        Assert.Equal(("Ana", 2), (listed.GetProperty("owner").GetString(), listed.GetProperty("legalStatus").GetInt32()));
        Assert.Contains((await site.Json("Product/getProducers")).EnumerateArray(), x => x.GetProperty("prodID").GetInt32() == prodID);

        var q = name[5..];
        // With p=5, i=0 finds the one match, while i set to that match's own ID must give an empty
        // page.
        Assert.Equal(prodID, (await site.Json($"Producer/loadPr?q={q}&p=5&i=0"))[0].GetProperty("prodID").GetInt32());
        // Takes the same q, p and i as form fields, and adds max, which must count at least this
        // one match.
        var page = (await site.Json("Producer/loadProducer23", ("q", q), ("p", "5"), ("i", "0")))[0];
        Assert.Equal(prodID, page.GetProperty("prodID").GetInt32());
        Assert.True(page.GetProperty("max").GetInt32() >= 1);
        Assert.Empty((await site.Json($"Producer/loadPr?q={q}&p=5&i={prodID}")).EnumerateArray());

        // tests/seed.sql stores producer 900002 before 900001: a page of one holds the lower ID.
        Assert.Equal(900001, (await site.Json("Producer/loadPr?q=Paged seed&p=1&i=0"))[0].GetProperty("prodID").GetInt32());
        Assert.Equal(900001, (await site.Json("Producer/loadProducer23", ("q", "Paged seed"), ("p", "1"), ("i", "0")))[0].GetProperty("prodID").GetInt32());

        // A page of another site can make the browser send a GET, or a POST without the form's token: neither saves.
        var forged = Site.Unique("Forged ");
        // A GET must find no action, which MVC answers with 404.
        Assert.Equal(HttpStatusCode.NotFound, (await site.Get("Producer/cmdSaveProducers?producerName=" + forged)).StatusCode);
        Assert.False((await site.Post("Producer/cmdSaveProducers", Site.Form(("producerName", forged)))).IsSuccessStatusCode);
        Assert.DoesNotContain(forged, await site.Text("Producer/loadProducers"));
    }

    [Fact]
    public async Task MonthsSpoilageLeavesOutEarlierYears()
    {
        // tests/seed.sql holds 5 kg of spoilage of this month a year ago.
        var site = await Site.SignedIn();
        // Both feeds must give totalSpoil as JSON null, because the seeded spoilage shares the
        // month but not the year.
        foreach (var feed in new[] { "Product/loadProducts", "Generate/loadProducts" })
            Assert.Equal(JsonValueKind.Null, Shop.Find(await site.Json(feed), "Seeded spoilage a year ago").GetProperty("totalSpoil").ValueKind);
    }

    [Fact]
    public async Task GuardedProductPagesWithoutSessionLandOnLogin()
    {
        Assert.True(await Site.OnLogin(new Site().Get("Product/Add")));
        Assert.True(await Site.OnLogin(new Site().Get("Generate/Barcode")));
    }
}
