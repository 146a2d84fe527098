// Stand-in for Revit's API (RevitAPI.dll): units, specs and conversions (internal length unit: decimal feet).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => obj is ForgeTypeId o && o.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static partial class UnitTypeId
    {
        public static ForgeTypeId General { get; } = new("autodesk.unit.unit:general-1.0.1");
        public static ForgeTypeId Feet { get; } = new("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId Meters { get; } = new("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Centimeters { get; } = new("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Millimeters { get; } = new("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId SquareFeet { get; } = new("autodesk.unit.unit:squareFeet-1.0.1");
        public static ForgeTypeId SquareMeters { get; } = new("autodesk.unit.unit:squareMeters-1.0.1");
        public static ForgeTypeId Radians { get; } = new("autodesk.unit.unit:radians-1.0.1");
        public static ForgeTypeId Degrees { get; } = new("autodesk.unit.unit:degrees-1.0.1");
    }

    public static partial class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Area { get; } = new("autodesk.spec.aec:area-2.0.0");
        public static ForgeTypeId Angle { get; } = new("autodesk.spec.aec:angle-2.0.0");
        public static ForgeTypeId Number { get; } = new("autodesk.spec:number-2.0.0");
        public static partial class String
        {
            public static ForgeTypeId Text { get; } = new("autodesk.spec:string-2.0.0");
        }
        public static partial class Int
        {
            public static ForgeTypeId Integer { get; } = new("autodesk.spec:int64-2.0.0");
        }
    }

    public static partial class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new("autodesk.parameter.group:data-1.0.0");
        public static ForgeTypeId Geometry { get; } = new("autodesk.parameter.group:geometry-1.0.0");
    }

    public static partial class UnitUtils
    {
        /// <summary>How many internal units (feet, square feet, radians) one given unit is.</summary>
        private static readonly Dictionary<string, double> _toInternal = new()
        {
            [UnitTypeId.General.TypeId] = 1,
            [UnitTypeId.Feet.TypeId] = 1,
            [UnitTypeId.Meters.TypeId] = 1 / 0.3048,
            [UnitTypeId.Centimeters.TypeId] = 1 / 30.48,
            [UnitTypeId.Millimeters.TypeId] = 1 / 304.8,
            [UnitTypeId.SquareFeet.TypeId] = 1,
            [UnitTypeId.SquareMeters.TypeId] = 1 / (0.3048 * 0.3048),
            [UnitTypeId.Radians.TypeId] = 1,
            [UnitTypeId.Degrees.TypeId] = Math.PI / 180,
        };
        /// <summary>
        /// This stub knows only the nine units listed above, and any other unit throws here, while
        /// Revit converts its full unit set. GetAllUnits likewise returns just these nine.
        /// </summary>
        private static double Factor(ForgeTypeId unit) =>
            _toInternal.TryGetValue(unit?.TypeId ?? "", out var f) ? f : throw new Autodesk.Revit.Exceptions.ArgumentException("The unit is not a valid unit: " + unit);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
        /// <summary>
        /// Units of different dimensions, such as meters to square feet, convert here without
        /// error, unlike Revit, which throws ArgumentException.
        /// </summary>
        public static double Convert(double value, ForgeTypeId currentUnitTypeId, ForgeTypeId desiredUnitTypeId) =>
            ConvertFromInternalUnits(ConvertToInternalUnits(value, currentUnitTypeId), desiredUnitTypeId);
        public static IList<ForgeTypeId> GetAllUnits()
        {
            var list = new List<ForgeTypeId>();
            foreach (var k in _toInternal.Keys) list.Add(new ForgeTypeId(k));
            return list;
        }
    }

    public partial class FormatOptions
    {
        public FormatOptions(ForgeTypeId unitTypeId) { UnitTypeId = unitTypeId; }
        public ForgeTypeId UnitTypeId { get; set; }
        public ForgeTypeId GetUnitTypeId() => UnitTypeId;
        /// <summary>The unit's symbol (autodesk.unit.symbol:...), empty for general units.</summary>
        public ForgeTypeId GetSymbolTypeId()
        {
            // The symbol is derived from the unit on every call, while Revit returns the symbol
            // stored with SetSymbolTypeId, which can be empty.
            var id = UnitTypeId.TypeId;
            var name = id.Substring(id.IndexOf(':') + 1).Split('-')[0];
            var sym = name switch { "millimeters" => "mm", "centimeters" => "cm", "meters" => "m", "feet" => "ft", "squareMeters" => "mSup2", "squareFeet" => "ftSup2", _ => "" };
            return new ForgeTypeId(sym.Length == 0 ? "" : "autodesk.unit.symbol:" + sym + "-1.0.1");
        }
    }

    /// <summary>The document's unit settings (metric by default).</summary>
    public partial class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _options = new()
        {
            [SpecTypeId.Length] = new FormatOptions(UnitTypeId.Millimeters),
            [SpecTypeId.Area] = new FormatOptions(UnitTypeId.SquareMeters),
        };
        /// <summary>
        /// A spec with no stored options gets new General options here, whereas Revit keeps options
        /// for each measurable spec and throws for other specs.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            _options.TryGetValue(specTypeId, out var f) ? f : new FormatOptions(UnitTypeId.General);
    }

    public partial class Document
    {
        private readonly Units _units = new Units();
        public Units GetUnits() => _units;
    }
}
