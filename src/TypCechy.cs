/*
 * Chooses which worker variant is offered: text project or project reference.
 */
namespace Tellatro.Place.KosztyProjektow
{
  public enum TypCechy
  {
    Tekst,
    Projekt
  }
}
