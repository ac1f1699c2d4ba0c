namespace ObneRia.Nop.Plugins.SmartProductCollections.Domain.Enums
{
    /// <summary>
    /// Where the products of a group item (tab) come from.
    /// </summary>
    public enum ProductsSourceType
    {
        Unknown = 0,
        NotSelected = 1,
        FeaturedProducts = 5,
        BestSellers = 10,
        NewProducts = 15,
        MarkedAsNew = 20,
        Category = 25,
        Manufacturer = 30,
        Vendor = 35,
        CustomList = 40
    }
}
