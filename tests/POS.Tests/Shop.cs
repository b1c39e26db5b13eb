using System.Text.Json;

namespace POS.Tests;

/// <summary>Products and stock made through the site's own actions, as a user would.</summary>
public static class Shop
{
    public record Product(string Name, string ProductID, string PriceID, string Barcode);

    /// <summary>Saves a product (category 2 Kaagapay through cmdSaveProduct, 1 Pasalubong through
    /// cmdSaveProductPasalubong) and reads its IDs back from loadProducts.</summary>
    public static async Task<Product> NewProduct(Site site, int categoryID = 2, decimal price = 50, int? prodID = null)
    {
        var name = Site.Unique("prod");
        var barcode = Site.Unique("bc");
        var action = categoryID == 1 ? "Product/cmdSaveProductPasalubong" : "Product/cmdSaveProduct";
        await site.Text(action, ("productName", name), ("price", price.ToString()), ("cost", "30"), ("barcode", barcode),
            ("unit", "kg"), ("categoryID", categoryID.ToString()), ("prodID", prodID?.ToString() ?? ""));
        var saved = Find(await site.Json("Product/loadProducts"), name);
        return new Product(name, saved.GetProperty("productID").GetString(),
            saved.GetProperty("pricesH")[0].GetProperty("priceID").GetString(), barcode);
    }

    /// <summary>One delivery row through Inventory/updateStocksOverAll.</summary>
    public static Task Deliver(Site site, string productID, decimal kilos, string day = null, string town = "TOWN", string farmer = "Farmer",
        string producerID = "P1", decimal amount = 10, string classType = "A") =>
        site.Text("Inventory/updateStocksOverAll", ("inventLogs[0].productID", productID), ("inventLogs[0].stocks", kilos.ToString()),
            ("inventLogs[0].amount", amount.ToString()), ("inventLogs[0].producerID", producerID), ("inventLogs[0].producerName", farmer),
            ("inventLogs[0].cityMunicipality", town), ("inventLogs[0].barangay", "CENTRO"), ("inventLogs[0].classType", classType),
            ("inventLogs[0].logDate", day ?? DateTime.Now.ToString("yyyy-MM-dd")));

    /// <summary>A delivery of kilos, then packs of kgPerPack on the product's price (Inventory/updateStocks).</summary>
    public static async Task Stock(Site site, Product p, decimal kilos, decimal packs, decimal kgPerPack = 0.5m)
    {
        await Deliver(site, p.ProductID, kilos);
        await site.Text("Inventory/updateStocks", ("priceID", p.PriceID), ("productID", p.ProductID), ("PP", packs.ToString()), ("SP", "0"),
            ("description", "packed"), ("productInKg", kgPerPack.ToString()), ("productUnit", "pack"));
    }

    public static JsonElement Find(JsonElement list, string productName) =>
        list.EnumerateArray().Single(e => e.GetProperty("productName").ToString().Contains(productName));

    /// <summary>The product's stocks and its price's packs, as loadProducts shows them.</summary>
    public static async Task<(decimal Stocks, decimal Packs)> Levels(Site site, Product p)
    {
        var row = Find(await site.Json("Product/loadProducts"), p.Name);
        var price = row.GetProperty("pricesH").EnumerateArray().Single(x => x.GetProperty("priceID").GetString() == p.PriceID);
        return (row.GetProperty("stocks").GetDecimal(), price.GetProperty("producePacks").GetDecimal());
    }
}
