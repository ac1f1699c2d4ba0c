// Stand-in for the platform (Nop.Data): repositories over SQLite through linq2db, table names from
// each INameCompatibility, and tables built by FluentMigrator from an entity's properties and its
// NopEntityBuilder.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Events;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data
{
    public interface IRepository<T> where T : BaseEntity
    {
        IQueryable<T> Table { get; }
        Task<T> GetByIdAsync(int? id);
        Task InsertAsync(T entity, bool publishEvent = true);
        Task UpdateAsync(T entity, bool publishEvent = true);
        Task DeleteAsync(T entity, bool publishEvent = true);
    }

    /// <summary>
    /// One connection to the store's SQLite file, with foreign keys on and the entities mapped to
    /// their tables.
    /// </summary>
    public class NopDataConnection : DataConnection
    {
        public NopDataConnection(string connectionString)
            : base(new DataOptions().UseSQLite(connectionString, LinqToDB.DataProvider.SQLite.SQLiteProvider.Microsoft).UseMappingSchema(NameCompatibilityManager.MappingSchema))
        {
        }
    }

    public class EntityRepository<T> : IRepository<T> where T : BaseEntity
    {
        private readonly NopDataConnection _dataConnection;
        private readonly IEventPublisher _eventPublisher;

        public EntityRepository(NopDataConnection dataConnection, IEventPublisher eventPublisher)
        {
            this._dataConnection = dataConnection;
            this._eventPublisher = eventPublisher;
        }

        public IQueryable<T> Table => this._dataConnection.GetTable<T>();

        public async Task<T> GetByIdAsync(int? id) =>
            id.HasValue ? await LinqToDB.Async.AsyncExtensions.FirstOrDefaultAsync(this.Table, e => e.Id == id.Value) : null;

        public async Task InsertAsync(T entity, bool publishEvent = true)
        {
            entity.Id = await this._dataConnection.InsertWithInt32IdentityAsync(entity);
            if (publishEvent)
                await this._eventPublisher.EntityInsertedAsync(entity);
        }

        public async Task UpdateAsync(T entity, bool publishEvent = true)
        {
            await this._dataConnection.UpdateAsync(entity);
            if (publishEvent)
                await this._eventPublisher.EntityUpdatedAsync(entity);
        }

        /// <summary>
        /// This stub always removes the row. The platform's repository instead sets Deleted and
        /// updates entities that implement its soft-delete interface, such as Product.
        /// </summary>
        public async Task DeleteAsync(T entity, bool publishEvent = true)
        {
            await this._dataConnection.DeleteAsync(entity);
            if (publishEvent)
                await this._eventPublisher.EntityDeletedAsync(entity);
        }
    }
}

/// The async list helpers that the plug-in calls on IEnumerable and IQueryable.
namespace System.Linq
{
    using LinqToDB.Async;
    using Nop.Core;

    public static class AsyncEnumerableExtensions
    {
        public static async Task<List<T>> ToListAsync<T>(this IQueryable<T> source) =>
            source is IAsyncEnumerable<T> ? await AsyncExtensions.ToListAsync(source) : source.ToList();

        public static async Task<List<T>> ToListAsync<T>(this Task<IEnumerable<T>> source) => (await source).ToList();

        /// <summary>
        /// System.Linq.Async's SelectAwait yields a lazy IAsyncEnumerable, but this one awaits each
        /// selector in turn and returns a finished list. WhereAwait below works the same way.
        /// </summary>
        public static Task<IEnumerable<TResult>> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector) =>
            SelectAwaitCore(source, selector);

        public static Task<IEnumerable<T>> WhereAwait<T>(this IEnumerable<T> source, Func<T, Task<bool>> predicate) =>
            WhereAwaitCore(source, predicate);

