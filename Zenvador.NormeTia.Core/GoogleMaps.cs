/*
 * Declares an internal class with no members; it holds no state and runs nothing.
 */
using System.Net.Http;

namespace Zenvador.NormeTia.Core
{
    class GoogleMaps
    {

    }
}
