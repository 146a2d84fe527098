/*
 * Builds one DXF document in memory and writes it to disk. It merges several DXF files side by
 * side into an index sheet, adds text, blocks and underlays, and removes repeated polylines before
 * saving. Every public method reads or changes the single document held in DxfFile, so a caller
 * adds content through the Add and Export methods and ends with SaveDxf; ExportIndex calls SaveDxf
 * itself. Underlay scaling unpacks the DWF or DWG file as a ZIP archive and reads sheet sizes from
 * its XML parts. The other steps are plain geometry on entity positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using WDxf;
using WDxf.Blocks;
using WDxf.Entities;
using WDxf.Header;
using WDxf.Objects;
using WDxf.Tables;
namespace FENLARIA.SL.ExportDXF;

public class DxfExportBuilder
{
    /// <summary>
    /// Backing field for DxfFile. It holds the one document that every Add, Remove and Save call in
    /// this class works on.
    /// </summary>
    private DxfDocument dxfFile;

    public DxfDocument DxfFile
    {
        get
        {
            DxfDocument mDxfFile = default(DxfDocument);
            mDxfFile = dxfFile;
            return mDxfFile;
        }
        set
        {
            dxfFile = value;
        }
    }

    public DxfExportBuilder()
    {
        // Each builder starts with an empty document, so a new instance is needed for each output
        // file.
        DxfFile = new DxfDocument((DxfVersion)18);
    }

    /// <summary>
    /// Loads every DXF in paths and copies its polylines, inserts, texts and underlays into
    /// DxfFile, shifted along X so the files sit in a row. If combinedLinesLayerName is given, it
    /// then collapses that layer's entities. Finally it saves to outputFilePath. A null path or
    /// list, or an empty list, throws before anything is loaded.
    /// </summary>
    public void ExportIndex(string outputFilePath, List<string> paths, string combinedLinesLayerName)
    {
        if (outputFilePath == null)
        {
            throw new ArgumentNullException("outputFilePath");
        }

        if (paths == null)
        {
            throw new ArgumentNullException("paths");
        }

        if (paths.Count == 0)
        {
            throw new ArgumentException(ResourceEmbeddedSrv.Instance.GetResource("exception.arguments.notEmptyList"), "paths");
        }

        double num = 0;
        // The list is walked from last to first, so the last path lands at X = 0 and each earlier
        // path sits further right.
        for (int i = paths.Count - 1; i >= 0; i--)
        {
            string text = paths[i];
            Vector3 pos = new Vector3(num, 0.0, 0.0);
            // A file that loads as null stops the export with an ArgumentException that names the
            // path. Files deleted in earlier passes stay deleted.
            DxfDocument mDxfFile = DxfDocument.Load(text) ?? throw new ArgumentException(ResourceEmbeddedSrv.Instance.GetResource("file") + " '" + text + "' " + ResourceEmbeddedSrv.Instance.GetResource("fileNotFound"), "paths");
            // The source file is deleted as soon as it is loaded, so this call consumes the input
            // files.
            File.Delete(paths[i]);

            foreach (Polyline2D item in mDxfFile.Entities.Polylines2D)
            {
                // Entities are cloned before being moved, so the loaded document is left untouched
                // and only the copies join DxfFile.
                Polyline2D polyline2D = (Polyline2D)item.Clone();
                foreach (Polyline2DVertex vertex in polyline2D.Vertexes)
                {
                    Vector2 position = vertex.Position;
                    vertex.Position = new Vector2(position.X + num, position.Y);
                }
                DxfFile.Entities.Add(polyline2D);
            }
            foreach (Insert item2 in mDxfFile.Entities.Inserts)
            {
                Insert insert = (Insert)item2.Clone();
                // pos.X equals num for this pass. Attribute positions are shifted by the same
                // amount below so they stay with their insert.
                Vector3 position2 = new Vector3(insert.Position.X + pos.X, insert.Position.Y, insert.Position.Z);
                insert.Position = position2;
                foreach (WDxf.Entities.Attribute item3 in insert.Attributes)
                {
                    Vector3 position3 = new Vector3(item3.Position.X + pos.X, item3.Position.Y, item3.Position.Z);
                    item3.Position = position3;
                }
                DxfFile.Entities.Add(insert);
            }
            foreach (Text item4 in mDxfFile.Entities.Texts)
            {
                Text text2 = (Text)item4.Clone();
                text2.Position = new Vector3(text2.Position.X + pos.X, text2.Position.Y, text2.Position.Z);
                DxfFile.Entities.Add(text2);
            }

            foreach (Underlay item5 in mDxfFile.Entities.Underlays)
            {
                // Underlays are not cloned. They are rebuilt as DWF definitions whose host path is
                // the file name joined to the assembly directory, placed at (num, 0, 0) with the
                // original scale.
                string file = item5.Definition.File;
                string hostTemp = Path.Combine(Utils.DllHelpers.AssemblyDirectory ?? "", file);
                Underlay underlay = new Underlay(new UnderlayDwfDefinition(file, hostTemp))
                {

                    Position = new Vector3(num, 0, 0),
                    Scale = item5.Scale
                };
                DxfFile.Entities.Add(underlay);
            }

            // The next file's offset grows by the X of the last vertex of this file's first
            // polyline. For example, if that vertex is at X = 420, the next file starts 420 units
            // to the right. The loop needs each loaded file to have at least one polyline with
            // vertices.
            double num2 = (from p in mDxfFile.Entities.Polylines2D.FirstOrDefault().Vertexes
                           select p).Last().Position.X;
            num += num2;
        }

        // Entities on the named layer are gathered after all files are placed, so the collapse
        // spans the whole row of files.
        if (!string.IsNullOrEmpty(combinedLinesLayerName))
        {
            List<Polyline2D> source = DxfFile.Entities.Polylines2D.Where((x) => x.Layer.Name == combinedLinesLayerName).ToList();
            List<Insert> source2 = DxfFile.Entities.Inserts.Where((x) => x.Layer.Name == combinedLinesLayerName).ToList();
            List<Text> source3 = DxfFile.Entities.Texts.Where((x) => x.Layer.Name == combinedLinesLayerName).ToList();
            if (source.Count() != 0)
            {
                CreateCadrLine(combinedLinesLayerName, source.ToList());
            }

            if (source2.Count() != 0)
            {
                CreateCadrBlock(source2.ToList());
            }

            if (source3.Count() != 0)
            {
                CreateCadrText(source3.ToList());
            }
        }

        SaveDxf(outputFilePath);
    }

    /// <summary>
    /// Keeps only the first insert of the list and moves it to the largest X and the largest Y
    /// found among all the inserts. The two maxima are taken independently. For example, inserts at
    /// (0,5) and (420,3) leave the first one at (420,5) and shift its attributes by (420,0).
    /// </summary>
    private void CreateCadrBlock(List<Insert> blocks)
    {
        double num = double.MinValue;
        double num2 = double.MinValue;
        foreach (Insert item in blocks)
        {
            if (item.Position.X > num)
            {
                num = item.Position.X;
            }

            if (item.Position.Y > num2)
            {
                num2 = item.Position.Y;
            }
        }

        Insert insert = blocks.FirstOrDefault();
        Vector3 position = new Vector3(num, num2, insert.Position.Z);
        double num4 = position.X - insert.Position.X;
        double num5 = position.Y - insert.Position.Y;
        insert.Position = position;
        foreach (WDxf.Entities.Attribute attribute in insert.Attributes)
        {
            attribute.Position = new Vector3(attribute.Position.X + num4, attribute.Position.Y + num5, attribute.Position.Z);
        }

        // The kept insert is taken out of the list first, so removing the rest from DxfFile leaves
        // it in place.
        blocks.Remove(insert);
        DxfFile.Entities.Remove(blocks);
    }

    /// <summary>
    /// Same collapse as CreateCadrBlock, for texts: the first text moves to the largest X and Y
    /// among them and the other texts are removed from DxfFile. Texts carry no attributes, so
    /// nothing else is shifted.
    /// </summary>
    private void CreateCadrText(List<Text> texts)
    {
        double num = double.MinValue;
        double num2 = double.MinValue;
        foreach (Text item in texts)
        {
            if (item.Position.X > num)
            {
                num = item.Position.X;
            }

            if (item.Position.Y > num2)
            {
                num2 = item.Position.Y;
            }
        }

        Text text = texts.FirstOrDefault();
        Vector3 position = new Vector3(num, num2, text.Position.Z);
        _ = position.X;
        _ = text.Position.X;
        _ = position.Y;
        _ = text.Position.Y;
        text.Position = position;
        texts.Remove(text);
        DxfFile.Entities.Remove(texts);
    }

    /// <summary>
    /// Replaces every given polyline with one four-corner polyline on the bounding box of all their
    /// vertices.
    /// </summary>
    private void CreateCadrLine(string layerName, List<Polyline2D> lines)
    {
        // Find global max and min
        double globalMinX = double.MaxValue;
        double globalMaxX = double.MinValue;
        double globalMinY = double.MaxValue;
        double globalMaxY = double.MinValue;

        foreach (var polyline in lines)
        {
            for (int i = 0; i < polyline.Vertexes.Count; i++)
            {
                var vertex = polyline.Vertexes[i];

                // Update global max and min
                if (vertex.Position.X > globalMaxX)
                {
                    globalMaxX = vertex.Position.X;
                }

                if (vertex.Position.X < globalMinX)
                {
                    globalMinX = vertex.Position.X;
                }

                if (vertex.Position.Y > globalMaxY)
                {
                    globalMaxY = vertex.Position.Y;
                }

                if (vertex.Position.Y < globalMinY)
                {
                    globalMinY = vertex.Position.Y;
                }
            }
        }
        // Corners run min/min, min/max, max/max, max/min. For example, vertices spanning X 0 to
        // 840 and Y 0 to 297 give (0,0), (0,297), (840,297) and (840,0).
        List<Polyline2DVertex> bBPolyLine = new List<Polyline2DVertex>
{
    new Polyline2DVertex(globalMinX, globalMinY),
    new Polyline2DVertex(globalMinX, globalMaxY),
    new Polyline2DVertex(globalMaxX, globalMaxY),
    new Polyline2DVertex(globalMaxX, globalMinY),
};
        Polyline2D item = CreateLineDXF(bBPolyLine, layerName);

        // Remove the old lines and add the new bounding line
        DxfFile.Entities.Remove(lines);

        DxfFile.Entities.Add(item);
    }

    /// <summary>
    /// Adds one text whose insertion point is moved back by offsetX and offsetY. A new TextStyle is
    /// built on each call.
    /// </summary>
    public void AddDxfText(string txt, Layer layer, Vector3 insertionPointDXF, double textSize, double offsetX, double offsetY)
    {
        TextStyle textStyle = new TextStyle("OpenSans", "OpenSans.ttf");
        insertionPointDXF.X -= offsetX;
        insertionPointDXF.Y -= offsetY;
        Text dxfText = new Text(txt, insertionPointDXF, textSize, textStyle);
        dxfText.Layer = layer;
        DxfFile.Entities.Add(dxfText);
    }

    /// <summary>
    /// Returns null without changing the document when the block file does not exist. Otherwise it
    /// adds and returns the insert built from that file.
    /// </summary>
    public Insert AddDxfBlock(string path, Layer layer, Vector3 insertionPointDXF, double offsetX, double offsetY)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        insertionPointDXF.X -= offsetX;
        insertionPointDXF.Y -= offsetY;
        // The block name is the file name with ".dxf" removed and then upper-cased, so "frame.dxf"
        // gives "FRAME". Replace is case-sensitive, so "Frame.DXF" gives "FRAME.DXF".
        string blockName = Path.GetFileName(path).Replace(".dxf", "").ToUpper();
        Insert insert = new Insert(WDxf.Blocks.Block.Load(path, blockName), insertionPointDXF);
        insert.Layer = layer;
        DxfFile.Entities.Add(insert);
        return insert;
    }

    /// <summary>
    /// The layer is a new Layer object built from the name on each call, so callers match it by
    /// name, as the collapse methods do.
    /// </summary>
    public Polyline2D CreateLineDXF(List<Polyline2DVertex> mLineVertexes, string layerName)
    {
        Polyline2D polyline = new Polyline2D(mLineVertexes, true);
        polyline.Layer = new Layer(layerName);
        return polyline;
    }

    /// <summary>
    /// Finds polylines that PolylinesEquals treats as equal and removes the later copies from both
    /// DxfFile and currentObjects. Only entries whose type is exactly Polyline2D are compared.
    /// </summary>
    public void RemoveDuplicatePoly(List<DxfObject> currentObjects)
    {
        List<Polyline2D> currentPolys = ConvertPoly(currentObjects).ToList();
        // Переменная для хранения уже найденных дубликатов

        HashSet<Polyline2D> duplicates = new HashSet<Polyline2D>();

        // Находим и идентифицируем дубликаты

        for (int i = 0; i < currentPolys.Count; i++)
        {
            Polyline2D currentPoly = currentPolys[i];
            // A polyline already marked as a copy is not used as a reference, so in each group of
            // equal polylines the earliest one is kept.
            if (!duplicates.Contains(currentPoly))
            {
                for (int j = i + 1; j < currentPolys.Count; j++)
                {
                    Polyline2D poly = currentPolys[j];
                    if (!duplicates.Contains(poly) && PolylinesEquals(currentPoly, poly))
                    {
                        duplicates.Add(poly);
                    }
                }
            }
            else { continue; }
        }

        // Удаляем найденные дубликаты из DXF-файла

        foreach (Polyline2D item in duplicates)
        {
            // Removal happens after the search, so neither list changes while it is being scanned.
            DxfFile.Entities.Remove(item);
            currentObjects.Remove(item);
        }

    }

    // Метод добавления подложки
    public void AddUnderlay(string filePath, string sheetName, double sheetLength, int scale)
    {
        // The extension is compared in lower case. ".dwg" and ".dgn" use a DWF definition, ".pdf"
        // uses a PDF definition, and any other extension throws before the document is changed.
        string fileExtension = Path.GetExtension(filePath).ToLowerInvariant();
        string fileNameOnly = Path.GetFileName(filePath);

        UnderlayDefinition def;
        switch (fileExtension)
        {
            case ".dwg":
            case ".dgn":
                def = new UnderlayDwfDefinition(fileNameOnly);
                break;
            case ".pdf":
                def = new UnderlayPdfDefinition(fileNameOnly);
                break;
            default:
                throw new ArgumentException(ResourceEmbeddedSrv.Instance.GetResource("file") + " '" + fileExtension + " '", "Unsupported file type");
        }

        double sheetWidthRevit = GetUnderlayInfo(filePath, sheetName);
        // GetUnderlayInfo returns -1 on failure, and the check here is "> 0", so a failed read
        // falls back to a factor of 1. For example, sheetLength 2 with a sheet width of 609.6
        // gives 2 × 304.8 / 609.6 = 1, and scale 100 then gives a size of 0.1 × 100 × 1 = 10.
        double scaleUnderlays = sheetWidthRevit > 0 ? sheetLength * 304.8 / sheetWidthRevit : 1;

        double size = 0.1 * scale * scaleUnderlays;
        Underlay dwfUnderlay = new Underlay(def)
        {
            Position = new Vector3(0, 0, 0),
            Scale = new Vector2(size, size) // Устанавливаем масштаб подложки
        };

        DxfFile.Entities.Add(dwfUnderlay);
    }

    //  Метод получения данных для вставки подложкой DWG
    public void AddDwfUnderlay(string filePath, string sheetName, double sheetLength, int scale)
    {
        // Создаем определение подложки
        var def = new UnderlayDwfDefinition(Path.GetFileName(filePath));
        // Unlike AddUnderlay, this always uses a DWF definition and checks only for the -1 failure
        // value. A width of 0 still reaches the division.
        double sheetWidthRevit = GetUnderlayInfo(filePath, sheetName);
        double scaleUnderlays = sheetWidthRevit != -1 ? sheetLength * 304.8 / sheetWidthRevit : 1;

        // Создаем объект подложки
        Underlay dwfUnderlay = new Underlay(def)
        {
            Position = new Vector3(0, 0, 0),
            Scale = new Vector2(0.1 * scale * scaleUnderlays, 0.1 * scale * scaleUnderlays) // Устанавливаем масштаб подложки
        };

        // Добавляем подложку в документ DXF
        DxfFile.Entities.Add(dwfUnderlay);
    }
    /// <summary>
    /// Unpacks the file as a ZIP and follows PublishManifest.xml to DocTree, then to SheetTree,
    /// then to Sheet1.xml, to compute a width for the sheet whose name contains sheetName. Every
    /// missing file entry, attribute or regex match returns -1.
    /// </summary>
    private double GetUnderlayInfo(string filePath, string sheetName)
    {
        double scaleUnderlays = -1;
        if (!File.Exists(filePath))
        {
            return scaleUnderlays;
        }

        // The extraction folder sits next to the input file and is emptied first, because
        // ExtractToDirectory needs a folder without the same entries. Only the successful path
        // deletes it at the end; earlier returns leave it for the next call to clear.
        string extractPath = Path.Combine(Path.GetDirectoryName(filePath), "underlay");
        if (Directory.Exists(extractPath))
        {
            Directory.Delete(extractPath, true);
        }
        try
        {
            // A file that is not a valid ZIP archive returns -1 instead of throwing.
            ZipFile.ExtractToDirectory(filePath, extractPath);
        }
        catch (InvalidDataException)
        {
            return scaleUnderlays;
        }
        string manifestPath = Path.Combine(Path.Combine(extractPath, "Manifest"), "PublishManifest.xml");

        // Прочитать манифест для поиска DocTree
        string docTreePath = string.Empty;
        XDocument publishManifest = XDocument.Load(manifestPath);
        XNamespace ns = publishManifest.Root.GetDefaultNamespace();
        docTreePath = publishManifest.Descendants(ns + "AssociatedFile")
                                      .Attributes("Protected")
                                      .FirstOrDefault()?.Value;

        if (string.IsNullOrEmpty(docTreePath))
        {
            return scaleUnderlays;
        }

        // Прочитать DocTree.xml для поиска пути к SheetTree.xml
        string sheetTreePath = string.Empty;
        // The DocTree path from the manifest starts with '/', which is trimmed so Path.Combine
        // treats it as relative. The namespace is taken from the root's first attribute value.
        XDocument docTree = XDocument.Load(Path.Combine(extractPath, docTreePath.TrimStart('/')));
        XNamespace nsDoc = (XNamespace)docTree.Root.FirstAttribute.Value;
        sheetTreePath = docTree.Descendants(nsDoc + "DocRef")
                               .Where(e => (string)e.Attribute("Type") == "SheetTree")
                               .Select(e => e.Attribute("Link")?.Value)
                               .FirstOrDefault();
        if (string.IsNullOrEmpty(sheetTreePath))
        {
            return scaleUnderlays;
        }

        // Прочитать SheetTree.xml для поиска SheetRef по имени листа
        string sheetTreeFilePath = Path.Combine(extractPath, sheetTreePath.TrimStart('/'));
        // The first SheetRef whose Name contains both sheetName and "|LAYOUT1" is used. The sheet
        // id is then read from its parent's Sheet attribute.
        XElement sheetRef = XDocument.Load(sheetTreeFilePath).Descendants("SheetRef")
                                        .FirstOrDefault(v => v.Attribute("Name") != null && v.Attribute("Name").Value.Contains(sheetName) && v.Attribute("Name").Value.Contains("|LAYOUT1"));
        string sheetRefName = sheetRef?.Parent.Attribute("Sheet")?.Value;

        if (string.IsNullOrEmpty(sheetRefName))
        {
            return scaleUnderlays;
        }

        // Прочитать Sheet1.xml для получения параметров листа
        XDocument sheetData = XDocument.Load(Path.Combine(Path.GetDirectoryName(sheetTreeFilePath), "Sheet1.xml"));
        // Sheet1.xml is read from the SheetTree folder by that fixed name. Within it, the sheet's
        // own entry supplies Units and the DWF_PAGE entry supplies VpOffset.
        XNamespace nsSheet = sheetData.Root.GetDefaultNamespace();
        XElement sheet = sheetData.Descendants(nsSheet + "SheetInformation")
                                        .FirstOrDefault(c => c.Attribute("Name")?.Value == sheetRefName);
        XElement scale = sheetData.Descendants(nsSheet + "SheetInformation")
                                         .FirstOrDefault(c => c.Attribute("Name")?.Value == "DWF_PAGE");
        var vpOffset = scale?.Attribute("VpOffset")?.Value;
        var units = sheet?.Attribute("Units")?.Value;
        if (string.IsNullOrEmpty(units) || string.IsNullOrEmpty(vpOffset))
        {
            return scaleUnderlays;
        }
        // Both patterns read numbers out of the Units text, and the numbers are parsed with the
        // invariant culture so a '.' decimal separator is expected.
        Regex regexVpOffset = new Regex(@"mtext width on page = \[(.*?)mm x");
        Match matchVpOffset = regexVpOffset.Match(units);
        Regex a2Text = new Regex(@"%scale total inches %\(\d+\.\d+,(\d+\.\d+)\)");
        Match match3 = a2Text.Match(units);

        if (!match3.Success || !matchVpOffset.Success)
        {
            return scaleUnderlays;
        }
        double mTextWidth = double.Parse(matchVpOffset.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        double scaleInches = double.Parse(match3.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        double a2Matches = mTextWidth + scaleInches;
        var extentsUnits = double.Parse(vpOffset.Split(',').First(), System.Globalization.CultureInfo.InvariantCulture);
        double totalMmWidth = a2Matches * extentsUnits;
        double allMmWidth = mTextWidth * extentsUnits;
        double fInchToMillimeters = 3.7795275590551185;
        // Since a2Matches adds scaleInches to mTextWidth, the difference reduces to scaleInches ×
        // extentsUnits. For example, mTextWidth 420, scaleInches 2.5 and extentsUnits 10 give
        // |4225 − 4200| / 3.7795… ≈ 6.61.
        scaleUnderlays = Math.Abs(totalMmWidth - allMmWidth) / fInchToMillimeters;
        if (Directory.Exists(extractPath))
        {
            Directory.Delete(extractPath, true);
        }
        return scaleUnderlays;
    }

    /// <summary>
    /// Duplicate polylines are removed immediately before writing, so every save, including the one
    /// in ExportIndex, goes out without repeats.
    /// </summary>
    public void SaveDxf(string dxfFileName)
    {
        List<DxfObject> currentPolys = DxfFile.Entities.Polylines2D.Select(x => (DxfObject)x).ToList();
        RemoveDuplicatePoly(currentPolys);
        DxfFile.Save(dxfFileName, false);
    }

    /// <summary>
    /// Two polylines match when their layer names and elevations are equal and their vertex sets
    /// match in either direction. Vertex order and the starting vertex do not matter, and
    /// coordinates are compared exactly.
    /// </summary>
    bool PolylinesEquals(Polyline2D one, Polyline2D two)
    {
        bool result = true;
        // Проверка слоя
        if (one.Layer.Name != two.Layer.Name)
        {
            return false;
        }

        // Проверка отступа по оси Z
        if (one.Elevation != two.Elevation)
        {
            return false;
        }

        // Проверка массива вершин
        if (!IsVertexEqualsRet(one.Vertexes, two.Vertexes) && !IsVertexEqualsRet(two.Vertexes, one.Vertexes))
        {
            return false;
        }
        return result;
    }

    /// <summary>
    /// Returns true when the lists have equal length and every vertex of one has a vertex in two
    /// with the same X and Y. Only membership is checked, so [(0,0),(0,0),(1,1)] against
    /// [(0,0),(1,1),(2,2)] also returns true.
    /// </summary>
    private bool IsVertexEqualsRet(List<Polyline2DVertex> one, List<Polyline2DVertex> two)
    {
        bool result = false;
        if (one.Count != two.Count)
        {
            return result;
        }
        foreach (var itemOne in one)
        {
            bool isvalVertexEquals = false;
            foreach (var itemTwo in two)
            {
                if (isvalVertexEquals) break;
                if (itemOne.Position.X == itemTwo.Position.X && itemOne.Position.Y == itemTwo.Position.Y)
                {
                    isvalVertexEquals = true;
                }
            }
            if (!isvalVertexEquals) return result;
        }
        result = true;
        return result;
    }
    /// <summary>
    /// The exact-type check excludes any subclass of Polyline2D.
    /// </summary>
    private List<Polyline2D> ConvertPoly(List<DxfObject> currentObjects)
    {
        List<Polyline2D> currentPolys = new List<Polyline2D>();
        foreach (DxfObject item in currentObjects)
        {
            if (typeof(Polyline2D).Equals(item.GetType()))
            {
                currentPolys.Add(item as Polyline2D);
            }
        }
        return currentPolys;
    }
    /// <summary>
    /// Pair of integers with two notions of equality: the == operator compares in order, while
    /// EqualsIgnoringOrder also accepts the swapped pair.
    /// </summary>
    private readonly struct CoupleInt
    {
        private readonly int first;

        private readonly int second;

        public CoupleInt(int i1, int i2)
        {
            first = i1;
            second = i2;
        }

        public bool EqualsIgnoringOrder(CoupleInt p)
        {
            if ((first == p.first && second == p.second) || (first == p.second && second == p.first))
            {
                return true;
            }

            return false;
        }

        public static bool operator  ==(CoupleInt c1, CoupleInt c2)
        {
            if (c1.first != c2.first)
            {
                return false;
            }

            if (c1.second != c2.second)
            {
                return false;
            }

            return true;
        }

        public static bool operator  !=(CoupleInt c1, CoupleInt c2)
        {
            return !(c1 == c2);
        }

        public override bool Equals(object o)
        {
            if (!(o is CoupleInt))
            {
                return false;
            }

            return this == (CoupleInt)o;
        }

        /// <summary>
        /// XOR gives (a,b) and (b,a) the same hash, so the hash fits both the ordered and the
        /// unordered comparison.
        /// </summary>
        public override int GetHashCode()
        {
            return first.GetHashCode() ^ second.GetHashCode();
        }
    }
}
