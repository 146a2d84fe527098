/*
 * Reads and writes .xlsx workbooks through NPOI, and turns sheet rows into a nested catalog tree.
 * On the read side, ExcelReadAndSaveDT loads a sheet into a string DataTable that callers can trim
 * with RemoveEmptyLines, DeletecolumnInExcel and UpdateHeaderName. ExcelToCatalog then makes a
 * TreeItem from each row, nests the items by the dot-separated segments of their ItemId, and moves
 * price-less leaf items into a separate child node. On the write side, ExcelWrite dumps a table as
 * plain text cells. ExportCalculateItemToExcel and ExportReutToExcel write a sheet with date and
 * project title rows, a header at row index 3 and an Excel table over the data. Most public
 * methods catch exceptions, log them through the logger field and return what was built so far;
 * ExportReutToExcel lets them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using TCADCATCOM.SL;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.XSSF.UserModel;

namespace RENTERIX.SL
{
    /// <summary>
    /// Its only state is the logger, so one instance can serve calls in any order.
    /// </summary>
    public class XlsxSrv : IXlsxSrv
    {
        /// <summary>
        /// Every catch block writes to this logger, prefixing the message with the method's name.
        /// </summary>
        private readonly ILogSrv logger;
        /// <summary>
        /// Takes the logger from HostApp.IHstApp's GetService instead of having one passed in.
        /// </summary>
        public XlsxSrv()
        {
            logger = HostApp.IHstApp.GetService<ILogSrv>();
        }
        /// <summary>
        /// Uses the given logger as is.
        /// </summary>
        public XlsxSrv(ILogSrv logSrv)
        {
            logger = logSrv;
        }
        /// <summary>
        /// Removes the column in place and returns the same table instance, so later columns shift
        /// left: removing index 2 makes the old column 3 the new column 2. An index out of range
        /// throws inside the try, is logged, and the table comes back unchanged.
        /// </summary>
        public DataTable DeletecolumnInExcel(DataTable dtExcel, int cellIndex)
        {
            try
            {
                dtExcel.Columns.RemoveAt(cellIndex);
            }
            catch (Exception ex)
            {

                logger.ERR("DeletecolumnInExcel " + ex.Message);
            }


            return dtExcel;
        }
        /// <summary>
        /// Reads one sheet into a table of strings, starting at firstRow, with unnamed columns. If
        /// maxAmountColumns is 0, the column count runs to the header row's last cell, empty cells
        /// in between included. A failure returns the table as filled up to that
        /// point.
        /// </summary>
        public DataTable ExcelReadAndSaveDT(string fileName, int indexSheet, int firstRow, int maxAmountColumns)
        {
            DataTable dt = new DataTable();


            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook wb = new XSSFWorkbook(stream);
                    ISheet sheet = wb.GetSheetAt(indexSheet);
                    if (sheet != null)
                    {
                        // headerRow is read only when maxAmountColumns is 0. If firstRow does not
                        // exist in that case, LastCellNum throws, and the method returns the empty
                        // table from the catch.
                        IRow headerRow = sheet.GetRow(firstRow); //get First row for make Columns name
                        if (maxAmountColumns == 0)
                        {
                            // LastCellNum is one past the last cell index, so a header whose last
                            // cell is at index 4 gives 5 columns.
                            for (int i = 0; i < headerRow.LastCellNum; i++)
                            {
                                dt.Columns.Add(); //create colums on datatable
                            }
                        }
                        else
                        {
                            // A fixed count ignores cells to the right of it; missing cells inside
                            // it come back as blanks.
                            for (int i = 0; i < maxAmountColumns; i++)
                            {
                                dt.Columns.Add();
                            }
                        }


                        // LastRowNum is the zero-based index of the last row, so the loop uses <=
                        // to include that row.
                        int rowCount = sheet.LastRowNum;
                        for (int i = firstRow; i <= rowCount; i++)
                        {
                            IRow sheetRow = sheet.GetRow(i);
                            // Sheet row i lands at table row i - firstRow because gaps are added
                            // too. Present cells are read by column ordinal with
                            // CREATE_NULL_AS_BLANK and converted with NPOI's ToString, not with
                            // GetCellText as the other readers use.
                            DataRow datatableRow = dt.NewRow();
                            // A missing sheet row becomes a row of DBNull values, which
                            // RemoveEmptyLines later treats as empty.
                            if (sheetRow == null)
                            {
                                dt.Rows.Add(datatableRow);
                                continue;
                            }

                            /*add cells in datatable line*/
                            datatableRow.ItemArray = dt.Columns.Cast<DataColumn>().
                                Select(c => sheetRow.GetCell(c.Ordinal, MissingCellPolicy.CREATE_NULL_AS_BLANK).ToString()).ToArray();

                            dt.Rows.Add(datatableRow);/*add cells in datatable line*/
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ERR("ExcelReadAndSaveDT " + ex.Message);
            }

            return dt;
        }
        /// <summary>
        /// Each row whose ItemId column is blank after trimming is skipped. Every other row becomes
        /// a TreeItem whose unit is registered with TryToAddUnits, and the id that call returns is
        /// stored on the item. The flat list is then nested by ItemId and checked for invalid
        /// items.
        /// </summary>
        public Catalog ExcelToCatalog(DataTable dataTable, ExcelConfiguration xlsxConf, List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            Catalog catalog = new Catalog();

            catalog.CatalogInfo.CatalogConfiguration.CatalogUnitDefinitions = catalogUnitDefinitions;
            catalog.CatalogInfo.CatalogConfiguration.ExcelConfiguration = xlsxConf;

            try
            {
                // The counter is increased before the blank check, so reported numbers follow the
                // table position: with StartRow 3, the first table row is reported as row 4 even
                // when earlier rows were skipped.
                int currentRow = xlsxConf.StartRow;
                foreach (DataRow row in dataTable.Rows)
                {
                    currentRow++;
                    string text = row[xlsxConf.ItemId].ToString().Trim();
                    if (string.IsNullOrEmpty(text)) continue;
                    
                    // The inner try logs and drops only the failing row; the remaining rows are
                    // still read.
                    try
                    {
                        TreeItem catTreeItem = new TreeItem(row, xlsxConf);
                        int capUnitId = catalog.CatalogInfo.TryToAddUnits(catTreeItem.Unit);
                        catTreeItem.CatUnitId = capUnitId;
                        catalog.Data.Add(catTreeItem);
                    }
                    catch (Exception ex)
                    {
                        logger.ERR($"ExcelToCatalog. У строки {currentRow} произошла ошибка при попытке добавить. {ex.Message}");
                    }

                }
                // Nesting runs only after every row has been read, because a parent must be in the
                // same list as its descendants to be grouped with them.
                catalog.Data = ExcelToCatalog(catalog.Data, 0);
                // Runs after nesting so it can see which items have children.
                MarkInvalidItems(catalog);
            }
            catch (Exception ex)
            {
                // If nesting or marking throws, the catalog is still returned, possibly with Data
                // left flat.
                logger.ERR("ExcelToCatalog " + ex.Message);
            }
            return catalog;
        }
        /// <summary>
        /// Groups the items by the ItemId segment at position counter. Each group becomes one node:
        /// its lowest-sorted member is the parent and the rest become its children. The method then
        /// recurses into each node's children with the next segment. For ids 1, 1.1, 1.2, 2 and
        /// 2.1, level 0 gives node 1 with children 1.1 and 1.2, and node 2 with child 2.1. Level 1
        /// then splits those children by their second segment. Recursion ends on an empty list.
        /// </summary>
        private List<TreeItem> ExcelToCatalog(List<TreeItem> data, int counter)
        {
            int n = counter;
            List<TreeItem> catTreeItems = new List<TreeItem>();
            var groups = data.GroupBy(x => getNumPos(x.ItemId, n));
            foreach (var group in groups)
            {
                catTreeItems.Add(SortCatTreeItem(group, n));
            }
            n = n + 1;
            foreach (var catTreeItem in catTreeItems)
            {
                catTreeItem.Children = ExcelToCatalog(catTreeItem.Children, n);
            }
            return catTreeItems;
        }
        /// <summary>
        /// Returns the segment at the zero-based position, or an empty string when the id has fewer
        /// segments: "3.2.1" gives "2" at position 1 and "" at position 3. Short ids therefore all
        /// share the "" group at deeper levels.
        /// </summary>
        private string getNumPos(string itemID, int position, char ch = '.')
        {
            string[] temp = itemID.Split(ch);
            if (temp.Length < position + 1) return "";
            return temp[position];
        }
        /// <summary>
        /// Sorting is by string comparison, not by number. A prefix sorts before its extensions, so
        /// "1" comes before "1.1" and becomes the parent, but "1.10" sorts before "1.2". The parent
        /// keeps any children it already had and receives the other group members after them.
        /// </summary>
        private TreeItem SortCatTreeItem(IGrouping<string, TreeItem> grouping, int cLenth)
        {
            List<TreeItem> tableItems = new List<TreeItem>();
            TreeItem parrent = new TreeItem();
            tableItems = grouping.ToList();
            string key = grouping.Key;
            tableItems.Sort((item1, item2) => item1.ItemId.CompareTo(item2.ItemId));
            parrent = tableItems.First();
            tableItems.Remove(parrent);
            parrent.Children.AddRange(tableItems);
            return parrent;
        }
        /// <summary>
        /// Starts the depth-first walk at the catalog's top-level items.
        /// </summary>
        private void MarkInvalidItems(Catalog catalog)
        {
            List<TreeItem> items = catalog.Data;
            MarkInvalidItemsRecursion(catalog, items);
        }
        /// <summary>
        /// For every node with children, moves each childless child that has Price 0 and Unit
        /// "м2.час" or empty into a new "НЕКОРРЕКТНЫЕ ПОЗИЦИИ" node. That node is inserted as the
        /// parent's first child and both are expanded. The walk then descends into the rearranged
        /// children.
        /// </summary>
        private void MarkInvalidItemsRecursion(Catalog catalog, List<TreeItem> items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    // The inserted node is itself among the children visited by the recursion;
                    // skipping it stops it being wrapped again or having its contents re-examined.
                    if (item.Description == "НЕКОРРЕКТНЫЕ ПОЗИЦИИ")
                    {
                        continue;
                    }
                    if (item.Children.Count != 0)
                    {
                        item.IsExpanded = true;
                        TreeItem invalidItems = new TreeItem() { IsExpanded = true, Description = "НЕКОРРЕКТНЫЕ ПОЗИЦИИ" };
                        foreach (var idItem in item.Children)
                        {
                            if (idItem.Price == 0 && (idItem.Unit.Equals("м2.час") || idItem.Unit.Equals(string.Empty)) && idItem.Children.Count == 0)
                            {
                                invalidItems.Children.Add(idItem);
                            }
                        }
                        // Removal runs in a separate loop because changing item.Children while
                        // enumerating it would throw. Find matches by ItemId, so it removes the
                        // first child carrying that id.
                        foreach (var iItem in invalidItems.Children)
                        {
                            TreeItem removalItem = item.Children.Find((x) => x.ItemId == iItem.ItemId);
                            item.Children.Remove(removalItem);
                        }
                        // A node with no invalid children gets no placeholder.
                        if (invalidItems.Children.Count != 0)
                            item.Children.Insert(0, invalidItems);
                    }
                    // Runs after the rearranging, so it visits the placeholder (skipped) and the
                    // remaining children.
                    MarkInvalidItemsRecursion(catalog, item.Children);
                }
            }
        }
        /// <summary>
        /// Writes every value as a text cell, with table row s going to sheet row s. Column names
        /// are not written, so a header stored as row 0 (as ExcelReadAndSaveDT keeps it) becomes
        /// the first sheet row. Returns "File" on success and an empty string on any failure.
        /// </summary>
        public string ExcelWrite(DataTable dtExcel, string outputFileName, string sheetName)
        {
            string retVal = string.Empty;

            try
            {
                IWorkbook workbook;
                workbook = new XSSFWorkbook();
                ISheet excelSheet = workbook.CreateSheet(sheetName);
                IRow row = excelSheet.CreateRow(0);
                for (int s = 0; s < dtExcel.Rows.Count; s++)
                {
                    row = excelSheet.CreateRow(s);
                    for (int j = 0; j < dtExcel.Columns.Count; j++)
                    {
                        ICell cell = row.CreateCell(j);
                        cell.SetCellValue(dtExcel.Rows[s][j].ToString());
                    }
                }
                // FileMode.Create overwrites an existing file at that path.
                using (var fs = new FileStream(outputFileName, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                    workbook = null;
                }
                retVal = "File";
            }
            catch (Exception ex)
            {

                logger.ERR("ExcelWrite " + ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// A row counts as empty when every cell is DBNull or an empty string; a cell holding only
        /// spaces counts as content.
        /// </summary>
        public DataTable RemoveEmptyLines(DataTable dtExcel)
        {
            try
            {
                int colCount = dtExcel.Columns.Count;
                int i = 0;
                while (i < dtExcel.Rows.Count)
                {
                    bool empty = true;
                    for (int j = 0; j < colCount; j++)
                    {
                        DataRow row1 = dtExcel.Rows[i];
                        object cellValue = dtExcel.Rows[i][j];
                        if (cellValue != DBNull.Value && !string.IsNullOrEmpty(cellValue.ToString()))
                        {
                            empty = false;
                        }
                    }
                    // i advances only when a row is kept, because RemoveAt shifts the following
                    // rows up into position i.
                    if (empty)
                    {
                        dtExcel.Rows.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                // Marks the remaining rows as unchanged.
                dtExcel.AcceptChanges();
            }
            catch (Exception ex)
            {

                logger.ERR("RemoveEmptyLines " + ex.Message);
            }


            return dtExcel;
        }
        /// <summary>
        /// Writes the new name into row 0, not into DataColumn.ColumnName, because tables from
        /// ExcelReadAndSaveDT have unnamed columns and carry the header as their first data row. An
        /// empty table or a bad index is logged and the table is returned as it was.
        /// </summary>
        public DataTable UpdateHeaderName(DataTable dtExcel, int cellIndex, string newCellName)
        {
            try
            {
                dtExcel.Rows[0][cellIndex] = newCellName;
            }
            catch (Exception ex)
            {

                logger.ERR("UpdateHeaderName " + ex.Message);
            }
            return dtExcel;
        }
        /// <summary>
        /// Builds a typed table with seven fixed columns, one row per item, and hands it to
        /// GenerateExcel. An item the typed columns reject is logged and left out. Returns false
        /// only when writing the file fails.
        /// </summary>
        public bool ExportCalculateItemToExcel(string fileFullPath, List<CalculateItemM> calculateItemMs, string calcTime, string progectName)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("КодРценки", typeof(string));
            dataTable.Columns.Add("едИзм", typeof(string));
            dataTable.Columns.Add("ценаЗТР", typeof(double));
            dataTable.Columns.Add("Кол", typeof(int));
            dataTable.Columns.Add("СтоимостьТР", typeof(double));
            dataTable.Columns.Add("СтоимостьТРсуммар", typeof(double));
            dataTable.Columns.Add("Описание", typeof(string));

            foreach (var item in calculateItemMs)
            {
                try
                {
                    var rowTable = dataTable.NewRow();
                    rowTable[0] = item.Id;
                    rowTable[1] = item.Units;
                    rowTable[2] = item.Price;
                    rowTable[3] = item.Quantity;
                    rowTable[4] = item.TotalValue;
                    rowTable[5] = item.Sum;
                    rowTable[6] = item.Description;
                    dataTable.Rows.Add(rowTable);
                }
                catch (Exception ex)
                {

                    logger.ERR("ExportCalculateItemToExcel " + ex.Message);
                }
            }
            try
            {
                GenerateExcel(dataTable, fileFullPath, calcTime, progectName);
            }
            catch (Exception ex)
            {
                logger.ERR("ExportCalculateItemToExcel GenerateExcel " + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The file is created, or truncated, before the workbook is built. Layout: row 0 holds the
        /// date and row 1 the project, each merged over columns A to E; row 2 stays blank; row 3
        /// holds the column names; data starts at row 4.
        /// </summary>
        private void GenerateExcel(DataTable dataTable, string fileFullPath, string calcTime, string progectName)
        {
            using (var fs = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
            {
                XSSFWorkbook workbook = new XSSFWorkbook();
                XSSFSheet workSheet = (XSSFSheet)workbook.CreateSheet("СИД ЭСМ");

                CellRangeAddress regionDate = new CellRangeAddress(0, 0, 0, 4);
                workSheet.AddMergedRegion(regionDate);
                IRow rowDate = workSheet.CreateRow(0);
                rowDate.CreateCell(0).SetCellValue("Дата пересчета: " + calcTime);
                CellRangeAddress regionProject = new CellRangeAddress(1, 1, 0, 4);
                workSheet.AddMergedRegion(regionProject);
                rowDate = workSheet.CreateRow(1);
                rowDate.CreateCell(0).SetCellValue("Проект: " + progectName);


                List<string> columnOrder = new List<string>();
                int rowIndex = 3;
                IRow row = workSheet.CreateRow(rowIndex);
                int headerCount = 0;
                foreach (DataColumn dc in dataTable.Columns)
                {
                    columnOrder.Add(dc.ColumnName);
                    row.CreateCell(headerCount).SetCellValue(dc.ColumnName);
                    headerCount++;
                }
                rowIndex++;
                foreach (DataRow dr in dataTable.Rows)
                {
                    row = workSheet.CreateRow(rowIndex);
                    int colIndex = 0;
                    foreach (string colName in columnOrder)
                    {
                        // The cell kind follows the value's runtime type: strings become text, and
                        // doubles and ints become numbers. A value of any other type, such as
                        // DBNull, leaves the cell uncreated, but colIndex still advances so
                        // columns stay aligned.
                        if (dr[colName].GetType() == typeof(string))
                        {
                            row.CreateCell(colIndex).SetCellValue(dr[colName].ToString());
                        }
                        else if (dr[colName].GetType() == typeof(double))
                        {
                            row.CreateCell(colIndex).SetCellValue((double)dr[colName]);
                        }
                        else if (dr[colName].GetType() == typeof(int))
                        {
                            row.CreateCell(colIndex).SetCellValue((int)dr[colName]);
                        }
                        colIndex++;
                    }
                    rowIndex++;
                }

                XSSFTable xssfTable = workSheet.CreateTable();
                CT_Table cttable = xssfTable.GetCTTable();
                // The table spans from the header row to the last data row. With two items,
                // rowIndex ends at 6, giving A4:G6 for the seven columns; with none, the range is
                // just the header row A4:G4.
                AreaReference newRef = new AreaReference(new CellReference(3, 0), new CellReference(rowIndex - 1, dataTable.Columns.Count - 1));
                cttable.@ref = newRef.FormatAsString();
                // A fixed id and name are enough because the workbook is new and holds only this
                // table.
                cttable.id = 1;
                cttable.name = "Таблица1";
                cttable.displayName = "Таблица1";
                cttable.tableStyleInfo = new CT_TableStyleInfo();
                cttable.tableStyleInfo.name = "TableStyleLight8";
                cttable.tableStyleInfo.showRowStripes = true;

                // Table column names have to match the header cell text written above; ids run
                // from 1 in the same order.
                cttable.tableColumns = new CT_TableColumns();
                cttable.tableColumns.tableColumn = new List<CT_TableColumn>();
                uint headerCounter = 1;
                foreach (DataColumn dc in dataTable.Columns)
                {
                    cttable.tableColumns.tableColumn.Add(new CT_TableColumn()
                    {
                        id = headerCounter,
                        name = dc.ColumnName ?? ""
                    });
                    headerCounter++;
                }

                // The filter covers the same range as the table.
                cttable.autoFilter = new CT_AutoFilter();
                cttable.autoFilter.@ref = newRef.FormatAsString();

                // Autosizing comes after every cell is written because it measures the cells
                // present.
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    workSheet.AutoSizeColumn(i);
                }
                workbook.Write(fs);
            }
        }
        /// <summary>
        /// Reverses the column order first, then writes the same title, header and data layout as
        /// GenerateExcel. The "Группировка" column is left out of the header, the cells and the
        /// table definition. In the "Имя" column, only the first row of each run of equal names
        /// shows the name; the following rows are blank and outline-grouped under it. There is no
        /// try here, so failures reach the caller.
        /// </summary>
        public void ExportReutToExcel(string fileFullPath, DataTable dataTblReut, string calcTime, string progectName)
        {
            DataTable dataTable = ReverseRowsInDataTable(dataTblReut);
            using (var fs = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
            {
                XSSFWorkbook workbook = new XSSFWorkbook();
                XSSFSheet workSheet = (XSSFSheet)workbook.CreateSheet("Отчет");

                CellRangeAddress regionDate = new CellRangeAddress(0, 0, 0, 4);
                workSheet.AddMergedRegion(regionDate);
                IRow rowDate = workSheet.CreateRow(0);
                rowDate.CreateCell(0).SetCellValue("Дата пересчета: " + calcTime);
                CellRangeAddress regionProject = new CellRangeAddress(1, 1, 0, 4);
                workSheet.AddMergedRegion(regionProject);
                rowDate = workSheet.CreateRow(1);
                rowDate.CreateCell(0).SetCellValue("Проект: " + progectName);


                List<string> columnOrder = new List<string>();
                int rowIndex = 3;
                IRow row = workSheet.CreateRow(rowIndex);
                int headerCount = 0;
                foreach (DataColumn dc in dataTable.Columns)
                {
                    // Leaving the column out of columnOrder also keeps the data loop from writing
                    // it.
                    if (dc.ColumnName.Equals("Группировка")) continue;
                    columnOrder.Add(dc.ColumnName);
                    row.CreateCell(headerCount).SetCellValue(dc.ColumnName);
                    headerCount++;
                }
                rowIndex++;
                List<int> rowsForGroup = new List<int>();
                // Holds the name last written. Because it starts empty, a first row whose name is
                // empty is treated as a repeat and not recorded as a group start.
                var names = string.Empty;
                foreach (DataRow dr in dataTable.Rows)
                {
                    row = workSheet.CreateRow(rowIndex);
                    int colIndex = 0;
                    foreach (string colName in columnOrder)
                    {
                        if (dr[colName].GetType() == typeof(string))
                        {
                            if (colName.Equals("Имя"))
                            {
                                if (!names.Equals(dr[colName].ToString()))
                                {
                                    rowsForGroup.Add(row.RowNum);
                                    names = dr[colName].ToString();
                                    row.CreateCell(colIndex).SetCellValue(dr[colName].ToString());
                                }
                                else
                                {
                                    row.CreateCell(colIndex).SetCellValue(string.Empty);
                                }
                            }
                            else
                            {
                                row.CreateCell(colIndex).SetCellValue(dr[colName].ToString());
                            }
                        }
                        else if (dr[colName].GetType() == typeof(double))
                        {
                            row.CreateCell(colIndex).SetCellValue((double)dr[colName]);
                        }
                        else if (dr[colName].GetType() == typeof(int))
                        {
                            row.CreateCell(colIndex).SetCellValue((int)dr[colName]);
                        }
                        colIndex++;
                    }
                    rowIndex++;
                }
                // Adds a closing index one past the last data row so the last run of names is
                // grouped too. Names A, A, B, B on rows 4 to 7 give starts 4 and 6, then 8, so
                // GroupRows groups rows 5 and 7.
                rowsForGroup.Add(rowIndex);
                GroupRows(workSheet, rowsForGroup);


                XSSFTable xssfTable = workSheet.CreateTable();
                CT_Table cttable = xssfTable.GetCTTable();
                // The range ends at Columns.Count - 2 because one column, "Группировка", is not
                // written: five input columns give A4 to D on the last row.
                AreaReference newRef = new AreaReference(new CellReference(3, 0), new CellReference(rowIndex - 1, dataTable.Columns.Count - 2));
                cttable.@ref = newRef.FormatAsString();
                cttable.id = 1;
                cttable.name = "Таблица1";
                cttable.displayName = "Таблица1";
                cttable.tableStyleInfo = new CT_TableStyleInfo();
                cttable.tableStyleInfo.name = "TableStyleLight8";
                cttable.tableStyleInfo.showRowStripes = true;

                cttable.tableColumns = new CT_TableColumns();
                cttable.tableColumns.tableColumn = new List<CT_TableColumn>();
                uint headerCounter = 1;
                foreach (DataColumn dc in dataTable.Columns)
                {
                    if (dc.ColumnName.Equals("Группировка")) continue;
                    cttable.tableColumns.tableColumn.Add(new CT_TableColumn()
                    {
                        id = headerCounter,
                        name = dc.ColumnName ?? ""
                    });
                    headerCounter++;
                }

                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    workSheet.AutoSizeColumn(i);
                }
                workbook.Write(fs);
            }
        }
        /// <summary>
        /// For each pair of neighbouring start indexes, groups the rows strictly between them, that
        /// is, the rows after a name's first row up to the row before the next name. The last index
        /// only closes the final pair.
        /// </summary>
        private void GroupRows(XSSFSheet worksheet, List<int> rowsForGroup)
        {
            for (int i = 0; i < rowsForGroup.Count; i++)
            {
                if (i < rowsForGroup.Count - 1)
                {
                    worksheet.GroupRow(rowsForGroup[i] + 1, rowsForGroup[i + 1] - 1);
                }
            }
        }
        /// <summary>
        /// Returns a new table with the column order reversed and each row's values reversed to
        /// match. Double and int columns keep their type, the others hold text. An empty table is
        /// returned as the same instance, with its columns unreversed.
        /// </summary>
        private DataTable ReverseRowsInDataTable(DataTable inputTable)
        {
            if (inputTable.Rows.Count > 0)
            {
                DataTable outputTable = new DataTable();

                DataColumn[] columns = inputTable.Columns.Cast<DataColumn>().Reverse().ToArray();

                outputTable.Columns.AddRange(
                    inputTable.Columns.Cast<DataColumn>().Reverse().Select(x => new DataColumn(x.ColumnName, x.DataType == typeof(double) || x.DataType == typeof(int) ? x.DataType : typeof(string))).ToArray()
                    );

                // Each pass re-enumerates the input rows and reverses the values of row j. Values
                // [a, 1.5, 2] under (Name, Price, Qty) become [2, 1.5, a] under (Qty, Price,
                // Name), matching the reversed columns.
                for (int j = 0; j < inputTable.Rows.Cast<DataRow>().Select(x => Enumerable.Reverse(x.ItemArray)).Count(); j++)
                {
                    outputTable.Rows.Add();
                    var rowForReverse = inputTable.Rows.Cast<DataRow>().Select(x => Enumerable.Reverse(x.ItemArray)).ElementAt(j);
                    for (int k = 0; k < rowForReverse.Count(); k++)
                    {
                        outputTable.Rows[j][k] = rowForReverse.ElementAt(k);
                    }
                }
                return outputTable;
            }
            else
            {
                return inputTable;
            }
        }
        /// <summary>
        /// Returns the sheet names in workbook order, skipping empty ones. If opening fails, the
        /// error is logged and an empty list is returned.
        /// </summary>
        public List<string> GetSheetsList(string fileFullPath)
        {
            List<string> sheets = new List<string>();
            try
            {
                using (FileStream stream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook wb = new XSSFWorkbook(stream);
                    for (int i = 0; i < wb.NumberOfSheets; i++)
                    {
                        string sheetName = wb.GetSheetName(i);
                        if (!string.IsNullOrEmpty(sheetName))
                        {
                            sheets.Add(sheetName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ERR("ExcelReadAndSaveDT " + ex.Message);
            }

            return sheets;
        }
        /// <summary>
        /// rowNumber is zero-based. Iterating an NPOI row yields only the cells present, so blank
        /// gaps do not appear: cells in A and C give a two-item list. A missing sheet or row throws
        /// inside the try and returns an empty list.
        /// </summary>
        public List<string> GetExcelRow(string fileFullPath, string sheetName, int rowNumber)
        {
            List<string> row = new List<string>();
            try
            {
                using (FileStream stream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook wb = new XSSFWorkbook(stream);
                    ISheet sheet = wb.GetSheet(sheetName);
                    IRow headerRow = sheet.GetRow(rowNumber);
                    foreach (ICell cell in headerRow)
                    {
                        row.Add(GetCellText(cell));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ERR("GetExcelRow " + ex.Message);
            }
            return row;
        }
        /// <summary>
        /// The row enumerator yields only the rows stored in the file, so list positions need not
        /// match sheet row numbers, and each inner list also omits absent cells.
        /// </summary>
        public List<List<string>> GetExcelSheetData(string fileFullPath, string sheetName)
        {
            List<List<string>> rows = new List<List<string>>();
            try
            {
                using (FileStream stream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook wb = new XSSFWorkbook(stream);
                    ISheet sheet = wb.GetSheet(sheetName);
                    var rowIt = sheet.GetRowEnumerator();
                    while (rowIt.MoveNext())
                    {
                        IRow row = (IRow)rowIt.Current;
                        if (row == null)
                        {
                            rows.Add(new List<string>());
                            continue;
                        }
                        List<string> resolutionRow = new List<string>();
                        foreach (ICell cell in row)
                        {
                            resolutionRow.Add(GetCellText(cell));
                        }
                        rows.Add(resolutionRow);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ERR("GetExcelSheetData " + ex.Message);
            }
            return rows;
        }
        /// <summary>
        /// Formula cells are judged by their cached result. A text result returns the string, and a
        /// numeric or boolean result returns .NET's ToString of the value, which follows the
        /// current culture. Everything else falls back to NPOI's ToString of the cell, which for a
        /// formula with an error result gives the formula's text.
        /// </summary>
        private string GetCellText(ICell cell)
        {
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            if (type == CellType.String) return cell.StringCellValue;
            if (cell.CellType == CellType.Formula && type == CellType.Numeric) return cell.NumericCellValue.ToString();
            if (cell.CellType == CellType.Formula && type == CellType.Boolean) return cell.BooleanCellValue.ToString();
            return cell.ToString();
        }
    }
}