        /// <summary>
        /// The platform's version also takes a getOnlyTotalCount flag, which this stub lacks.
        /// </summary>
        public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize)
        {
            var count = await source.CountAsync();
            var size = Math.Max(pageSize, 1);
            var items = await AsyncExtensions.ToListAsync(source.Skip(pageIndex * size).Take(size));
            return new PagedList<T>(items, pageIndex, size, count);
        }

        private static async Task<IEnumerable<TResult>> SelectAwaitCore<TSource, TResult>(IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
        {
            var results = new List<TResult>();
            foreach (var item in source)
                results.Add(await selector(item));
            return results;
        }

        private static async Task<IEnumerable<T>> WhereAwaitCore<T>(IEnumerable<T> source, Func<T, Task<bool>> predicate)
        {
            var results = new List<T>();
            foreach (var item in source)
                if (await predicate(item))
                    results.Add(item);
            return results;
        }
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    /// <summary>
    /// Gathers the table and column names of every INameCompatibility in the loaded assemblies and
    /// maps each entity to its table, with Id as the identity key.
    /// </summary>
    public static class NameCompatibilityManager
    {
        private static readonly Lazy<List<INameCompatibility>> Compatibilities = new(() => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => a.GetTypes())
            .Where(t => typeof(INameCompatibility).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
            .Select(t => (INameCompatibility)Activator.CreateInstance(t))
            .ToList());

        private static readonly Lazy<MappingSchema> Schema = new(() =>
        {
            var schema = new MappingSchema();
            var builder = new FluentMappingBuilder(schema);
            var entityTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => t.IsSubclassOf(typeof(BaseEntity)) && !t.IsAbstract);
            var map = typeof(NameCompatibilityManager).GetMethod(nameof(MapEntity), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var type in entityTypes)
                map.MakeGenericMethod(type).Invoke(null, new object[] { builder });
            builder.Build();
            return schema;
        });

        public static MappingSchema MappingSchema => Schema.Value;

        public static string GetTableName(Type type) =>
            Compatibilities.Value.SelectMany(c => c.TableNames).Where(p => p.Key == type).Select(p => p.Value).FirstOrDefault() ?? type.Name;

        public static string GetColumnName(Type type, string propertyName) =>
            Compatibilities.Value.SelectMany(c => c.ColumnName).Where(p => p.Key == (type, propertyName)).Select(p => p.Value).FirstOrDefault() ?? propertyName;

        private static void MapEntity<T>(FluentMappingBuilder builder) where T : BaseEntity
        {
            var entity = builder.Entity<T>().HasTableName(GetTableName(typeof(T)));
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && GetColumnName(typeof(T), p.Name) != p.Name))
            {
                var parameter = System.Linq.Expressions.Expression.Parameter(typeof(T));
                var member = System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(parameter, property), typeof(object));
                entity.Property(System.Linq.Expressions.Expression.Lambda<Func<T, object>>(member, parameter)).HasColumnName(GetColumnName(typeof(T), property.Name));
            }
            entity.Property(e => e.Id).IsPrimaryKey().IsIdentity();
        }
    }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        public static ICreateTableColumnOptionOrForeignKeyCascadeOrWithColumnSyntax ForeignKey<TPrimary>(
            this ICreateTableColumnOptionOrWithColumnSyntax column, string primaryTableName = null,
            string primaryColumnName = null, Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity
        {
            return column.ForeignKey(primaryTableName ?? NameCompatibilityManager.GetTableName(typeof(TPrimary)),
                primaryColumnName ?? nameof(BaseEntity.Id)).OnDelete(onDelete);
        }
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    /// <summary>
    /// A migration version from a date string "yyyy/MM/dd HH:mm:ss:fffffff" (its ticks). It runs
    /// outside a runner transaction, since a migration's services write through their own connection.
    /// </summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        /// <summary>
        /// This stub runs each migration with TransactionBehavior.None. The platform's attribute
        /// passes only the version and description, so the runner's default transaction applies
        /// there.
        /// </summary>
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", System.Globalization.CultureInfo.InvariantCulture).Ticks, TransactionBehavior.None, description)
        {
            this.TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }

    public interface IMigrationManager
    {
        /// <summary>Adds to the migration a table for the entity: Id, the builder's columns, then each property left.</summary>
        void BuildTable<TEntity>(ICreateExpressionRoot create, string tableName = null) where TEntity : BaseEntity;
    }

    public class MigrationManager : IMigrationManager
    {
        public void BuildTable<TEntity>(ICreateExpressionRoot create, string tableName = null) where TEntity : BaseEntity
        {
            var table = (CreateTableExpressionBuilder)create.Table(tableName ?? NameCompatibilityManager.GetTableName(typeof(TEntity)));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();

            var builderType = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t) && !t.IsAbstract);
            if (builderType != null)
                ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);

            foreach (var property in typeof(TEntity).GetProperties().Where(p => p.CanWrite && p.Name != nameof(BaseEntity.Id)))
            {
                if (table.Expression.Columns.All(c => c.Name != property.Name))
                    SetColumnType(table.WithColumn(property.Name), table, property);
            }
        }

        /// <summary>Types a new column after its property: ints and enums, strings, bools, decimals, dates.</summary>
        public static void SetColumnType<TNext>(FluentMigrator.Builders.IColumnTypeSyntax<TNext> column,
            FluentMigrator.Builders.IColumnExpressionBuilder builder, PropertyInfo property)
            where TNext : FluentMigrator.Infrastructure.IFluentSyntax
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // Any type not listed here, such as long, double or Guid, becomes an Int32 column. The
            // platform gives those types column types of their own.
            _ = type == typeof(string) ? column.AsString(int.MaxValue)
                : type == typeof(bool) ? column.AsBoolean()
                : type == typeof(decimal) ? column.AsDecimal(18, 4)
                : type == typeof(DateTime) ? column.AsDateTime2()
                : column.AsInt32();
            builder.Column.IsNullable = type == typeof(string) || Nullable.GetUnderlyingType(property.PropertyType) != null;
        }
    }
}
