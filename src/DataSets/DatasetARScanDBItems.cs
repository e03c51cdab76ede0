/*
 * Wraps the Items table in a DataSet whose constructor creates and registers it. A row carries
 * identity, names and description, custom lists and fields, stock quantities and value, the buying
 * and selling details, flags for bought, sold and inventoried, and a row version. The scans and
 * sales elsewhere refer back to these rows by UID. Every property goes through the base row's Get
 * and Set.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblItems.
    /// </summary>
    public class DatasetARScanDBItems : DataSet
    {
        public DatasetARScanDBItems()
        {
            DataSetName = "DatasetARScanDBItems";
            Items = new ItemsDataTable();
            Tables.Add(Items);
        }

        public ItemsDataTable Items { get; private set; }

        public class ItemsDataTable : TypedTable<ItemsRow>
        {
            public ItemsDataTable() : base("Items")
            {
            }
        }

        public class ItemsRow : TypedRow
        {
            internal ItemsRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid UID { get { return Get<Guid>(); } set { Set(value); } }
            public string Number { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Number and Barcode are both strings; Program loads W1 with barcode 9300001, and its
            /// scans repeat both values.
            /// </summary>
            public string Barcode { get { return Get<string>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public bool IsActive { get { return Get<bool>(); } set { Set(value); } }
            public string Description { get { return Get<string>(); } set { Set(value); } }
            public bool UseDescription { get { return Get<bool>(); } set { Set(value); } }
            /// <summary>
            /// Three custom lists and three custom fields, each stored as a label and value pair of
            /// strings.
            /// </summary>
            public string CustomList1_Label { get { return Get<string>(); } set { Set(value); } }
            public string CustomList1_Value { get { return Get<string>(); } set { Set(value); } }
            public string CustomList2_Label { get { return Get<string>(); } set { Set(value); } }
            public string CustomList2_Value { get { return Get<string>(); } set { Set(value); } }
            public string CustomList3_Label { get { return Get<string>(); } set { Set(value); } }
            public string CustomList3_Value { get { return Get<string>(); } set { Set(value); } }
            public string CustomField1_Label { get { return Get<string>(); } set { Set(value); } }
            public string CustomField1_Value { get { return Get<string>(); } set { Set(value); } }
            public string CustomField2_Label { get { return Get<string>(); } set { Set(value); } }
            public string CustomField2_Value { get { return Get<string>(); } set { Set(value); } }
            public string CustomField3_Label { get { return Get<string>(); } set { Set(value); } }
            public string CustomField3_Value { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Program sets QuantityOnHand alone among the four quantities, so committed, on order
            /// and available stay 0 as Add fills them.
            /// </summary>
            public decimal QuantityOnHand { get { return Get<decimal>(); } set { Set(value); } }
            public decimal QuantityCommitted { get { return Get<decimal>(); } set { Set(value); } }
            public decimal QuantityOnOrder { get { return Get<decimal>(); } set { Set(value); } }
            public decimal QuantityAvailable { get { return Get<decimal>(); } set { Set(value); } }
            public decimal AverageCost { get { return Get<decimal>(); } set { Set(value); } }
            /// <summary>
            /// Program's rows set QuantityOnHand and AverageCost but not CurrentValue. For Widget,
            /// with 10 on hand at 2.5, it therefore stays 0 from Add.
            /// </summary>
            public decimal CurrentValue { get { return Get<decimal>(); } set { Set(value); } }
            /// <summary>
            /// Two base price columns exist. Program sets only this one, so
            /// SellingDetails_BaseSellingPrice stays 0 in its rows.
            /// </summary>
            public decimal BaseSellingPrice { get { return Get<decimal>(); } set { Set(value); } }
            public bool IsBought { get { return Get<bool>(); } set { Set(value); } }
            public bool IsSold { get { return Get<bool>(); } set { Set(value); } }
            public bool IsInventoried { get { return Get<bool>(); } set { Set(value); } }
            public decimal BuyingDetails_LastPurchasePrice { get { return Get<decimal>(); } set { Set(value); } }
            public decimal BuyingDetails_StandardCost { get { return Get<decimal>(); } set { Set(value); } }
            public string BuyingDetails_BuyingUnitOfMeasure { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// The only double among these properties; the other quantities, costs and prices are
            /// decimal.
            /// </summary>
            public double BuyingDetails_RestockingInformation_MinimumLevel { get { return Get<double>(); } set { Set(value); } }
            public string BuyingDetails_RestockingInformation_Supplier_Name { get { return Get<string>(); } set { Set(value); } }
            public string BuyingDetails_RestockingInformation_SupplierItemNumber { get { return Get<string>(); } set { Set(value); } }
            public decimal SellingDetails_BaseSellingPrice { get { return Get<decimal>(); } set { Set(value); } }
            public string SellingDetails_SellingUnitOfMeasure { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// A Guid, the same type as the tax code UID Program loads, though Program leaves this
            /// one Guid.Empty on both items.
            /// </summary>
            public Guid SellingDetails_TaxCode_UID { get { return Get<Guid>(); } set { Set(value); } }
            public bool SellingDetails_IsTaxInclusive { get { return Get<bool>(); } set { Set(value); } }
            public string RowVersion { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
