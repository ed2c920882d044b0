// Stand-in for the Dapper.Contrib package, which the package registry here does not serve: only the
// [Table] and [Key] attributes and the UpdateAsync extension that the service calls.
using System.Data;
using System.Reflection;

namespace Dapper.Contrib.Extensions;

[AttributeUsage(AttributeTargets.Class)]
public class TableAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

[AttributeUsage(AttributeTargets.Property)]
public class KeyAttribute : Attribute
{
}

public static class SqlMapperExtensions
{
    /// <summary>
    /// Runs one parameterised UPDATE per entity: every property but the [Key] one is set, and the
    /// row is picked by the [Key] property. True when any row was updated.
    /// </summary>
    public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, IEnumerable<T> entities)
    {
        var type = typeof(T);
        var table = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
        var properties = type.GetProperties().Where(p => p.CanRead && p.CanWrite).ToList();
        var key = properties.Single(p => p.IsDefined(typeof(KeyAttribute)));
        var assignments = properties.Where(p => p != key).Select(p => $"{p.Name} = @{p.Name}");
        var sql = $"update {table} set {string.Join(", ", assignments)} where {key.Name} = @{key.Name}";
        return await connection.ExecuteAsync(sql, entities) > 0;
    }
}
