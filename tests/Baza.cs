using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Kalend;
using Tellatro.Place.KosztyProjektow;

// The log is read from the console, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace KosztyProjektow.Tests
{
  /// <summary>A fresh stand-in database with one session, and what the tests need to put rows in it.</summary>
  class Baza
  {
    public static readonly Guid Wliczany = new Guid("a9394c72-f060-409b-aede-c2b907635ea6");
    public static readonly Guid Niewliczany = new Guid("af253914-f7c2-4c3a-944b-23182ca99db5");
    public readonly Login Login = new Login();
    public readonly Session Session;

    public Baza() { Session = Login.CreateSession(false, false); }

    public T Dodaj<T>(T row) where T : Row
    {
      Session.Tables[typeof(T)].AddRow(row);
      return row;
    }

    public DefinicjaStrefy Strefa(string nazwa, TypStrefy typ, Guid? guid = null, bool blokada = false) =>
      Dodaj(new DefinicjaStrefy { Nazwa = nazwa, Typ = typ, Guid = guid ?? Guid.NewGuid(), Blokada = blokada });

    public void Cecha<T>(string nazwa, Type typ, bool historia = false) =>
      StaticsBusinessModule.GetBusiness(Session).FeatureDefs.Add(new FeatureDefinition(Session.Tables[typeof(T)].TableName, nazwa, typ, historia));

    public void Inicjacja() => new InitConfigWorker(new Context(Session)).Inicjacja();

    public Config Config => Config.Create(Session);

    /// <summary>What the action wrote to the log.</summary>
    public static string Log(Action action)
    {
      var writer = new StringWriter();
      var console = Console.Out;
      Console.SetOut(writer);
      try { action(); }
      finally { Console.SetOut(console); }
      return writer.ToString();
    }
  }
}
