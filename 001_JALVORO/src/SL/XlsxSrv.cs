/*
 * Reads .xlsx workbooks with NPOI into DataTables or nested string lists, reshapes those tables,
 * turns a table into a Catalog tree keyed by dotted ItemId values, and writes tables back out as
 * new .xlsx files. A sheet is typically read with ExcelReadAndSaveDT, cleaned with
 * RemoveEmptyLines, DeletecolumnInExcel or UpdateHeaderName, and then passed to ExcelToCatalog,
 * which groups the rows into a tree and moves priceless leaf items into separate groups. The two
 * export methods write a title block, a header row, data rows and a styled Excel table with a
 * filter; ExportReutToExcel also folds repeated shopping-list ids into collapsible row groups. The
 * only shared state is the logger. Most methods log failures and return whatever they had built,
 * ExportCalculateItemToExcel reports failure as false, and ExportReutToExcel lets exceptions reach
 * the caller.
 */
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using TCADCATCOM.DL.Models;
using TCADCATCOM.PL.Models;
using System.Data;
using System.IO;
using System.Linq;

namespace RENTERIX.SL
{
    public class XlsxSrv : TCADCATCOM.SL.IXlsxSrv
    {
        /// <summary>
        /// Every catch block in the class writes to this logger, and it logs only ex.Message, not
        /// the stack trace.
        /// </summary>
        private readonly TCADCATCOM.SL.ILogSrv _LogSrv;

        public XlsxSrv()
        {
            // Resolves the logger from the host application's service provider via GetService.
            _LogSrv = HostApp.IHstApp.GetService<TCADCATCOM.SL.ILogSrv>();
        }

        public XlsxSrv(TCADCATCOM.SL.ILogSrv logSrv)
        {
            // The logger is stored as given, and every error path calls it, so it must be
            // non-null.
            _LogSrv = logSrv;
        }
        /// <summary>
        /// Удаляет колонку
        /// </summary>
        /// <param name="dtExcel"></param>
        /// <param name="cellIndex"></param>
        /// <returns></returns>
        public DataTable DeletecolumnInExcel(DataTable dtExcel, int cellIndex)
        {
            // The table is changed in place and the same instance is returned. Columns after
            // cellIndex shift left by one, and an out-of-range index is logged while the table
            // stays unchanged.
            try
            {
                dtExcel.Columns.RemoveAt(cellIndex);
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Ошибка удаления ячейки из DataTable: " + ex.Message);
            }
            return dtExcel;
        }

