namespace ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums
{
    /// <summary>
    /// How the products of a category, manufacturer or vendor tab are chosen and ordered.
    /// </summary>
    public enum ProductsSortMethod
    {
        DefaultOrder = 0,
        NameAscending = 5,
        NameDescending = 10,
        PriceAscending = 15,
        PriceDescending = 20,
        Newest = 25,
        MarkedAsNew = 30,
        Featured = 35,
        Bestsellers = 40,
        OnSale = 45,
        CustomList = 50
    }
}
