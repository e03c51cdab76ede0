/*
 * Wraps the Customers table in a DataSet whose constructor creates and registers it. A row holds a
 * customer's name parts, one flattened address, its price level and sale comment, its business
 * number fields, its tax code references and a row version. All of these go through the base row's
 * Get and Set.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblCustomers.
    /// </summary>
    public class DatasetARScanDBCustomers : DataSet
    {
        public DatasetARScanDBCustomers()
        {
            DataSetName = "DatasetARScanDBCustomers";
            Customers = new CustomersDataTable();
            Tables.Add(Customers);
        }

        public CustomersDataTable Customers { get; private set; }

        public class CustomersDataTable : TypedTable<CustomersRow>
        {
            public CustomersDataTable() : base("Customers")
            {
            }
        }

        public class CustomersRow : TypedRow
        {
            internal CustomersRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid UID { get { return Get<Guid>(); } set { Set(value); } }
            public string CompanyName { get { return Get<string>(); } set { Set(value); } }
            public string LastName { get { return Get<string>(); } set { Set(value); } }
            public string FirstName { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Company and person names sit side by side, and IsIndividual tells which applies.
            /// Program's Corner Store row sets only CompanyName, so LastName and FirstName stay ""
            /// from Add.
            /// </summary>
            public bool IsIndividual { get { return Get<bool>(); } set { Set(value); } }
            public string DisplayID { get { return Get<string>(); } set { Set(value); } }
            public bool IsActive { get { return Get<bool>(); } set { Set(value); } }
            public string Address1_Street { get { return Get<string>(); } set { Set(value); } }
            public string Address1_City { get { return Get<string>(); } set { Set(value); } }
            public string Address1_State { get { return Get<string>(); } set { Set(value); } }
            public string Address1_PostCode { get { return Get<string>(); } set { Set(value); } }
            public string Address1_Country { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// A string, while the price matrix keeps its levels as the separate columns LevelA to
            /// LevelF.
            /// </summary>
            public string ItemPriceLevel { get { return Get<string>(); } set { Set(value); } }
            public string SaleComment { get { return Get<string>(); } set { Set(value); } }
            public string ABN { get { return Get<string>(); } set { Set(value); } }
            public string ABNBranch { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Both tax code columns are Guids. Program's customer row leaves them as Guid.Empty
            /// and UseCustomerTaxCode as false, as Add fills them.
            /// </summary>
            public Guid TaxCode_UID { get { return Get<Guid>(); } set { Set(value); } }
            public Guid FreightTaxCode_UID { get { return Get<Guid>(); } set { Set(value); } }
            public bool UseCustomerTaxCode { get { return Get<bool>(); } set { Set(value); } }
            public string RowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
