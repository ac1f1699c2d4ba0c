// Stand-in for the platform (Nop.Web, Nop.Web.Framework): the MVC bases, models and the product
// overview factory that the plug-in uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.Media;

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public record BaseSearchModel : BaseNopModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        public int Draw { get; set; }
    }

    public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }
        public int Draw { get; set; }
        public int RecordsFiltered { get; set; }
        public int RecordsTotal { get; set; }
    }

    public interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }

    public interface ILocalizedModel<TLocalizedModel> where TLocalizedModel : ILocalizedLocaleModel
    {
        IList<TLocalizedModel> Locales { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the localized resource of the given key.</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey) => this.ResourceKey = resourceKey;

        public string ResourceKey { get; }

        public override string DisplayName =>
            EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(this.ResourceKey).Result;
    }
}

namespace Nop.Web.Framework.Controllers
{
    /// <summary>
    /// Empty in this stub; in nopCommerce this base derives from BaseController and so brings that
    /// class's helper methods and filters to plug-in controllers.
    /// </summary>
    public abstract class BasePluginController : Controller
    {
    }

    public static class ModelExtensions
    {
        /// <summary>Fills a grid page: its rows and the totals of the paged list.</summary>
        public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel,
            Models.BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
            where TListModel : Models.BasePagedListModel<TModel> where TModel : Models.BaseNopModel
        {
            listModel.Data = dataFillFunction().ToList();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = objectList.TotalCount;
            listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Sets the action's bool parameter to whether the form holds a field of the given name.</summary>
    public class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
    {
        private readonly string _formKeyName;
        private readonly string _actionParameterName;

        public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
        {
            this._formKeyName = formKeyName;
            this._actionParameterName = actionParameterName;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            context.ActionArguments[this._actionParameterName] = context.HttpContext.Request.HasFormContentType
                && context.HttpContext.Request.Form.Keys.Any(key => key.Equals(this._formKeyName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}

namespace Nop.Web.Framework.Components
{
    /// <summary>
    /// Empty in this stub; nopCommerce's NopViewComponent overrides the View methods so that each
    /// prepared model is published as an event before rendering.
    /// </summary>
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Infrastructure.Cache
{
    public static class NopModelCacheDefaults
    {
        public static CacheKey CategoryPictureModelKey =>
            new("Nop.pres.category.picture-{0}-{1}-{2}-{3}-{4}-{5}", "Nop.pres.category.picture");
    }
}

namespace Nop.Web.Models.Media
{
    public record PictureModel : Framework.Models.BaseNopModel
    {
        public string ImageUrl { get; set; }
        public string FullSizeImageUrl { get; set; }
        public string Title { get; set; }
        public string AlternateText { get; set; }
    }
}

namespace Nop.Web.Models.Catalog
{
    public record CategoryModel : Framework.Models.BaseNopEntityModel
    {
        public string Name { get; set; }
        public string SeName { get; set; }
        public PictureModel PictureModel { get; set; } = new();
        public List<SubCategoryModel> SubCategories { get; set; } = new();

        public record SubCategoryModel : Framework.Models.BaseNopEntityModel
        {
            public string Name { get; set; }
            public string SeName { get; set; }
        }
    }

    public record ProductOverviewModel : Framework.Models.BaseNopEntityModel
    {
        public string Name { get; set; }
        public string SeName { get; set; }
        public decimal Price { get; set; }
        public decimal OldPrice { get; set; }
        public PictureModel DefaultPictureModel { get; set; } = new();
    }
}

namespace Nop.Web.Factories
{
    public interface IProductModelFactory
    {
        Task<IEnumerable<ProductOverviewModel>> PrepareProductOverviewModelsAsync(IEnumerable<Product> products,
            bool preparePriceModel = true, bool preparePictureModel = true, int? productThumbPictureSize = null,
            bool prepareSpecificationAttributes = false, bool forceRedirectionAfterAddingToCart = false);
    }

    public class ProductModelFactory : IProductModelFactory
    {
        private readonly ILocalizationService _localizationService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IPictureService _pictureService;
        private readonly MediaSettings _mediaSettings;

        public ProductModelFactory(ILocalizationService localizationService, IUrlRecordService urlRecordService,
            IPictureService pictureService, MediaSettings mediaSettings)
        {
            this._localizationService = localizationService;
            this._urlRecordService = urlRecordService;
            this._pictureService = pictureService;
            this._mediaSettings = mediaSettings;
        }

        /// <summary>
        /// This stub fills only names, SEO names, stored prices and thumbnail URLs. It ignores
        /// prepareSpecificationAttributes and forceRedirectionAfterAddingToCart, and it applies no
        /// discounts, tax or currency conversion. nopCommerce's factory uses those arguments and
        /// computes the price it shows.
        /// </summary>
        public async Task<IEnumerable<ProductOverviewModel>> PrepareProductOverviewModelsAsync(IEnumerable<Product> products,
            bool preparePriceModel = true, bool preparePictureModel = true, int? productThumbPictureSize = null,
            bool prepareSpecificationAttributes = false, bool forceRedirectionAfterAddingToCart = false)
        {
            var models = new List<ProductOverviewModel>();
            foreach (var product in products)
            {
                var name = await this._localizationService.GetLocalizedAsync(product, p => p.Name);
                models.Add(new ProductOverviewModel
                {
                    Id = product.Id,
                    Name = name,
                    SeName = await this._urlRecordService.GetSeNameAsync(product),
                    Price = preparePriceModel ? product.Price : 0,
                    OldPrice = preparePriceModel ? product.OldPrice : 0,
                    DefaultPictureModel = !preparePictureModel ? new PictureModel() : new PictureModel
                    {
                        ImageUrl = await this._pictureService.GetPictureUrlAsync(product.PictureId, productThumbPictureSize ?? this._mediaSettings.ProductThumbPictureSize),
                        Title = name,
                        AlternateText = name
                    }
                });
            }

            return models;
        }
    }
}
