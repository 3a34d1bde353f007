// A stand-in for the host's API (Soneta.Business, Soneta.Business.Db, Soneta.Config): an in-memory database.
using System.Collections;
using System.Runtime.CompilerServices;
using Soneta.Business.Db;
using Soneta.Types;

namespace Soneta.Business
{
  public interface ISessionable
  {
    Session Session { get; }
  }

  public interface ISessionListener
  {
    void Saving(Session session);
  }

  public interface ITransaction : IDisposable
  {
    void Commit();
  }

  /// <summary>One database: its rows, feature definitions, settings and session listeners.</summary>
  public class Login
  {
    internal readonly List<Row> Rows = new List<Row>();
    internal readonly List<FeatureDefinition> FeatureDefs = new List<FeatureDefinition>();
    internal readonly Soneta.Config.CfgNode.Data ConfigRoot = new Soneta.Config.CfgNode.Data();
    public List<ISessionListener> Listeners { get; } = new List<ISessionListener>();

    public Session CreateSession(bool readOnly, bool config) => new Session(this, readOnly);
  }

  public class Session : ISessionable, IDisposable
  {
    internal Session(Login login, bool readOnly) { Login = login; ReadOnly = readOnly; }
    public Login Login { get; }
    public bool ReadOnly { get; }
    Session ISessionable.Session => this;
    public TableCollection Tables => new TableCollection(this);
    /// <summary>
    /// Commit and Dispose of this transaction do nothing, so changes made inside it stay in the
    /// session whether or not it is committed. In the host, disposing a transaction that was not
    /// committed discards its changes.
    /// </summary>
    public ITransaction Logout(bool editMode) => new Transaction();
    public void Dispose() { }

    /// <summary>Calls the listeners, then accepts the changes of every row.</summary>
    public void Save()
    {
      foreach (var listener in Login.Listeners.ToList())
        listener.Saving(this);
      Login.Rows.RemoveAll(r => r.State == RowState.Deleted);
      foreach (var row in Login.Rows)
        row.State = RowState.Unchanged;
    }

    internal IEnumerable<T> Rows<T>() => Login.Rows.Where(r => r.State != RowState.Deleted).OfType<T>();

    public class TableCollection
    {
      readonly Session session;
      internal TableCollection(Session session) { this.session = session; }
      public Table this[Type rowType] => new Table(session, rowType);
    }

    class Transaction : ITransaction
    {
      public void Commit() { }
      public void Dispose() { }
    }
  }

  public class Context
  {
    public Context(Session session) { Session = session; }
    public Session Session { get; }
  }

  public class ContextBase : ISessionable
  {
    public ContextBase(Context context) { Session = context.Session; }
    public Session Session { get; }
    protected virtual void OnChanged(EventArgs args) { }
  }

  public enum RowState { Detached, Added, Unchanged, Modified, Deleted }

  [Flags]
  public enum ZbiorStatusBusinessRow { None = 0, Server = 1 }

  public interface IRow
  {
    FeatureCollection Features { get; }
  }

  public interface IHistory
  {
    IRow Parent { get; }
  }

  /// <summary>A row of a table; its fields are kept by name, so the indexer also reads deleted rows.</summary>
  public abstract class Row : IRow, ISessionable, IComparable
  {
    readonly Dictionary<string, object> fields = new Dictionary<string, object>();
    FeatureCollection features;
    public Session Session { get; internal set; }
    public RowState State { get; internal set; }
    public ZbiorStatusBusinessRow Status { get; set; }
    public FeatureCollection Features => features ??= new FeatureCollection(this);
    public object this[string name] => GetType().GetProperty(name).GetValue(this);
    public void Delete() => State = RowState.Deleted;
    public int CompareTo(object obj) => string.CompareOrdinal(ToString(), obj?.ToString());

    protected T Get<T>([CallerMemberName] string name = null) => fields.TryGetValue(name, out var v) ? (T)v : default;
    protected void Set(object value, [CallerMemberName] string name = null)
    {
      fields[name] = value;
      Changed();
    }
    internal void Changed()
    {
      if (State == RowState.Unchanged) State = RowState.Modified;
    }
    /// <summary>The rows of type T that are not deleted and that pass the filter, as a list.</summary>
    protected List<T> Rows<T>(Func<T, bool> filter) => Session.Rows<T>().Where(filter).ToList();
  }

