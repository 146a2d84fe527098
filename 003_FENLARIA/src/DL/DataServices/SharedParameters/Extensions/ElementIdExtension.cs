using Autodesk.Revit.DB;
using System;

namespace FENLARIA.DL.DataServices.SharedParameters.Extensions;

/// <summary>
/// Revit <c>ElementId</c> helpers. In Revit 2023+ <c>ElementId.Value</c> is
/// 64-bit; these extensions provide a checked 32-bit conversion.
/// </summary>
public static class ElementIdExtension
{
    /// <summary>
    /// Returns the 64-bit value of the id.
    /// </summary>
    public static long AsLong(this ElementId id)
    {
        // Rejects null up front with ArgumentNullException. AsInt goes through this method, so it
        // gets the same check.
        if (id is null) throw new ArgumentNullException(nameof(id));
        return id.Value;
    }

    /// <summary>
    /// Returns the id as a 32-bit <c>int</c>. Throws
    /// <see cref="OverflowException"/> if the underlying value exceeds
    /// the range of <see cref="int"/>.
    /// </summary>
    public static int AsInt(this ElementId id)
    {
        // checked turns an out-of-range id into OverflowException instead of wrapping. For
        // example, 3,000,000,000 is above int.MaxValue (2,147,483,647) and throws rather than
        // becoming a negative id.
        return checked((int)id.AsLong());
    }
}
