/*
 * Wraps the payment methods table in a DataSet built in the constructor. A row is just an
 * identifier and a name, with no row version, unlike the other lookup rows.
 */
using System;
using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// Typed DataSet: the rows of TblPaymentMethods.
    /// </summary>
    public class DatasetARScanDBPaymentMethods : DataSet
    {
        public DatasetARScanDBPaymentMethods()
        {
            DataSetName = "DatasetARScanDBPaymentMethods";
            PaymentMethods = new PaymentMethodsDataTable();
            Tables.Add(PaymentMethods);
        }

        public PaymentMethodsDataTable PaymentMethods { get; private set; }

        public class PaymentMethodsDataTable : TypedTable<PaymentMethodsRow>
        {
            public PaymentMethodsDataTable() : base("PaymentMethods")
            {
            }
        }

        public class PaymentMethodsRow : TypedRow
        {
            internal PaymentMethodsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Program's one cash method UID is the one its sale payment refers to.
            /// </summary>
            public Guid UID { get { return Get<Guid>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
