using System.Data;

namespace EvnoTia.ARScan.Data.ARScanDBLib.DataSets
{
    /// <summary>
    /// The sales that the scanner writes in its sales file: masters, their lines and their
    /// payments. The columns come from the sales file when the tables are filled.
    /// </summary>
    public class DatasetARScanDBSalesJoined : DataSet
    {
        public DatasetARScanDBSalesJoined()
        {
            DataSetName = "DatasetARScanDBSalesJoined";
            SalesMaster = Tables.Add("SalesMaster");
            SalesDetail = Tables.Add("SalesDetail");
            CustomerPayment = Tables.Add("CustomerPayment");
        }

        public DataTable SalesMaster { get; private set; }
        public DataTable SalesDetail { get; private set; }
        public DataTable CustomerPayment { get; private set; }
    }
}
