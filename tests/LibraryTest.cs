/*
 * Shared fixture for the job tests: each test instance gets a fresh temporary folder for its
 * database files, made in the constructor and removed in Dispose. UI runs a test body while a
 * timer closes any open forms and records their captions in Boxes. NewMain, Stocktake and Sales
 * build the main and scanner files, and LoadLookups writes a fixed set of lookup rows inside one
 * transaction. NewLog returns only the error log text written since the instance was created.
 * Tests run one at a time, because all of them share the log file, the open-forms list and the
 * static GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EvnoTia.ARScan.Data.ARScanDBLib;
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;
using HandheldScannerStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test works in its own folder, with a main file loaded as a data refresh loads it. Its body
/// runs in UI, which answers the library's message boxes with OK and keeps their captions.
/// </summary>
public abstract class LibraryTest : IDisposable
{
    /// <summary>
    /// Created once per run and shared by every test. The tests compare these GUIDs with the rows
    /// that LoadLookups and the scanner files store under them.
    /// </summary>
    protected static readonly Guid Company = Guid.NewGuid(), Account = Guid.NewGuid(), HeaderAccount = Guid.NewGuid(),
        Job = Guid.NewGuid(), HeaderJob = Guid.NewGuid(), Gst = Guid.NewGuid(), Rebate = Guid.NewGuid(),
        Ann = Guid.NewGuid(), Staff = Guid.NewGuid(), Bob = Guid.NewGuid(), Store = Guid.NewGuid(), Cash = Guid.NewGuid(), Card = Guid.NewGuid(),
        Apple = Guid.NewGuid(), Bread = Guid.NewGuid(), Cable = Guid.NewGuid(), Dusty = Guid.NewGuid(), Eraser = Guid.NewGuid();

    /// <summary>
    /// The log file that the library's errors are read back from, in the base directory of the test
    /// run.
    /// </summary>
    private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");
    /// <summary>
    /// A unique folder per instance; the "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "arscan-test-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The log length taken at construction, so NewLog skips text written by earlier tests.
    /// </summary>
    private readonly long logStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
    /// <summary>
    /// Captions of the forms the timer closed, in the order it closed them.
    /// </summary>
    protected readonly List<string> Boxes = new List<string>();

    protected LibraryTest()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    protected string PathOf(string name)
    {
        return Path.Combine(folder, name);
    }

    protected string NewLog
    {
        // Skips the bytes present at construction, then decodes the rest as UTF-8. A missing log
        // reads as "".
        get { return File.Exists(LogFile) ? Encoding.UTF8.GetString(File.ReadAllBytes(LogFile).Skip((int)logStart).ToArray()) : ""; }
    }

    protected void UI(Action body)
    {
        // A Windows Forms timer ticks on this thread only while a message loop runs on it, such as
        // a dialog's modal loop, so the body's boxes are closed from inside their own loops.
        using (Timer timer = new Timer { Interval = 20 })
        {
            timer.Tick += (sender, e) =>
            {
                // The open forms are copied first, because closing a form removes it from the
                // collection being enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    Boxes.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            body();
        }
    }

    // A new row with every column set to its type's empty value, then the given columns.
    protected static DataRow Add(DataTable table, params object[] namesAndValues)
    {
        // String columns get "" and value types get their default, for example 0, false or
        // Guid.Empty. The arguments are name and value pairs, and an odd count throws when the
        // last name has no value.
        DataRow row = table.NewRow();
        foreach (DataColumn column in table.Columns)
            row[column] = column.DataType == typeof(string) ? "" : Activator.CreateInstance(column.DataType);
        for (int i = 0; i < namesAndValues.Length; i += 2)
            row[(string)namesAndValues[i]] = namesAndValues[i + 1];
        table.Rows.Add(row);
        return row;
    }

    private static void AddItem(DatasetARScanDBItems items, Guid uid, string number, string barcode, string name, bool active,
        bool sold, bool bought, bool inventoried, decimal onHand, decimal averageCost)
    {
        Add(items.Items, "UID", uid, "Number", number, "Barcode", barcode, "Name", name, "IsActive", active, "IsSold", sold,
            "IsBought", bought, "IsInventoried", inventoried, "QuantityOnHand", onHand, "AverageCost", averageCost);
    }

    /// <summary>
    /// The lookup rows of a data refresh: an ordinary and a header account and job, a positive and
    /// a negative tax code, an individual and a company employee and customer, five items, two
    /// price breaks of Apple and two payment methods.
    /// </summary>
    protected static bool LoadLookups(ARScanDB aRScanDB, ARScanDBCommon common)
    {
        // Each batch below needs a full row, so Add gives unset columns empty values first.
        DatasetARScanDBAccounts accounts = new DatasetARScanDBAccounts();
        Add(accounts.Accounts, "UID", Account, "Name", "Stock on hand", "IsActive", true);
        Add(accounts.Accounts, "UID", HeaderAccount, "Name", "Assets", "IsActive", true, "IsHeader", true);
        DatasetARScanDBTaxCodes taxCodes = new DatasetARScanDBTaxCodes();
        Add(taxCodes.TaxCodes, "UID", Gst, "Code", "GST", "Rate", 10m);
        Add(taxCodes.TaxCodes, "UID", Rebate, "Code", "REB", "Rate", 5m, "IsRateNegative", true);
        DatasetARScanDBJobs jobs = new DatasetARScanDBJobs();
        Add(jobs.Jobs, "UID", Job, "Number", "J1", "IsActive", true);
        Add(jobs.Jobs, "UID", HeaderJob, "Number", "J0", "IsActive", true, "IsHeader", true);
        DatasetARScanDBEmployees employees = new DatasetARScanDBEmployees();
        // The "x" fills the name field that the individual flag should ignore, which lets Job08
        // show that the flag picks the fields.
        Add(employees.Employees, "UID", Ann, "FirstName", "Ann", "LastName", "Lee", "CompanyName", "x", "IsIndividual", true, "IsActive", true);
        Add(employees.Employees, "UID", Staff, "FirstName", "x", "CompanyName", "Acme Staff", "IsActive", true);
        DatasetARScanDBCustomers customers = new DatasetARScanDBCustomers();
        Add(customers.Customers, "UID", Bob, "FirstName", "Bob", "LastName", "Smith", "IsIndividual", true, "IsActive", true);
        Add(customers.Customers, "UID", Store, "CompanyName", "Corner Store", "LastName", "x", "IsActive", true);
        DatasetARScanDBItems items = new DatasetARScanDBItems();
        AddItem(items, Apple, "A1", "111", "Apple", true, true, true, true, 5m, 2.5m);
        // Items[0] is Apple, the first row added.
        items.Items[0].Description = "Red apple";
        items.Items[0].UseDescription = true;
        items.Items[0].CustomList1_Label = "Colour";
        AddItem(items, Bread, "B1", "222", "Bread", true, true, false, false, 0m, 1m);
        AddItem(items, Cable, "C1", "333", "Cable", true, false, true, true, 4m, 3m);
        AddItem(items, Dusty, "D1", "444", "Dusty", false, true, true, true, 1m, 1m);
        AddItem(items, Eraser, "E1", "555", "Eraser", true, true, true, true, 3m, 0.5m);
        DatasetARScanDBItemPriceMatrix priceMatrix = new DatasetARScanDBItemPriceMatrix();
        // Added in the order 10 then 5, so any ascending order seen later comes from the library.
        Add(priceMatrix.ItemPriceMatrix, "ItemUID", Apple, "QuantityOver", 10m, "LevelA", 2m);
        Add(priceMatrix.ItemPriceMatrix, "ItemUID", Apple, "QuantityOver", 5m, "LevelA", 2.2m);
        DatasetARScanDBPaymentMethods paymentMethods = new DatasetARScanDBPaymentMethods();
        Add(paymentMethods.PaymentMethods, "UID", Cash, "Name", "Cash");
        Add(paymentMethods.PaymentMethods, "UID", Card, "Name", "Card");

        using (SqlCeConnection connection = aRScanDB.GetSQLCeConnection())
        {
            connection.Open();
            SqlCeTransaction transaction = connection.BeginTransaction();
            // && stops at the first batch that fails or is cancelled, and Rollback then undoes the
            // batches already inserted in this transaction.
            bool loaded = common.DoInsertAccountBatch(connection, accounts, transaction)
                && common.DoInsertTaxCodeBatch(connection, taxCodes, transaction)
                && common.DoInsertJobBatch(connection, jobs, transaction)
                && common.DoInsertEmployeeBatch(connection, employees, transaction)
                && common.DoInsertCustomerBatch(connection, customers, transaction)
                && common.DoInsertItemBatch(connection, items, transaction)
                && common.DoInsertItemPriceMatrixBatch(connection, priceMatrix, transaction)
                && common.DoInsertPaymentMethodBatch(connection, paymentMethods, transaction);
            if (loaded)
                transaction.Commit();
            else
                transaction.Rollback();
            return loaded;
        }
    }

    /// <summary>
    /// A new main file, refreshed with the lookup rows, with Account and Job as stocktake defaults.
    /// </summary>
    protected ARScanDB NewMain()
    {
        // Must run inside UI, because creating the file shows an Information box.
        ARScanDB aRScanDB = new ARScanDB(PathOf("ARScan.sdf"));
        aRScanDB.CheckDBExistsAndCreateIfNot(Company, "Test Company");
        LoadLookups(aRScanDB, new ARScanDBCommon());
        DatasetARScanDBParams settings = aRScanDB.GetParams();
        settings.Params[0].Params_DefaultStocktakeAccountUID = Account;
        settings.Params[0].Params_DefaultStocktakeJobUID = Job;
        aRScanDB.UpdateParams(settings);
        // Clears the creation box, so that a test's Boxes holds only boxes raised by its own
        // calls.
        Boxes.Clear();
        return aRScanDB;
    }

    protected static Scan ScanOf(int id, Guid item, string number, string barcode, int location, decimal quantity, bool deleted = false)
    {
        // Every scan shares transaction identifier "T" and differs only in the given fields.
        return new Scan { ID = id, TxnIdentifier = "T", ItemUID = item, ItemNumber = number, ItemBarcode = barcode, LocationID = location, Quantity = quantity, Deleted = deleted };
    }

    protected ARScanDBStocktake Stocktake(params Scan[] scans)
    {
        // Always writes to the same path in the folder, carrying the shared company UID and name.
        HandheldScanner.WriteStocktakeFile(PathOf("ARScanStocktake.sdf"), Company, "Test Company", scans);
        return new ARScanDBStocktake(PathOf("ARScanStocktake.sdf"));
    }

    protected ARScanDBSales Sales(params Sale[] sales)
    {
        HandheldScanner.WriteSalesFile(PathOf("ARScanSales.sdf"), Company, "Test Company", sales);
        return new ARScanDBSales(PathOf("ARScanSales.sdf"));
    }

    // Changes a file behind the library's back, as a damaged or older file would be.
    protected static void Execute(string path, string sql)
    {
        // Opens its own connection and disposes it, so the file is closed again before the library
        // reads it.
        using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + path + ";"))
        {
            connection.Open();
            new SqlCeCommand(sql, connection).ExecuteNonQuery();
        }
    }

    // The scans turned into counts, as the stocktake screen does.
    protected static void Count(ARScanDB aRScanDB, ARScanDBStocktake stocktake)
    {
        // Scans that fail the item lookup are dropped while filling the temp dataset, so only
        // matched scans become counts.
        DatasetARScanDBScanTemp scanTemp = new DatasetARScanDBScanTemp();
        aRScanDB.AddScannedToMemScanTempDataset(stocktake, ref scanTemp);
        aRScanDB.ProcessScanTempData(scanTemp);
    }

    protected static IEnumerable<object> Column(DataTable table, string column)
    {
        // Lazily yields the column's values in row order; tests compare them as object sequences.
        return table.Rows.Cast<DataRow>().Select(row => row[column]);
    }
}
