// Stand-in for the maker's shared framework (ObneRia.Nop.Core, ObneRia.Nop.Services,
// ObneRia.Nop.Mappings): pair-list parsing, subcategory ids and product mappings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using LinqToDB;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Events;
using Nop.Data;
using ObneRia.Nop.Framework.Domain.Enums;
using ObneRia.Nop.Mappings.Domain;
using ObneRia.Nop.Mappings.Domain.Enums;

namespace ObneRia.Nop.Core.Helpers
{
    public interface IConvertToDictionaryHelper
    {
        IDictionary<TKey, TValue> CreateDictionaryFromSemicolonSeparatedPairs<TKey, TValue>(string[] pairs);
        IDictionary<TKey, TValue> CreateDictionaryFromSemicolonSeparatedPairsSortedByValue<TKey, TValue>(string[] pairs);
    }

    /// <summary>Turns entries like "5:1" into key 5, value 1, in the entries' order; empty ones are skipped.</summary>
    public class ConvertToDictionaryHelper : IConvertToDictionaryHelper
    {
        public IDictionary<TKey, TValue> CreateDictionaryFromSemicolonSeparatedPairs<TKey, TValue>(string[] pairs)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            foreach (var pair in pairs.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                var parts = pair.Split(':');
                var key = (TKey)TypeDescriptor.GetConverter(typeof(TKey)).ConvertFromInvariantString(parts[0].Trim());
                dictionary[key] = parts.Length > 1
                    ? (TValue)TypeDescriptor.GetConverter(typeof(TValue)).ConvertFromInvariantString(parts[1].Trim())
                    : default;
            }

            return dictionary;
        }

        public IDictionary<TKey, TValue> CreateDictionaryFromSemicolonSeparatedPairsSortedByValue<TKey, TValue>(string[] pairs) =>
            this.CreateDictionaryFromSemicolonSeparatedPairs<TKey, TValue>(pairs)
                .OrderBy(p => p.Value).ToDictionary(p => p.Key, p => p.Value);
    }
}

namespace ObneRia.Nop.Services.Catalog
{
    public interface ICategoryServicenorveRia
    {
        Task<IList<int>> GetCategoryIdsByParentCategoryAsync(int parentCategoryId, bool showHidden = false);
    }

    /// <summary>The ids of all subcategories of a category, at any depth.</summary>
    public class CategoryServicenorveRia : ICategoryServicenorveRia
    {
        private readonly IRepository<Category> _categoryRepository;

        public CategoryServicenorveRia(IRepository<Category> categoryRepository) => this._categoryRepository = categoryRepository;

        public async Task<IList<int>> GetCategoryIdsByParentCategoryAsync(int parentCategoryId, bool showHidden = false)
        {
            var categories = this._categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published)).ToList();
            var ids = new List<int>();
            var parents = new Queue<int>(new[] { parentCategoryId });
            while (parents.Count > 0)
            {
                var parentId = parents.Dequeue();
                foreach (var child in categories.Where(c => c.ParentCategoryId == parentId && !ids.Contains(c.Id) && c.Id != parentCategoryId))
                {
                    ids.Add(child.Id);
                    parents.Enqueue(child.Id);
                }
            }

            return ids;
        }
    }
}

namespace ObneRia.Nop.Mappings.Domain.Enums
{
    public enum MappingType
    {
        NormalMapping = 0
    }
}

namespace ObneRia.Nop.Mappings.Domain
{
    public class EntityMapping : BaseEntity
    {
        public EntityType EntityType { get; set; }
        public int EntityId { get; set; }
        public int MappedEntityId { get; set; }
        public int DisplayOrder { get; set; }
        public MappingType MappingType { get; set; }
    }
}

namespace ObneRia.Nop.Mappings.Services
{
    public interface IEntityMappingService
    {
        Task<IList<EntityMapping>> GetAllEntityMappingsByEntityTypeAndEntityIdAsync(EntityType entityType, int entityId);
        Task<EntityMapping> GetMappingByEntityTypeEntityIdMappedEntityIdAndMappingTypeAsync(EntityType entityType, int entityId, int mappedEntityId, MappingType mappingType);
        Task UpdateEntityMappingAsync(EntityMapping entityMapping);
        Task DeleteEntityMappingAsync(EntityMapping entityMapping);
    }

    public interface IMappingInstallerService
    {
        Task InstallMappingsForEntityAsync(EntityType entityType);
        Task UnInstallMappingsForEntityAsync(EntityType entityType);
    }

    public class EntityMappingService : IEntityMappingService, IMappingInstallerService
    {
        private readonly IRepository<EntityMapping> _entityMappingRepository;
        private readonly NopDataConnection _dataConnection;

        public EntityMappingService(IRepository<EntityMapping> entityMappingRepository, NopDataConnection dataConnection)
        {
            this._entityMappingRepository = entityMappingRepository;
            this._dataConnection = dataConnection;
        }

        public async Task<IList<EntityMapping>> GetAllEntityMappingsByEntityTypeAndEntityIdAsync(EntityType entityType, int entityId) =>
            await this._entityMappingRepository.Table.Where(m => m.EntityType == entityType && m.EntityId == entityId)
                .OrderBy(m => m.DisplayOrder).ToListAsync();

        public async Task<EntityMapping> GetMappingByEntityTypeEntityIdMappedEntityIdAndMappingTypeAsync(EntityType entityType, int entityId, int mappedEntityId, MappingType mappingType) =>
            await LinqToDB.Async.AsyncExtensions.FirstOrDefaultAsync(this._entityMappingRepository.Table, m => m.EntityType == entityType && m.EntityId == entityId
                && m.MappedEntityId == mappedEntityId && m.MappingType == mappingType);

        public Task UpdateEntityMappingAsync(EntityMapping entityMapping) => this._entityMappingRepository.UpdateAsync(entityMapping);

        public Task DeleteEntityMappingAsync(EntityMapping entityMapping) => this._entityMappingRepository.DeleteAsync(entityMapping);

        /// <summary>Makes the mapping table ready: it is created when missing.</summary>
        public async Task InstallMappingsForEntityAsync(EntityType entityType) =>
            await this._dataConnection.CreateTableAsync<EntityMapping>(tableOptions: TableOptions.CreateIfNotExists);

        public async Task UnInstallMappingsForEntityAsync(EntityType entityType)
        {
            foreach (var mapping in this._entityMappingRepository.Table.Where(m => m.EntityType == entityType).ToList())
                await this._entityMappingRepository.DeleteAsync(mapping);
        }
    }
}
