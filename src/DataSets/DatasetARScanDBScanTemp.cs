/*
 * Holds scan rows joined with item details in one typed in-memory table named ScanTemp, built on
 * TypedTable and TypedRow. The TypedTable constructor makes one column for each public property
 * declared on ScanTempRow, with the property's name and type. Each property reads or writes the
 * column whose name it passes to Get or Set through CallerMemberName. The constructor creates the
 * table once and adds it to Tables, and callers reach it through ScanTemp.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the scans with their item details, held in memory until they are turned into counts.
    /// </summary>
    public class DatasetARScanDBScanTemp : DataSet
    {
        public DatasetARScanDBScanTemp()
        {
            DataSetName = "DatasetARScanDBScanTemp";
            ScanTemp = new ScanTempDataTable();
            Tables.Add(ScanTemp);
        }

        public ScanTempDataTable ScanTemp { get; private set; }

        public class ScanTempDataTable : TypedTable<ScanTempRow>
        {
            public ScanTempDataTable() : base("ScanTemp")
            {
            }

            /// <summary>
            /// The row comes from DataTable.NewRow through NewRowFromBuilder, so it has the table's
            /// columns but stays detached until it is added to Rows.
            /// </summary>
            public ScanTempRow NewScanTempRow()
            {
                return NewTypedRow();
            }
        }

        public class ScanTempRow : TypedRow
        {
            /// <summary>
            /// TypedTable.NewRowFromBuilder finds this constructor by reflection with
            /// BindingFlags.NonPublic, so it must keep this single DataRowBuilder parameter.
            /// </summary>
            internal ScanTempRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Renaming a property renames its column as well. Reading any of these properties
            /// while its column holds DBNull throws StrongTypingException, and that includes the
            /// strings, since DBNull does not cast to string.
            /// </summary>
            public int ScanTemp_ScannedID { get { return Get<int>(); } set { Set(value); } }
            public string ScanTemp_ScannedTxnIdentifier { get { return Get<string>(); } set { Set(value); } }
            public int ScanTemp_ScannedLocationID { get { return Get<int>(); } set { Set(value); } }
            public Guid ScanTemp_ScannedItemUID { get { return Get<Guid>(); } set { Set(value); } }
            public string ScanTemp_ScannedItemNumber { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ScannedItemBarcode { get { return Get<string>(); } set { Set(value); } }
            public decimal ScanTemp_ScannedQuantity { get { return Get<decimal>(); } set { Set(value); } }
            public DateTime ScanTemp_ScannedDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public bool ScanTemp_ScannedDeleted { get { return Get<bool>(); } set { Set(value); } }
            public string ScanTemp_ScannedItemRowVersion { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemName { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemDescription { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemCustomList1Value { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemCustomList2Value { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemCustomList3Value { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemCustomField1Value { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemCustomField2Value { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemCustomField3Value { get { return Get<string>(); } set { Set(value); } }
            public string ScanTemp_ItemSupplierName { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