  /// <summary>Child rows of a parent that can be looked up by a day or a period.</summary>
  public class SubTable<T> : IEnumerable<T>
  {
    readonly List<T> rows;
    readonly Func<T, FromTo> okres;
    public SubTable(IEnumerable<T> rows, Func<T, FromTo> okres = null) { this.rows = rows.ToList(); this.okres = okres; }
    public bool IsEmpty => rows.Count == 0;
    public T this[Date data] => rows.FirstOrDefault(r => okres(r).Contains(data));
    public IEnumerable<T> this[FromTo o] => GetIntersectedRows(o);
    public IEnumerable<T> GetIntersectedRows(FromTo o) => rows.Where(r => okres(r).Intersects(o)).OrderBy(r => okres(r).From).ToList();
    public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Table
  {
    readonly Type rowType;
    internal Table(Session session, Type rowType) { Session = session; this.rowType = rowType; }
    public Session Session { get; }
    public string TableName => rowType.Name;
    public RowCollection Rows => new RowCollection(Session.Login.Rows.Where(rowType.IsInstanceOfType).ToList());
    public void AddRow(Row row)
    {
      row.Session = Session;
      row.State = RowState.Added;
      Session.Login.Rows.Add(row);
    }
    public View CreateView() => new View(this);

    public class RowCollection
    {
      internal RowCollection(List<Row> loaded) { Loaded = loaded; }
      public IEnumerable<Row> Loaded { get; }
    }
  }

  public class View : IEnumerable<Row>
  {
    readonly Table table;
    internal View(Table table) { this.table = table; }
    public Condition Condition { get; set; }
    public IEnumerator<Row> GetEnumerator() => table.Rows.Loaded.Where(r => r.State != RowState.Deleted && (Condition == null || Condition.Matches(r))).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public abstract class Condition
  {
    internal abstract bool Matches(Row row);
    public static Condition operator &(Condition a, Condition b) => a == null ? b : b == null ? a : new And(a, b);

    class And : Condition
    {
      readonly Condition a, b;
      public And(Condition a, Condition b) { this.a = a; this.b = b; }
      internal override bool Matches(Row row) => a.Matches(row) && b.Matches(row);
    }
  }

  public static class FieldCondition
  {
    public class Equal : Condition
    {
      readonly string field;
      readonly object value;
      public Equal(string field, object value) { this.field = field; this.value = value; }
      internal override bool Matches(Row row) => Equals(row[field], value);
    }

    public class NotEqual : Equal
    {
      public NotEqual(string field, object value) : base(field, value) { }
      internal override bool Matches(Row row) => !base.Matches(row);
    }
  }

  public class FeatureDefinition
  {
    public FeatureDefinition(string tableName, string name, Type type, bool history = false)
    {
      TableName = tableName; Name = name; Type = type; History = history;
    }
    public string TableName { get; }
    public string Name { get; }
    public Type Type { get; }
    public bool History { get; }
    internal object Default => Type == typeof(string) ? "" : Type.IsValueType ? Activator.CreateInstance(Type) : null;
  }

  /// <summary>A feature's values by the day from which each is valid.</summary>
  public class HistoryFeature
  {
    readonly SortedList<Date, object> values = new SortedList<Date, object>();
    readonly FeatureDefinition definition;
    internal HistoryFeature(FeatureDefinition definition) { this.definition = definition; }
    public object this[Date data]
    {
      get
      {
        object result = definition.Default;
        foreach (var v in values)
          if (v.Key <= data) result = v.Value;
        return result;
      }
      set { values[data] = value; }
    }
  }

  /// <summary>A row's features, by the definitions of its table.</summary>
  public class FeatureCollection
  {
    readonly Row row;
    readonly Dictionary<string, object> values = new Dictionary<string, object>();
    internal FeatureCollection(Row row) { this.row = row; }

    public object this[string name]
    {
      get
      {
        if (values.TryGetValue(name, out var v)) return v;
        var def = StaticsBusinessModule.GetBusiness(row.Session).FeatureDefs.ByName[row.GetType().Name, name];
        if (def == null) return null;
        return def.History ? values[name] = new HistoryFeature(def) : def.Default;
      }
      set { values[name] = value; row.Changed(); }
    }
    public void Remove(string name)
    {
      if (values.Remove(name)) row.Changed();
    }
    public string GetString(string name) => this[name] as string ?? "";
    public bool GetBool(string name) => this[name] is bool b && b;
  }

