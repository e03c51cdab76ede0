/*
 * Holds in one table the scan fields together with the item, cost, account, job and memo values of
 * an adjustment line. The constructor creates and registers the table, and the table offers a
 * typed factory for new rows. Each property reads and writes its value through the base row's Get
 * and Set.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the inventory adjustment lines built from scans, held in memory.
    /// </summary>
    public class DatasetARScanDBAdjInvTemp : DataSet
    {
        public DatasetARScanDBAdjInvTemp()
        {
            DataSetName = "DatasetARScanDBAdjInvTemp";
            AdjInvTemp = new AdjInvTempDataTable();
            Tables.Add(AdjInvTemp);
        }

        public AdjInvTempDataTable AdjInvTemp { get; private set; }

        public class AdjInvTempDataTable : TypedTable<AdjInvTempRow>
        {
            public AdjInvTempDataTable() : base("AdjInvTemp")
            {
            }

            /// <summary>
            /// Among the tables shown, this is the only one with its own typed factory for a new
            /// row. The row comes from the base's NewTypedRow, with no columns filled here.
            /// </summary>
            public AdjInvTempRow NewAdjInvTempRow()
            {
                return NewTypedRow();
            }
        }

        public class AdjInvTempRow : TypedRow
        {
            internal AdjInvTempRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// A Guid identifies the line, separate from the integer ScannedID that the scan
            /// carries.
            /// </summary>
            public Guid AdjInvTemp_RowUID { get { return Get<Guid>(); } set { Set(value); } }
            /// <summary>
            /// The Scanned-prefixed properties carry the scan as read: its ID, transaction,
            /// location, item number and barcode, decimal quantity, time, deleted flag and item row
            /// version.
            /// </summary>
            public int AdjInvTemp_ScannedID { get { return Get<int>(); } set { Set(value); } }
            public string AdjInvTemp_ScannedTxnIdentifier { get { return Get<string>(); } set { Set(value); } }
            public int AdjInvTemp_ScannedLocationID { get { return Get<int>(); } set { Set(value); } }
            public Guid AdjInvTemp_ScannedItemUID { get { return Get<Guid>(); } set { Set(value); } }
            public string AdjInvTemp_ScannedItemNumber { get { return Get<string>(); } set { Set(value); } }
            public string AdjInvTemp_ScannedItemBarcode { get { return Get<string>(); } set { Set(value); } }
            public decimal AdjInvTemp_ScannedQuantity { get { return Get<decimal>(); } set { Set(value); } }
            public DateTime AdjInvTemp_ScannedDateTime { get { return Get<DateTime>(); } set { Set(value); } }
            public bool AdjInvTemp_ScannedDeleted { get { return Get<bool>(); } set { Set(value); } }
            public string AdjInvTemp_ScannedItemRowVersion { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// The values from here down come from outside the scan: item name and description,
            /// average cost, amount, the account and job to post to, and a memo.
            /// </summary>
            public string AdjInvTemp_ItemName { get { return Get<string>(); } set { Set(value); } }
            public string AdjInvTemp_ItemDescription { get { return Get<string>(); } set { Set(value); } }
            public decimal AdjInvTemp_AverageCost { get { return Get<decimal>(); } set { Set(value); } }
            public decimal AdjInvTemp_Amount { get { return Get<decimal>(); } set { Set(value); } }
            public Guid AdjInvTemp_AccountUID { get { return Get<Guid>(); } set { Set(value); } }
            public Guid AdjInvTemp_JobUID { get { return Get<Guid>(); } set { Set(value); } }
            public string AdjInvTemp_Memo { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
