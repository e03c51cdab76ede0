/*
 * Wraps the Jobs table in a DataSet built in the constructor. A row holds the job's number and
 * name, its active and header flags and a row version.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblJobs.
    /// </summary>
    public class DatasetARScanDBJobs : DataSet
    {
        public DatasetARScanDBJobs()
        {
            DataSetName = "DatasetARScanDBJobs";
            Jobs = new JobsDataTable();
            Tables.Add(Jobs);
        }

        public JobsDataTable Jobs { get; private set; }

        public class JobsDataTable : TypedTable<JobsRow>
        {
            public JobsDataTable() : base("Jobs")
            {
            }
        }

        public class JobsRow : TypedRow
        {
            internal JobsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid UID { get { return Get<Guid>(); } set { Set(value); } }
            public string Number { get { return Get<string>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public bool IsActive { get { return Get<bool>(); } set { Set(value); } }
            /// <summary>
            /// IsHeader appears here and in Accounts, and in no other shown row type.
            /// </summary>
            public bool IsHeader { get { return Get<bool>(); } set { Set(value); } }
            public string RowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
