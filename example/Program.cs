// Drives ARScanDBLib as the desktop program does: creates the main file, refreshes its lookup
// tables, builds the scanner's download file, reads back what the scanner stand-in wrote, turns
// the scans into counts and prints the counts and the sales.
// Usage: mono ARScanExample.exe FOLDER
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvnoTia.ARScan.Data.ARScanDBLib;
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;
using EvnoTia.Common;
using HandheldScannerStandIn;

/// <summary>
/// Runs the whole desktop cycle once against the folder named on the command line, with identifiers
/// made new on each run.
/// </summary>
static class Program
{
    /// <summary>
    /// Each run draws new GUIDs, and the same values are reused as lookup keys, as the stocktake
    /// defaults, inside the scans and in the sale, which is what links those records to each other.
    /// </summary>
    static readonly Guid CompanyFileUID = Guid.NewGuid(), Account = Guid.NewGuid(), Job = Guid.NewGuid(), Tax = Guid.NewGuid(),
        Employee = Guid.NewGuid(), Customer = Guid.NewGuid(), Cash = Guid.NewGuid(), Widget = Guid.NewGuid(), Gadget = Guid.NewGuid();

    // A new row with every column set to its type's empty value, then the given columns.
    static void Add(DataTable table, params object[] namesAndValues)
    {
        DataRow row = table.NewRow();
        // Strings get "" because Activator.CreateInstance cannot build a string with no arguments.
        // Value types get their defaults, such as Guid.Empty, 0 or false, so no column is left
        // DBNull.
        foreach (DataColumn column in table.Columns)
            row[column] = column.DataType == typeof(string) ? "" : Activator.CreateInstance(column.DataType);
        // Arguments alternate name then value: Add(t, "UID", id, "Name", "Cash") sets UID at i = 0
        // and Name at i = 2. An odd count fails on i + 1 with IndexOutOfRangeException, and an
        // unknown column name throws from the row indexer.
        for (int i = 0; i < namesAndValues.Length; i += 2)
            row[(string)namesAndValues[i]] = namesAndValues[i + 1];
        table.Rows.Add(row);
    }

