/*
 * Wraps the Employees table in a DataSet built in the constructor. A row has the same name,
 * display, active and row version fields that Customers starts with, and nothing further.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblEmployees.
    /// </summary>
    public class DatasetARScanDBEmployees : DataSet
    {
        public DatasetARScanDBEmployees()
        {
            DataSetName = "DatasetARScanDBEmployees";
            Employees = new EmployeesDataTable();
            Tables.Add(Employees);
        }

        public EmployeesDataTable Employees { get; private set; }

        public class EmployeesDataTable : TypedTable<EmployeesRow>
        {
            public EmployeesDataTable() : base("Employees")
            {
            }
        }

        public class EmployeesRow : TypedRow
        {
            internal EmployeesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid UID { get { return Get<Guid>(); } set { Set(value); } }
            public string CompanyName { get { return Get<string>(); } set { Set(value); } }
            public string LastName { get { return Get<string>(); } set { Set(value); } }
            public string FirstName { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Program's Ann Lee row sets IsIndividual true with FirstName and LastName, and leaves
            /// CompanyName "" from Add.
            /// </summary>
            public bool IsIndividual { get { return Get<bool>(); } set { Set(value); } }
            public string DisplayID { get { return Get<string>(); } set { Set(value); } }
            public bool IsActive { get { return Get<bool>(); } set { Set(value); } }
            public string RowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
