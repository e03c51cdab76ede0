/*
 * Tests the error paths and ordering rules of ARScanDB and its stocktake and sales counterparts,
 * grouped into counting, items, settings and files. Each test runs its body through UI and usually
 * gets a fresh ARScanDB from NewMain. It drives one library call, then checks the return value,
 * what the database holds afterwards, the captions collected in Boxes and the text added to
 * NewLog.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using EvnoTia.ARScan.Data.ARScanDBLib;
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;
using Xunit;

/// <summary>
/// The rules and error paths that the jobs rest on, grouped by the part they belong to.
/// </summary>
public class RuleTests : LibraryTest
{
    // Counting

    [Fact]
    public void ProcessScanTempData_RollsBackTheWholeBatchWhenOneRowFails()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            DatasetARScanDBScanTemp scanTemp = new DatasetARScanDBScanTemp();
            aRScanDB.AddScannedToMemScanTempDataset(Stocktake(ScanOf(1, Apple, "A1", "111", 1, 3m), ScanOf(2, Cable, "C1", "333", 1, 1m)), ref scanTemp);
            // Blanking the quantity of scan 2 makes only the second of the two inserts fail. The
            // first row would already be written by then.
            scanTemp.ScanTemp.Single(row => row.ScanTemp_ScannedID == 2)["ScanTemp_ScannedQuantity"] = DBNull.Value;

            Assert.False(aRScanDB.ProcessScanTempData(scanTemp));
            // Zero counted rows proves that the good first row was rolled back along with the bad
            // one.
            Assert.Equal(0, aRScanDB.GetAllCountedData(true, false).CountedJoined.Count);
            Assert.Equal(new[] { "Error" }, Boxes);
            Assert.Contains("DoInsertOneCountedRec", NewLog);
        });
    }

    [Fact]
    public void UpdateCountedData_SavesDeletesBeforeInsertsSoARemovedAndReaddedKeyIsSaved()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            Count(aRScanDB, Stocktake(ScanOf(1, Apple, "A1", "111", 1, 7m)));
            DatasetARScanDBCountedJoined counts = aRScanDB.GetAllCountedData(true, false);
            // Deleting the only row and re-adding the same item and location key (Apple at
            // location 1) clashes with the old row if inserts are saved before deletes. The single
            // quantity of 2 afterwards shows the delete went first.
            counts.CountedJoined.Rows[0].Delete();
            Add(counts.CountedJoined, "Counted_ItemUID", Apple, "Counted_LocationID", 1, "Counted_CountQty", 2m);

            Assert.True(aRScanDB.UpdateCountedData(counts));
            Assert.Equal(new object[] { 2m }, Column(aRScanDB.GetAllCountedData(true, false).CountedJoined, "Counted_CountQty"));
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void UpdateCountedData_RollsBackOnErrorAndLogsTheDatabaseMessage()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            Count(aRScanDB, Stocktake(ScanOf(1, Apple, "A1", "111", 1, 7m)));
            DatasetARScanDBCountedJoined counts = aRScanDB.GetAllCountedData(true, false);
            // The update to 9 is valid on its own. The two identical Cable rows below make the
            // second insert break a UNIQUE constraint.
            counts.CountedJoined.Rows[0]["Counted_CountQty"] = 9m;
            Add(counts.CountedJoined, "Counted_ItemUID", Cable, "Counted_LocationID", 1, "Counted_CountQty", 1m);
            Add(counts.CountedJoined, "Counted_ItemUID", Cable, "Counted_LocationID", 1, "Counted_CountQty", 1m);

            Assert.False(aRScanDB.UpdateCountedData(counts));
            // Seeing 7 rather than 9 shows that the earlier, valid update was undone with the
            // failed insert.
            Assert.Equal(new object[] { 7m }, Column(aRScanDB.GetAllCountedData(true, false).CountedJoined, "Counted_CountQty"));
            Assert.Equal(new[] { "Error" }, Boxes);
            Assert.Contains("Error in ARScanDB UpdateCountedData: \n Error Code: ", NewLog);
            Assert.Contains("UNIQUE constraint failed", NewLog);
        });
    }

    // Items

    [Fact]
    public void GetItemByItemUID_RefusesAMissingUID()
    {
        UI(() =>
        {
            DatasetARScanDBItems.ItemsRow item;
            // A freshly generated GUID stands for an item the new database has no row for.
            Guid missing = Guid.NewGuid();
            Assert.False(NewMain().GetItemByItemUID(missing, out item));
            // On failure the out row is left null, so callers must check the return value before
            // using it.
            Assert.Null(item);
            Assert.Equal(new[] { "Error" }, Boxes);
            Assert.Contains("Item not found. ItemUID: " + missing, NewLog);
        });
    }

    // Settings and upgrades

    [Fact]
    public void CheckAndUpdateDB_LeavesAVersion2FileAlone()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            DatasetARScanDBParams settings = aRScanDB.GetParams();
            // Setting a known account first lets the test show that CheckAndUpdateDB keeps
            // existing settings when the file is already at version 2.
            settings.Params[0].Params_DefaultAdjustInventoryAccountUID = Account;
            aRScanDB.UpdateParams(settings);

            Assert.True(aRScanDB.CheckAndUpdateDB());
            Assert.Equal(Account, aRScanDB.GetParams().Params[0].Params_DefaultAdjustInventoryAccountUID);
            Assert.Equal(2, aRScanDB.GetCurrentDBVersion());
            Assert.Empty(Boxes);
        });
    }

    [Fact]
    public void GetAdjInvDefaultAccountJobUIDs_GivesFalseAndEmptyGuidsForNullColumns()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // Raw SQL against the file nulls only the job column, while the account column stays
            // as NewMain left it.
            Execute(PathOf("ARScan.sdf"), "UPDATE TblParams SET Params_DefaultAdjustInventoryJobUID = NULL");
            Guid account, job;
            Assert.False(aRScanDB.GetAdjInvDefaultAccountJobUIDs(out account, out job));
            // Both outs come back as Guid.Empty even though only the job column is null.
            Assert.Equal(new[] { Guid.Empty, Guid.Empty }, new[] { account, job });
            Assert.Equal(new[] { "Error" }, Boxes);
        });
    }

    // Files

    [Fact]
    public void DropAndRecreateARScanLookupTables_LogsAnAbsentTableWithoutABox()
    {
        UI(() =>
        {
            ARScanDB aRScanDB = NewMain();
            // Dropping TblAccounts beforehand makes the drop step meet an absent table.
            Execute(PathOf("ARScan.sdf"), "DROP TABLE TblAccounts");

            // The absent table is only logged. The method still succeeds and recreates the table
            // empty, as the zero account count shows.
            Assert.True(aRScanDB.DropAndRecreateARScanLookupTables());
            Assert.Empty(Boxes);
            Assert.Contains("DropTable(conn,txn): TblAccounts", NewLog);
            Assert.Equal(0, aRScanDB.GetAccounts(false).Accounts.Count);
        });
    }

    [Fact]
    public void MissingAndDamagedFiles_AreLoggedAndRefused()
    {
        UI(() =>
        {
            Assert.Null(new ARScanDB(PathOf("missing.sdf")).GetParams());
            Assert.Null(new ARScanDBStocktake(PathOf("missing.sdf")).GetScanned());
            // 4096 bytes of 'x' do not form a valid database file.
            File.WriteAllText(PathOf("damaged.sdf"), new string('x', 4096));
            Assert.False(new ARScanDBSales(PathOf("damaged.sdf")).VerifyAndRepairDB());
            DatasetARScanDBSalesJoined sales = new DatasetARScanDBSalesJoined();
            Assert.False(new ARScanDBSales(PathOf("damaged.sdf")).FillWithSales(ref sales));
            // The four failing calls above leave four Error captions in total.
            Assert.Equal(new[] { "Error", "Error", "Error", "Error" }, Boxes);
            Assert.Contains("Error in ARScanDB GetParams", NewLog);
            Assert.Contains("Failed to Repair Database", NewLog);
        });
    }
}
