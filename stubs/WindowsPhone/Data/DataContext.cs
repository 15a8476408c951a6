// Part of the plain stand-in of the Windows Phone platform: LINQ to SQL kept as an XML file in the isolated store.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace System.Data.Linq
{
    // The file: <Database><Table Name="SaveInfo" Next="3"><Row ID="1" Name="..." .../></Table>...</Database>,
    // one Row per entity, one attribute per non-null column, values in the invariant culture;
    // Next is the table's next generated key.
    public class DataContext : IDisposable
    {
        private static readonly object FileLock = new object();
        private readonly string file;
        private XElement snapshot;
        private readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();
        private readonly List<object> inserts = new List<object>();
        private readonly List<object> deletes = new List<object>();

        public DataContext(string fileOrConnection)
        {
            Match m = Regex.Match(fileOrConnection, @"Data Source\s*=\s*([^;]+)", RegexOptions.IgnoreCase);
            string path = (m.Success ? m.Groups[1].Value : fileOrConnection).Trim();
            int scheme = path.IndexOf(":/", StringComparison.Ordinal);
            file = (scheme < 0 ? path : path.Substring(scheme + 2)).TrimStart('/');
        }

        public bool DatabaseExists()
        {
            lock (FileLock)
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    return store.FileExists(file);
        }

        public void CreateDatabase()
        {
            lock (FileLock)
            {
                if (DatabaseExists()) throw new InvalidOperationException("Database already exists: " + file);
                Write(new XElement("Database"));
            }
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return (Table<TEntity>)Load(typeof(TEntity));
        }

        // Reads a table's rows once per context, then the tables they link to, and fills the links.
        private ITable Load(Type type)
        {
            if (tables.TryGetValue(type, out ITable table)) return table;
            // Unlike LINQ to SQL, which queries the database each time a table is enumerated, the
            // stub reads the whole file once per context and eagerly loads every row of the table
            // and of all tables it links to; rows that another context submits later are not seen
            // here until this context's own SubmitChanges.
            if (snapshot == null)
                lock (FileLock) snapshot = Read();
            Meta meta = Meta.Of(type);
            table = (ITable)Activator.CreateInstance(typeof(Table<>).MakeGenericType(type),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
            tables[type] = table;
            XElement rows = meta.TableIn(snapshot, false);
            if (rows != null)
                foreach (XElement row in rows.Elements("Row")) table.Rows.Add(meta.Materialize(row));
            foreach (Assoc a in meta.Assocs) Load(a.Other);
            foreach (object e in table.Rows)
                foreach (Assoc a in meta.Assocs)
                    a.Fill(e, tables[a.Other].Rows.Cast<object>().Where(o => a.Matches(e, o)));
            return table;
        }

        internal void OnSubmit(object entity, bool insert)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (insert) { if (!inserts.Contains(entity)) inserts.Add(entity); }
            else if (!inserts.Remove(entity) && !deletes.Contains(entity)) deletes.Add(entity);
        }

        public void SubmitChanges()
        {
            lock (FileLock)
            {
                XElement doc = Read();
                var known = new HashSet<object>(tables.Values.SelectMany(t => t.Rows.Cast<object>()), ReferenceEqualityComparer.Instance);
                var live = new HashSet<object>(ReferenceEqualityComparer.Instance);
                var fresh = new List<object>();
                // Everything reached from what is pending or loaded through the associations is saved.
                var todo = new Queue<object>(inserts.Concat(known));
                while (todo.Count > 0)
                {
                    object e = todo.Dequeue();
                    if (deletes.Contains(e) || !live.Add(e)) continue;
                    if (!known.Contains(e)) fresh.Add(e);
                    foreach (Assoc a in Meta.Of(e.GetType()).Assocs)
                        foreach (object o in a.Others(e)) todo.Enqueue(o);
                }
                foreach (object e in fresh)
                {
                    Meta meta = Meta.Of(e.GetType());
                    XElement table = meta.TableIn(doc, true);
                    foreach (Col c in meta.Cols.Where(c => c.Generated))
                    {
                        // Generated keys come from the table's Next counter, which starts at 1,
                        // and not from a database identity column: with Next="3", the new entity
                        // gets 3 and Next becomes 4.
                        int next = (int?)table.Attribute("Next") ?? 1;
                        c.Set(e, Convert.ChangeType(next, Nullable.GetUnderlyingType(c.Type) ?? c.Type, CultureInfo.InvariantCulture));
                        table.SetAttributeValue("Next", next + 1);
                    }
                }
                // The side that holds the foreign key takes the other side's key.
                foreach (object e in live)
                    foreach (Assoc a in Meta.Of(e.GetType()).Assocs)
                        foreach (object o in a.Others(e))
                            if (a.IsForeignKey) Assoc.CopyKeys(o, a.OtherKeys, e, a.ThisKeys);
                            else Assoc.CopyKeys(e, a.ThisKeys, o, a.OtherKeys);
                foreach (object e in deletes)
                    Meta.Of(e.GetType()).RowIn(doc, e)?.Remove();
                // Every loaded entity that is still reachable is rewritten in full, changed or
                // not, with no optimistic concurrency check and no ChangeConflictException, which
                // LINQ to SQL raises when a row has changed underneath.
                foreach (object e in known.Where(live.Contains))
                    Meta.Of(e.GetType()).RowIn(doc, e)?.ReplaceWith(Meta.Of(e.GetType()).ToRow(e));
                foreach (object e in fresh)
                    Meta.Of(e.GetType()).TableIn(doc, true).Add(Meta.Of(e.GetType()).ToRow(e));
                Write(doc);
                snapshot = doc;
                foreach (object e in deletes) Load(e.GetType()).Rows.Remove(e);
                foreach (object e in fresh) Load(e.GetType()).Rows.Add(e);
                inserts.Clear();
                deletes.Clear();
            }
        }

        public void Dispose()
        {
            // Unlike LINQ to SQL, which throws ObjectDisposedException when a disposed context is
            // used, this only drops the loaded tables; a later GetTable rebuilds them from the
            // snapshot still held in memory.
            tables.Clear();
        }

        private XElement Read()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(file)) return new XElement("Database");
                using (var s = store.OpenFile(file, FileMode.Open, FileAccess.Read))
                    return XElement.Load(s);
            }
        }

        private void Write(XElement doc)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = store.OpenFile(file, FileMode.Create))
                doc.Save(s);
        }
    }

    internal interface ITable
    {
        IList Rows { get; }
    }

    // Queries run with LINQ to Objects over the rows this context has loaded and submitted.
    public sealed class Table<TEntity> : IQueryable<TEntity>, ITable where TEntity : class
    {
        private readonly DataContext context;
        private readonly List<TEntity> rows = new List<TEntity>();

        internal Table(DataContext context)
        {
            this.context = context;
        }

        IList ITable.Rows => rows;

        public void InsertOnSubmit(TEntity entity) => context.OnSubmit(entity, true);

        /// <summary>
        /// Unlike LINQ to SQL, which throws InvalidOperationException for an entity that was never
        /// attached, the stub accepts any entity: one that is only pending insert just has its
        /// insert cancelled, and one with no stored row is skipped at submit.
        /// </summary>
        public void DeleteOnSubmit(TEntity entity) => context.OnSubmit(entity, false);

        public Type ElementType => typeof(TEntity);

        public Expression Expression => rows.AsQueryable().Expression;

        public IQueryProvider Provider => rows.AsQueryable().Provider;

        public IEnumerator<TEntity> GetEnumerator() => rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // A [Column] or [Association] member, read and written through its Storage field when it names one.
    internal class Member
    {
        internal readonly string Name;
        internal readonly Type Type;
        private readonly Func<object, object> get;
        private readonly Action<object, object> set;

        internal Member(Type owner, MemberInfo member, string storage)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Name = member.Name;
            FieldInfo f = owner.GetField(storage ?? member.Name, all);
            PropertyInfo p = f == null ? owner.GetProperty(member.Name, all) : null;
            Type = f?.FieldType ?? p.PropertyType;
            get = f != null ? f.GetValue : p.GetValue;
            set = f != null ? f.SetValue : p.SetValue;
        }

        internal object Get(object e) => get(e);

        internal void Set(object e, object value) => set(e, value);
    }

    internal sealed class Col : Member
    {
        internal readonly XName XName;
        internal readonly bool Key, Generated;

        internal Col(Type owner, MemberInfo member, ColumnAttribute c) : base(owner, member, c.Storage)
        {
            XName = XmlConvert.EncodeLocalName(c.Name ?? member.Name);
            Key = c.IsPrimaryKey;
            Generated = c.IsDbGenerated;
        }

        internal string Format(object value)
        {
            return value is DateTime d ? d.ToString("o", CultureInfo.InvariantCulture) : value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal object Parse(string text)
        {
            Type t = Nullable.GetUnderlyingType(Type) ?? Type;
            if (t == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }
    }

    internal sealed class Assoc : Member
    {
        internal readonly Type Other;
        internal readonly bool IsForeignKey;
        private readonly string thisKey, otherKey;
        private readonly Type owner;

        internal Assoc(Type owner, MemberInfo member, AssociationAttribute a) : base(owner, member, a.Storage)
        {
            this.owner = owner;
            Other = Type.IsGenericType ? Type.GetGenericArguments()[0] : Type;
            IsForeignKey = a.IsForeignKey;
            thisKey = a.ThisKey;
            otherKey = a.OtherKey;
        }

        private bool IsSet => Type.IsGenericType && Type.GetGenericTypeDefinition() == typeof(EntitySet<>);

        internal Col[] ThisKeys => Meta.Of(owner).Keys(thisKey);

        internal Col[] OtherKeys => Meta.Of(Other).Keys(otherKey);

        internal IEnumerable<object> Others(object e)
        {
            object v = Get(e);
            if (v is IEntityRef r) v = r.Entity;
            if (v == null) return Enumerable.Empty<object>();
            return IsSet ? ((IEnumerable)v).Cast<object>() : new[] { v };
        }

        internal bool Matches(object e, object other)
        {
            Col[] mine = ThisKeys, theirs = OtherKeys;
            for (int i = 0; i < mine.Length; i++)
            {
                object v = mine[i].Get(e);
                if (v == null || !v.Equals(theirs[i].Get(other))) return false;
            }
            return true;
        }

        internal void Fill(object e, IEnumerable<object> others)
        {
            if (IsSet)
            {
                object set = Get(e) ?? Activator.CreateInstance(Type);
                ((IEntitySet)set).Load(others);
                Set(e, set);
            }
            else if (typeof(IEntityRef).IsAssignableFrom(Type))
                Set(e, Activator.CreateInstance(Type, new[] { others.FirstOrDefault() }));
            else
                Set(e, others.FirstOrDefault());
        }

        internal static void CopyKeys(object from, Col[] fromKeys, object to, Col[] toKeys)
        {
            for (int i = 0; i < fromKeys.Length; i++) toKeys[i].Set(to, fromKeys[i].Get(from));
        }
    }

    internal sealed class Meta
    {
        private static readonly Dictionary<Type, Meta> cache = new Dictionary<Type, Meta>();
        private readonly Type type;
        internal readonly string Table;
        internal readonly List<Col> Cols = new List<Col>();
        internal readonly List<Assoc> Assocs = new List<Assoc>();

        private Meta(Type type)
        {
            this.type = type;
            // The table name is always the type's name: a Name given in a [Table] attribute is
            // ignored, and types without [Table] are accepted, where LINQ to SQL would reject
            // them.
            Table = type.Name;
            foreach (MemberInfo m in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.MemberType != MemberTypes.Field && m.MemberType != MemberTypes.Property) continue;
                ColumnAttribute c = m.GetCustomAttribute<ColumnAttribute>();
                AssociationAttribute a = m.GetCustomAttribute<AssociationAttribute>();
                if (c != null) Cols.Add(new Col(type, m, c));
                if (a != null) Assocs.Add(new Assoc(type, m, a));
            }
        }

        internal static Meta Of(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out Meta m)) cache[type] = m = new Meta(type);
                return m;
            }
        }

        // The named members ("A,B"), or the primary key when none are named.
        internal Col[] Keys(string names)
        {
            if (string.IsNullOrEmpty(names)) return Cols.Where(c => c.Key).ToArray();
            return names.Split(',').Select(n => Cols.First(c => c.Name == n.Trim())).ToArray();
        }

        internal XElement TableIn(XElement doc, bool create)
        {
            XElement t = doc.Elements("Table").FirstOrDefault(x => (string)x.Attribute("Name") == Table);
            if (t == null && create) doc.Add(t = new XElement("Table", new XAttribute("Name", Table)));
            return t;
        }

        internal XElement RowIn(XElement doc, object e)
        {
            Col[] key = Keys(null);
            return TableIn(doc, false)?.Elements("Row")
                .FirstOrDefault(r => key.All(c => (string)r.Attribute(c.XName) == c.Format(c.Get(e))));
        }

        internal XElement ToRow(object e)
        {
            return new XElement("Row", Cols.Select(c => c.Format(c.Get(e)) is string v ? new XAttribute(c.XName, v) : null));
        }

        internal object Materialize(XElement row)
        {
            object e = Activator.CreateInstance(type, true);
            foreach (Col c in Cols)
            {
                XAttribute a = row.Attribute(c.XName);
                if (a != null) c.Set(e, c.Parse(a.Value));
            }
            return e;
        }
    }
}
