/*
 * Wraps the counted table in a DataSet built in the constructor. Only the counted columns have
 * typed properties, so the columns a joined fill adds are read by name.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblCounted; a fill from the join adds the item columns.
    /// </summary>
    public class DatasetARScanDBCountedJoined : DataSet
    {
        public DatasetARScanDBCountedJoined()
        {
            DataSetName = "DatasetARScanDBCountedJoined";
            CountedJoined = new CountedJoinedDataTable();
            Tables.Add(CountedJoined);
        }

        public CountedJoinedDataTable CountedJoined { get; private set; }

        public class CountedJoinedDataTable : TypedTable<CountedJoinedRow>
        {
            public CountedJoinedDataTable() : base("CountedJoined")
            {
            }
        }

        public class CountedJoinedRow : TypedRow
        {
            internal CountedJoinedRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// A count is described by item, location, quantity, account and job. Program reads the
            /// joined columns Name and QuantityOnHand as row["Name"] and row["QuantityOnHand"],
            /// since nothing here gives them properties.
            /// </summary>
            public Guid Counted_ItemUID { get { return Get<Guid>(); } set { Set(value); } }
            public int Counted_LocationID { get { return Get<int>(); } set { Set(value); } }
            public decimal Counted_CountQty { get { return Get<decimal>(); } set { Set(value); } }
            public Guid Counted_AccountUID { get { return Get<Guid>(); } set { Set(value); } }
            public Guid Counted_JobUID { get { return Get<Guid>(); } set { Set(value); } }
        }
    }
}
