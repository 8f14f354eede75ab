/*
 * Combinable flags that choose which configuration warnings to suppress; All (255) includes 1, 2
 * and 4.
 */
using System;

namespace Alvedor.bnNETServiceBasics.Settings
{
    [Flags]
    public enum SuppressConfigWarnings
    {
        None = 0,
        NoConfig = 1,
        UsingDefaultValue = 2,
        OverrideValue = 4,
        All = 255,
    }
}
