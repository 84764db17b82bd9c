using System;

namespace WelveVo.Helpers.Extensions
{
    /// <summary>
    /// Combinable flags, each with its own bit value; None (0) means no flag is set.
    /// </summary>
    [Flags]
    public enum BindingFlags
    {
        None = 0,
        Instance = 1,
        Public = 2,
        Static = 4,
        FlattenHierarchy = 8,
        SetProperty = 8192
    }
}
