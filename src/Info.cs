/*
 * Exposes a version string as a compile-time constant in a sealed class.
 */
using System;
using Soneta.Business;
namespace Tellatro.Place.KosztyProjektow {

  public sealed class Info
{
    public const string Version = "1.1";
}

}
