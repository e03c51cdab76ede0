/*
 * Wraps one Accounts table in a DataSet whose constructor creates and registers the table, so the
 * table exists from construction on. Rows are AccountsRow objects whose properties go through the
 * base row's Get and Set, which receive no column name from here.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblAccounts.
    /// </summary>
    public class DatasetARScanDBAccounts : DataSet
    {
        public DatasetARScanDBAccounts()
        {
            DataSetName = "DatasetARScanDBAccounts";
            Accounts = new AccountsDataTable();
            Tables.Add(Accounts);
        }

        /// <summary>
        /// Assigned once in the constructor; the private setter leaves only this class able to
        /// replace it.
        /// </summary>
        public AccountsDataTable Accounts { get; private set; }

        public class AccountsDataTable : TypedTable<AccountsRow>
        {
            public AccountsDataTable() : base("Accounts")
            {
            }
        }

        public class AccountsRow : TypedRow
        {
            /// <summary>
            /// Takes a DataRowBuilder, which has no public constructor, so rows come from
            /// DataTable's own row-making code. Being internal, it also cannot be called from
            /// outside the library.
            /// </summary>
            internal AccountsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid UID { get { return Get<Guid>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public string DisplayID { get { return Get<string>(); } set { Set(value); } }
            public string ClassificationStr { get { return Get<string>(); } set { Set(value); } }
            public bool IsActive { get { return Get<bool>(); } set { Set(value); } }
            public bool IsHeader { get { return Get<bool>(); } set { Set(value); } }
            public string RowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