    static void Main(string[] args)
    {
        // args[0] is required. The folder is made first because File.Delete below throws
        // DirectoryNotFoundException for a missing folder, though a missing file alone is fine.
        Directory.CreateDirectory(args[0]);
        string Folder(string name) => Path.Combine(args[0], name);
        foreach (string file in new[] { "ARScanStocktake.sdf", "ARScanSales.sdf" })
            File.Delete(Folder(file));

        // The library's message boxes wait for OK. As the user at the desktop would, answer each
        // with OK, printing its caption; the text is in ErrorLog.txt beside this program.
        Timer answer = new Timer { Interval = 200 };
        // This is a Windows Forms timer and Main never calls Application.Run, so Tick fires only
        // while a modal box pumps messages on this thread. ToList copies OpenForms first because
        // closing a form changes that collection.
        answer.Tick += (sender, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
            {
                Console.WriteLine("[message box: " + box.Text + "] OK");
                box.Close();
            }
        };
        // Started before the first library call, so that a box raised by any later call is closed
        // instead of left waiting.
        answer.Start();

        ARScanDB aRScanDB = new ARScanDB(Folder("ARScan.sdf"));
        aRScanDB.CheckDBExistsAndCreateIfNot(CompanyFileUID, "Example Company");
        aRScanDB.CheckAndUpdateDB();

        // A data refresh: the lookup tables are rebuilt and loaded from the accounting file.
        aRScanDB.DropAndRecreateARScanLookupTables();
        DatasetARScanDBAccounts accounts = new DatasetARScanDBAccounts();
        Add(accounts.Accounts, "UID", Account, "Name", "Stock Adjustments", "DisplayID", "5-1100", "IsActive", true);
        DatasetARScanDBTaxCodes taxCodes = new DatasetARScanDBTaxCodes();
        Add(taxCodes.TaxCodes, "UID", Tax, "Code", "GST", "Description", "Goods and Services Tax", "Rate", 10m);
        DatasetARScanDBJobs jobs = new DatasetARScanDBJobs();
        Add(jobs.Jobs, "UID", Job, "Number", "J100", "Name", "Stocktake 2026", "IsActive", true);
        DatasetARScanDBEmployees employees = new DatasetARScanDBEmployees();
        Add(employees.Employees, "UID", Employee, "FirstName", "Ann", "LastName", "Lee", "IsIndividual", true, "IsActive", true);
        DatasetARScanDBCustomers customers = new DatasetARScanDBCustomers();
        Add(customers.Customers, "UID", Customer, "CompanyName", "Corner Store", "IsActive", true);
        DatasetARScanDBItems items = new DatasetARScanDBItems();
        // Widget has 10 on hand at average cost 2.5 and price 4; Gadget has 3 on hand, cost 7,
        // price 12. The on-hand figures are printed later beside the counts, and the sale reuses
        // these prices.
        Add(items.Items, "UID", Widget, "Number", "W1", "Barcode", "9300001", "Name", "Widget", "IsActive", true, "IsSold", true,
            "IsInventoried", true, "QuantityOnHand", 10m, "AverageCost", 2.5m, "BaseSellingPrice", 4m);
        Add(items.Items, "UID", Gadget, "Number", "G1", "Barcode", "9300002", "Name", "Gadget", "IsActive", true, "IsSold", true,
            "IsInventoried", true, "QuantityOnHand", 3m, "AverageCost", 7m, "BaseSellingPrice", 12m);
        DatasetARScanDBItemPriceMatrix priceMatrix = new DatasetARScanDBItemPriceMatrix();
        // The price break is keyed by ItemUID, not UID: Widget over 10 at level A is 3.5.
        Add(priceMatrix.ItemPriceMatrix, "ItemUID", Widget, "QuantityOver", 10m, "LevelA", 3.5m);
        DatasetARScanDBPaymentMethods paymentMethods = new DatasetARScanDBPaymentMethods();
        Add(paymentMethods.PaymentMethods, "UID", Cash, "Name", "Cash");

        ARScanDBCommon aRScanDBCommon = new ARScanDBCommon();
        // Pads the status to eight characters and shows position over maximum; the handler never
        // sets Cancel.
        aRScanDBCommon.ReportProgress += e => Console.WriteLine("  {0,-8} {1} {2} ({3}/{4})", e.Status, e.Caption, e.ProgressMessage, e.Pos, e.Max);
        using (SqlCeConnection connection = aRScanDB.GetSQLCeConnection())
        {
            connection.Open();
            SqlCeTransaction transaction = connection.BeginTransaction();
            // All eight batches share one transaction, and && stops at the first batch that
            // returns false. The later tables are then never touched and the rollback undoes the
            // earlier ones; the work is committed only when every batch returns true.
            bool loaded = aRScanDBCommon.DoInsertAccountBatch(connection, accounts, transaction)
                && aRScanDBCommon.DoInsertTaxCodeBatch(connection, taxCodes, transaction)
                && aRScanDBCommon.DoInsertJobBatch(connection, jobs, transaction)
                && aRScanDBCommon.DoInsertEmployeeBatch(connection, employees, transaction)
                && aRScanDBCommon.DoInsertCustomerBatch(connection, customers, transaction)
                && aRScanDBCommon.DoInsertItemBatch(connection, items, transaction)
                && aRScanDBCommon.DoInsertItemPriceMatrixBatch(connection, priceMatrix, transaction)
                && aRScanDBCommon.DoInsertPaymentMethodBatch(connection, paymentMethods, transaction);
            if (loaded) transaction.Commit(); else transaction.Rollback();
        }

        // Params[0] needs at least one row, or indexing throws. The loaded account and job become
        // the stocktake defaults, and UpdateParams writes the changed set back.
        DatasetARScanDBParams settings = aRScanDB.GetParams();
        settings.Params[0].Params_DefaultStocktakeAccountUID = Account;
        settings.Params[0].Params_DefaultStocktakeJobUID = Job;
        aRScanDB.UpdateParams(settings);
        aRScanDB.UpdateParamsLastRefreshDate();
        Console.WriteLine("Last data refresh: " + aRScanDB.GetParamsLastDataRefreshDateStr());

        Console.WriteLine("Building the download file:");
        // Runs after the lookups and settings are in place. The result is only printed, so a false
        // does not stop the run.
        bool built = aRScanDBCommon.CreateAndPopulateARScanDownloadDB(aRScanDB, new ARScanDBDownload(Folder("ARScanDownload.sdf")));
        Console.WriteLine("Download file built: " + built);

        // The scanner takes the download file, counts and sells, and hands back its two files.
        HandheldScanner.WriteStocktakeFile(Folder("ARScanStocktake.sdf"), CompanyFileUID, "Example Company", new[]
        {
            new Scan { ID = 1, TxnIdentifier = "T1", LocationID = 1, ItemUID = Widget, ItemNumber = "W1", ItemBarcode = "9300001", Quantity = 6 },
            new Scan { ID = 2, TxnIdentifier = "T1", LocationID = 1, ItemUID = Widget, ItemNumber = "W1", ItemBarcode = "9300001", Quantity = 5 },
            new Scan { ID = 3, TxnIdentifier = "T1", LocationID = 2, ItemUID = Gadget, ItemNumber = "G1", ItemBarcode = "9300002", Quantity = 3 },
        });
        // The lines come to 2 Widgets at 4 = 8 plus 1 Gadget at 12 = 12, a total of 20, which the
        // one cash payment of 20 matches.
        Sale sale = new Sale { ID = 1, CustomerUID = Customer };
        sale.Lines.Add(new SaleLine { LineNb = 1, ItemUID = Widget, Quantity = 2, UnitPrice = 4 });
        sale.Lines.Add(new SaleLine { LineNb = 2, ItemUID = Gadget, Quantity = 1, UnitPrice = 12 });
        sale.Payments.Add(new Payment { LineNb = 1, PaymentMethodUID = Cash, Amount = 20 });
        HandheldScanner.WriteSalesFile(Folder("ARScanSales.sdf"), CompanyFileUID, "Example Company", new[] { sale });

        DatasetARScanDBScanTemp scanTemp = new DatasetARScanDBScanTemp();
        // ref lets the call replace the set, so scanTemp is handed to processing only after this
        // returns.
        aRScanDB.AddScannedToMemScanTempDataset(new ARScanDBStocktake(Folder("ARScanStocktake.sdf")), ref scanTemp);
        aRScanDB.DeleteARScanCountData();
        aRScanDB.ProcessScanTempData(scanTemp);

        Console.WriteLine("Counted (item, location, count, on hand):");
        // Name and QuantityOnHand come from the item join. The 0.## format drops trailing zero
        // decimals, so 10.00 prints as 10 and 2.50 as 2.5.
        foreach (DataRow row in aRScanDB.GetAllCountedData(true, false).CountedJoined.Rows)
            Console.WriteLine("  {0,-8} {1} {2,10:0.##} {3,10:0.##}", row["Name"], row["Counted_LocationID"], row["Counted_CountQty"], row["QuantityOnHand"]);

        DatasetARScanDBSalesJoined sales = new DatasetARScanDBSalesJoined();
        new ARScanDBSales(Folder("ARScanSales.sdf")).FillWithSales(ref sales);
        Console.WriteLine("Sales:");
        foreach (DataRow master in sales.SalesMaster.Rows)
        {
            // The (Guid) casts need the columns to hold Guids; a DBNull there throws
            // InvalidCastException.
            Console.WriteLine("  Sale {0} to {1}", master["SaleMast_ID"], aRScanDB.GetCustomerDisplayNameByCustomerUID((Guid)master["SaleMast_CustomerUID"]));
            // The filter pastes in the master ID unquoted, so for sale 1 it reads SaleDet_MastID =
            // 1 and is compared as a number.
            foreach (DataRow line in sales.SalesDetail.Select("SaleDet_MastID = " + master["SaleMast_ID"]))
                Console.WriteLine("    {0} x {1} at {2:0.00}", line["SaleDet_Quantity"], aRScanDB.GetItemDisplayNameByItemUID((Guid)line["SaleDet_ItemUID"]), line["SaleDet_UnitPrice"]);
            foreach (DataRow payment in sales.CustomerPayment.Select("CustPay_SaleMastID = " + master["SaleMast_ID"]))
                Console.WriteLine("    paid {0:0.00}", payment["CustPay_Amount"]);
        }
        // Stopped only after the last library call, so boxes from the lookups above are still
        // answered.
        answer.Stop();
    }
}