        /// <summary>
        /// The columns are unnamed, so DataTable names them Column1, Column2 and so on, and every
        /// value is the cell's ToString text. indexSheet and firstRow are zero-based. Rows run from
        /// firstRow to the sheet's last row, and missing sheet rows become rows of DBNull, so table
        /// row k matches sheet row firstRow + k.
        /// </summary>
        public DataTable ExcelReadAndSaveDT(string fileName, int indexSheet, int firstRow, int maxAmountColumns)
        {
            // The table is created before the try block, so a failure part way through returns the
            // columns and rows read so far.
            DataTable dataTable = new DataTable();
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // The whole workbook is loaded from the stream, and the file is closed when
                    // the using block ends.
                    XSSFWorkbook workbook = new(stream);
                    // An out-of-range sheet index throws, and the catch block returns an empty
                    // table.
                    ISheet sheet = workbook.GetSheetAt(indexSheet);
                    if (sheet != null)
                    {
                        // A value of 0 means the column count is taken from the last cell of the
                        // header row, so empty cells in between are counted too. If the header row
                        // is missing, this throws and an empty table is returned.
                        if (maxAmountColumns == 0)
                        {
                            IRow headerRow = sheet.GetRow(firstRow);
                            for (int i = 0; i < headerRow.LastCellNum; i++)
                            {
                                dataTable.Columns.Add();
                            }
                        }
                        else
                        {
                            // A fixed count cuts or pads each row. With maxAmountColumns 3, a row
                            // holding cells A to E keeps only A, B and C, and a row holding only A
                            // gets blanks for B and C.
                            for (int i = 0; i < maxAmountColumns; i++)
                            {
                                dataTable.Columns.Add();
                            }
                        }

                        // LastRowNum is the zero-based index of the last row, so the bound is
                        // inclusive.
                        for (int j = firstRow; j <= sheet.LastRowNum; j++)
                        {
                            var sheetRow = sheet.GetRow(j);
                            var tblRow = dataTable.NewRow();
                            if (sheetRow != null)
                            {
                                // CREATE_NULL_AS_BLANK turns an absent cell into a blank one, so
                                // ToString gives an empty string instead of failing on null.
                                // Column ordinal n reads cell index n.
                                tblRow.ItemArray =
                                    dataTable.Columns.Cast<DataColumn>().Select(c => sheetRow.GetCell(c.Ordinal, MissingCellPolicy.CREATE_NULL_AS_BLANK).ToString())
                                        .ToArray();
                                dataTable.Rows.Add(tblRow);
                            }
                            else
                            {
                                // An empty row is still added so that later rows keep their
                                // positions. RemoveEmptyLines treats these all-DBNull rows as
                                // empty, and ExcelToCatalog skips them because their ItemId text
                                // is empty.
                                dataTable.Rows.Add(tblRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Ошибка записи листа Excel в DataTable: " + ex.Message);
            }
            return dataTable;
        }

        public Catalog ExcelToCatalog(DataTable dataTable, ExcelConfiguration xlsxConf, List<CatalogUnitDefinition> catalogUnitDefinitions)
        {
            Catalog catalog = new Catalog();
            // The unit definitions and Excel settings are stored on the catalog before any rows
            // are read.
            catalog.CatalogInfo.CatalogConfiguration.CatalogUnitDefinitions = catalogUnitDefinitions;
            catalog.CatalogInfo.CatalogConfiguration.ExcelConfiguration = xlsxConf;
            try
            {
                int lineInFile = xlsxConf.StartRow;
                foreach (DataRow row in dataTable.Rows)
                {
                    lineInFile++;
                    // Rows whose ItemId cell is empty or only whitespace are skipped. DBNull also
                    // gives an empty string here.
                    if (string.IsNullOrEmpty((row[xlsxConf.ItemId].ToString()).Trim()))
                    {
                        continue;
                    }
                    //фильтруем пустые строки
                    try
                    {
                        // A row that fails to convert is logged with its line number and left out,
                        // and the remaining rows still load.
                        TreeItem treeItem = new(row, xlsxConf);
                        // TryToAddUnits registers the item's unit with the catalog, and the id it
                        // returns is kept on the item as CatUnitId.
                        int nextId = catalog.CatalogInfo.TryToAddUnits(treeItem.Unit);
                        treeItem.CatUnitId = nextId;
                        catalog.Data.Add(treeItem);
                    }
                    catch (Exception ex)
                    {
                        _LogSrv.ERR($"В строке {lineInFile} файла Excel обнаружена ошибка: {ex.Message}");
                    }
                }
                // The flat list is grouped into a tree, starting with the first dot-separated
                // segment of ItemId.
                catalog.Data = BuildTreeFromStrings(catalog.Data, 0);

                // Post-processing runs only after the whole tree is built, because it moves
                // children between nodes.
                CatalogAfterLoad(catalog);
            }
            catch (Exception ex)
            {
                // If grouping or post-processing throws, the catalog comes back with whatever Data
                // held at that moment.
                _LogSrv.ERR("Ошибка конвертации таблицы в каталог ресурсов: " + ex.Message);
            }
            return catalog;
        }

        /// <summary>
        /// Items are grouped by their ItemId segment at this depth, and BuildTree folds each group
        /// into one node whose children are the rest of the group. The recursion then regroups
        /// those children by the next segment and ends when a list is empty. Example at depth 0:
        /// "1", "1.1", "1.2" and "2" form groups "1" and "2". Group "1" becomes node 1 with
        /// children 1.1 and 1.2, which depth 1 splits into two single nodes. Ids with too few
        /// segments all fall into group "".
        /// </summary>
        private List<TreeItem> BuildTreeFromStrings(List<TreeItem> dtoItems, int lavel)
        {
            List<TreeItem> tree = new List<TreeItem>();

            foreach (var group in dtoItems.GroupBy(x => TextLevel(x.ItemId, lavel)))
            {
                tree.Add(BuildTree(group, lavel));
            }

            // The depth is raised only after this level is grouped, so child lists are split on
            // the next segment.
            lavel++;
            foreach (var item in tree)
            {
                // Each node's Children list is replaced by its regrouped form, and this includes
                // the items BuildTree just added.
                item.Children = BuildTreeFromStrings(item.Children, lavel);
            }
            return tree;
        }

        /// <summary>
        /// Returns the segment at index level, or "" when the text has fewer segments. For "3.2.7",
        /// level 1 gives "2" and level 3 gives "".
        /// </summary>
        private string TextLevel(string text, int level, char spliter = '.')
        {
            string[] words = text.Split(spliter);
            if (words.Length < (level + 1))
            {
                return "";
            }
            return words[level];
        }

        /// <summary>
        /// The group is sorted by the whole ItemId string, the smallest id becomes the head node,
        /// and the rest are appended to its Children. "1" sorts before "1.1", so a bare prefix id
        /// heads its group. If no bare prefix exists, the smallest id heads the group, so "1.1"
        /// becomes the parent of "1.2".
        /// </summary>
        private TreeItem BuildTree(IGrouping<string, TreeItem> group, int level)
        {
            List<TreeItem> items = new List<TreeItem>();
            TreeItem dtoItem = new TreeItem();
            items = group.ToList<TreeItem>();
            String head = group.Key;
            items.Sort(delegate (TreeItem item1, TreeItem item2)
            {
                return item1.ItemId.CompareTo(item2.ItemId);
            });
            // GroupBy never produces an empty group, so First always finds an item.
            dtoItem = items.First();
            items.Remove(dtoItem);
            dtoItem.Children.AddRange(items);
            return dtoItem;
        }

        private void CatalogAfterLoad(Catalog catalog)
        {
            List<TreeItem> catalogItem = catalog.Data;
            FixParentPrice(catalog, catalogItem);
        }

        /// <summary>
        /// At every level, each node with children gets a new group node named "Реестры изделий" at
        /// index 0. It holds those children that have price 0, unit "шт" or empty, and no children
        /// of their own. Those children are moved out of the node. The recursion then goes into the
        /// remaining children. Example: a node with children A (price 0, "шт", leaf) and B (price
        /// 5) ends with children [group(A), B].
        /// </summary>
        private void FixParentPrice(Catalog catalog, List<TreeItem> items)
        {
            if (items != null)
            {
                foreach (TreeItem treeItem in items)
                {

                    // The same check also stops the recursion from processing a group node created
                    // one level up, so no group is ever nested inside another.
                    if (treeItem.Description == "Реестры изделий") //исключаем Раздел "Реестры изделий" которые не являются оборудованием
                        continue;

                    if (treeItem.Children.Count != 0)
                    {
                        treeItem.IsExpanded = true;
                        // The group node is only a container with no ItemId set, and it is
                        // expanded so that its contents show at once.
                        TreeItem fixedItem = new TreeItem();
                        fixedItem.IsExpanded = true;
                        fixedItem.Description = "Реестры изделий";


                        foreach (TreeItem item2 in treeItem.Children)
                        {
                            if (item2.Price == 0)
                            {
                                if (item2.Unit.Equals("шт") || item2.Unit.Equals(String.Empty))
                                {
                                    if (item2.Children.Count == 0)
                                    {
                                        fixedItem.Children.Add(item2);
                                    }
                                }
                            }
                        }
                        // Items are removed in a second pass because removing from Children while
                        // iterating it in the loop above would throw. Find matches on ItemId, so
                        // each pass removes the first child with that id.
                        foreach (TreeItem treeItem1 in fixedItem.Children)
                        {
                            TreeItem thisIem1 = treeItem.Children.Find(x => x.ItemId == treeItem1.ItemId);
                            treeItem.Children.Remove(thisIem1);
                        }
                        // A group is inserted only when it has at least one item, so nodes with no
                        // matching leaves are unchanged.
                        if (fixedItem.Children.Count != 0)
                        {
                            treeItem.Children.Insert(0, fixedItem);
                        }
                    }
                    // The recursion runs after the insert. It reaches the new group node too, but
                    // the description check skips it.
                    FixParentPrice(catalog, treeItem.Children);
                }
            }
        }

        /// <summary>
        /// Table row i goes to sheet row i and every cell is written as text, so a header kept in
        /// row 0 stays on top. The method returns a success message, or an empty string if any step
        /// failed. FileMode.Create overwrites an existing file.
        /// </summary>
        public string ExcelWrite(DataTable dtExcel, string outputFileName, string sheetName)
        {
            String resultMess = String.Empty;
            try
            {
                IWorkbook workbook = new XSSFWorkbook();
                ISheet sheet1 = workbook.CreateSheet(sheetName);
                IRow rowTemp = sheet1.CreateRow(0);

                //Add content
                for (int i = 0; i < dtExcel.Rows.Count; i++)
                {
                    IRow rowTemp1 = sheet1.CreateRow(i);
                    for (int j = 0; j < dtExcel.Columns.Count; j++)
                    {
                        // ToString makes numbers text cells, and DBNull becomes an empty cell.
                        rowTemp1.CreateCell(j).SetCellValue(dtExcel.Rows[i][j].ToString());
                    }
                }

                using (FileStream fileStream = new FileStream(outputFileName, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fileStream);
                    workbook = null;
                }
                // The message is set only after Write has finished, so a failure anywhere leaves
                // it empty.
                resultMess = "Черновик записан успешно!";
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Ошибка записи листа Excel: " + ex.Message);
            }
            return resultMess;
        }

        /// <summary>
        /// Удаляет пустые строки
        /// </summary>
        /// <param name="dtExcel"></param>
        /// <returns></returns>
        public DataTable RemoveEmptyLines(DataTable dtExcel)
        {
            try
            {
                int TotalColumns = dtExcel.Columns.Count;
                int i = 0; //count variable
                // i only advances on rows that are kept. A removed row leaves Rows at once, so
                // the next row moves into index i.
                while (i < dtExcel.Rows.Count)
                {

                    // A row counts as empty only if every cell is DBNull or has empty text. A cell
                    // holding only spaces keeps the row.
                    bool IsEmptyRow = true;
                    for (int j = 0; j < TotalColumns; j++)
                    {
                        DataRow tmp = dtExcel.Rows[i];
                        Object tmp2 = dtExcel.Rows[i][j];
                        if (tmp2 == System.DBNull.Value || string.IsNullOrEmpty(tmp2.ToString()))
                        {
                        }
                        else
                        {
                            IsEmptyRow = false;
                        }
                    }
                    if (IsEmptyRow)//if all cell in that row are empty
                    {
                        dtExcel.Rows.RemoveAt(i);
                        continue; //it will not increment i
                    }
                    else
                    {
                        i++;
                    }
                }
                // RemoveAt has already dropped the rows. AcceptChanges also marks every remaining
                // row as Unchanged.
                dtExcel.AcceptChanges();
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Ошибка удаления пустых строк: " + ex.Message);
            }
            return dtExcel;
        }

        /// <summary>
        /// The header name is stored as the value of row 0, not as the DataColumn's name, matching
        /// tables where the sheet's header line was read as the first row. An empty table or a bad
        /// index is logged and the table is returned unchanged.
        /// </summary>
        public DataTable UpdateHeaderName(DataTable dtExcel, int cellIndex, string newCellName)
        {
            try
            {
                dtExcel.Rows[0][cellIndex] = newCellName;
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Ошибка изменения названия столбца DataTable: " + ex.Message);
            }

            return dtExcel;
        }

        /// <summary>
        /// Builds a seven-column typed table with one row per item and writes it as a sheet. A row
        /// that fails is logged and left out, but the method still returns true. It returns false
        /// only when writing the file fails.
        /// </summary>
        public bool ExportCalculateItemToExcel(string fileFullPath, List<CalculateItemM> calculateItemMs, string calcTime, string progectName)
        {
            DataTable dataTable = new DataTable();
            // The column types matter because the writer picks the cell type from each value's
            // runtime type.
            dataTable.Columns.Add(CalculateItemM.IdColumnName, typeof(string));
            dataTable.Columns.Add(CalculateItemM.UnitsColumnName, typeof(string));
            dataTable.Columns.Add(CalculateItemM.PriceColumnName, typeof(double));
            dataTable.Columns.Add(CalculateItemM.QuantityColumnName, typeof(int));
            dataTable.Columns.Add(CalculateItemM.TotalValueColumnName, typeof(double));
            dataTable.Columns.Add(CalculateItemM.SumColumnName, typeof(double));
            dataTable.Columns.Add(CalculateItemM.DescriptionColumnName, typeof(string));

            foreach (var item in calculateItemMs)
            {
                try
                {
                    DataRow newRow = dataTable.NewRow();
                    // Values are set by index, so this order has to match the order of the columns
                    // added above.
                    newRow[0] = item.Id;
                    newRow[1] = item.Units;
                    newRow[2] = item.Price;
                    newRow[3] = item.Quantity;
                    newRow[4] = item.TotalValue;
                    newRow[5] = item.Sum;
                    newRow[6] = item.Description;
                    dataTable.Rows.Add(newRow);
                }
                catch (Exception ex)
                {
                    _LogSrv.ERR("Ошибка добавления строки в DataTable для записи в Excel: " + ex.Message);
                }
            }


            try
            {
                SaveCalculateItemsToExcelFiel(dataTable, fileFullPath, calcTime, progectName);
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Ошибка записи в Excel..: " + ex.Message);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Sheet layout: row 0 holds the calculation time and row 1 the project name, each merged
        /// across columns A to E. Row 2 is left blank, row 3 holds the headers, and data starts at
        /// row 4. An Excel table with filter buttons then covers the header and data rows.
        /// </summary>
        private void SaveCalculateItemsToExcelFiel(DataTable dataTable, string fileFullPath, string calcTime, string progectName)
        {
            // FileMode.Create empties the file before the workbook is built, so an exception later
            // leaves an empty file behind.
            using (FileStream fileStream = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
            {
                XSSFWorkbook workbookS = new XSSFWorkbook();
                XSSFSheet sheet1 = (XSSFSheet)workbookS.CreateSheet("Расчет потребностей");

                // The arguments are first row, last row, first column and last column, so this
                // merges A1:E1.
                var cra = new CellRangeAddress(0, 0, 0, 4);
                sheet1.AddMergedRegion(cra);
                sheet1.CreateRow(0).CreateCell(0).SetCellValue("Расчет: " + calcTime);

                cra = new CellRangeAddress(1, 1, 0, 4);
                sheet1.AddMergedRegion(cra);
                sheet1.CreateRow(1).CreateCell(0).SetCellValue("Проект: " + progectName);

                //write the column name as the first row
                var existingColumnName = new List<string>();
                var currentRowNamber = 3;
                IRow rowTemp;
                rowTemp = sheet1.CreateRow(currentRowNamber);
                int iH = 0;


                foreach (DataColumn column in dataTable.Columns)
                {
                    // The names are collected in column order so that each data row is read by
                    // name in the same order as the headers.
                    existingColumnName.Add(column.ColumnName);
                    rowTemp.CreateCell(iH).SetCellValue(column.ColumnName);
                    iH++;
                }
                currentRowNamber++;
                foreach (DataRow row in dataTable.Rows)
                {
                    rowTemp = sheet1.CreateRow(currentRowNamber);
                    int i = 0;
                    foreach (var item in existingColumnName)
                    {
                        // Only string, double and int values get a cell. Any other value, such as
                        // DBNull, leaves the cell out, but i still advances so later columns stay
                        // under their headers.
                        if (row[item].GetType() == typeof(string))
                        {
                            rowTemp.CreateCell(i).SetCellValue(row[item].ToString());
                        }
                        else if (row[item].GetType() == typeof(double))
                        {
                            rowTemp.CreateCell(i).SetCellValue((double)row[item]);
                        }
                        else if (row[item].GetType() == typeof(int))
                        {
                            rowTemp.CreateCell(i).SetCellValue((int)row[item]);
                        }
                        i++;
                    }
                    currentRowNamber++;
                }

                var table = sheet1.CreateTable();
                CT_Table cttable = table.GetCTTable();
                // currentRowNamber is one past the last data row. With two items, rows 4 and 5 are
                // written and the range is A4:G6 in Excel terms. With no items it is just the
                // header row, A4:G4.
                var area_reference = new AreaReference(
                        new CellReference(3, 0),
                        new CellReference(currentRowNamber - 1, dataTable.Columns.Count - 1)
                );

                cttable.@ref = area_reference.FormatAsString();
                // The workbook holds this one table, so the fixed id and name cannot clash.
                cttable.id = 1;
                cttable.name = "Table_1";
                cttable.displayName = "Table_1";
                cttable.tableStyleInfo = new CT_TableStyleInfo();
                cttable.tableStyleInfo.name = "TableStyleMedium9";
                cttable.tableStyleInfo.showRowStripes = true;

                // Excel expects one table column per column in the range, with names matching the
                // header cells in the same order and ids counting up from 1.
                cttable.tableColumns = new CT_TableColumns();
                cttable.tableColumns.tableColumn = new List<CT_TableColumn>();

                var columnId = (uint)1;
                foreach (DataColumn column in dataTable.Columns)
                {
                    cttable.tableColumns.tableColumn.Add(new CT_TableColumn() { id = columnId, name = column.ColumnName ?? "" });
                    columnId++;
                }

                // An autofilter over the same range puts filter buttons on the header row.
                cttable.autoFilter = new CT_AutoFilter();
                cttable.autoFilter.@ref = area_reference.FormatAsString();

                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    // Each column is sized to fit the widest text written into it.
                    sheet1.AutoSizeColumn(i);
                }
                workbookS.Write(fileStream);

            }
        }
        /// <summary>
        /// Same layout as SaveCalculateItemsToExcelFiel, but with the column order reversed and the
        /// GroupColumnName column left out. Repeated BaymentItemId values are blanked, and each run
        /// of equal ids is folded into a collapsible row group. There is no try block, so file and
        /// NPOI errors reach the caller.
        /// </summary>
        public void ExportReutToExcel(string fileFullPath, DataTable dataTblReut, string calcTime, string progectName)
        {
            // A table with no rows comes back unreversed, but that case writes only a header row.
            DataTable dataTable = InvertColumnsInTable(dataTblReut);
            using (FileStream fileStream = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
            {
                XSSFWorkbook workbookS = new XSSFWorkbook();
                XSSFSheet sheet1 = (XSSFSheet)workbookS.CreateSheet("Расчет потребностей");

                var cra = new CellRangeAddress(0, 0, 0, 4);
                sheet1.AddMergedRegion(cra);
                sheet1.CreateRow(0).CreateCell(0).SetCellValue("Расчет: " + calcTime);

                cra = new CellRangeAddress(1, 1, 0, 4);
                sheet1.AddMergedRegion(cra);
                sheet1.CreateRow(1).CreateCell(0).SetCellValue("Проект: " + progectName);


                var existingColumnName = new List<string>();
                var currentRowNamber = 3;
                IRow rowTemp;
                rowTemp = sheet1.CreateRow(currentRowNamber);


                int iH = 0;

                foreach (DataColumn column in dataTable.Columns)
                {
                    // Skipping the group column here also keeps it out of the data rows, because
                    // they are written by looping over existingColumnName.
                    if (!column.ColumnName.Equals(CalculateItemM.GroupColumnName))
                    {
                        existingColumnName.Add(column.ColumnName);
                        rowTemp.CreateCell(iH).SetCellValue(column.ColumnName);
                        iH++;
                    }
                }
                currentRowNamber++;
                //предварительные итоговые строчки
                var SumRows = new List<int>();
                var sumBaymentItemId = string.Empty;
                foreach (DataRow row in dataTable.Rows)
                {
                    rowTemp = sheet1.CreateRow(currentRowNamber);
                    int i = 0;
                    foreach (var item in existingColumnName)
                    {
                        if (row[item].GetType() == typeof(string))
                        {
                            // A run is detected only by comparing with the previous row, so rows
                            // must already be ordered by id. Example: ids A, A, B written at rows
                            // 4, 5 and 6 show "A", "", "B", and SumRows becomes [4, 6] before the
                            // end marker 7 is added. An empty id on the first row matches the
                            // initial empty value and starts no run.
                            if (item.Equals(CalculateItemM.BaymentItemIdColumnName))
                            {
                                //если меняеться Id шоплиста
                                if (!sumBaymentItemId.Equals(row[item].ToString()))
                                {
                                    SumRows.Add(rowTemp.RowNum);
                                    sumBaymentItemId = row[item].ToString();
                                    rowTemp.CreateCell(i).SetCellValue(row[item].ToString());
                                }
                                else
                                {
                                    rowTemp.CreateCell(i).SetCellValue(string.Empty);
                                }
                            }
                            else
                            {
                                rowTemp.CreateCell(i).SetCellValue(row[item].ToString());
                            }
                        }
                        else if (row[item].GetType() == typeof(double))
                        {
                            rowTemp.CreateCell(i).SetCellValue((double)row[item]);
                        }
                        else if (row[item].GetType() == typeof(int))
                        {
                            rowTemp.CreateCell(i).SetCellValue((int)row[item]);
                        }
                        i++;
                    }
                    currentRowNamber++;
                }
                // The end marker is the bound for grouping the last run's rows.
                SumRows.Add(currentRowNamber);
                //Выставляем итоговые строчки
                SetTotalRowsInExel(sheet1, SumRows);
                var table = sheet1.CreateTable();
                CT_Table cttable = table.GetCTTable();
                // The last column is Count - 2 because exactly one column, the group column, is
                // not written. This only matches the headers when the table has that column.
                var area_reference = new AreaReference(
                        new CellReference(3, 0),
                        new CellReference(currentRowNamber - 1, dataTable.Columns.Count - 2)
                );

                cttable.@ref = area_reference.FormatAsString();
                cttable.id = 1;
                cttable.name = "Table_1";
                cttable.displayName = "Table_1";
                cttable.tableStyleInfo = new CT_TableStyleInfo();
                cttable.tableStyleInfo.name = "TableStyleMedium9";
                cttable.tableStyleInfo.showRowStripes = true;

                cttable.tableColumns = new CT_TableColumns();
                cttable.tableColumns.tableColumn = new List<CT_TableColumn>();

                var columnId = (uint)1;
                foreach (DataColumn column in dataTable.Columns)
                {
                    if (!column.ColumnName.Equals(CalculateItemM.GroupColumnName))
                    {
                        cttable.tableColumns.tableColumn.Add(new CT_TableColumn() { id = columnId, name = column.ColumnName ?? "" });
                        columnId++;
                    }
                }

                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    sheet1.AutoSizeColumn(i);
                }
                workbookS.Write(fileStream);
            }
        }
        /// <summary>
        /// For each pair of neighbouring entries, the rows after the run's first row up to the row
        /// before the next run are grouped, so they collapse under the row that shows the id.
        /// Example: [4, 7, 9] groups rows 5 to 6 and row 8. The last entry serves only as an end
        /// bound.
        /// </summary>
        private void SetTotalRowsInExel(XSSFSheet sheet1, List<int> SumRows)
        {
            for (int i = 0; i < SumRows.Count; i++)
            {
                if (i < SumRows.Count - 1)
                {
                    sheet1.GroupRow(SumRows[i] + 1, SumRows[i + 1] - 1);
                }
            }
        }

        /// <summary>
        /// Returns a copy with the columns in reverse order and each row's values reversed to
        /// match. Example: columns Id, Units, Group become Group, Units, Id.
        /// </summary>
        private DataTable InvertColumnsInTable(DataTable dataTable)
        {
            if (dataTable.Rows.Count > 0)
            {
                DataTable returnDataTable = new DataTable();
                // The column order is reversed, and each row's ItemArray is reversed further down
                // to match. The copy keeps double and int columns, which the export writes as
                // numbers, and makes the others string columns.
                DataColumn[] dataColumns = dataTable.Columns.Cast<DataColumn>().Reverse().ToArray();

                returnDataTable.Columns.AddRange(dataColumns.Select(x => new DataColumn(x.ColumnName, x.DataType == typeof(double) || x.DataType == typeof(int) ? x.DataType : typeof(string))).ToArray());

                // Row i of the copy is filled from the reversed values of source row i.
                for (int i = 0; i < dataTable.Rows.Cast<DataRow>().Select(x => x.ItemArray.Reverse()).Count(); i++)
                {
                    returnDataTable.Rows.Add();
                    var rowArray = dataTable.Rows.Cast<DataRow>().Select(x => x.ItemArray.Reverse()).ElementAt(i);
                    for (int j = 0; j < rowArray.Count(); j++)
                    {
                        returnDataTable.Rows[i][j] = rowArray.ElementAt(j);
                    }
                }
                return returnDataTable;
            }
            else
            {
                return dataTable;
            }
        }

        /// <summary>
        /// Sheet names are returned in workbook order and empty names are skipped. On error, the
        /// names found so far are logged and returned.
        /// </summary>
        public List<string> GetSheetsList(string fileFullPath)
        {
            var returnList = new List<string>();
            try
            {
                using (FileStream fileStream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook workbook = new XSSFWorkbook(fileStream);
                    for (var i = 0; i < workbook.NumberOfSheets; i++)
                    {
                        var SheetName = workbook.GetSheetName(i);
                        if (!string.IsNullOrEmpty(SheetName))
                        {
                            returnList.Add(SheetName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Ошибка получения списка листов Excel: " + ex.Message);
            }
            return returnList;
        }

        /// <summary>
        /// rowNumber is zero-based. Iterating a row yields only cells that exist, so a row with
        /// cells in A and C gives a two-item list and the column positions are lost. A missing row
        /// gives an empty list.
        /// </summary>
        public List<string> GetExcelRow(string fileFullPath, string sheetName, int rowNumber)
        {
            var returnList = new List<string>();
            try
            {
                using (FileStream fileStream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook workbook = new XSSFWorkbook(fileStream);
                    var sheet = workbook.GetSheet(sheetName);
                    // A missing sheet throws at GetRow, and the error is logged. Cell values are
                    // read as the text Excel shows.
                    var row = sheet.GetRow(rowNumber);
                    if (row is null)
                    {
                        return returnList;
                    }
                    else
                    {
                        foreach (var cell in row)
                        {
                            returnList.Add(new DataFormatter().FormatCellValue(cell));
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Error loading line from Excel: " + ex.Message);
            }
            return returnList;
        }

        /// <summary>
        /// Returns one list per sheet row from 0 to LastRowNum, and a missing row becomes an empty
        /// list, so the outer index equals the sheet row number. The inner lists hold only cells
        /// that exist, like GetExcelRow. A missing sheet fails at the first call and gives an empty
        /// result.
        /// </summary>
        public List<List<string>> GetExcelSheetData(string fileFullPath, string sheetName)
        {
            var returnList = new List<List<string>>();
            try
            {
                using (FileStream fileStream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook workbook = new XSSFWorkbook(fileStream);
                    var sheet = workbook.GetSheet(sheetName);
                    var list = sheet.GetRowEnumerator();
                    int rowCount = sheet.LastRowNum;
                    for (int i = 0; i <= rowCount; i++)
                    {
                        var row = sheet.GetRow(i);
                        if (row is null)
                        {
                            returnList.Add(new List<string>());
                        }
                        else
                        {
                            var partList = new List<string>();
                            foreach (var cell in row)
                            {
                                // DataFormatter returns the text as Excel shows it, with number
                                // formats applied, not the raw value.
                                DataFormatter df = new DataFormatter();
                                var temp0 = df.FormatCellValue(cell);
                                partList.Add(temp0);
                            }
                            returnList.Add(partList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _LogSrv.ERR("Error loading sheet from Excel: " + ex.Message);
            }
            return returnList;
        }
    }
}