  public class Log
  {
    public Log() { }
    public Log(string title, bool show) { Console.WriteLine("== " + title); }
    public void WriteLine(object line) => Console.WriteLine(line);
  }

  public class BusException : Exception
  {
    public BusException(string message) : base(message) { }
  }

  public class RowNotFoundException : Exception
  {
  }

  [Flags]
  public enum ActionMode { SingleSession = 1, ConfirmSave = 2, Progress = 4, ReadOnlySession = 8, IgnoreChanges = 16 }
  public enum ActionTarget { Menu, ToolbarWithText }
  public enum ActionIcon { Process, WYSIWYG, Delete }

  [AttributeUsage(AttributeTargets.Method)]
  public class ActionAttribute : Attribute
  {
    public ActionAttribute(string caption) { Caption = caption; }
    public string Caption { get; }
    public ActionTarget Target { get; set; }
    public ActionMode Mode { get; set; }
    public int Priority { get; set; }
    public ActionIcon Icon { get; set; }
  }

  public class ContextAttribute : Attribute { }
  public class RequiredAttribute : Attribute { }

  public class PriorityAttribute : Attribute
  {
    public PriorityAttribute(int priority) { Priority = priority; }
    public int Priority { get; }
  }

  public class CaptionAttribute : Attribute
  {
    public CaptionAttribute(string caption) { Caption = caption; }
    public string Caption { get; }
  }

  public class DictionaryAttribute : Attribute
  {
    public DictionaryAttribute(string name) { Name = name; }
    public string Name { get; }
    public bool ForceFromList { get; set; }
    public bool ReadOnly { get; set; }
    public bool ManualList { get; set; }
  }
}

namespace Soneta.Business.Db
{
  using Soneta.Business;

  public static class StaticsBusinessModule
  {
    public static BusinessModule GetBusiness(Session session) => new BusinessModule(session);
  }

  public class BusinessModule
  {
    readonly Session session;
    internal BusinessModule(Session session) { this.session = session; }
    public FeatureDefs FeatureDefs => new FeatureDefs(session.Login);

    public class FeatureDefinitionTable
    {
      readonly Login login;
      internal FeatureDefinitionTable(Login login) { this.login = login; }
      public void Add(FeatureDefinition definition) => login.FeatureDefs.Add(definition);
      public FeatureDefinitionTable ByName => this;
      public FeatureDefinition this[string tableName, string name] =>
        login.FeatureDefs.FirstOrDefault(d => d.TableName == tableName && d.Name == name);
    }
  }

  public class FeatureDefs : BusinessModule.FeatureDefinitionTable
  {
    internal FeatureDefs(Login login) : base(login) { }
  }
}

namespace Soneta.Config
{
  using Soneta.Business;

  public enum CfgNodeType { Branch }
  public enum AttributeType { String, Int, Bool }

  /// <summary>A settings node of the database, seen from one session.</summary>
  public class CfgNode : ISessionable
  {
    internal class Data
    {
      public readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();
      public readonly Dictionary<string, Data> Nodes = new Dictionary<string, Data>();
    }

    internal readonly Data data;
    internal CfgNode(Session session, Data data) { Session = session; this.data = data; }
    public Session Session { get; }

    public CfgNode FindSubNode(string name, bool create)
    {
      if (!data.Nodes.TryGetValue(name, out var sub))
      {
        if (!create) return null;
        data.Nodes[name] = sub = new Data();
      }
      return new CfgNode(Session, sub);
    }
    public CfgNode AddNode(string name, CfgNodeType type) => new CfgNode(Session, data.Nodes[name] = new Data());
    public void AddAttribute(string name, AttributeType type, object value) => data.Attributes[name] = value;
  }

  public class CfgNodeProxy : ISessionable
  {
    public CfgNodeProxy(CfgNode node) { Node = node; }
    public CfgNode Node { get; }
    public Session Session => Node.Session;
    public object GetAttribute(string name, Type type, object defaultValue) =>
      Node.data.Attributes.TryGetValue(name, out var v) ? Convert.ChangeType(v, type) : defaultValue;
    public void SetAttribute(string name, object value) => Node.data.Attributes[name] = value;
    public bool IsReadOnly() => Session.ReadOnly;
  }
}
