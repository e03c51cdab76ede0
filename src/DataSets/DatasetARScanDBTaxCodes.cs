/*
 * Holds tax code rows in one typed in-memory table named TaxCodes, with one column per public
 * property of TaxCodesRow, which TypedTable builds from the property's name and type.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblTaxCodes.
    /// </summary>
    public class DatasetARScanDBTaxCodes : DataSet
    {
        public DatasetARScanDBTaxCodes()
        {
            DataSetName = "DatasetARScanDBTaxCodes";
            TaxCodes = new TaxCodesDataTable();
            Tables.Add(TaxCodes);
        }

        public TaxCodesDataTable TaxCodes { get; private set; }

        public class TaxCodesDataTable : TypedTable<TaxCodesRow>
        {
            public TaxCodesDataTable() : base("TaxCodes")
            {
            }
        }

        public class TaxCodesRow : TypedRow
        {
            internal TaxCodesRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Each property reads or writes the column of its own name. Reading one whose value is
            /// DBNull, such as a null RowVersion, throws StrongTypingException instead of returning
            /// null.
            /// </summary>
            public Guid UID { get { return Get<Guid>(); } set { Set(value); } }
            public string Code { get { return Get<string>(); } set { Set(value); } }
            public string Description { get { return Get<string>(); } set { Set(value); } }
            public decimal Rate { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsRateNegative { get { return Get<bool>(); } set { Set(value); } }
            public string RowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
