/*
 * Exercises the ARScan data library job by job against real SQL Server Compact files kept in each
 * test's own folder. Every body runs inside UI, so the message boxes the library raises are closed
 * and their captions collected in Boxes, and tests check those captions together with the text
 * NewLog reads back from the error log. Most tests start from NewMain, which creates the main
 * file, loads the fixed lookup rows and sets Account and Job as stocktake defaults. Scanner files
 * come from Stocktake and Sales, and Count turns scans into counted rows. All tests share the
 * static GUIDs of LibraryTest and run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using EvnoTia.ARScan.Common;
using EvnoTia.ARScan.Data.ARScanDBLib;
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;
using EvnoTia.Common;
using HandheldScannerStandIn;
using Xunit;

/// <summary>
/// One test for each job of ../shared/JOBS.md, in its order.
/// </summary>
public class JobTests : LibraryTest
{
    [Fact]
    public void Job01_CreatesAMissingMainFileWithEveryTableAndLeavesAnExistingOneAlone()
    {
        UI(() =>
        {
            // Built directly rather than through NewMain, so the file starts missing and no lookup
            // rows are loaded.
            ARScanDB aRScanDB = new ARScanDB(PathOf("ARScan.sdf"));
            aRScanDB.CheckDBExistsAndCreateIfNot(Company, "Test Company");
            // Creating the file shows exactly one Information box.
            Assert.Equal(new[] { "Information" }, Boxes);

            DatasetARScanDBParams.ParamsRow row = aRScanDB.GetParams().Params.Single();
            // A newly created file carries database version 2.
            Assert.Equal(2, row.Params_ARScanDBVersion);
            Assert.Equal(Company, row.Params_CompanyFileUID);
            Assert.Equal("Test Company", row.Params_CompanyFileName);
            Assert.True(row.IsParams_LastDataRefreshDateNull());
            // The four default account and job UIDs start as Guid.Empty rather than as nulls.
            Assert.Equal(new[] { Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty }, new[] { row.Params_DefaultStocktakeAccountUID,
                row.Params_DefaultStocktakeJobUID, row.Params_DefaultAdjustInventoryAccountUID, row.Params_DefaultAdjustInventoryJobUID });
            // All nine lookup and count tables of a new file are empty.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 0, 0 }, new[] { aRScanDB.GetAccounts(false).Accounts.Count, aRScanDB.GetTaxCodes().TaxCodes.Count,
                aRScanDB.GetJobs(false).Jobs.Count, aRScanDB.GetEmployees().Employees.Count, aRScanDB.GetCustomers().Customers.Count,
                aRScanDB.GetItems(Defines.enumItemType.ALLITEMS, true).Items.Count, aRScanDB.GetItemPriceMatrix().ItemPriceMatrix.Count,
                aRScanDB.GetPaymentMethods().PaymentMethods.Count, aRScanDB.GetAllCountedData(true, false).CountedJoined.Count });

            // Comparing the bytes shows that the second call, which passes a different company UID
            // and name, leaves the existing file unchanged.
            byte[] before = File.ReadAllBytes(PathOf("ARScan.sdf"));
            aRScanDB.CheckDBExistsAndCreateIfNot(Guid.NewGuid(), "Other Company");
            Assert.Equal(before, File.ReadAllBytes(PathOf("ARScan.sdf")));
            // Boxes still holds only the first Information box, so the second call raises none.
            Assert.Equal(new[] { "Information" }, Boxes);
        });
    }

    [Fact]
    public void Job02_TestsConnectionsToGoodAndMissingFiles()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            ARScanDBDownload download = new ARScanDBDownload(PathOf("ARScanDownload.sdf"));
            // The download file must exist before its connection can be tested, so it is recreated
            // empty here.
            download.DeleteAndCreateEmptyDatabase();
            Assert.True(aRScanDB.TestConnection());
            Assert.True(download.TestConnection());
            // Each GetSQLCeConnection call hands back a connection that the caller opens and
            // disposes; the using block disposes each one after opening it. Stocktake() and
            // Sales() with no arguments write empty scanner files.
            foreach (SqlCeConnection connection in new[] { aRScanDB.GetSQLCeConnection(), download.GetSQLCeConnection(),
                Stocktake().GetSQLCeConnection(), Sales().GetSQLCeConnection() })
                using (connection)
                {
                    // Connections come back closed, so opening them here shows that each file can
                    // actually be reached.
                    Assert.Equal(ConnectionState.Closed, connection.State);
                    connection.Open();
                }
            Assert.Empty(Boxes);

            // For a missing file each TestConnection returns false and shows one Error box, which
            // gives two boxes in total.
            Assert.False(new ARScanDB(PathOf("missing.sdf")).TestConnection());
            Assert.False(new ARScanDBDownload(PathOf("missing.sdf")).TestConnection());
            Assert.Equal(new[] { "Error", "Error" }, Boxes);
            // NewLog holds only the text appended since this test started, so earlier tests cannot
            // satisfy this check.
            Assert.Contains("Failed to Connect to Database", NewLog);
        });
    }

    [Fact]
    public void Job03_VerifiesSoundFiles()
    {
        UI(() =>
        {
            ARScanDBDownload download = new ARScanDBDownload(PathOf("ARScanDownload.sdf"));
            download.DeleteAndCreateEmptyDatabase();
            // Each sound file verifies true, shows one Information box and writes nothing to the
            // log.
            Assert.True(NewMain().VerifyAndRepairDB());
            Assert.True(download.VerifyAndRepairDB());
            Assert.True(Stocktake().VerifyAndRepairDB());
            Assert.True(Sales().VerifyAndRepairDB());
            Assert.Equal(new[] { "Information", "Information", "Information", "Information" }, Boxes);
            Assert.Equal("", NewLog);
        });
    }

    [Fact]
    public void Job04_ReadsAndChangesTheSettings()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // While the refresh date is null, the string form is "Not performed".
            Assert.Equal("Not performed", aRScanDB.GetParamsLastDataRefreshDateStr());
            // False here because the adjust-inventory account is still Guid.Empty in a new file.
            Assert.False(aRScanDB.CheckParamsDefaultAdjustInventoryAccountSet());

            // Settings are changed on the params dataset and then written back in a single
            // UpdateParams call.
            DatasetARScanDBParams settings = aRScanDB.GetParams();
            Guid adjustAccount = Guid.NewGuid(), adjustJob = Guid.NewGuid();
            settings.Params[0].Params_DefaultAdjustInventoryAccountUID = adjustAccount;
            settings.Params[0].Params_DefaultAdjustInventoryJobUID = adjustJob;
            Assert.True(aRScanDB.UpdateParams(settings));

            // The stocktake defaults set by NewMain survive the update that changed only the
            // adjust-inventory fields.
            Assert.True(aRScanDB.CheckParamsDefaultStocktakeAccountSet());
            Assert.Equal(Job, aRScanDB.GetParams().Params[0].Params_DefaultStocktakeJobUID);
            Assert.True(aRScanDB.CheckParamsDefaultAdjustInventoryAccountSet());
            Guid account, job;
            Assert.True(aRScanDB.GetAdjInvDefaultAccountJobUIDs(out account, out job));
            Assert.Equal(new[] { adjustAccount, adjustJob }, new[] { account, job });

            // The version written here is the one read back.
            Assert.True(aRScanDB.SetCurrentDBVersion(3));
            Assert.Equal(3, aRScanDB.GetCurrentDBVersion());

            // Starting the range one second early accepts a stored time that falls up to a second
            // before the call.
            DateTime before = DateTime.Now.AddSeconds(-1);
            Assert.True(aRScanDB.UpdateParamsLastRefreshDate());
            DateTime refreshed = aRScanDB.GetParamsLastDataRefreshDate().Value;
            Assert.InRange(refreshed, before, DateTime.Now);
            // "f" is the current culture's full date with short time pattern.
            Assert.Equal(refreshed.ToString("f"), aRScanDB.GetParamsLastDataRefreshDateStr());
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void Job05_UpgradesAVersion1File()
    {
        UI(() =>
        {
            string path = PathOf("ARScan.sdf");
            // Builds a version-1 file by hand: TblParams has only the seven older columns, with no
            // adjust-inventory columns, and one row at version 1.
            new SqlCeEngine("Data Source=" + path + ";").CreateDatabase();
            Execute(path, @"CREATE TABLE TblParams (Params_ID int NOT NULL, Params_ARScanDBVersion int NULL, Params_LastDataRefreshDate datetime NULL,
                Params_CompanyFileUID uniqueidentifier NULL, Params_CompanyFileName nvarchar(100) NULL,
                Params_DefaultStocktakeAccountUID uniqueidentifier NULL, Params_DefaultStocktakeJobUID uniqueidentifier NULL);
                INSERT INTO TblParams (Params_ID, Params_ARScanDBVersion) VALUES (1, 1)");
            ARScanDB aRScanDB = new ARScanDB(path);

            // The upgrade raises the version to 2 and adds the two adjust-inventory columns, which
            // then read as Guid.Empty.
            Assert.True(aRScanDB.CheckAndUpdateDB());
            DatasetARScanDBParams.ParamsRow row = aRScanDB.GetParams().Params[0];
            Assert.Equal(2, row.Params_ARScanDBVersion);
            Assert.Equal(Guid.Empty, row.Params_DefaultAdjustInventoryAccountUID);
            Assert.Equal(Guid.Empty, row.Params_DefaultAdjustInventoryJobUID);
            Assert.Empty(Boxes);

            // A null version makes CheckAndUpdateDB fail with two Error boxes, and the log reports
            // it as version 0.
            Execute(path, "UPDATE TblParams SET Params_ARScanDBVersion = NULL");
            Assert.False(aRScanDB.CheckAndUpdateDB());
            Assert.Equal(new[] { "Error", "Error" }, Boxes);
            Assert.Contains("DB Version is 0", NewLog);
        });
    }

    [Fact]
    public void Job06_ReloadsTheLookupTablesAndKeepsTheCounts()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // One count row is made first, so the test can show that dropping the lookup tables
            // keeps the counts.
            Count(aRScanDB, Stocktake(ScanOf(1, Apple, "A1", "111", 1, 2m)));
            ARScanDBCommon common = new ARScanDBCommon();
            List<BLProgressEventArgs> reports = new List<BLProgressEventArgs>();
            common.ReportProgress += e => reports.Add(e);

            // Lookups are emptied, while the single count row remains.
            Assert.True(aRScanDB.DropAndRecreateARScanLookupTables());
            Assert.Equal(0, aRScanDB.GetAccounts(false).Accounts.Count);
            Assert.Equal(0, aRScanDB.GetItems(Defines.enumItemType.ALLITEMS, true).Items.Count);
            Assert.Equal(1, aRScanDB.GetAllCountedData(true, false).CountedJoined.Count);

            Assert.True(LoadLookups(aRScanDB, common));
            Assert.Equal(2, aRScanDB.GetAccounts(false).Accounts.Count);
            Assert.Equal(2, aRScanDB.GetPaymentMethods().PaymentMethods.Count);
            Assert.Equal(5, aRScanDB.GetItems(Defines.enumItemType.ALLITEMS, true).Items.Count);
            // The Done report text ends with a space, and the exact match depends on it.
            Assert.Contains(reports, e => e.Status == BLProgressEventArgs.enumProgressStatus.Done && e.ProgressMessage == "5 Items inserted ok. ");
            Assert.Empty(Boxes);

            aRScanDB.DropAndRecreateARScanLookupTables();
            // A second handler is added while the first stays subscribed; it cancels when the
            // customers step begins.
            common.ReportProgress += e => e.Cancel = e.Caption == "Inserting Customers ...";
            // LoadLookups rolls back its one transaction, so the accounts inserted before the
            // customers step are gone as well.
            Assert.False(LoadLookups(aRScanDB, common));
            Assert.Equal(0, aRScanDB.GetAccounts(false).Accounts.Count);
            Assert.Equal(0, aRScanDB.GetCustomers().Customers.Count);
        });
    }

    [Fact]
    public void Job07_LooksUpItemsAndLists()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // Joins the Number of each returned row, in the order the library returns them.
            Func<Defines.enumItemType, bool, string> numbers = (type, showInactive) =>
                string.Join(" ", aRScanDB.GetItems(type, showInactive).Items.Select(row => row.Number));
            // Flags of the loaded items: A1 is active and sold, bought and inventoried; B1 is sold
            // only; C1 is bought and inventoried; D1 is inactive; E1 has every flag.
            // Service-or-product with inactive items hidden therefore returns every active item,
            // including C1, which is not sold.
            Assert.Equal("A1 B1 C1 E1", numbers(Defines.enumItemType.SERVICEORPRODUCTITEM, false));
            Assert.Equal("A1 B1 E1", numbers(Defines.enumItemType.PRODUCTITEM, false));
            // Product items are the sold ones; passing true adds the inactive D1.
            Assert.Equal("A1 B1 D1 E1", numbers(Defines.enumItemType.PRODUCTITEM, true));
            Assert.Equal("A1 C1 E1", numbers(Defines.enumItemType.PURCHASEITEM, false));
            Assert.Equal("A1 C1 E1", numbers(Defines.enumItemType.INVENTORIEDITEM, false));
            Assert.Equal("A1 B1 C1 E1", numbers(Defines.enumItemType.ALLITEMS, false));
            Assert.Equal("A1 B1 C1 D1 E1", numbers(Defines.enumItemType.ALLITEMS, true));

            Assert.Equal(Apple, aRScanDB.GetItemsByBarcode("111").Items.Single().UID);
            // Barcode 444 belongs to the inactive D1, yet no row comes back for it.
            Assert.Equal(0, aRScanDB.GetItemsByBarcode("444").Items.Count);
            DatasetARScanDBItems.ItemsRow item;
            Assert.True(aRScanDB.GetItemByItemUID(Cable, out item));
            Assert.Equal("Cable", item.Name);

            Count(aRScanDB, Stocktake(ScanOf(1, Apple, "A1", "111", 1, 2m)));
            // A1 is counted and B1 is not inventoried, which leaves C1 and E1; passing true adds
            // the inactive D1.
            Assert.Equal(new[] { "C1", "E1" }, aRScanDB.GetInventoriedItemsNotCounted(false).Items.Select(row => row.Number));
            Assert.Equal(new[] { "C1", "D1", "E1" }, aRScanDB.GetInventoriedItemsNotCounted(true).Items.Select(row => row.Number));

            // Apple's price breaks were inserted as 10 and then 5, yet they come back in ascending
            // QuantityOver order.
            Assert.Equal(new[] { 5m, 10m }, aRScanDB.GetItemPriceMatrix().ItemPriceMatrix.Select(row => row.QuantityOver));
            // LevelA follows that same order: 2.2 for over 5 and 2 for over 10.
            Assert.Equal(new[] { 2.2m, 2m }, aRScanDB.GetItemPriceMatrixByItemUID(Apple).ItemPriceMatrix.Select(row => row.LevelA));
            Assert.Equal(0, aRScanDB.GetItemPriceMatrixByItemUID(Cable).ItemPriceMatrix.Count);

            // Passing true leaves out the header account and returns only Account; passing false
            // returns both. Jobs behave the same way.
            Assert.Equal(new[] { Account }, aRScanDB.GetAccounts(true).Accounts.Select(row => row.UID));
            Assert.Equal(2, aRScanDB.GetAccounts(false).Accounts.Count);
            Assert.Equal(new[] { Job }, aRScanDB.GetJobs(true).Jobs.Select(row => row.UID));
            Assert.Equal(2, aRScanDB.GetJobs(false).Jobs.Count);
            Assert.Equal(2, aRScanDB.GetCustomers().Customers.Count);
            Assert.Equal(2, aRScanDB.GetTaxCodes().TaxCodes.Count);
            Assert.Equal(2, aRScanDB.GetEmployees().Employees.Count);
            // Payment methods come back by name, Card before Cash, although Cash was inserted
            // first.
            Assert.Equal(new[] { "Card", "Cash" }, aRScanDB.GetPaymentMethods().PaymentMethods.Select(row => row.Name));
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void Job08_GivesNamesTaxRatesAndColumnHeaders()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // Ann is an individual and gets "first last"; Staff is not and gets the company name,
            // although each has an "x" in the other field.
            Assert.Equal("Ann Lee", aRScanDB.GetEmployeeDisplayNameByEmployeeUID(Ann));
            Assert.Equal("Acme Staff", aRScanDB.GetEmployeeDisplayNameByEmployeeUID(Staff));
            Assert.Equal("Bob Smith", aRScanDB.GetCustomerDisplayNameByCustomerUID(Bob));
            Assert.Equal("Corner Store", aRScanDB.GetCustomerDisplayNameByCustomerUID(Store));
            // An unknown customer UID gives an empty name.
            Assert.Equal("", aRScanDB.GetCustomerDisplayNameByCustomerUID(Guid.NewGuid()));
            // Apple has UseDescription set, so its description is shown; Cable does not, so its
            // name is shown.
            Assert.Equal("Red apple", aRScanDB.GetItemDisplayNameByItemUID(Apple));
            Assert.Equal("Cable", aRScanDB.GetItemDisplayNameByItemUID(Cable));
            Assert.Equal(10m, aRScanDB.GetTaxRateByTaxUID(Gst));
            // Rebate is stored as rate 5 with IsRateNegative set, and it reads back as -5. An
            // unknown tax UID gives 0.
            Assert.Equal(-5m, aRScanDB.GetTaxRateByTaxUID(Rebate));
            Assert.Equal(0m, aRScanDB.GetTaxRateByTaxUID(Guid.NewGuid()));
            Assert.Equal("Colour", aRScanDB.GetColumnHeader("CustomList1_Label"));
            // No loaded item has a CustomList2_Label, because Add filled it with "", and the
            // header comes back as ".".
            Assert.Equal(".", aRScanDB.GetColumnHeader("CustomList2_Label"));
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void Job09_BuildsTheScannersDownloadFile()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            aRScanDB.UpdateParamsLastRefreshDate();
            ARScanDBCommon common = new ARScanDBCommon();
            List<BLProgressEventArgs> reports = new List<BLProgressEventArgs>();
            common.ReportProgress += e => reports.Add(e);

            // Copies the main file's params and lookups into a new download file and reports its
            // progress to the handler.
            Assert.True(common.CreateAndPopulateARScanDownloadDB(aRScanDB, new ARScanDBDownload(PathOf("ARScanDownload.sdf"))));
            // The download file is opened as an ARScanDB so that the same getters can read its
            // tables.
            ARScanDB download = new ARScanDB(PathOf("ARScanDownload.sdf"));
            Assert.Equal(Company, download.GetParams().Params.Single().Params_CompanyFileUID);
            Assert.Equal(Account, download.GetParams().Params[0].Params_DefaultStocktakeAccountUID);
            Assert.Equal(2, download.GetTaxCodes().TaxCodes.Count);
            // The header job is left out of the download file.
            Assert.Equal(new[] { Job }, download.GetJobs(false).Jobs.Select(row => row.UID));
            Assert.Equal(2, download.GetEmployees().Employees.Count);
            Assert.Equal(2, download.GetCustomers().Customers.Count);
            // D1 is missing even though inactive items are asked for, so inactive items are not
            // copied into the file.
            Assert.Equal(new[] { "A1", "B1", "C1", "E1" }, download.GetItems(Defines.enumItemType.ALLITEMS, true).Items.Select(row => row.Number));
            Assert.Equal(2, download.GetItemPriceMatrix().ItemPriceMatrix.Count);
            Assert.Equal(2, download.GetPaymentMethods().PaymentMethods.Count);
            Assert.Equal("File Created Ok", reports.Last().ProgressMessage);
            // Every report keeps Pos between 0 and Max.
            Assert.All(reports, e => Assert.InRange(e.Pos, 0, e.Max));
            Assert.Empty(Boxes);

            common.ReportProgress += e => e.Cancel = e.Caption == "Inserting Items";
            // Cancelling at the items step makes the build return false and leaves the download
            // file with empty params and tax code tables, both of which were copied before items.
            Assert.False(common.CreateAndPopulateARScanDownloadDB(aRScanDB, new ARScanDBDownload(PathOf("ARScanDownload.sdf"))));
            Assert.Equal(0, download.GetParams().Params.Count);
            Assert.Equal(0, download.GetTaxCodes().TaxCodes.Count);
        });
    }

    [Fact]
    public void Job10_ReadsTheScannersStocktakeFile()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // Scan 1 is good; scan 2 has an unknown item; scan 3 is Cable with barcode 000 instead
            // of 333; scan 4 is Bread with number X1 instead of B1; scan 5 is a good Eraser scan
            // at location 2.
            ARScanDBStocktake stocktake = Stocktake(ScanOf(1, Apple, "A1", "111", 1, 2m), ScanOf(2, Guid.NewGuid(), "Z9", "999", 1, 1m),
                ScanOf(3, Cable, "C1", "000", 1, 1m), ScanOf(4, Bread, "X1", "222", 1, 1m), ScanOf(5, Eraser, "E1", "555", 2, 4m));
            Assert.Equal(Company, stocktake.GetParams().Params[0].Params_CompanyFileUID);
            Assert.Equal(5, stocktake.GetScanned().Scanned.Count);
            DatasetARScanDBScanned scanned = null;
            // The raw scans are read unchecked, so all five IDs come back.
            Assert.True(aRScanDB.GetReceiveItemsScannedDataFromDB(stocktake, ref scanned));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, scanned.Scanned.Select(row => row.Scanned_ID).OrderBy(id => id));

            DatasetARScanDBScanTemp scanTemp = new DatasetARScanDBScanTemp();
            // Only scans 1 and 5 reach the temp dataset: scans 3 and 4 each differ from a real
            // item in one field only, yet both are rejected. Each of scans 2 to 4 shows one Error
            // box and a log entry.
            Assert.True(aRScanDB.AddScannedToMemScanTempDataset(stocktake, ref scanTemp));
            Assert.Equal(new[] { 1, 5 }, scanTemp.ScanTemp.Select(row => row.ScanTemp_ScannedID).OrderBy(id => id));
            DatasetARScanDBScanTemp.ScanTempRow apple = scanTemp.ScanTemp.Single(row => row.ScanTemp_ScannedID == 1);
            // The temp row takes its name and description from the item in the main file, not from
            // the scan.
            Assert.Equal("Apple", apple.ScanTemp_ItemName);
            Assert.Equal("Red apple", apple.ScanTemp_ItemDescription);
            Assert.Equal(2m, apple.ScanTemp_ScannedQuantity);
            Assert.Equal(new[] { "Error", "Error", "Error" }, Boxes);
            Assert.Contains("Item not found in Database", NewLog);
            Assert.Contains("Barcode Scanned: 000", NewLog);
            Assert.Contains("Item Number Scanned: X1", NewLog);
        });
    }

    [Fact]
    public void Job11_TurnsScansIntoCounts()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // Apple at location 1 is scanned with 3 and 2, plus a deleted scan of 100; Cable at
            // location 2 is scanned with 4.
            ARScanDBStocktake stocktake = Stocktake(ScanOf(1, Apple, "A1", "111", 1, 3m), ScanOf(2, Apple, "A1", "111", 1, 2m),
                ScanOf(3, Cable, "C1", "333", 2, 4m), ScanOf(4, Apple, "A1", "111", 1, 100m, deleted: true));
            Count(aRScanDB, stocktake);

            DataRow[] counted = aRScanDB.GetAllCountedData(true, false).CountedJoined.Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new object[] { Apple, Cable }, counted.Select(row => row["Counted_ItemUID"]));
            // Apple gives 3 + 2 = 5, with the deleted 100 ignored, and Cable gives 4.
            Assert.Equal(new object[] { 5m, 4m }, counted.Select(row => row["Counted_CountQty"]));
            // Counts take their account and job from the stocktake defaults set by NewMain.
            Assert.Equal(new object[] { Account, Account }, counted.Select(row => row["Counted_AccountUID"]));
            Assert.Equal(new object[] { Job, Job }, counted.Select(row => row["Counted_JobUID"]));
            bool error;
            // Lookup is by item and location: Apple is counted at location 1 but not at location
            // 2.
            Assert.True(aRScanDB.CountedRecExists(Apple, 1, out error));
            Assert.False(aRScanDB.CountedRecExists(Apple, 2, out error));
            Assert.False(error);

            Count(aRScanDB, stocktake);
            // Counting the same file again adds to the existing counts rather than replacing them:
            // 5 + 5 = 10 and 4 + 4 = 8.
            Assert.Equal(new object[] { 10m, 8m }, Column(aRScanDB.GetAllCountedData(true, false).CountedJoined, "Counted_CountQty"));
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void Job12_ReviewsEditsAndClearsTheCounts()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // Apple counted at 7 against 5 on hand is a variance; Cable counted at 4 against 4 on
            // hand is not.
            Count(aRScanDB, Stocktake(ScanOf(1, Apple, "A1", "111", 1, 7m), ScanOf(2, Cable, "C1", "333", 1, 4m)));
            Func<bool, bool, object[]> names = (countedOnly, variancesOnly) =>
                Column(aRScanDB.GetAllCountedData(countedOnly, variancesOnly).CountedJoined, "Name").ToArray();
            Assert.Equal(new object[] { "Apple", "Cable" }, names(true, false));
            Assert.Equal(new object[] { "Apple" }, names(true, true));
            // With countedOnly false, active inventoried items that have no count are added;
            // Eraser is the only one. Bread is not inventoried and D1 is inactive.
            Assert.Equal(new object[] { "Apple", "Cable", "Eraser" }, names(false, false));
            // Eraser shows a variance as an uncounted row at 0 against 3 on hand.
            Assert.Equal(new object[] { "Apple", "Eraser" }, names(false, true));
            Assert.Equal(0m, aRScanDB.GetAllCountedData(false, false).CountedJoined.Rows[2]["Counted_CountQty"]);

            // One edited dataset carries a delete of Apple, a change of Cable to 6 and a new
            // Eraser row at location 3. UpdateCountedData applies all three.
            DatasetARScanDBCountedJoined counts = aRScanDB.GetAllCountedData(true, false);
            counts.CountedJoined.Rows[0].Delete();
            counts.CountedJoined.Rows[1]["Counted_CountQty"] = 6m;
            Add(counts.CountedJoined, "Counted_ItemUID", Eraser, "Counted_LocationID", 3, "Counted_CountQty", 1m, "Counted_AccountUID", Account, "Counted_JobUID", Job);
            Assert.True(aRScanDB.UpdateCountedData(counts));
            DataTable saved = aRScanDB.GetAllCountedData(true, false).CountedJoined;
            Assert.Equal(new object[] { Cable, Eraser }, Column(saved, "Counted_ItemUID"));
            Assert.Equal(new object[] { 6m, 1m }, Column(saved, "Counted_CountQty"));

            Assert.True(aRScanDB.DeleteARScanCountData());
            Assert.Equal(0, aRScanDB.GetAllCountedData(true, false).CountedJoined.Count);
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void Job13_BuildsInventoryAdjustmentLinesFromScans()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            Guid account = Guid.NewGuid(), job = Guid.NewGuid();
            DatasetARScanDBAdjInvTemp adjInvTemp = new DatasetARScanDBAdjInvTemp();
            // Two Apple scans and one unknown item; the unknown scan gives no line.
            Assert.True(aRScanDB.AddScannedToMemAdjInvTempDataset(Stocktake(ScanOf(1, Apple, "A1", "111", 1, 4m),
                ScanOf(2, Apple, "A1", "111", 1, 2m), ScanOf(3, Guid.NewGuid(), "Z9", "999", 1, 1m)), account, job, ref adjInvTemp));

            DatasetARScanDBAdjInvTemp.AdjInvTempRow[] lines = adjInvTemp.AdjInvTemp.OrderBy(row => row.AdjInvTemp_ScannedID).ToArray();
            // Amount is quantity times Apple's average cost: 4 × 2.5 = 10 and 2 × 2.5 = 5.
            Assert.Equal(new[] { 10m, 5m }, lines.Select(row => row.AdjInvTemp_Amount));
            // The account and job passed in are set on every line, replacing the stocktake
            // defaults.
            Assert.All(lines, row => Assert.Equal(new object[] { account, job, 2.5m, "Apple" },
                new object[] { row.AdjInvTemp_AccountUID, row.AdjInvTemp_JobUID, row.AdjInvTemp_AverageCost, row.AdjInvTemp_ItemName }));
            Assert.NotEqual(lines[0].AdjInvTemp_RowUID, lines[1].AdjInvTemp_RowUID);
        });
    }

    [Fact]
    public void Job14_ReadsTheScannersSalesFile()
    {
        UI(() =>
        {
            Sale first = new Sale { ID = 1, CustomerUID = Bob };
            first.Lines.Add(new SaleLine { LineNb = 2, ItemUID = Bread, Quantity = 1, UnitPrice = 3 });
            first.Lines.Add(new SaleLine { LineNb = 1, ItemUID = Apple, Quantity = 2, UnitPrice = 4 });
            first.Lines.Add(new SaleLine { LineNb = 3, ItemUID = Cable, Quantity = 1, UnitPrice = 9, Deleted = true });
            first.Payments.Add(new Payment { LineNb = 2, PaymentMethodUID = Card, Amount = 5 });
            first.Payments.Add(new Payment { LineNb = 1, PaymentMethodUID = Cash, Amount = 6 });
            Sale voided = new Sale { ID = 2, CustomerUID = Store, Deleted = true };
            Sale last = new Sale { ID = 3, CustomerUID = Store };
            last.Lines.Add(new SaleLine { LineNb = 1, ItemUID = Eraser, Quantity = 4, UnitPrice = 1 });
            ARScanDBSales sales = Sales(last, voided, first);
            Assert.Equal(Company, sales.GetParams().Params[0].Params_CompanyFileUID);

            DatasetARScanDBSalesJoined joined = new DatasetARScanDBSalesJoined();
            // Filling the same dataset twice gives the same rows the second time, not doubled
            // rows.
            for (int call = 0; call < 2; call++)
            {
                Assert.True(sales.FillWithSales(ref joined));
                // Sales come back by ID, without the voided sale 2.
                Assert.Equal(new object[] { 1, 3 }, Column(joined.SalesMaster, "SaleMast_ID"));
                // Detail lines come back by sale and then by line number, and the deleted Cable
                // line is dropped.
                Assert.Equal(new object[] { Apple, Bread, Eraser }, Column(joined.SalesDetail, "SaleDet_ItemUID"));
                // Payments come back by line number: Cash 6 before Card 5.
                Assert.Equal(new object[] { 6m, 5m }, Column(joined.CustomerPayment, "CustPay_Amount"));
            }
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void Job15_LogsErrorsAndShowsSevereOnes()
    {
        UI(() =>
        {
            // A non-severe error is only logged; a severe one is logged and also shows an Error
            // box.
            ErrorLog.LogError("minor trouble", isSevere: false);
            Assert.Empty(Boxes);
            ErrorLog.LogError("major trouble", isSevere: true);
            Assert.Equal(new[] { "Error" }, Boxes);
            Assert.Contains("minor trouble", NewLog);
            Assert.Contains("major trouble", NewLog);
        });
    }
}
