// Stand-in for SQLiteNetExtensions (not served here): loads and saves the relationships that the
// attributes describe, over sqlite-net's own connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
        {
            var element = conn.Get<T>(pk);
            conn.GetChildren(element, recursive);
            return element;
        }

        public static void GetChildren<T>(this SQLiteConnection conn, T element, bool recursive = false)
        {
            foreach (var relation in Relations.Of(element.GetType()))
                conn.GetChild(element, relation.Property.Name, recursive);
        }

        public static void GetChild<T>(this SQLiteConnection conn, T element, string relationshipProperty, bool recursive = false)
        {
            var type = element.GetType();
            var property = Relations.Property(type, relationshipProperty);
            var attribute = property.GetCustomAttribute<RelationshipAttribute>(true);
            var pk = Relations.PrimaryKey(conn, element);
            object value = null;

            if (attribute is OneToManyAttribute)
            {
                var childType = Relations.ElementType(property.PropertyType);
                var fk = Relations.ForeignKeyTo(childType, type, attribute.InverseForeignKey);
                var list = (IList)Activator.CreateInstance(property.PropertyType.IsArray ? typeof(List<>).MakeGenericType(childType) : property.PropertyType);
                foreach (var child in Relations.Where(conn, childType, fk.Name, pk))
                    list.Add(child);
                value = property.PropertyType.IsArray ? Relations.ToArray(list, childType) : list;
            }
            else if (attribute is ManyToOneAttribute)
            {
                var fk = Relations.ForeignKeyTo(type, property.PropertyType, attribute.ForeignKey);
                value = Relations.Find(conn, property.PropertyType, fk.GetValue(element));
            }
            else if (attribute is OneToOneAttribute)
            {
                var ownFk = Relations.ForeignKeyTo(type, property.PropertyType, attribute.ForeignKey, false);
                if (ownFk != null)
                    value = Relations.Find(conn, property.PropertyType, ownFk.GetValue(element));
                else
                {
                    var otherFk = Relations.ForeignKeyTo(property.PropertyType, type, attribute.InverseForeignKey);
                    value = Relations.Where(conn, property.PropertyType, otherFk.Name, pk).FirstOrDefault();
                }
            }
            else if (attribute is ManyToManyAttribute manyToMany)
            {
                var childType = Relations.ElementType(property.PropertyType);
                var ownFk = Relations.ForeignKeyTo(manyToMany.IntermediateType, type, null);
                var otherFk = Relations.ForeignKeyTo(manyToMany.IntermediateType, childType, null);
                var list = (IList)Activator.CreateInstance(property.PropertyType.IsArray ? typeof(List<>).MakeGenericType(childType) : property.PropertyType);
                foreach (var link in Relations.Where(conn, manyToMany.IntermediateType, ownFk.Name, pk))
                {
                    var child = Relations.Find(conn, childType, otherFk.GetValue(link));
                    if (child != null)
                        list.Add(child);
                }
                value = property.PropertyType.IsArray ? Relations.ToArray(list, childType) : list;
            }

            property.SetValue(element, value);

            // Recursive loading here descends into every relationship, whether or not its
            // CascadeOperations include CascadeRead, unlike SQLiteNetExtensions, which only
            // recurses into relationships marked CascadeRead.
            if (recursive && value != null)
                foreach (var child in Relations.Items(value))
                    conn.GetChildren(child, true);
        }
    }

    public static class WriteOperations
    {
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            // This update sets foreign keys and rewrites children and many-to-many links for every
            // relationship, ReadOnly ones included, whereas SQLiteNetExtensions leaves
            // relationships marked ReadOnly untouched when writing.
            Relations.RefreshForeignKeys(conn, element);
            conn.Update(element);
            Relations.UpdateInverseKeys(conn, element);
        }

        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            Relations.Write(conn, element, recursive, false);
        }

        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            Relations.Write(conn, element, recursive, true);
        }

        public static void InsertAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            foreach (var element in elements)
                Relations.Write(conn, element, recursive, false);
        }

        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            if (recursive)
            {
                foreach (var relation in Relations.Of(element.GetType()).Where(r => r.Attribute.IsCascadeDelete))
                {
                    var value = relation.Property.GetValue(element);
                    if (value == null)
                    {
                        conn.GetChild(element, relation.Property.Name);
                        value = relation.Property.GetValue(element);
                    }
                    foreach (var child in Relations.Items(value))
                        conn.Delete(child, true);
                }
            }
            conn.Delete(element);
        }
    }

    /// <summary>
    /// What the attributes say about a model's relationships, and the steps the operations share.
    /// </summary>
    internal static class Relations
    {
        internal class Relation
        {
            public PropertyInfo Property;
            public RelationshipAttribute Attribute;
        }

        public static IEnumerable<Relation> Of(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new Relation { Property = p, Attribute = p.GetCustomAttribute<RelationshipAttribute>(true) })
                .Where(r => r.Attribute != null && r.Property.CanWrite);
        }

        public static PropertyInfo Property(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).First(p => p.Name == name);
        }

        public static Type ElementType(Type collection)
        {
            return collection.IsArray ? collection.GetElementType() : collection.GetGenericArguments()[0];
        }

        public static object ToArray(IList list, Type elementType)
        {
            var array = Array.CreateInstance(elementType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        public static IEnumerable<object> Items(object value)
        {
            if (value == null)
                return Enumerable.Empty<object>();
            if (value is IEnumerable enumerable && !(value is string))
                return enumerable.Cast<object>().Where(o => o != null).ToList();
            return new[] { value };
        }

        /// <summary>
        /// The property of <paramref name="owner"/> marked as foreign key to <paramref name="target"/>.
        /// </summary>
        public static PropertyInfo ForeignKeyTo(Type owner, Type target, string name, bool required = true)
        {
            var properties = owner.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var found = name != null
                ? properties.FirstOrDefault(p => p.Name == name)
                : properties.FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true) is ForeignKeyAttribute fk &&
                                                 fk.ForeignType.IsAssignableFrom(target));
            if (found == null && required)
                throw new InvalidOperationException($"No foreign key in {owner.Name} to {target.Name}");
            return found;
        }

        public static object PrimaryKey(SQLiteConnection conn, object element)
        {
            return conn.GetMapping(element.GetType()).PK.GetValue(element);
        }

        public static object Find(SQLiteConnection conn, Type type, object pk)
        {
            if (pk == null || IsEmpty(pk))
                return null;
            return conn.Find(pk, conn.GetMapping(type));
        }

        public static List<object> Where(SQLiteConnection conn, Type type, string column, object value)
        {
            var map = conn.GetMapping(type);
            var columnName = map.Columns.First(c => c.PropertyName == column).Name;
            return conn.Query(map, $"select * from \"{map.TableName}\" where \"{columnName}\" = ?", value);
        }

        private static bool IsEmpty(object key)
        {
            return key is int i && i == 0 || key is long l && l == 0;
        }

        public static void Write(SQLiteConnection conn, object element, bool recursive, bool replace)
        {
            if (recursive)
            {
                // Parents first, so their keys exist when this row points at them.
                foreach (var relation in Of(element.GetType()).Where(r => r.Attribute.IsCascadeInsert && !OwnsInverseKey(r, element.GetType())))
                    foreach (var child in Items(relation.Property.GetValue(element)))
                        Write(conn, child, true, replace);
            }

            RefreshForeignKeys(conn, element);
            if (replace)
                conn.InsertOrReplace(element);
            else
                conn.Insert(element);

            if (recursive)
            {
                foreach (var relation in Of(element.GetType()).Where(r => r.Attribute.IsCascadeInsert && OwnsInverseKey(r, element.GetType())))
                    foreach (var child in Items(relation.Property.GetValue(element)))
                    {
                        SetInverseKey(conn, relation, element, child);
                        Write(conn, child, true, replace);
                    }
            }

            UpdateInverseKeys(conn, element);
        }

        /// <summary>
        /// True when the child rows hold the key (one-to-many, many-to-many, or a one-to-one whose key
        /// sits in the other table).
        /// </summary>
        private static bool OwnsInverseKey(Relation relation, Type type)
        {
            if (relation.Attribute is OneToManyAttribute || relation.Attribute is ManyToManyAttribute)
                return true;
            if (relation.Attribute is OneToOneAttribute)
                return ForeignKeyTo(type, relation.Property.PropertyType, relation.Attribute.ForeignKey, false) == null;
            return false;
        }

        private static void SetInverseKey(SQLiteConnection conn, Relation relation, object parent, object child)
        {
            if (relation.Attribute is ManyToManyAttribute)
                return;
            var fk = ForeignKeyTo(child.GetType(), parent.GetType(), relation.Attribute.InverseForeignKey);
            fk.SetValue(child, PrimaryKey(conn, parent));
        }

        /// <summary>
        /// Copies the keys of the related objects this row points at into its own foreign-key columns.
        /// </summary>
        public static void RefreshForeignKeys(SQLiteConnection conn, object element)
        {
            var type = element.GetType();
            foreach (var relation in Of(type).Where(r => !OwnsInverseKey(r, type)))
            {
                var related = relation.Property.GetValue(element);
                if (related == null)
                    continue;
                var fk = ForeignKeyTo(type, relation.Property.PropertyType, relation.Attribute.ForeignKey);
                fk.SetValue(element, PrimaryKey(conn, related));
            }
        }

        /// <summary>
        /// Points the stored children at this row, unlinks the ones no longer listed, and rewrites the
        /// many-to-many links.
        /// </summary>
        public static void UpdateInverseKeys(SQLiteConnection conn, object element)
        {
            var type = element.GetType();
            var pk = PrimaryKey(conn, element);
            foreach (var relation in Of(type).Where(r => OwnsInverseKey(r, type)))
            {
                var value = relation.Property.GetValue(element);
                if (value == null)
                    continue;
                var children = Items(value).ToList();

                if (relation.Attribute is ManyToManyAttribute manyToMany)
                {
                    var childType = ElementType(relation.Property.PropertyType);
                    var ownFk = ForeignKeyTo(manyToMany.IntermediateType, type, null);
                    var otherFk = ForeignKeyTo(manyToMany.IntermediateType, childType, null);
                    var map = conn.GetMapping(manyToMany.IntermediateType);
                    var ownColumn = map.Columns.First(c => c.PropertyName == ownFk.Name).Name;
                    conn.Execute($"delete from \"{map.TableName}\" where \"{ownColumn}\" = ?", pk);
                    foreach (var child in children)
                    {
                        var link = Activator.CreateInstance(manyToMany.IntermediateType);
                        ownFk.SetValue(link, pk);
                        otherFk.SetValue(link, PrimaryKey(conn, child));
                        conn.Insert(link);
                    }
                    continue;
                }

                var childrenType = relation.Attribute is OneToManyAttribute ? ElementType(relation.Property.PropertyType) : relation.Property.PropertyType;
                var fk = ForeignKeyTo(childrenType, type, relation.Attribute.InverseForeignKey);
                var keep = children.Select(c => PrimaryKey(conn, c)).ToList();
                foreach (var stored in Where(conn, childrenType, fk.Name, pk))
                {
                    if (keep.Contains(PrimaryKey(conn, stored)))
                        continue;
                    fk.SetValue(stored, Activator.CreateInstance(fk.PropertyType));
                    conn.Update(stored);
                }
                foreach (var child in children)
                {
                    fk.SetValue(child, pk);
                    conn.Update(child);
                }
            }
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    using SQLiteNetExtensions.Extensions;

    /// <summary>
    /// The async forms run the same operations on the async connection's locked inner connection.
    /// </summary>
    public static class AsyncOperations
    {
        private static Task Run(SQLiteAsyncConnection conn, Action<SQLiteConnection> action)
        {
            return Task.Run(() =>
            {
                var inner = conn.GetConnection();
                using (inner.Lock())
                    action(inner);
            });
        }

        public static Task GetChildrenAsync<T>(this SQLiteAsyncConnection conn, T element, bool recursive = false)
            => Run(conn, c => c.GetChildren(element, recursive));

        public static Task GetChildAsync<T>(this SQLiteAsyncConnection conn, T element, string relationshipProperty, bool recursive = false)
            => Run(conn, c => c.GetChild(element, relationshipProperty, recursive));

        public static async Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new()
        {
            T result = default(T);
            await Run(conn, c => result = c.GetWithChildren<T>(pk, recursive)).ConfigureAwait(false);
            return result;
        }

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection conn, object element)
            => Run(conn, c => c.UpdateWithChildren(element));

        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
            => Run(conn, c => c.InsertWithChildren(element, recursive));

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
            => Run(conn, c => c.InsertOrReplaceWithChildren(element, recursive));

        public static Task DeleteAsync(this SQLiteAsyncConnection conn, object element, bool recursive)
            => Run(conn, c => c.Delete(element, recursive));
    }
}
