/*
 * Choices for how costs without a project are treated when splitting.
 */
namespace Tellatro.Place.KosztyProjektow
{
  public enum ZapisywanieNieopisanych
  {
    NieUwzględniaj,
    NieZapisuj,
    DomyślnySymbol
  }
}
