/*
 * Support for the DXF export. The factories create the sheet, plan and area export services around
 * a given DxfExportBuilder. The helpers build output paths, format scales and version text, sort
 * ArcGIS files and settle one scale for a set of views. The transform utilities map Revit points
 * and turn viewport geometry into translations and rotations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using FENLARIA.DL.RevitAccess;
using FENLARIA.PL.Models;
using FENLARIA.BL.Models;
using FENLARIA.DL.Models;
using FENLARIA.Mappers;
using WDxf.Tables;
using Vector3 = WDxf.Vector3;

namespace FENLARIA.SL.ExportDXF {
    public class ExportSheetServiceFactory : IExportSheetServiceFactory {
        public IExportSheetService Create(DxfExportBuilder DxfExportBuilder) {
            return new ExportSheetService(DxfExportBuilder);
        }
    }
    /// <summary>
    /// A new service is made on every call, and the plan service also receives elevationDelta.
    /// </summary>
    public class ExportPlanServiceFactory : IExportPlanServiceFactory {
        public IExportPlanService Create(DxfExportBuilder DxfExportBuilder, double elevationDelta) {
            return new ExportPlanService(DxfExportBuilder, elevationDelta);
        }
    }

    public class ExportAreaServiceFactory : IExportAreaServiceFactory {
        public IExportAreaService Create(DxfExportBuilder DxfExportBuilder) {
            return new ExportAreaService(DxfExportBuilder);
        }
    }
    internal static class ExportDXFServiceHelpers {

        /// <summary>
        /// Path.Combine joins the directory and the name with ".dxf" added, e.g. "A-101" becomes
        /// "A-101.dxf" in that directory.
        /// </summary>
        internal static string GetFullFileNameToSave(string directory, string fileName) {
            return Path.Combine(directory, fileName + ".dxf");
        }
        /// <summary>
        /// Same join as GetFullFileNameToSave, but with ".tcadrevitblockplugin" added instead of
        /// ".dxf".
        /// </summary>
        internal static string GetFullEmbededResourceToSave(string directory, string fileName) {
            return Path.Combine(directory, fileName + ".tcadrevitblockplugin");
        }

        internal static string BuildSheetExportPath(string exportPath, string sheetName) => GetFullFileNameToSave(exportPath, sheetName);

        /// <summary>The sheet's elevation file next to its DXF, e.g. "A-101.dat".</summary>
        internal static string BuildElevationExportPath(string exportPath, string sheetName) => Path.Combine(exportPath, sheetName + ".dat");

        /// <summary>Written with the invariant culture, e.g. 10 gives "10" and 2.5 gives "2.5".</summary>
        internal static string ConvertScaleToMeters(double meters) => meters.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The exported files named for ArcGIS (the name holds "ArcGIS", any case).</summary>
        internal static List<string> FilterArcGisFeatures(List<string> paths) =>
            paths.Where(p => Path.GetFileNameWithoutExtension(p).Contains("ArcGIS", StringComparison.OrdinalIgnoreCase)).ToList();

        /// <summary>
        /// Splits the ArcGIS files into the main sheet (the first whose name has no "scale") and
        /// the scale sheets (those whose name has "scale", any case).
        /// </summary>
        internal static (string MainSheet, List<string> ScaleSheets) ParseArcGisSheets(List<string> features) {
            var scaleSheets = features.Where(p => Path.GetFileNameWithoutExtension(p).Contains("scale", StringComparison.OrdinalIgnoreCase)).ToList();
            // MainSheet is null when every feature is a scale sheet; Except also drops duplicate
            // paths.
            return (features.Except(scaleSheets).FirstOrDefault(), scaleSheets);
        }

        internal static string GetAutocadVersionText(double dxfVersion) {
            // For example, 2018 gives "AutoCAD 2018"; the number is formatted with the current
            // culture.
            return string.Format("{0} {1}", "AutoCAD", dxfVersion);
        }
        internal static List<string> GetLayerNamesWithDotBlocksFolder(List<string> layerNamesWithDot) {
            // Replace changes every ".dxf" in a name, not only a trailing one; e.g. "walls.dxf"
            // gives "walls.tcadrevitblockplugin".
            return layerNamesWithDot.Select(x => x.Replace(".dxf", ".tcadrevitblockplugin")).ToList();
        }
        /// <summary>
        /// Pairs a view name with its scale as input to ResolveScale.
        /// </summary>
        internal readonly struct ViewScaleInfo {
            private readonly string _name;
            private readonly int _scale;
            public ViewScaleInfo(string name, int scale) {
                _name = name;
                _scale = scale;
            }
            public string Name => _name;
            public int Scale => _scale;
        }
        /// <summary>
        /// HasScale, IsValid and MismatchedViews return the same fields as IsResolved, IsDefinitive
        /// and ConflictingNames.
        /// </summary>
        internal readonly struct ScaleResolution {
            private readonly bool _isResolved;
            private readonly bool _isDefinitive;
            private readonly int _scale;
            private readonly List<string> _conflictingNames;
            public ScaleResolution(bool isResolved, bool isDefinitive, int scale, List<string> conflictingNames) {
                _isResolved = isResolved;
                _isDefinitive = isDefinitive;
                _scale = scale;
                _conflictingNames = conflictingNames;
            }
            public bool IsResolved => _isResolved;
            public bool IsDefinitive => _isDefinitive;
            public int Scale => _scale;
            public List<string> ConflictingNames => _conflictingNames;
            public bool HasScale => _isResolved;
            public bool IsValid => _isDefinitive;
            public List<string> MismatchedViews => _conflictingNames;
        }
        internal static (string Scale, List<string> ExtraViews) ExtractScaleAndExtraViews(List<string> viewNames) {
            // The first name stands as the scale and the rest as extras; an empty list gives null
            // and an empty list.
            string firstScale = viewNames.FirstOrDefault();
            List<string> extraViews = viewNames.Skip(1).ToList();
            return (firstScale, extraViews);
        }
        internal static ScaleResolution ResolveScale(List<ExportDXFServiceHelpers.ViewScaleInfo> viewScaleInfos) {
            // No views gives an unresolved result with scale 0.
            if (viewScaleInfos.Count == 0)
                return new ScaleResolution(false, false, 0, new List<string>());

            var uniqueScales = viewScaleInfos.Select(x => x.Scale).Distinct();
            // A single distinct scale is definitive and has no conflicts.
            if (uniqueScales.Count() == 1) {
                int singleScale = viewScaleInfos.First().Scale;
                return new ScaleResolution(true, true, singleScale, new List<string>());
            }

            int currentScale = 0;

            {
                int maxOccurrences = int.MinValue;
                foreach (int s in uniqueScales) {
                    int count = viewScaleInfos.Count(x => x.Scale == s);
                    // Because the test is >=, a tie goes to the later of the scales in first-seen
                    // order; e.g. scales 50, 100, 50, 100 pick 100.
                    if (count >= maxOccurrences) {
                        maxOccurrences = count;
                        currentScale = s;
                    }
                }
            }

            // Views not at the chosen scale are listed, and the result is resolved but not
            // definitive; in the tie above, these are the two 1:50 views.
            var conflictingNames = viewScaleInfos
                .Where(x => x.Scale != currentScale)
                .Select(x => x.Name)
                .ToList();

            return new ScaleResolution(true, false, currentScale, conflictingNames);
        }
    }
    public static class ExportTransformUtils {

        /// <summary>
        /// Applies each basis vector and the origin by hand; e.g. basis X=(0,1,0), Y=(-1,0,0) and
        /// origin (1,2,0) map (1,0,0) to (1,3,0).
        /// </summary>
        public static XYZ TransformPoint(this XYZ point, Transform transform) {
            double x = point.X;
            double y = point.Y;
            double z = point.Z;

            XYZ b0 = transform.get_Basis(0);
            XYZ b1 = transform.get_Basis(1);
            XYZ b2 = transform.get_Basis(2);
            XYZ o = transform.Origin;

            double newX = x * b0.X + y * b1.X + z * b2.X + o.X;
            double newY = x * b0.Y + y * b1.Y + z * b2.Y + o.Y;
            double newZ = x * b0.Z + y * b1.Z + z * b2.Z + o.Z;

            return new XYZ(newX, newY, newZ);
        }

        /// <summary>
        /// Moves the model centre onto the box centre in XY only, with no Z shift; e.g. box
        /// (0,0)–(10,4) and model centre (1,1) give translation (4,1,0).
        /// </summary>
        public static Transform CalculateMainTransform(this BoundingBoxXYZ box, XYZ modelCenter) {
            XYZ viewPortCenter = new XYZ((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, 0);
            return Transform.CreateTranslation(new XYZ(viewPortCenter.X - modelCenter.X, viewPortCenter.Y - modelCenter.Y, 0));
        }
        /// <summary>
        /// An exact, case-sensitive match gives "Left" −π/2 and "Right" +π/2 about Z through
        /// center. Any other value gives a zero-angle rotation, and a missing parameter gives
        /// Identity.
        /// </summary>
        public static Transform CalculateRotationTransform(this Viewport viewport, XYZ center) {
            Transform openViewTransform = Transform.Identity;
            ParameterMap map = viewport.ParametersMap;
            if (map.Contains("Rotation on Sheet")) {
                string rotationOption = map["Rotation on Sheet"].AsValueString();
                double rotationAngle = 0;
                if (rotationOption == "Left") {
                    rotationAngle = -Math.PI / 2;
                } else if (rotationOption == "Right") {
                    rotationAngle = Math.PI / 2;
                }
                openViewTransform = Transform.CreateRotationAtPoint(XYZ.BasisZ, rotationAngle, center);
            }
            return openViewTransform;
        }
    }
}
