/*
 * Wraps the settings table in a DataSet built in the constructor. A row holds the record ID,
 * database version, last refresh date, company file identity and the default account and job for
 * stocktakes and inventory adjustments. Program edits row 0 and writes the whole set back.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the single TblParams row of a database file.
    /// </summary>
    public class DatasetARScanDBParams : DataSet
    {
        public DatasetARScanDBParams()
        {
            DataSetName = "DatasetARScanDBParams";
            Params = new ParamsDataTable();
            Tables.Add(Params);
        }

        public ParamsDataTable Params { get; private set; }

        public class ParamsDataTable : TypedTable<ParamsRow>
        {
            public ParamsDataTable() : base("Params")
            {
            }
        }

        public class ParamsRow : TypedRow
        {
            internal ParamsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int Params_ID { get { return Get<int>(); } set { Set(value); } }
            public int Params_ARScanDBVersion { get { return Get<int>(); } set { Set(value); } }
            public DateTime Params_LastDataRefreshDate { get { return Get<DateTime>(); } set { Set(value); } }
            public Guid Params_CompanyFileUID { get { return Get<Guid>(); } set { Set(value); } }
            public string Params_CompanyFileName { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Program sets the stocktake pair to the account and job it loaded. The inventory
            /// adjustment pair below is left untouched by Program.
            /// </summary>
            public Guid Params_DefaultStocktakeAccountUID { get { return Get<Guid>(); } set { Set(value); } }
            public Guid Params_DefaultStocktakeJobUID { get { return Get<Guid>(); } set { Set(value); } }
            public Guid Params_DefaultAdjustInventoryAccountUID { get { return Get<Guid>(); } set { Set(value); } }
            public Guid Params_DefaultAdjustInventoryJobUID { get { return Get<Guid>(); } set { Set(value); } }

            /// <summary>
            /// DataRow.IsNull takes the column name, here written as the property's own name. Only
            /// this column and the version have such a test in the row.
            /// </summary>
            public bool IsParams_LastDataRefreshDateNull()
            {
                return IsNull("Params_LastDataRefreshDate");
            }

            public bool IsParams_ARScanDBVersionNull()
            {
                return IsNull("Params_ARScanDBVersion");
            }
        }
    }
}
