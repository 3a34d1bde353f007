// A stand-in for the host's API (Soneta.Types, Soneta.Tools): days, periods, times and amounts.
using System.Collections;

namespace Soneta.Types
{
  public readonly struct Date : IComparable, IComparable<Date>, IEquatable<Date>
  {
    readonly DateTime value;
    public Date(int year, int month, int day) { value = new DateTime(year, month, day); }
    Date(DateTime value) { this.value = value.Date; }
    public static readonly Date MinValue = new Date(DateTime.MinValue);
    public static readonly Date MaxValue = new Date(DateTime.MaxValue);
    public int Year => value.Year;
    public int Month => value.Month;
    public Date AddDays(int days) => new Date(value.AddDays(days));
    public int CompareTo(Date other) => value.CompareTo(other.value);
    public int CompareTo(object obj) => CompareTo((Date)obj);
    public bool Equals(Date other) => value == other.value;
    public override bool Equals(object obj) => obj is Date d && Equals(d);
    public override int GetHashCode() => value.GetHashCode();
    public override string ToString() => value.ToString("yyyy-MM-dd");
    public static bool operator ==(Date a, Date b) => a.value == b.value;
    public static bool operator !=(Date a, Date b) => a.value != b.value;
    public static bool operator <(Date a, Date b) => a.value < b.value;
    public static bool operator >(Date a, Date b) => a.value > b.value;
    public static bool operator <=(Date a, Date b) => a.value <= b.value;
    public static bool operator >=(Date a, Date b) => a.value >= b.value;
  }

  /// <summary>A range of days, both ends included; it enumerates its days.</summary>
  public readonly struct FromTo : IEnumerable<Date>, IEquatable<FromTo>
  {
    public FromTo(Date from, Date to) { From = from; To = to; }
    public Date From { get; }
    public Date To { get; }
    public static readonly FromTo All = new FromTo(Date.MinValue, Date.MaxValue);
    public static readonly FromTo Empty = new FromTo(Date.MaxValue, Date.MinValue);
    public bool IsEmpty => From > To;
    public bool Contains(Date date) => From <= date && date <= To;
    public bool Contains(FromTo other) => From <= other.From && other.To <= To;
    public bool Intersects(FromTo other) => !IsEmpty && !other.IsEmpty && From <= other.To && other.From <= To;
    public IEnumerator<Date> GetEnumerator()
    {
      for (Date d = From; d <= To; d = d.AddDays(1))
      {
        yield return d;
        if (d == To) yield break;
      }
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public bool Equals(FromTo other) => From == other.From && To == other.To;
    public override bool Equals(object obj) => obj is FromTo f && Equals(f);
    public override int GetHashCode() => HashCode.Combine(From, To);
    public override string ToString() => From + ".." + To;
    public static bool operator ==(FromTo a, FromTo b) => a.Equals(b);
    public static bool operator !=(FromTo a, FromTo b) => !a.Equals(b);
  }

  public readonly struct YearMonth
  {
    public YearMonth(Date date) { FirstDay = new Date(date.Year, date.Month, 1); }
    public Date FirstDay { get; }
    public Date LastDay => new Date(FirstDay.Year, FirstDay.Month, DateTime.DaysInMonth(FirstDay.Year, FirstDay.Month));
  }

  /// <summary>A span of time in minutes; Empty is distinct from Zero.</summary>
  public readonly struct Time : IComparable<Time>, IEquatable<Time>
  {
    readonly int minutes;
    public Time(int hours, int minutes) { this.minutes = hours * 60 + minutes; }
    public static readonly Time Zero = new Time(0, 0);
    public static readonly Time Empty = new Time(0, int.MinValue);
    public double TotalHours => this == Empty ? 0 : minutes / 60.0;
    public int CompareTo(Time other) => minutes.CompareTo(other.minutes);
    public bool Equals(Time other) => minutes == other.minutes;
    public override bool Equals(object obj) => obj is Time t && Equals(t);
    public override int GetHashCode() => minutes;
    public override string ToString() => this == Empty ? "" : $"{minutes / 60}:{Math.Abs(minutes % 60):00}";
    public static Time operator +(Time a, Time b) => new Time(0, a.minutes + b.minutes);
    public static bool operator ==(Time a, Time b) => a.minutes == b.minutes;
    public static bool operator !=(Time a, Time b) => a.minutes != b.minutes;
    public static bool operator >(Time a, Time b) => a.minutes > b.minutes;
    public static bool operator <(Time a, Time b) => a.minutes < b.minutes;
  }

  /// <summary>A set of disjoint ranges of days.</summary>
  public class Periods : IEnumerable<FromTo>
  {
    readonly List<FromTo> ranges = new List<FromTo>();
    public static Periods New(FromTo okres)
    {
      var p = new Periods();
      if (!okres.IsEmpty) p.ranges.Add(okres);
      return p;
    }
    public FromTo Outer => ranges.Count == 0 ? FromTo.Empty : new FromTo(ranges.Min(r => r.From), ranges.Max(r => r.To));
    public bool Contains(Date date) => ranges.Any(r => r.Contains(date));
    public static Periods operator -(Periods p, Date date) => p - new FromTo(date, date);
    public static Periods operator -(Periods p, FromTo o)
    {
      var result = new Periods();
      foreach (var r in p.ranges)
        if (!r.Intersects(o))
          result.ranges.Add(r);
        else
        {
          if (r.From < o.From) result.ranges.Add(new FromTo(r.From, o.From.AddDays(-1)));
          if (o.To < r.To) result.ranges.Add(new FromTo(o.To.AddDays(1), r.To));
        }
      return result;
    }
    public IEnumerator<FromTo> GetEnumerator() => ranges.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public readonly struct Currency
  {
    public Currency(decimal value, string symbol) { Value = value; Symbol = symbol; }
    public decimal Value { get; }
    public string Symbol { get; }
    public override string ToString() => Value + " " + Symbol;
  }

  public readonly struct Percent
  {
    readonly int done, count;
    public Percent(int done, int count) { this.done = done; this.count = count; }
    public override string ToString() => count == 0 ? "100%" : (100 * done / count) + "%";
  }

  public class Set<T> : HashSet<T>
  {
  }
}

namespace Soneta.Tools
{
  public static class CoreTools
  {
    /// <summary>
    /// In this stub Translate gives back the text unchanged and TranslateFormat only formats it,
    /// while the host's CoreTools looks the text up in its translations for the current language
    /// first.
    /// </summary>
    public static string Translate(string text) => text;
    public static string TranslateFormat(string format, params object[] args) => string.Format(format, args);
  }
}
