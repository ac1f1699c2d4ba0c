// Stand-in for the platform (Nop.Core.Domain): the store's data, with only the properties that the
// plug-in and the other stand-ins read.
using System;
using System.Collections.Generic;
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Localization
{
    public interface ILocalizedEntity
    {
    }

    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }

    public class LocalizedProperty : BaseEntity
    {
        public int EntityId { get; set; }
        public int LanguageId { get; set; }
        public string LocaleKeyGroup { get; set; }
        public string LocaleKey { get; set; }
        public string LocaleValue { get; set; }
    }
}

namespace Nop.Core.Domain.Security
{
    /// <summary>An entity that may be limited to customer roles.</summary>
    public interface IAclSupported
    {
        bool SubjectToAcl { get; }
    }

    public class AclRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public class PermissionRecord
    {
        public PermissionRecord(string systemName) => this.SystemName = systemName;

        public string SystemName { get; }
    }
}

namespace Nop.Core.Domain.Stores
{
    /// <summary>An entity that may be limited to stores.</summary>
    public interface IStoreMappingSupported
    {
        bool LimitedToStores { get; }
    }

    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class StoreMapping : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    /// <summary>
    /// The platform has no role list on Customer; it links customers to roles through a separate
    /// mapping table.
    /// </summary>
    public class Customer : BaseEntity
    {
        public string Username { get; set; }

        /// <summary>Comma-separated ids of the customer's roles.</summary>
        public string CustomerRoleIds { get; set; }
    }

    /// <summary>
    /// The platform joins roles to permissions through a mapping table, not through a list of names
    /// on the role.
    /// </summary>
    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }

        /// <summary>Comma-separated system names of the permissions the role grants.</summary>
        public string PermissionSystemNames { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Seo
{
    public class UrlRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public string Slug { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Media
{
    public class MediaSettings : ISettings
    {
        /// <summary>
        /// The platform's class has no initializer, so this 415 is a stub default that holds even
        /// when no setting row exists.
        /// </summary>
        public int ProductThumbPictureSize { get; set; } = 415;
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public int StoreId { get; set; }
        public bool Deleted { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal PriceExclTax { get; set; }
    }

    public class BestsellersReportLine
    {
        public int ProductId { get; set; }
        public decimal TotalAmount { get; set; }
        public int TotalQuantity { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity, Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool Deleted { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity, Localization.ILocalizedEntity, Security.IAclSupported, Stores.IStoreMappingSupported
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal OldPrice { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public bool VisibleIndividually { get; set; }
        public bool ShowOnHomepage { get; set; }
        public bool MarkAsNew { get; set; }
        public DateTime? MarkAsNewStartDateTimeUtc { get; set; }
        public DateTime? MarkAsNewEndDateTimeUtc { get; set; }
        public DateTime? AvailableStartDateTimeUtc { get; set; }
        public DateTime? AvailableEndDateTimeUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public int VendorId { get; set; }
        public int PictureId { get; set; }
        public int DisplayOrder { get; set; }
        public bool SubjectToAcl { get; set; }
        public bool LimitedToStores { get; set; }
    }

    public class Category : BaseEntity, Localization.ILocalizedEntity, Security.IAclSupported, Stores.IStoreMappingSupported
    {
        public string Name { get; set; }
        public int ParentCategoryId { get; set; }
        public int PictureId { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
        public bool SubjectToAcl { get; set; }
        public bool LimitedToStores { get; set; }
    }

    public class Manufacturer : BaseEntity, Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        public bool IsFeaturedProduct { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
        public bool IsFeaturedProduct { get; set; }
        public int DisplayOrder { get; set; }
    }

    public enum ProductSortingEnum
    {
        Position = 0,
        NameAsc = 5,
        NameDesc = 6,
        PriceAsc = 10,
        PriceDesc = 11,
        CreatedOn = 15
    }

    public class CatalogSettings : ISettings
    {
        public bool ShowProductsFromSubcategories { get; set; }
    }
}
