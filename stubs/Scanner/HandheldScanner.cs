// STAND-IN for the handheld barcode scanner, a device that is not rebuilt. It only writes the two
// files that the scanner hands back to the desktop program: the stocktake file (tblScanned and
// TblParams) and the sales file (TblSalesMaster, TblSalesDetail, TblCustomerPayment), with the
// rows its caller gives, through the SQL Server Compact stand-in. It has no screen, no barcode
// reader and no sales logic of its own.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using EvnoTia.ARScan.Data.ARScanDBLib;

namespace HandheldScannerStandIn
{
    public class Scan
    {
        public int ID, LocationID;
        public string TxnIdentifier, ItemNumber, ItemBarcode, ItemRowVersion = "";
        public Guid ItemUID;
        public decimal Quantity;
        public DateTime DateTime = DateTime.Now;
        public bool Deleted;
    }

    public class Sale
    {
        public int ID;
        public Guid CustomerUID;
        public DateTime Date = DateTime.Now;
        public bool Deleted;
        public List<SaleLine> Lines = new List<SaleLine>();
        public List<Payment> Payments = new List<Payment>();
    }

    public class SaleLine
    {
        public int LineNb;
        public Guid ItemUID;
        public decimal Quantity, UnitPrice;
        public bool Deleted;
    }

    public class Payment
    {
        public int LineNb;
        public Guid PaymentMethodUID;
        public decimal Amount;
        public bool Deleted;
    }

    public static class HandheldScanner
    {
        // A new file with its params row: version 2, the company file the scanner was loaded for.
        private static SqlCeConnection CreateFile(string path, Guid companyFileUID, string companyFileName)
        {
            string connectionString = "Data Source=" + path + ";";
            new SqlCeEngine(connectionString).CreateDatabase();
            SqlCeConnection connection = new SqlCeConnection(connectionString);
            connection.Open();
            new ARScanDBCommon().CreateTblParams(connection);
            Execute(connection, @"INSERT INTO TblParams (Params_ID, Params_ARScanDBVersion, Params_CompanyFileUID, Params_CompanyFileName,
                Params_DefaultStocktakeAccountUID, Params_DefaultStocktakeJobUID, Params_DefaultAdjustInventoryAccountUID, Params_DefaultAdjustInventoryJobUID)
                VALUES (1, 2, @p0, @p1, @p2, @p2, @p2, @p2)", companyFileUID, companyFileName, Guid.Empty);
            return connection;
        }

        private static void Execute(SqlCeConnection connection, string sql, params object[] values)
        {
            SqlCeCommand command = new SqlCeCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes a stocktake file with its params row and one tblScanned row per scan.
        /// </summary>
        public static void WriteStocktakeFile(string path, Guid companyFileUID, string companyFileName, IEnumerable<Scan> scans)
        {
            using (SqlCeConnection connection = CreateFile(path, companyFileUID, companyFileName))
            {
                Execute(connection, @"CREATE TABLE tblScanned (Scanned_ID int NOT NULL PRIMARY KEY, Scanned_TxnIdentifier nvarchar(30),
                    Scanned_LocationID int, Scanned_ItemUID uniqueidentifier, Scanned_ItemNumber nvarchar(30), Scanned_ItemBarcode nvarchar(30),
                    Scanned_Quantity numeric(20,6), Scanned_DateTime datetime, Scanned_Deleted bit, Scanned_ItemRowVersion nvarchar(30))");
                foreach (Scan scan in scans)
                    Execute(connection, "INSERT INTO tblScanned VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                        scan.ID, scan.TxnIdentifier, scan.LocationID, scan.ItemUID, scan.ItemNumber, scan.ItemBarcode,
                        scan.Quantity, scan.DateTime, scan.Deleted, scan.ItemRowVersion);
            }
        }

        /// <summary>
        /// Writes a sales file with its params row and one master row per sale, with its lines
        /// and payments.
        /// </summary>
        public static void WriteSalesFile(string path, Guid companyFileUID, string companyFileName, IEnumerable<Sale> sales)
        {
            using (SqlCeConnection connection = CreateFile(path, companyFileUID, companyFileName))
            {
                Execute(connection, @"CREATE TABLE TblSalesMaster (SaleMast_ID int NOT NULL PRIMARY KEY, SaleMast_CustomerUID uniqueidentifier,
                    SaleMast_Date datetime, SaleMast_Deleted bit NOT NULL)");
                Execute(connection, @"CREATE TABLE TblSalesDetail (SaleDet_MastID int NOT NULL, SaleDet_LineNb int NOT NULL,
                    SaleDet_ItemUID uniqueidentifier, SaleDet_Quantity numeric(20,6), SaleDet_UnitPrice numeric(13,6), SaleDet_Deleted bit NOT NULL)");
                Execute(connection, @"CREATE TABLE TblCustomerPayment (CustPay_SaleMastID int NOT NULL, CustPay_LineNb int NOT NULL,
                    CustPay_PaymentMethodUID uniqueidentifier, CustPay_Amount numeric(13,6), CustPay_Deleted bit NOT NULL)");

                foreach (Sale sale in sales)
                {
                    Execute(connection, "INSERT INTO TblSalesMaster VALUES (@p0, @p1, @p2, @p3)", sale.ID, sale.CustomerUID, sale.Date, sale.Deleted);
                    foreach (SaleLine line in sale.Lines)
                        Execute(connection, "INSERT INTO TblSalesDetail VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                            sale.ID, line.LineNb, line.ItemUID, line.Quantity, line.UnitPrice, line.Deleted);
                    foreach (Payment payment in sale.Payments)
                        Execute(connection, "INSERT INTO TblCustomerPayment VALUES (@p0, @p1, @p2, @p3, @p4)",
                            sale.ID, payment.LineNb, payment.PaymentMethodUID, payment.Amount, payment.Deleted);
                }
            }
        }
    }
}
