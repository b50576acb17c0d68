// Stand-in for nopCommerce's entity mapping (Nop.Data.Mapping): maps entities to tables by name, built at run time for linq2db and
// shared with the migrations. Table and column names come from the INameCompatibility classes in the loaded assemblies, else the
// class and property names; only properties of column types are columns; Id is the identity primary key.
using System.Reflection;
using LinqToDB.Common;
using LinqToDB.Mapping;
using Nop.Core;

namespace Nop.Data.Mapping;

/// <summary>
/// Builds and holds the linq2db mapping of the entities
/// </summary>
public static partial class NopMappingSchema
{
    #region Fields

    private static readonly object _lock = new();
    private static readonly HashSet<Assembly> _scannedAssemblies = new();
    private static readonly List<Type> _entityTypes = new();
    private static MappingSchema _mappingSchema;
    private static IList<INameCompatibility> _nameCompatibilities;
    private static int _nameCompatibilityAssemblyCount;
    private static readonly Type[] _columnTypes =
    [
        typeof(string), typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double),
        typeof(decimal), typeof(DateTime), typeof(Guid)
    ];

    #endregion

    #region Properties

    /// <summary>
    /// Gets the mapping schema of every entity in the loaded assemblies; it is built anew when an assembly with more entities
    /// (e.g. a plug-in) has been loaded since
    /// </summary>
    public static MappingSchema MappingSchema
    {
        get
        {
            lock (_lock)
            {
                var added = false;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic && !_scannedAssemblies.Contains(assembly)))
                {
                    _scannedAssemblies.Add(assembly);
                    var types = GetLoadableTypes(assembly)
                        .Where(type => type.IsClass && !type.IsAbstract && !type.IsGenericTypeDefinition && typeof(BaseEntity).IsAssignableFrom(type))
                        .ToList();
                    _entityTypes.AddRange(types);
                    added |= types.Count > 0;
                }

                if (added || _mappingSchema == null)
                    _mappingSchema = Build(_entityTypes);

                return _mappingSchema;
            }
        }
    }

    #endregion

    #region Utilities

    /// <summary>Gets the name compatibility classes of the loaded assemblies</summary>
    private static IList<INameCompatibility> GetNameCompatibilities()
    {
        //scanned again only when more assemblies are loaded, not for every table and column name
        var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic).ToList();
        lock (_lock)
        {
            if (_nameCompatibilities == null || assemblies.Count != _nameCompatibilityAssemblyCount)
            {
                _nameCompatibilities = assemblies
                    .SelectMany(GetLoadableTypes)
                    .Where(type => type.IsClass && !type.IsAbstract && typeof(INameCompatibility).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                    .Select(type => (INameCompatibility)Activator.CreateInstance(type))
                    .ToList();
                _nameCompatibilityAssemblyCount = assemblies.Count;
            }

            return _nameCompatibilities;
        }
    }

    /// <summary>Gets the types of an assembly that can be loaded</summary>
    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException exception)
        {
            return exception.Types.Where(type => type != null);
        }
    }

    /// <summary>Builds a mapping schema for the entity types</summary>
    private static MappingSchema Build(IList<Type> entityTypes)
    {
        var builder = new FluentMappingBuilder(new MappingSchema("NopStandIn" + entityTypes.Count));
        //dates are stored as UTC; read back with Kind Utc (one conversion for DateTime and DateTime?, so the two compare in SQL)
        builder.MappingSchema.SetConvertExpression<DateTime, DateTime>(value => DateTime.SpecifyKind(value, DateTimeKind.Utc));
        foreach (var entityType in entityTypes)
            Map(builder, entityType);

        builder.Build();

        return builder.MappingSchema;
    }

    /// <summary>Adds the mapping of one entity type</summary>
    private static void Map(FluentMappingBuilder builder, Type entityType)
    {
        builder.HasAttribute(entityType, new TableAttribute(GetTableName(entityType)) { IsColumnAttributeRequired = true });

        var columns = GetColumnProperties(entityType);
        foreach (var property in columns)
        {
            var isId = property.Name == nameof(BaseEntity.Id);
            builder.HasAttribute(property, new ColumnAttribute(GetColumnName(entityType, property.Name))
            {
                IsPrimaryKey = isId,
                IsIdentity = isId,
                CanBeNull = !isId && IsNullable(property.PropertyType)
            });
        }

        //the rest (enum wrappers, navigation and list properties) are not columns
        foreach (var property in entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => !columns.Contains(property)))
            builder.HasAttribute(property, new NotColumnAttribute());
    }

    #endregion

    #region Methods

    /// <summary>
    /// Determines whether a property type is stored as a column (numbers, string, bool, decimal, DateTime, Guid and their nullables)
    /// </summary>
    /// <param name="type">Property type</param>
    public static bool IsColumnType(Type type)
    {
        var underlying = Nullable.GetUnderlyingType(type) ?? type;

        return _columnTypes.Contains(underlying);
    }

    /// <summary>
    /// Determines whether a column of the property type accepts NULL (strings and nullable value types)
    /// </summary>
    /// <param name="type">Property type</param>
    public static bool IsNullable(Type type) => !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

    /// <summary>
    /// Gets the properties of an entity stored as columns, Id first
    /// </summary>
    /// <param name="entityType">Entity type</param>
    public static IList<PropertyInfo> GetColumnProperties(Type entityType)
    {
        return entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                && property.GetSetMethod() != null && IsColumnType(property.PropertyType))
            .OrderBy(property => property.Name == nameof(BaseEntity.Id) ? 0 : 1)
            .ToList();
    }

    /// <summary>
    /// Gets the table name of an entity type
    /// </summary>
    /// <param name="entityType">Entity type</param>
    public static string GetTableName(Type entityType)
    {
        foreach (var compatibility in GetNameCompatibilities())
        {
            if (compatibility.TableNames != null && compatibility.TableNames.TryGetValue(entityType, out var name) && !string.IsNullOrEmpty(name))
                return name;
        }

        return entityType.Name;
    }

    /// <summary>
    /// Gets the column name of an entity's property
    /// </summary>
    /// <param name="entityType">Entity type</param>
    /// <param name="propertyName">Property name</param>
    public static string GetColumnName(Type entityType, string propertyName)
    {
        foreach (var compatibility in GetNameCompatibilities())
        {
            if (compatibility.ColumnName != null && compatibility.ColumnName.TryGetValue((entityType, propertyName), out var name) && !string.IsNullOrEmpty(name))
                return name;
        }

        return propertyName;
    }

    #endregion
}
