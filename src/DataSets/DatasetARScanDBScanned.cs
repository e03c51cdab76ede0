/*
 * Holds rows read from the tblScanned table in one typed in-memory table named Scanned. TypedTable
 * builds its columns from the public properties of ScannedRow, one column per property, with the
 * property's name and type. Each property gets or sets the column of its own name, and reading a
 * column that holds DBNull throws StrongTypingException.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of the tblScanned table that the scanner writes in its stocktake file.
    /// </summary>
    public class DatasetARScanDBScanned : DataSet
    {
        public DatasetARScanDBScanned()
        {
            DataSetName = "DatasetARScanDBScanned";
            Scanned = new ScannedDataTable();
            Tables.Add(Scanned);
        }

        public ScannedDataTable Scanned { get; private set; }

        public class ScannedDataTable : TypedTable<ScannedRow>
        {
            public ScannedDataTable() : base("Scanned")
            {
            }
        }

        public class ScannedRow : TypedRow
        {
            /// <summary>
            /// Found by reflection in TypedTable.NewRowFromBuilder, which looks for a non-public
            /// constructor taking one DataRowBuilder.
            /// </summary>
            internal ScannedRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Each name here is also its column's name, so renaming a property changes the column.
            /// </summary>
            public int Scanned_ID { get { return Get<int>(); } set { Set(value); } }
            public string Scanned_TxnIdentifier { get { return Get<string>(); } set { Set(value); } }
            public int Scanned_LocationID { get { return Get<int>(); } set { Set(value); } }
            public Guid Scanned_ItemUID { get { return Get<Guid>(); } set { Set(value); } }
            public string Scanned_ItemNumber { get { return Get<string>(); } set { Set(value); } }
            public string Scanned_ItemBarcode { get { return Get<string>(); } set { Set(value); } }
            public decimal Scanned_Quantity { get { return Get<decimal>(); } set { Set(value); } }
            public DateTime Scanned_DateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public bool Scanned_Deleted { get { return Get<bool>(); } set { Set(value); } }
            public string Scanned_ItemRowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
