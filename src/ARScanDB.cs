/*
 * Provides the application's data access over one SQL Server Compact database file whose path is
 * held per instance. It creates the file and its tables, upgrades the schema by a version number
 * stored in TblParams, verifies and repairs the file, and reads lookup tables into typed datasets.
 * Most operations open their own short-lived connection built by GetConnectionString. The
 * scan-processing helpers instead share a caller's connection and transaction, so a batch of
 * counts commits or rolls back as one. Scanned rows from an ARScanDBStocktake become in-memory
 * ScanTemp or AdjInvTemp rows enriched from TblItems, and ScanTemp rows are folded into TblCounted
 * by summing quantities per item and location. The params methods read row 0 of TblParams, so the
 * database must have been created through CreateDatabase, which inserts that row, before they are
 * used.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;

using EvnoTia.Common;
using EvnoTia.ARScan.Common;
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;

namespace EvnoTia.ARScan.Data.ARScanDBLib
{
    /// <summary>
    /// Holds no open connection between calls. Each method builds a new connection from the stored
    /// path, or works on one passed in by the caller, so an instance can be kept for the life of
    /// the program and pointed at another file through the property.
    /// </summary>
    public class ARScanDB
    {
        /// <summary>
        /// Full path of the database file. The connection string, the existence check and the file
        /// deletion all read this field at call time, so assigning the property redirects every
        /// later call without any reopening.
        /// </summary>
        private string aRScanDBPathAndFilename;
        /// <summary>
        /// Shared helper that supplies the CREATE TABLE logic for the lookup tables and TblParams,
        /// runs single statements through DoOneCommand, and formats SqlCeException details for the
        /// error log.
        /// </summary>
        private ARScanDBCommon aRScanDBCommon;

        /// <summary>
        /// Only stores the path and creates the helper. The file is not touched here; it is created
        /// only through CheckDBExistsAndCreateIfNot and checked only when a later method opens a
        /// connection.
        /// </summary>
        public ARScanDB(string ARScanDBPathAndFilename)
        {
            this.aRScanDBPathAndFilename = ARScanDBPathAndFilename;
            this.aRScanDBCommon = new ARScanDBCommon();
        }

        public string ARScanDBPathAndFilename
        {
            get { return aRScanDBPathAndFilename; }
            set { aRScanDBPathAndFilename = value; }
        }

        /// <summary>
        /// Builds the connection string from the current path and a fixed password, with Persist
        /// Security Info off. Every connection, the engine used for verify and repair, and the
        /// engine used for creation all go through here, so the path and password always match
        /// between creating the file and opening it.
        /// </summary>
        private string GetConnectionString()
        {
            return string.Format("Data Source={0};PWD={1};Persist Security Info=False;", aRScanDBPathAndFilename, "YOUR_DATABASE_PASSWORD");
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket inside it, so the name
        /// is read as one identifier. For example "a]b" becomes "[a]]b]", and a null name becomes
        /// "[]".
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return "[" + (identifier ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns a connection that is not yet open. The caller must call Open and dispose it. If
        /// constructing the connection throws, the error is logged and null is returned instead of
        /// an exception.
        /// </summary>
        public SqlCeConnection GetSQLCeConnection()
        {
            try
            {
                return new SqlCeConnection(this.GetConnectionString());
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDB GetSQLCeConnection: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return null;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDB GetSQLCeConnection: " + exp.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Reports whether the file can be opened with the current path and password. Opening is
        /// the whole test: success returns true, any exception is logged and gives false, and the
        /// using block disposes the connection on both paths.
        /// </summary>
        public bool TestConnection()
        {
            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(this.GetConnectionString()))
            {
                try
                {
                    sqlCeConnection.Open();
                    sqlCeConnection.Close();
                    return true;
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDB GetSQLCeConnection: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return false;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDB GetSQLCeConnection: " + exp.Message, true);
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the SQL Server Compact engine to check the file's internal consistency. When the
        /// check fails, it repairs the file and keeps every row that can still be read. A message
        /// box reports either outcome, so this must run on a UI thread. The method returns true
        /// after a successful verify and also after a repair. It returns false only when Verify or
        /// Repair throws.
        /// </summary>
        public bool VerifyAndRepairDB()
        {
            try
            {
                using (SqlCeEngine en = new SqlCeEngine(GetConnectionString()))
                {
                    if (!en.Verify())
                    {
                        // RecoverAllPossibleRows keeps whatever rows survive rather than dropping
                        // whole damaged pages, so after a repair some rows may be gone and the
                        // user should still re-check the data.
                        en.Repair(null, RepairOption.RecoverAllPossibleRows);
                        MessageBox.Show("ARScan Database Repaired", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        MessageBox.Show("ARScan Database Verified Ok", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                    }
                }

                return true;
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDB VerifyAndRepairDB: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDB VerifyAndRepairDB: " + exp.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Removes the database file at the stored path if it is there. It returns true both when
        /// the file was deleted and when there was no file, and false only when the delete throws,
        /// for example because the file is locked by an open connection.
        /// </summary>
        private bool DeleteDatabaseFile()
        {
            // if 'aRScanDBPathAndFilename' exists delete it 

            try
            {
                if (File.Exists(aRScanDBPathAndFilename))
                {
                    File.Delete(aRScanDBPathAndFilename);
                }
                return true;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Failed to delete Database: " + aRScanDBPathAndFilename + "  " + exp.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Inserts the single TblParams row on a connection the caller has already opened. The row
        /// is written without a transaction, so a failure leaves TblParams empty. CreateDatabase
        /// stops at that point because it chains on this method's result.
        /// </summary>
        public bool DoCreateTheParamsRec(SqlCeConnection sqlCeConnection, Guid CompanyFileUID, string CompanyFileName)
        {
            try
            {
                SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                sqlCeCommand.CommandText = @"
                    INSERT INTO [TblParams]
                               ([Params_ID]
                               ,[Params_ARScanDBVersion]
                               ,[Params_LastDataRefreshDate]
                               ,[Params_CompanyFileUID] 
                               ,[Params_CompanyFileName]
                               ,[Params_DefaultStocktakeAccountUID]
                               ,[Params_DefaultStocktakeJobUID]
                               ,[Params_DefaultAdjustInventoryAccountUID]
                               ,[Params_DefaultAdjustInventoryJobUID])
                         VALUES
                               (@Params_ID
                               ,@Params_ARScanDBVersion
                               ,@Params_LastDataRefreshDate
                               ,@Params_CompanyFileUID
                               ,@Params_CompanyFileName 
                               ,@Params_DefaultStocktakeAccountUID
                               ,@Params_DefaultStocktakeJobUID
                               ,@Params_DefaultAdjustInventoryAccountUID
                               ,@Params_DefaultAdjustInventoryJobUID)
                    ";
                sqlCeCommand.Parameters.Add("Params_ID", SqlDbType.Int);
                sqlCeCommand.Parameters.Add("Params_ARScanDBVersion", SqlDbType.Int);
                sqlCeCommand.Parameters.Add("Params_LastDataRefreshDate", SqlDbType.DateTime);
                sqlCeCommand.Parameters.Add("Params_CompanyFileUID", SqlDbType.UniqueIdentifier);
                sqlCeCommand.Parameters.Add("Params_CompanyFileName", SqlDbType.NVarChar);
                sqlCeCommand.Parameters.Add("Params_DefaultStocktakeAccountUID", SqlDbType.UniqueIdentifier);
                sqlCeCommand.Parameters.Add("Params_DefaultStocktakeJobUID", SqlDbType.UniqueIdentifier);
                sqlCeCommand.Parameters.Add("Params_DefaultAdjustInventoryAccountUID", SqlDbType.UniqueIdentifier);
                sqlCeCommand.Parameters.Add("Params_DefaultAdjustInventoryJobUID", SqlDbType.UniqueIdentifier);

                // The parameters are declared with their types before Prepare, and their values
                // are filled in only afterwards, so the prepared statement is compiled against
                // those column types.
                sqlCeCommand.Prepare();
                // ID 1 is the key that UpdateParams and UpdateParamsLastRefreshDate filter on with
                // WHERE Params_ID = 1. A row with any other ID would never be updated by those
                // methods.
                sqlCeCommand.Parameters["@Params_ID"].Value = 1;
                // Version 2 is the highest level CheckAndUpdateDB knows. A freshly created file
                // therefore skips the CurrentDBVersion < 2 upgrade branch, which would otherwise
                // try to add columns that CreateTblParams already created.
                sqlCeCommand.Parameters["@Params_ARScanDBVersion"].Value = 2;
                // The refresh date starts out null, so GetParamsLastDataRefreshDateStr reports
                // "Not performed" until UpdateParamsLastRefreshDate stamps the row.
                sqlCeCommand.Parameters["@Params_LastDataRefreshDate"].Value = DBNull.Value;
                sqlCeCommand.Parameters["@Params_CompanyFileUID"].Value = CompanyFileUID;
                sqlCeCommand.Parameters["@Params_CompanyFileName"].Value = CompanyFileName;
                // All four default account and job UIDs start as Guid.Empty. Because of this,
                // CheckParamsDefaultStocktakeAccountSet and
                // CheckParamsDefaultAdjustInventoryAccountSet return false until a user saves real
                // defaults through UpdateParams.
                sqlCeCommand.Parameters["@Params_DefaultStocktakeAccountUID"].Value = Guid.Empty;
                sqlCeCommand.Parameters["@Params_DefaultStocktakeJobUID"].Value = Guid.Empty;
                sqlCeCommand.Parameters["@Params_DefaultAdjustInventoryAccountUID"].Value = Guid.Empty;
                sqlCeCommand.Parameters["@Params_DefaultAdjustInventoryJobUID"].Value = Guid.Empty;
                sqlCeCommand.ExecuteNonQuery();

                return true;
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Error in ARScanDB DoInsertTheParamsRec: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Error in ARScanDB DoInsertTheParamsRec: " + exp.Message, true);
                return false;
            }
        }


        /// <summary>
        /// Loads every TblParams row into a typed dataset on a connection of its own. Callers
        /// throughout the class use Params[0], which relies on the single row inserted at creation.
        /// On any exception the error is logged and null is returned.
        /// </summary>
        public DatasetARScanDBParams GetParams()
        {
            string selectStr = "SELECT * FROM TblParams";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    // The wait cursor is shown only while the query runs. The finally block
                    // restores the default cursor on success, on failure, and when the return
                    // value leaves the try block.
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBParams datasetARScanDBParams = new DatasetARScanDBParams();
                        // Fill opens nothing itself here, because the connection was opened just
                        // above. It adds the rows to the typed Params table, whose column types
                        // give the Is...Null helpers and typed properties used by the callers.
                        sqlCeDataAdapter.Fill(datasetARScanDBParams.Params);

                        return datasetARScanDBParams;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetParams: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetParams: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Returns null when the column holds DBNull, for example on a newly created file.
        /// Otherwise it returns the stored timestamp from the first params row.
        /// </summary>
        public DateTime? GetParamsLastDataRefreshDate()
        {
            DatasetARScanDBParams datasetARScanDBParams = GetParams();

            if (datasetARScanDBParams.Params[0].IsParams_LastDataRefreshDateNull())
            {
                return null;
            }
            else
            {
                return datasetARScanDBParams.Params[0].Params_LastDataRefreshDate;
            }
        }

        /// <summary>
        /// Turns the refresh date into display text. Null becomes "Not performed". Any other value
        /// is formatted with the "f" pattern, which gives the long date plus short time in the
        /// current culture.
        /// </summary>
        public string GetParamsLastDataRefreshDateStr()
        {
            DateTime? LastDataRefreshDate = GetParamsLastDataRefreshDate();

            if (LastDataRefreshDate == null)
            {
                return "Not performed";
            }
            else
            {
                return ((DateTime)LastDataRefreshDate).ToString("f");
            }
        }

        /// <summary>
        /// A null version column is reported as 0. CheckAndUpdateDB treats 0 as a damaged file
        /// rather than as a very old version, so nothing can be upgraded from it.
        /// </summary>
        public int GetCurrentDBVersion()
        {
            DatasetARScanDBParams datasetARScanDBParams = GetParams();

            if (datasetARScanDBParams.Params[0].IsParams_ARScanDBVersionNull())
            {
                return 0;
            }
            else
            {
                return datasetARScanDBParams.Params[0].Params_ARScanDBVersion;
            }
        }
        
        /// <summary>
        /// Changing the property on the fetched row marks that row Modified, which is what
        /// UpdateParams selects with DataViewRowState.ModifiedCurrent. For example,
        /// SetCurrentDBVersion(3) sends one UPDATE for Params_ID 1 that writes 3 and rewrites the
        /// other five settable columns with the values just read. The result is UpdateParams'
        /// success flag.
        /// </summary>
        public bool SetCurrentDBVersion(int NewDBVerNo)
        {
            DatasetARScanDBParams datasetARScanDBParams = GetParams();
            
            datasetARScanDBParams.Params[0].Params_ARScanDBVersion = NewDBVerNo;
            
            return UpdateParams(datasetARScanDBParams);
        }

        /// <summary>
        /// Returns the default account and job used for inventory adjustments through out
        /// parameters. The bool result tells whether the read worked.
        /// </summary>
        public bool GetAdjInvDefaultAccountJobUIDs(out Guid DefAdjInvAccountUID, out Guid DefAdjInvJobUID)
        {
            // Both outputs are set before the try block, so on any failure the caller receives
            // Guid.Empty for each along with false, never an unassigned value.
            DefAdjInvAccountUID = Guid.Empty;
            DefAdjInvJobUID = Guid.Empty;

            try
            {
                DatasetARScanDBParams datasetARScanDBParams = GetParams();
                DefAdjInvAccountUID = datasetARScanDBParams.Params[0].Params_DefaultAdjustInventoryAccountUID;
                DefAdjInvJobUID = datasetARScanDBParams.Params[0].Params_DefaultAdjustInventoryJobUID;                
                return true;
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Error in ARScanDB GetAdjInvDefaultAccountJobUIDs: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Error in ARScanDB GetAdjInvDefaultAccountJobUIDs: " + exp.Message, true);
                return false;
            }
        }

               
        /// <summary>
        /// Saves every Modified row of the given params table into the single stored row, inside
        /// one transaction. It returns true after the commit, and false after rolling back and
        /// logging on any exception.
        /// </summary>
        public bool UpdateParams(DatasetARScanDBParams datasetChangedParams)
        {
            String updateStr;

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                sqlCeConnection.Open();
                // The transaction is started before the try block. A failure while opening the
                // connection or beginning the transaction therefore propagates to the caller
                // instead of being logged and turned into false.
                SqlCeTransaction sqlCeTransaction = sqlCeConnection.BeginTransaction();

                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // The select text only gives the adapter a connection and a source table.
                    // Update never runs it; only the UpdateCommand built below is executed.
                    SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter("SELECT * FROM TblParams", sqlCeConnection);

                    // The WHERE clause is fixed to Params_ID = 1, so each Modified row in the
                    // passed table is written to that one stored row. The company file UID and
                    // name are not in the SET list, so they keep the values set at creation.
                    updateStr = @"
                        UPDATE TblParams 
                        SET Params_ARScanDBVersion = @Params_ARScanDBVersion
                        ,Params_LastDataRefreshDate = @Params_LastDataRefreshDate 
                        ,Params_DefaultStocktakeAccountUID = @Params_DefaultStocktakeAccountUID 
                        ,Params_DefaultStocktakeJobUID = @Params_DefaultStocktakeJobUID 
                        ,Params_DefaultAdjustInventoryAccountUID = @Params_DefaultAdjustInventoryAccountUID 
                        ,Params_DefaultAdjustInventoryJobUID = @Params_DefaultAdjustInventoryJobUID 
                        WHERE Params_ID = 1
                        ";

                    sqlCeDataAdapter.UpdateCommand = new SqlCeCommand(updateStr, sqlCeConnection);
                    sqlCeDataAdapter.UpdateCommand.Transaction = sqlCeTransaction;
                    // Each parameter takes its value from the named source column of the row being
                    // updated. By default that is the current version, so the edited values are
                    // the ones written.
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Params_ARScanDBVersion", SqlDbType.Int, 4, "Params_ARScanDBVersion");
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Params_LastDataRefreshDate", SqlDbType.DateTime, 8, "Params_LastDataRefreshDate");
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Params_DefaultStocktakeAccountUID", SqlDbType.UniqueIdentifier, 16, "Params_DefaultStocktakeAccountUID");
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Params_DefaultStocktakeJobUID", SqlDbType.UniqueIdentifier, 16, "Params_DefaultStocktakeJobUID");
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Params_DefaultAdjustInventoryAccountUID", SqlDbType.UniqueIdentifier, 16, "Params_DefaultAdjustInventoryAccountUID");
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Params_DefaultAdjustInventoryJobUID", SqlDbType.UniqueIdentifier, 16, "Params_DefaultAdjustInventoryJobUID");
                    // Only ModifiedCurrent rows are passed in. Added or Deleted rows in the
                    // dataset are ignored, so this method can never insert or delete a params row.
                    sqlCeDataAdapter.Update(datasetChangedParams.Params.Select(null, null, DataViewRowState.ModifiedCurrent));
                    // The transaction is committed only after Update has written every Modified
                    // row, so a failure partway leaves the stored row unchanged after the rollback
                    // below.
                    sqlCeTransaction.Commit();
                    return true;
                }
                catch (SqlCeException SqlExp)
                {
                    // The rollback runs before logging, so the stored row is restored even if
                    // building the log message throws.
                    sqlCeTransaction.Rollback();
                    ErrorLog.LogError("Error in ARScanDB UpdateParams: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return false;
                }
                catch (Exception exp)
                {
                    sqlCeTransaction.Rollback();
                    ErrorLog.LogError("Error in ARScanDB UpdateParams: " + exp.Message, true);
                    return false;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        
        /// <summary>
        /// Stamps the params row's refresh date with the current local time in one autocommitted
        /// statement, with no transaction. It returns false and logs if the command fails.
        /// </summary>
        public bool UpdateParamsLastRefreshDate()
        {
            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                sqlCeConnection.Open();

                try
                {
                    SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                    sqlCeCommand.CommandText = "UPDATE TblParams SET Params_LastDataRefreshDate = @Params_LastDataRefreshDate WHERE Params_ID = 1";
                    sqlCeCommand.Parameters.Add("Params_LastDataRefreshDate", SqlDbType.DateTime);

                    sqlCeCommand.Prepare();
                    // DateTime.Now is local time, so the stored value and the "f" text built from
                    // it follow the machine's time zone.
                    sqlCeCommand.Parameters["@Params_LastDataRefreshDate"].Value = DateTime.Now;
                    sqlCeCommand.ExecuteNonQuery();

                    return true;
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB UpdateParamsLastRefreshDate: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return false;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB UpdateParamsLastRefreshDate: " + exp.Message, true);
                    return false;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        
        /// <summary>
        /// True once a real default stocktake account is saved. Guid.Empty, the value written at
        /// creation, counts as not set.
        /// </summary>
        public bool CheckParamsDefaultStocktakeAccountSet()
        {
            DatasetARScanDBParams datasetARScanDBParams = GetParams();

            return (datasetARScanDBParams.Params[0].Params_DefaultStocktakeAccountUID != Guid.Empty);
        }

        /// <summary>
        /// Same test as the stocktake check, applied to the default inventory adjustment account.
        /// Guid.Empty counts as not set.
        /// </summary>
        public bool CheckParamsDefaultAdjustInventoryAccountSet()
        {
            DatasetARScanDBParams datasetARScanDBParams = GetParams();

            return (datasetARScanDBParams.Params[0].Params_DefaultAdjustInventoryAccountUID != Guid.Empty);
        }

        /// <summary>
        /// Creates TblCounted and then its index, stopping at the first failure. The table is
        /// defined here rather than in the shared helper, and only CreateDatabase calls this
        /// method, so DropAndRecreateARScanLookupTables never recreates or clears counts.
        /// </summary>
        private bool CreateTblCounted(SqlCeConnection sqlCeConnection)
        {
            // numeric(20,6) holds up to 14 digits before the decimal point and 6 after, so a count
            // such as 12.5 is stored exactly. The location ID is required, while the item, account
            // and job UIDs may be null.
            string SQLCeStr = @"
                CREATE TABLE [TblCounted] (
                  [Counted_ItemUID] uniqueidentifier NULL
                , [Counted_LocationID] int NOT NULL
                , [Counted_CountQty] numeric(20,6) NOT NULL
                , [Counted_AccountUID] uniqueidentifier NULL
                , [Counted_JobUID] uniqueidentifier NULL
                )";

            if (!aRScanDBCommon.DoOneCommand("CreateTblCounted Tbl", SQLCeStr, sqlCeConnection))
                return false;

            // The unique index allows only one row per item and location pair.
            // DoUpdateOneCountedRec adds to that single row, and CountedRecExists treats a count
            // above 1 as an error.
            if (!aRScanDBCommon.DoOneCommand("CreateTblCounted Idx 1", @"CREATE UNIQUE INDEX [PK_TblCounted] ON [TblCounted] ([Counted_ItemUID] ASC,[Counted_LocationID] ASC)", sqlCeConnection))
                return false;

            return true;
        }
        
        /// <summary>
        /// Creates an empty database file at the stored path and then builds every table on one
        /// connection. Each step runs only if every earlier step succeeded, and the final status is
        /// returned.
        /// </summary>
        private bool CreateDatabase(Guid CompanyFileUID, string CompanyFileName)
        {
            try
            {
                using (SqlCeEngine en = new SqlCeEngine(GetConnectionString()))
                {
                    // The engine is disposed before the connection below opens, so the file is not
                    // held by two objects at once.
                    en.CreateDatabase();
                }

                // Stat carries success down the chain. The first false skips every later step and
                // becomes the return value.
                bool Stat;

                using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
                {
                    try
                    {
                        sqlCeConnection.Open();

                        // TblParams and its single row come first, because the rest of the class
                        // reads Params[0] and the version check depends on that row.
                        Stat = aRScanDBCommon.CreateTblParams(sqlCeConnection);
                        if (Stat)
                            Stat = DoCreateTheParamsRec(sqlCeConnection, CompanyFileUID, CompanyFileName);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblAccounts(sqlCeConnection);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblTaxCodes(sqlCeConnection);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblJobs(sqlCeConnection);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblEmployees(sqlCeConnection);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblCustomers(sqlCeConnection);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblItems(sqlCeConnection);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblItemPriceMatrix(sqlCeConnection);

                        if (Stat)
                            Stat = aRScanDBCommon.CreateTblPaymentMethods(sqlCeConnection);

                        // TblCounted is created last and by this class. A failure here returns
                        // false after all the lookup tables already exist in the new file.
                        if (Stat)
                            Stat = this.CreateTblCounted(sqlCeConnection);

                        return Stat;
                    }
                    catch (SqlCeException SqlExp)
                    {
                        // This inner handler covers opening the connection and building the
                        // tables. The outer handlers below cover creating the file itself, so the
                        // logged text says either "Open" or "Create".
                        ErrorLog.LogError("Failed to Open Database \nError in ARScanDB CreateDatabase: " + aRScanDBPathAndFilename + "  " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                        return false;
                    }
                    catch (Exception exp)
                    {
                        ErrorLog.LogError("Failed to Open Database \nError in ARScanDB CreateDatabase: " + aRScanDBPathAndFilename + "  " + exp.Message, true);
                        return false;
                    }
                }
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Failed to Create Database \nError in ARScanDB CreateDatabase: " + aRScanDBPathAndFilename + "  " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Failed to Create Database \nError in ARScanDB CreateDatabase: " + aRScanDBPathAndFilename + "  " + exp.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Acts only on a missing file. A file that already exists is left as it is, whatever its
        /// contents; schema upgrades for existing files are done separately by CheckAndUpdateDB.
        /// </summary>
        public void CheckDBExistsAndCreateIfNot(Guid CompanyFileUID, string CompanyFileName)
        {
            // Check to see if database file aRScanDBPathAndFilename exists
            //   - If it exists don't do anything more
            //   - If it does not exist call CreateDatabase to create

            if (!File.Exists(aRScanDBPathAndFilename))
            {
                // The message box is modal, so creation waits until the user dismisses it. This
                // requires a UI thread.
                MessageBox.Show("The ARScan database file does not exist. Creating a new one",
                    "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);

                CreateDatabase(CompanyFileUID, CompanyFileName);
            }
        }

        /// <summary>
        /// Upgrades the schema step by step according to the version stored in TblParams. It
        /// returns false when the version is 0 or when any upgrade statement fails. An unchanged
        /// current version returns true without running any statement.
        /// </summary>
        public bool CheckAndUpdateDB()
        {
            int CurrentDBVersion;

            CurrentDBVersion = GetCurrentDBVersion();

            // A version of 0 comes from a null version column (see GetCurrentDBVersion), which no
            // upgrade step handles. The user is shown an error, the problem is logged, and the
            // method stops.
            if (CurrentDBVersion == 0)
            {
                MessageBox.Show("Error in ARScan database file - DB Version is 0",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1);
                ErrorLog.LogError("Error in ARScan database file - DB Version is 0: " + aRScanDBPathAndFilename, true);
                return false;
            }

            // The upgrade statements run on one connection without a transaction. Each
            // DoOneCommand call is applied on its own.
            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                sqlCeConnection.Open();

                // The steps are ordered by version. A version 1 file gets the two new columns and
                // is then marked 2, while a version 2 file skips this block entirely.
                if (CurrentDBVersion < 2)
                {
                    string SQLCeStr = @"
                        ALTER TABLE [TblParams] ADD 
                        [Params_DefaultAdjustInventoryAccountUID] uniqueidentifier NULL,
                        [Params_DefaultAdjustInventoryJobUID] uniqueidentifier NULL
                        ";                        

                    if (!aRScanDBCommon.DoOneCommand("CheckAndUpdateDB V2 add fields to TblParams", SQLCeStr, sqlCeConnection))
                        return false;

                    // Sets the version and fills the two new nullable columns with a zero
                    // uniqueidentifier, the same as Guid.Empty. The upgraded row then matches what
                    // DoCreateTheParamsRec writes for a new file, and the typed reads in
                    // GetAdjInvDefaultAccountJobUIDs find a value instead of DBNull.
                    SQLCeStr = @"
                        UPDATE TblParams 
                        SET Params_ARScanDBVersion = 2,
                            Params_DefaultAdjustInventoryAccountUID = cast(cast(0 as binary) as uniqueidentifier), 
                            Params_DefaultAdjustInventoryJobUID = cast(cast(0 as binary) as uniqueidentifier)
                        WHERE Params_ID = 1
                        ";
                    if (!aRScanDBCommon.DoOneCommand("CheckAndUpdateDB V2 Params_ARScanDBVersion", SQLCeStr, sqlCeConnection))
                        return false;
                }

                // When adding new DB version alter table or whatever is needed for the
                // new DB version and then update Params_ARScanDBVersion
            }

            return true;
        }


        /// <summary>
        /// Drops one table on an open connection with no transaction. The table name is placed into
        /// the statement text as given. A failure, such as the table not existing, is logged and
        /// reported as false.
        /// </summary>
        private bool DropTable(SqlCeConnection sqlCeConnection, string tableName)
        {
            string SQLCeStr = "DROP TABLE " + tableName;

            try
            {
                DbCommand dbCommand = sqlCeConnection.CreateCommand();
                dbCommand.CommandText = SQLCeStr;
                dbCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Error in ARScanDB DropTable(conn,txn): " + tableName + "  " + aRScanDBCommon.GetDBErrorString(SqlExp), false);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Error in ARScanDB DropTable(conn,txn): " + tableName + "  " + exp.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Replaces the eight lookup tables with empty ones that have the same definitions.
        /// TblParams and TblCounted are not touched, so settings and counts survive a refresh of
        /// the lookup data.
        /// </summary>
        public bool DropAndRecreateARScanLookupTables()
        {
            bool Stat = true;

            using (SqlCeConnection sqlCeConnection = GetSQLCeConnection())
            {
                if (Stat)
                    sqlCeConnection.Open();

                // The results of the drops are ignored. A table that is already missing therefore
                // does not stop the recreation steps that follow.
                DropTable(sqlCeConnection, "TblAccounts");
                DropTable(sqlCeConnection, "TblTaxCodes");
                DropTable(sqlCeConnection, "TblJobs");
                DropTable(sqlCeConnection, "TblEmployees");
                DropTable(sqlCeConnection, "TblCustomers");
                DropTable(sqlCeConnection, "TblItems");
                DropTable(sqlCeConnection, "TblItemPriceMatrix");
                DropTable(sqlCeConnection, "TblPaymentMethods");

                // The creates are chained, so the first failure skips the rest and becomes the
                // return value. In that case some lookup tables may exist and others may not.
                if (Stat)
                    Stat = aRScanDBCommon.CreateTblAccounts(sqlCeConnection);

                if (Stat)
                    Stat = aRScanDBCommon.CreateTblTaxCodes(sqlCeConnection);

                if (Stat)
                    Stat = aRScanDBCommon.CreateTblJobs(sqlCeConnection);

                if (Stat)
                    Stat = aRScanDBCommon.CreateTblEmployees(sqlCeConnection);

                if (Stat)
                    Stat = aRScanDBCommon.CreateTblCustomers(sqlCeConnection);

                if (Stat)
                    Stat = aRScanDBCommon.CreateTblItems(sqlCeConnection);

                if (Stat)
                    Stat = aRScanDBCommon.CreateTblItemPriceMatrix(sqlCeConnection);

                if (Stat)
                    Stat = aRScanDBCommon.CreateTblPaymentMethods(sqlCeConnection);
            }

            return Stat;
        }

        /// <summary>
        /// Builds a TblItems query from the item-type filter, an optional active-only filter, and
        /// ordering by Number. It returns the filled dataset, or null after logging an error.
        /// </summary>
        public DatasetARScanDBItems GetItems(Defines.enumItemType ItemType, bool ShowInactive)
        {
            string selectStr = @"
                SELECT *
                FROM TblItems
                ";

            switch (ItemType)
            {
                // A row passes this filter when IsSold is 0 or 1 alike, so this case screens far
                // less than PRODUCTITEM, which keeps only IsSold = 1.
                case Defines.enumItemType.SERVICEORPRODUCTITEM: selectStr = selectStr + "WHERE IsSold > -1 "; break;
                case Defines.enumItemType.PRODUCTITEM: selectStr = selectStr + "WHERE IsSold = 1 "; break;
                case Defines.enumItemType.PURCHASEITEM: selectStr = selectStr + "WHERE IsBought = 1 "; break;
                case Defines.enumItemType.INVENTORIEDITEM: selectStr = selectStr + "WHERE IsInventoried = 1 "; break;
                // ALLITEMS and any unlisted value add no WHERE clause. The active filter that
                // follows then has to start the clause itself.
                case Defines.enumItemType.ALLITEMS: break;
                default: break;
            }

            // The active filter joins the item-type filter with AND, or starts the WHERE itself
            // when the item type adds none (ALLITEMS).
            if (!ShowInactive)
                selectStr = selectStr + (selectStr.Contains("WHERE") ? "AND" : "WHERE") + " IsActive = 1 ";

            // ORDER BY is added only after every filter. For example, PRODUCTITEM with
            // ShowInactive false gives "... WHERE IsSold = 1 AND IsActive = 1 ORDER BY Number".
            selectStr = selectStr + "ORDER BY Number";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBItems datasetARScanDBItems = new DatasetARScanDBItems();
                        sqlCeDataAdapter.Fill(datasetARScanDBItems.Items);

                        return datasetARScanDBItems;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItems: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItems: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Looks up active items by exact barcode through a parameter. The result may hold no rows
        /// or several, and the caller has to check the count. It returns null only when the query
        /// fails.
        /// </summary>
        public DatasetARScanDBItems GetItemsByBarcode(string InBarcode)
        {
            string selectStr = @"
                SELECT *
                FROM TblItems
                WHERE Barcode = @Barcode
                AND IsActive = 1 
                ";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;
                        // Passing the barcode as a parameter keeps scanned text out of the SQL
                        // text, so characters such as quotes in a barcode cannot change the query.
                        sqlCeCommand.Parameters.AddWithValue("Barcode", InBarcode);

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBItems datasetARScanDBItems = new DatasetARScanDBItems();
                        sqlCeDataAdapter.Fill(datasetARScanDBItems.Items);

                        return datasetARScanDBItems;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemsByBarcode: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemsByBarcode: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Loads the whole price matrix ordered by item and then by QuantityOver. Each item's price
        /// breaks therefore appear together in ascending quantity order.
        /// </summary>
        public DatasetARScanDBItemPriceMatrix GetItemPriceMatrix()
        {
            string selectStr = @"
                SELECT *
                FROM TblItemPriceMatrix
                ORDER BY ItemUID, QuantityOver
                ";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBItemPriceMatrix datasetARScanDBItemPriceMatrix = new DatasetARScanDBItemPriceMatrix();
                        sqlCeDataAdapter.Fill(datasetARScanDBItemPriceMatrix.ItemPriceMatrix);

                        return datasetARScanDBItemPriceMatrix;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemPriceMatrix: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemPriceMatrix: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }


        /// <summary>
        /// Loads the price breaks of one item, in ascending QuantityOver. An item with no breaks
        /// gives an empty table, not null.
        /// </summary>
        public DatasetARScanDBItemPriceMatrix GetItemPriceMatrixByItemUID(Guid ItemUID)
        {
            string selectStr = @"
                SELECT *
                FROM TblItemPriceMatrix
                WHERE ItemUID = @ItemUID
                ORDER BY ItemUID, QuantityOver
                ";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;
                        sqlCeCommand.Parameters.AddWithValue("ItemUID", ItemUID);

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBItemPriceMatrix datasetARScanDBItemPriceMatrix = new DatasetARScanDBItemPriceMatrix();
                        sqlCeDataAdapter.Fill(datasetARScanDBItemPriceMatrix.ItemPriceMatrix);

                        return datasetARScanDBItemPriceMatrix;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemPriceMatrixByItemUID: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemPriceMatrixByItemUID: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }


        /// <summary>
        /// Returns inventoried items that have no TblCounted row at any location, ordered by
        /// barcode. Inactive items are included only when ShowInactive is true.
        /// </summary>
        public DatasetARScanDBItems GetInventoriedItemsNotCounted(bool ShowInactive)
        {        

            string selectStr = @"
                SELECT * FROM TblItems
                WHERE  UID NOT IN
                (
	                SELECT  Counted_ItemUID
                    FROM TblCounted
                )
                AND IsInventoried = 1
                ";


            if (!ShowInactive)
                selectStr = selectStr + "AND IsActive = 1 ";

            selectStr = selectStr + "ORDER BY Barcode";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBItems datasetARScanDBItems = new DatasetARScanDBItems();
                        sqlCeDataAdapter.Fill(datasetARScanDBItems.Items);

                        return datasetARScanDBItems;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetInventoriedItemsNotCounted: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetInventoriedItemsNotCounted: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        
        /// <summary>
        /// Fetches one item by UID. It returns true with the row only when exactly one row matches.
        /// No match or several matches are logged and give false with ItemsRow left null.
        /// </summary>
        public bool GetItemByItemUID(Guid ItemUID, out DatasetARScanDBItems.ItemsRow ItemsRow)
        {        

            string selectStr = @"
                SELECT *
                FROM TblItems
                WHERE UID = @UID
                ";

            // ItemsRow is set to null before any work, so every false return leaves it null,
            // including the ones from the catch handlers.
            ItemsRow = null;
            
            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;
                        sqlCeCommand.Parameters.AddWithValue("UID", ItemUID);

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBItems datasetARScanDBItems = new DatasetARScanDBItems();
                        sqlCeDataAdapter.Fill(datasetARScanDBItems.Items);

                        // Zero rows and more than one row are logged separately, so the log shows
                        // whether the UID is missing or duplicated.
                        if (datasetARScanDBItems.Items.Count <= 0)
                        {
                            ErrorLog.LogError("Error in ARScanDB GetItemByItemUID. Item not found. ItemUID: " + ItemUID.ToString(), true);
                            return false;
                        }
                        else if (datasetARScanDBItems.Items.Count > 1)
                        {
                            ErrorLog.LogError("Error in ARScanDB GetItemByItemUID. More than one item with the same UID. UID: " + ItemUID.ToString(), true);
                            return false;
                        }
                        else
                        {
                            // The returned row keeps its table and dataset reachable, so the
                            // caller can read any column after the connection has been disposed.
                            ItemsRow = datasetARScanDBItems.Items[0];
                            return true;
                        }
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemByItemUID: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return false;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetItemByItemUID: " + exp.Message, true);
                    return false;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }


        /// <summary>
        /// Loads active accounts in the engine's natural order, as there is no ORDER BY. When
        /// NotIsHeader is true, header accounts are left out.
        /// </summary>
        public DatasetARScanDBAccounts GetAccounts(bool NotIsHeader)
        {
            string selectStr = @"
                SELECT *
                FROM TblAccounts
                WHERE IsActive = 1
                ";

            // The appended condition follows the verbatim string's trailing newline and spaces, so
            // no separator is needed before AND.
            if (NotIsHeader)
                selectStr = selectStr + "AND IsHeader <> 1";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBAccounts datasetARScanDBAccounts = new DatasetARScanDBAccounts();
                        sqlCeDataAdapter.Fill(datasetARScanDBAccounts.Accounts);

                        return datasetARScanDBAccounts;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetAccounts: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetAccounts: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Same pattern as GetAccounts, applied to active jobs. NotIsHeader drops header jobs.
        /// </summary>
        public DatasetARScanDBJobs GetJobs(bool NotIsHeader)
        {
            string selectStr = @"
                SELECT *
                FROM TblJobs
                WHERE IsActive = 1
                ";

            if (NotIsHeader)
                selectStr = selectStr + "AND IsHeader <> 1";
            
            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBJobs datasetARScanDBJobs = new DatasetARScanDBJobs();
                        sqlCeDataAdapter.Fill(datasetARScanDBJobs.Jobs);

                        return datasetARScanDBJobs;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetJobs: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetJobs: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        
        /// <summary>
        /// Loads all active customers, unordered. It returns null after logging if the query fails.
        /// </summary>
        public DatasetARScanDBCustomers GetCustomers()
        {
            string selectStr = @"
                SELECT *
                FROM TblCustomers
                WHERE IsActive = 1
                ";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBCustomers datasetARScanDBCustomers = new DatasetARScanDBCustomers();
                        sqlCeDataAdapter.Fill(datasetARScanDBCustomers.Customers);

                        return datasetARScanDBCustomers;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetCustomers: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetCustomers: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }
        
        /// <summary>
        /// Loads every tax code without any active filter, unlike the other lookup readers.
        /// </summary>
        public DatasetARScanDBTaxCodes GetTaxCodes()
        {
            string selectStr = @"
                SELECT *
                FROM TblTaxCodes
                ";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBTaxCodes datasetARScanDBTaxCodes = new DatasetARScanDBTaxCodes();
                        sqlCeDataAdapter.Fill(datasetARScanDBTaxCodes.TaxCodes);

                        return datasetARScanDBTaxCodes;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetTaxCodes: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetTaxCodes: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Loads active employees only, in no set order.
        /// </summary>
        public DatasetARScanDBEmployees GetEmployees()
        {
            string selectStr = @"
                SELECT *
                FROM TblEmployees
                WHERE IsActive = 1
                ";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBEmployees datasetARScanDBEmployees = new DatasetARScanDBEmployees();
                        sqlCeDataAdapter.Fill(datasetARScanDBEmployees.Employees);

                        return datasetARScanDBEmployees;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetEmployees: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetEmployees: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }


        /// <summary>
        /// Loads all payment methods sorted by Name, with no active filter.
        /// </summary>
        public DatasetARScanDBPaymentMethods GetPaymentMethods()
        {
            string selectStr = @"
                SELECT *
                FROM TblPaymentMethods
                ORDER BY Name
                ";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    using (SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter())
                    {
                        sqlCeConnection.Open();

                        SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                        sqlCeCommand.CommandText = selectStr;

                        sqlCeDataAdapter.SelectCommand = sqlCeCommand;

                        DatasetARScanDBPaymentMethods datasetARScanDBPaymentMethods = new DatasetARScanDBPaymentMethods();
                        sqlCeDataAdapter.Fill(datasetARScanDBPaymentMethods.PaymentMethods);

                        return datasetARScanDBPaymentMethods;
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetPaymentMethods: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetPaymentMethods: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Copies one scanned row into a ScanTemp row and adds item details from TblItems. It
        /// returns false when the item cannot be found or when its number or barcode no longer
        /// matches the scan. The caller then drops the row.
        /// </summary>
        private bool ConvertOneScannedToScanTempRec(DatasetARScanDBScanned.ScannedRow aRScanScannedRow, ref DatasetARScanDBScanTemp.ScanTempRow aRScanScanTempRow)
        {
            // The scanned fields are copied before the lookup. A rejected row therefore still
            // holds them, but it is never added to the table.
            aRScanScanTempRow.ScanTemp_ScannedID = aRScanScannedRow.Scanned_ID;
            aRScanScanTempRow.ScanTemp_ScannedTxnIdentifier = aRScanScannedRow.Scanned_TxnIdentifier;
            aRScanScanTempRow.ScanTemp_ScannedLocationID = aRScanScannedRow.Scanned_LocationID;
            aRScanScanTempRow.ScanTemp_ScannedItemUID = aRScanScannedRow.Scanned_ItemUID;
            aRScanScanTempRow.ScanTemp_ScannedItemNumber = aRScanScannedRow.Scanned_ItemNumber;
            aRScanScanTempRow.ScanTemp_ScannedItemBarcode = aRScanScannedRow.Scanned_ItemBarcode;
            aRScanScanTempRow.ScanTemp_ScannedQuantity = aRScanScannedRow.Scanned_Quantity;
            aRScanScanTempRow.ScanTemp_ScannedDateTime = aRScanScannedRow.Scanned_DateTime;
            aRScanScanTempRow.ScanTemp_ScannedDeleted = aRScanScannedRow.Scanned_Deleted;
            aRScanScanTempRow.ScanTemp_ScannedItemRowVersion = aRScanScannedRow.Scanned_ItemRowVersion;

            DatasetARScanDBItems.ItemsRow dbItemsRow;

            // Each call opens a separate connection through GetItemByItemUID. Converting N scanned
            // rows therefore opens N connections.
            if (GetItemByItemUID(aRScanScannedRow.Scanned_ItemUID, out dbItemsRow))
            {
                // Found item let's get all the required item info from matching DB item rec            
                aRScanScanTempRow.ScanTemp_ItemName = dbItemsRow.Name;
                aRScanScanTempRow.ScanTemp_ItemDescription = dbItemsRow.Description;
                aRScanScanTempRow.ScanTemp_ItemCustomList1Value = dbItemsRow.CustomList1_Value;
                aRScanScanTempRow.ScanTemp_ItemCustomList2Value = dbItemsRow.CustomList2_Value;
                aRScanScanTempRow.ScanTemp_ItemCustomList3Value = dbItemsRow.CustomList3_Value;
                aRScanScanTempRow.ScanTemp_ItemCustomField1Value = dbItemsRow.CustomField1_Value;
                aRScanScanTempRow.ScanTemp_ItemCustomField2Value = dbItemsRow.CustomField2_Value;
                aRScanScanTempRow.ScanTemp_ItemCustomField3Value = dbItemsRow.CustomField3_Value;
                aRScanScanTempRow.ScanTemp_ItemSupplierName = dbItemsRow.BuyingDetails_RestockingInformation_Supplier_Name;

                // Just check to make sure Scanned data is consistent with DB
                if ((aRScanScannedRow.Scanned_ItemNumber != dbItemsRow.Number) || (aRScanScannedRow.Scanned_ItemBarcode != dbItemsRow.Barcode))
                {
                    // A mismatch is logged with the scanned and stored values side by side, and
                    // the row is rejected even though the item details were already filled in.
                    ErrorLog.LogError(string.Format(@"Error in ARScanDB ConvertOneScannedToScanTempRec:
 Item Number or Barcode Mismatch. Wrong database or barcode changed?

 Item ID: {0}
 Item Number Scanned: {1} 
 Item Number in DataB: {2}
 Barcode Scanned: {3}
 Barcode in DataB: {4}",
                                                    aRScanScannedRow.Scanned_ItemUID,
                                                    aRScanScannedRow.Scanned_ItemNumber,
                                                    dbItemsRow.Number,
                                                    aRScanScannedRow.Scanned_ItemBarcode,
                                                    dbItemsRow.Barcode), true);
                    // Returning false here is what keeps the enriched but mismatched row out of
                    // the ScanTemp table.
                    return false;
                }

            }
            else
            {
                // An unknown UID is logged with the scanned number and barcode so the item can be
                // traced. The row is then rejected.
                ErrorLog.LogError(string.Format(@"Error in ARScanDB ConvertOneScannedToScanTempRec:
 Item not found in Database

 Item UID: {0}
 Item Number Scanned: {1} 
 Barcode Scanned: {2}",
                                                aRScanScannedRow.Scanned_ItemUID,
                                                aRScanScannedRow.Scanned_ItemNumber,
                                                aRScanScannedRow.Scanned_ItemBarcode), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends converted rows for every scanned row of the stocktake to the caller's ScanTemp
        /// table. It returns false only when the scanned data cannot be loaded. Rows rejected by
        /// the conversion are skipped, and the result is still true.
        /// </summary>
        public bool AddScannedToMemScanTempDataset(ARScanDBStocktake aRScanDBStocktake, ref DatasetARScanDBScanTemp dsScanTemp)
        {
            DatasetARScanDBScanned datasetARScanDBScanned = aRScanDBStocktake.GetScanned();

            if (datasetARScanDBScanned == null)
                return (false);

            foreach (DatasetARScanDBScanned.ScannedRow scannedRow in datasetARScanDBScanned.Scanned)
            {
                // NewScanTempRow gives a detached row that already has the table's schema. The row
                // becomes part of the table only through Rows.Add below.
                DatasetARScanDBScanTemp.ScanTempRow scanTempRow = dsScanTemp.ScanTemp.NewScanTempRow();

                // For example, 10 scanned rows of which 2 fail the consistency check add 8 rows,
                // and the method still returns true. The failures show up only in the log.
                if (ConvertOneScannedToScanTempRec(scannedRow, ref scanTempRow))
                    dsScanTemp.ScanTemp.Rows.Add(scanTempRow);
            }

            return (true);
        }


        /// <summary>
        /// Checks on a connection of its own whether a TblCounted row exists for the item and
        /// location. The out parameter Error separates a clean "no" from a failed check or a
        /// duplicate, because both of those also return false.
        /// </summary>
        public bool CountedRecExists(Guid ItemUID, int LocationID, out bool Error)
        {
            string CheckQuery;

            Error = false;

            CheckQuery = "SELECT COUNT(*) FROM TblCounted WHERE Counted_ItemUID = @Counted_ItemUID AND Counted_LocationID = @Counted_LocationID";

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    sqlCeConnection.Open();

                    SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                    sqlCeCommand.CommandText = CheckQuery;
                    sqlCeCommand.Parameters.AddWithValue("Counted_ItemUID", ItemUID);
                    sqlCeCommand.Parameters.AddWithValue("Counted_LocationID", LocationID);

                    int Rslts;

                    // COUNT(*) comes back as an object, and Convert.ToInt32 turns it into the int
                    // that the three cases below test.
                    Rslts = Convert.ToInt32(sqlCeCommand.ExecuteScalar());

                    // A count of 1 means present, 0 means absent. Anything else breaks the
                    // one-row-per-pair rule from the unique index, so it is logged and flagged
                    // through Error.
                    if (Rslts == 1)
                    {
                        return (true);
                    }
                    else if (Rslts == 0)
                    {
                        return (false);
                    }
                    else
                    {
                        ErrorLog.LogError("Error in ARScanDB CountedRecExists. ItemUID: " + ItemUID.ToString() + " LocationID: " + LocationID.ToString(), true);
                        Error = true;
                        return (false);
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB CountedRecExists: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    Error = true;
                    return (false);
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB CountedRecExists: " + exp.Message, true);
                    Error = true;
                    return (false);
                }
            }
        }

        /// <summary>
        /// Same check as the overload above, but it runs inside the caller's transaction. Within
        /// one batch it therefore sees rows inserted earlier but not yet committed, which
        /// ProcessOneScanTempRec needs to choose between insert and update.
        /// </summary>
        public bool CountedRecExists(SqlCeConnection sqlCeConnection, SqlCeTransaction sqlCeTransaction, Guid ItemUID, int LocationID, out bool Error)
        {
            string CheckQuery;

            Error = false;

            CheckQuery = "SELECT COUNT(*) FROM TblCounted WHERE Counted_ItemUID = @Counted_ItemUID AND Counted_LocationID = @Counted_LocationID";

            try
            {
                SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                // Assigning the transaction makes this query part of the batch in progress.
                // Without it, the query would not see the batch's own inserts.
                sqlCeCommand.Transaction = sqlCeTransaction;
                sqlCeCommand.CommandText = CheckQuery;
                sqlCeCommand.Parameters.AddWithValue("Counted_ItemUID", ItemUID);
                sqlCeCommand.Parameters.AddWithValue("Counted_LocationID", LocationID);

                int Rslts;

                Rslts = Convert.ToInt32(sqlCeCommand.ExecuteScalar());

                if (Rslts == 1)
                {
                    return (true);
                }
                else if (Rslts == 0)
                {
                    return (false);
                }
                else
                {
                    ErrorLog.LogError("Error in ARScanDB CountedRecExists2. ItemUID: " + ItemUID.ToString() + " LocationID: " + LocationID.ToString(), true);
                    Error = true;
                    return (false);
                }
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Error in ARScanDB CountedRecExists2: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                Error = true;
                return (false);
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Error in ARScanDB CountedRecExists2: " + exp.Message, true);
                Error = true;
                return (false);
            }
        }

        /// <summary>
        /// Inserts a new TblCounted row from a ScanTemp row inside the caller's transaction. It
        /// stamps the row with the default account and job passed in. The ref parameters are never
        /// reassigned.
        /// </summary>
        public bool DoInsertOneCountedRec(ref SqlCeConnection sqlCeConnection, ref SqlCeTransaction sqlCeTransaction,
            DatasetARScanDBScanTemp.ScanTempRow scanTempRow, Guid DefaultAccountUID, Guid DefaultJobUID)
        {
            try
            {
                string InsertQuery;

                InsertQuery = "INSERT INTO TblCounted (Counted_ItemUID, Counted_LocationID, Counted_CountQty, Counted_AccountUID, Counted_JobUID) VALUES (@Counted_ItemUID, @Counted_LocationID, @Counted_CountQty, @Counted_AccountUID, @Counted_JobUID)";

                SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                sqlCeCommand.Transaction = sqlCeTransaction;
                sqlCeCommand.CommandText = InsertQuery;
                sqlCeCommand.Parameters.Add("Counted_ItemUID", SqlDbType.UniqueIdentifier);
                sqlCeCommand.Parameters.Add("Counted_LocationID", SqlDbType.Int);
                sqlCeCommand.Parameters.Add("Counted_CountQty", SqlDbType.Decimal);
                sqlCeCommand.Parameters.Add("Counted_AccountUID", SqlDbType.UniqueIdentifier);
                sqlCeCommand.Parameters.Add("Counted_JobUID", SqlDbType.UniqueIdentifier);

                // The command is prepared once its parameter types are declared, and the values
                // are set afterwards, following the same pattern as DoCreateTheParamsRec.
                sqlCeCommand.Prepare();

                sqlCeCommand.Parameters["@Counted_ItemUID"].Value = scanTempRow.ScanTemp_ScannedItemUID;
                sqlCeCommand.Parameters["@Counted_LocationID"].Value = scanTempRow.ScanTemp_ScannedLocationID;
                // The first scan of an item and location sets the stored count to that scan's
                // quantity. Later scans of the same pair go through DoUpdateOneCountedRec instead.
                sqlCeCommand.Parameters["@Counted_CountQty"].Value = scanTempRow.ScanTemp_ScannedQuantity;
                sqlCeCommand.Parameters["@Counted_AccountUID"].Value = DefaultAccountUID;
                sqlCeCommand.Parameters["@Counted_JobUID"].Value = DefaultJobUID;

                sqlCeCommand.ExecuteNonQuery();

                return true;
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Error in ARScanDB DoInsertOneCountedRec: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Error in ARScanDB DoInsertOneCountedRec: " + exp.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Adds a scanned quantity to the existing count for the item and location inside the
        /// caller's transaction. The addition happens in SQL, so no stored value has to be read
        /// first. Account and job are left as they are.
        /// </summary>
        public bool DoUpdateOneCountedRec(ref SqlCeConnection sqlCeConnection, ref SqlCeTransaction sqlCeTransaction, DatasetARScanDBScanTemp.ScanTempRow scanTempRow)
        {
            try
            {
                string UpdateQuery;

                // For example, a stored count of 3 and a new scan of 2 leave 5. A scan with a
                // negative quantity reduces the count by that amount.
                UpdateQuery = @"
                    UPDATE TblCounted
                    SET Counted_CountQty = Counted_CountQty + @CountQtyToAdd
                    WHERE Counted_ItemUID = @Counted_ItemUID
                    AND Counted_LocationID = @Counted_LocationID
                    ";

                SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                sqlCeCommand.Transaction = sqlCeTransaction;
                sqlCeCommand.CommandText = UpdateQuery;
                sqlCeCommand.Parameters.Add("Counted_ItemUID", SqlDbType.UniqueIdentifier);
                sqlCeCommand.Parameters.Add("Counted_LocationID", SqlDbType.Int);
                sqlCeCommand.Parameters.Add("CountQtyToAdd", SqlDbType.Decimal);

                sqlCeCommand.Prepare();

                sqlCeCommand.Parameters["@Counted_ItemUID"].Value = scanTempRow.ScanTemp_ScannedItemUID;
                sqlCeCommand.Parameters["@Counted_LocationID"].Value = scanTempRow.ScanTemp_ScannedLocationID;
                sqlCeCommand.Parameters["@CountQtyToAdd"].Value = scanTempRow.ScanTemp_ScannedQuantity;

                sqlCeCommand.ExecuteNonQuery();

                return true;
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Error in ARScanDB DoUpdateOneCountedRec: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Error in ARScanDB DoUpdateOneCountedRec: " + exp.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Applies one ScanTemp row to TblCounted. It inserts when the item and location pair has
        /// no row yet and adds to the count when it does. The result is false on any failure, which
        /// ProcessScanTempData uses to roll back the whole batch.
        /// </summary>
        public bool ProcessOneScanTempRec(SqlCeConnection sqlCeConnection, SqlCeTransaction sqlCeTransaction,
            DatasetARScanDBScanTemp.ScanTempRow scanTempRow, Guid DefaultAccountUID, Guid DefaultJobUID)
        {
            bool RecError;
            bool CountedExists;

            // Returning true for a deleted scan lets the batch go on without changing TblCounted
            // for that row.
            if (scanTempRow.ScanTemp_ScannedDeleted)
            {
                // Deleted scanned data is ignored
                return true;
            }

            CountedExists = CountedRecExists(sqlCeConnection, sqlCeTransaction, scanTempRow.ScanTemp_ScannedItemUID, scanTempRow.ScanTemp_ScannedLocationID, out RecError);

            // A failed or ambiguous existence check stops this row before anything is written, so
            // no insert can run into the unique index.
            if (RecError)
                return false;

            if (!CountedExists)
            {
                if (!DoInsertOneCountedRec(ref sqlCeConnection, ref sqlCeTransaction, scanTempRow, DefaultAccountUID, DefaultJobUID))
                    return false;
            }
            else
            {
                if (!DoUpdateOneCountedRec(ref sqlCeConnection, ref sqlCeTransaction, scanTempRow))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Folds every ScanTemp row into TblCounted in one transaction and returns true only when
        /// all rows succeed. New count rows get the stocktake default account and job from
        /// TblParams.
        /// </summary>
        public bool ProcessScanTempData(DatasetARScanDBScanTemp dsScanTemp)
        {
            // The defaults are read once on a separate connection before the transaction starts,
            // so every row inserted in the batch gets the same account and job.
            DatasetARScanDBParams datasetARScanDBParams = this.GetParams();

            Guid DefaultAccountUID = datasetARScanDBParams.Params[0].Params_DefaultStocktakeAccountUID;
            Guid DefaultJobUID = datasetARScanDBParams.Params[0].Params_DefaultStocktakeJobUID;

            using (SqlCeConnection sqlCeConnection = this.GetSQLCeConnection())
            {
                sqlCeConnection.Open();
                // All rows share this one transaction. For example, two scans of the same item at
                // the same location, 3 and then 2, insert 3 and then update the row to 5 before
                // anything is committed.
                SqlCeTransaction sqlCeTransaction = sqlCeConnection.BeginTransaction();

                foreach (DatasetARScanDBScanTemp.ScanTempRow scanTempRow in dsScanTemp.ScanTemp)
                {
                    if (!ProcessOneScanTempRec(sqlCeConnection, sqlCeTransaction, scanTempRow, DefaultAccountUID, DefaultJobUID))
                    {
                        // One failed row undoes every earlier row of the batch. If the fourth of
                        // five rows fails, the first three are not kept either.
                        sqlCeTransaction.Rollback();
                        return false;
                    }
                }

                // The commit happens only after the loop has finished without a failure.
                sqlCeTransaction.Commit();
                return true;
            }
        }

        /// <summary>
        /// Builds the query for the counted-data view. CountedOnly lists count rows joined to their
        /// items. Otherwise the query lists active inventoried items with any matching count, and
        /// VariancesOnly keeps only rows whose count differs from QuantityOnHand. Every variant is
        /// ordered by barcode.
        /// </summary>
        private string GetCountedItemsSQLStr(bool CountedOnly, bool VariancesOnly)
        {
            string selectStr = "";

            if (CountedOnly)
            {
                // Starting from TblCounted with LEFT JOIN keeps count rows even when their item is
                // no longer in TblItems. The item columns are then null.
                selectStr = @"
                    SELECT TblCounted.*, TblItems.* 
                    FROM TblCounted
                    LEFT JOIN TblItems ON TblCounted.Counted_ItemUID = TblItems.UID                
                ";

                // For example, a count of 7 against QuantityOnHand 5 gives 2 and is kept, while 5
                // against 5 gives 0 and is dropped. A row with no matching item has a null
                // QuantityOnHand, so the condition is not true and the row is dropped too.
                if (VariancesOnly)
                    selectStr = selectStr + "WHERE (Counted_CountQty - QuantityOnHand) <> 0\r\n";

                selectStr = selectStr + "ORDER BY Barcode\r\n";
            }
            else
            {
                // Starting from TblItems means every active inventoried item appears, even if it
                // has no count. COALESCE reports its missing count as 0.
                selectStr = @"
                    SELECT 
                    Counted_ItemUID,
                    Counted_LocationID,
                    COALESCE(Counted_CountQty, 0) AS Counted_CountQty,
                    Counted_AccountUID,
                    Counted_JobUID,
                    TblItems.* 
                    FROM TblItems
                    LEFT JOIN TblCounted ON TblItems.UID = TblCounted.Counted_ItemUID 
                    WHERE IsActive = 1
                    AND IsInventoried = 1  
                ";

                // The same COALESCE applies in the filter. An uncounted item with QuantityOnHand 5
                // gives 0 - 5 = -5 and is listed as a variance, and an uncounted item with
                // QuantityOnHand 0 is not.
                if (VariancesOnly)
                    selectStr = selectStr + "AND ((COALESCE(Counted_CountQty, 0) - QuantityOnHand) <> 0)\r\n";

                selectStr = selectStr + "ORDER BY Barcode\r\n";
            }

            return (selectStr);
        }

        /// <summary>
        /// Runs the query built by GetCountedItemsSQLStr and fills the typed CountedJoined table
        /// with the count and item columns together. It returns null after logging if the query
        /// fails.
        /// </summary>
        public DatasetARScanDBCountedJoined GetAllCountedData(bool CountedOnly, bool VariancesOnly)
        {        
            string selectStr = GetCountedItemsSQLStr(CountedOnly, VariancesOnly);

            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    sqlCeConnection.Open();

                    DatasetARScanDBCountedJoined datasetARScanDBCountedJoined = new DatasetARScanDBCountedJoined();
                    SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                    sqlCeCommand.CommandText = selectStr;
                    SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter(sqlCeCommand);
                    sqlCeDataAdapter.Fill(datasetARScanDBCountedJoined.CountedJoined);

                    return datasetARScanDBCountedJoined;
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetAllCountedData: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return null;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetAllCountedData: " + exp.Message, true);
                    return null;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Writes the edits made to a CountedJoined table back to TblCounted in one transaction.
        /// Deleted rows are removed, modified rows update quantity, account and job, and added rows
        /// are inserted. It returns false after rolling back if any step throws.
        /// </summary>
        public bool UpdateCountedData(DatasetARScanDBCountedJoined datasetChangedCountData)
        {
            using (SqlCeConnection sqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                sqlCeConnection.Open();
                SqlCeTransaction sqlCeTransaction = sqlCeConnection.BeginTransaction();

                String deleteCandidateStr;
                String updateStr;
                String insertStr;

                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // The select text is not run during Update. It only supplies the connection,
                    // and the delete, update and insert commands below do all the work.
                    SqlCeDataAdapter sqlCeDataAdapter = new SqlCeDataAdapter("SELECT * FROM TblCounted", sqlCeConnection);

                    /////////////////////////////////////////////////////////////////
                    // Setup Command to Delete any deleted CountedJoin recs
                    deleteCandidateStr = @"
                        DELETE FROM TblCounted 
                        WHERE Counted_ItemUID = @Counted_ItemUID
                        AND Counted_LocationID = @Counted_LocationID
                        ";

                    // Rows are deleted by their item and location pair, which is unique because of
                    // the index on TblCounted.
                    sqlCeDataAdapter.DeleteCommand = new SqlCeCommand(deleteCandidateStr, sqlCeConnection);
                    sqlCeDataAdapter.DeleteCommand.Transaction = sqlCeTransaction;

                    SqlCeParameter deleteWhereParam1 = sqlCeDataAdapter.DeleteCommand.Parameters.Add("@Counted_ItemUID", SqlDbType.UniqueIdentifier);
                    deleteWhereParam1.SourceColumn = "Counted_ItemUID";
                    // Deleted rows only have original values, so the WHERE parameters must read
                    // the Original version. Reading the current version of a deleted row would
                    // throw.
                    deleteWhereParam1.SourceVersion = DataRowVersion.Original;

                    SqlCeParameter deleteWhereParam2 = sqlCeDataAdapter.DeleteCommand.Parameters.Add("@Counted_LocationID", SqlDbType.Int);
                    deleteWhereParam2.SourceColumn = "Counted_LocationID";
                    deleteWhereParam2.SourceVersion = DataRowVersion.Original;


                    /////////////////////////////////////////////////////////////////
                    // Setup Command to Update any changed CountedJoin recs which have changed
                    updateStr = @"
                        UPDATE TblCounted SET 
                        Counted_CountQty = @Counted_CountQty, 
                        Counted_AccountUID = @Counted_AccountUID, 
                        Counted_JobUID = @Counted_JobUID 
                        WHERE Counted_ItemUID = @Counted_ItemUID
                        AND Counted_LocationID = @Counted_LocationID
                        ";

                    // Only the quantity, account and job are written. The item and location
                    // identify the row and are not changed by this update.
                    sqlCeDataAdapter.UpdateCommand = new SqlCeCommand(updateStr, sqlCeConnection);
                    sqlCeDataAdapter.UpdateCommand.Transaction = sqlCeTransaction;
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Counted_CountQty", SqlDbType.Decimal, 8, "Counted_CountQty");
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Counted_AccountUID", SqlDbType.UniqueIdentifier, 16, "Counted_AccountUID");
                    sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Counted_JobUID", SqlDbType.UniqueIdentifier, 16, "Counted_JobUID");

                    // The WHERE key uses original values. If a row's location were edited from 1
                    // to 2, the update would still target the stored row at location 1.
                    SqlCeParameter updateWhereParam1 = sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Counted_ItemUID", SqlDbType.UniqueIdentifier);
                    updateWhereParam1.SourceColumn = "Counted_ItemUID";
                    updateWhereParam1.SourceVersion = DataRowVersion.Original;

                    SqlCeParameter updateWhereParam2 = sqlCeDataAdapter.UpdateCommand.Parameters.Add("@Counted_LocationID", SqlDbType.Int);
                    updateWhereParam2.SourceColumn = "Counted_LocationID";
                    updateWhereParam2.SourceVersion = DataRowVersion.Original;


                    ///////////////////////////////////////////////////////////////////////
                    // Setup Command to Insert newly added CountedJoin recs
                    insertStr = @"
                        INSERT INTO TblCounted (Counted_ItemUID, Counted_LocationID, Counted_CountQty, Counted_AccountUID, Counted_JobUID) 
                        VALUES (@Counted_ItemUID, @Counted_LocationID, @Counted_CountQty, @Counted_AccountUID, @Counted_JobUID)
                        ";

                    // New rows are inserted from their current values. An added row has no
                    // original version to read.
                    sqlCeDataAdapter.InsertCommand = new SqlCeCommand(insertStr, sqlCeConnection);
                    sqlCeDataAdapter.InsertCommand.Transaction = sqlCeTransaction;
                    sqlCeDataAdapter.InsertCommand.Parameters.Add("@Counted_ItemUID", SqlDbType.UniqueIdentifier, 16, "Counted_ItemUID");
                    sqlCeDataAdapter.InsertCommand.Parameters.Add("@Counted_LocationID", SqlDbType.Int, 4, "Counted_LocationID");
                    sqlCeDataAdapter.InsertCommand.Parameters.Add("@Counted_CountQty", SqlDbType.Decimal, 9, "Counted_CountQty");
                    sqlCeDataAdapter.InsertCommand.Parameters.Add("@Counted_AccountUID", SqlDbType.UniqueIdentifier, 16, "Counted_AccountUID");
                    sqlCeDataAdapter.InsertCommand.Parameters.Add("@Counted_JobUID", SqlDbType.UniqueIdentifier, 16, "Counted_JobUID");

                    // Deletes run first, then updates, then inserts. A pair that was deleted and
                    // added again in the same edit session is therefore removed before the new row
                    // is inserted, so the unique index is never hit by both rows at once.
                    sqlCeDataAdapter.Update(datasetChangedCountData.CountedJoined.Select(null, null, DataViewRowState.Deleted));
                    sqlCeDataAdapter.Update(datasetChangedCountData.CountedJoined.Select(null, null, DataViewRowState.ModifiedCurrent));
                    sqlCeDataAdapter.Update(datasetChangedCountData.CountedJoined.Select(null, null, DataViewRowState.Added));

                    // The transaction is committed only after all three passes succeed. A failure
                    // in any pass is rolled back below.
                    sqlCeTransaction.Commit();
                    return true;
                }
                catch (SqlCeException SqlExp)
                {
                    sqlCeTransaction.Rollback();
                    ErrorLog.LogError("Error in ARScanDB UpdateCountedData: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return false;
                }
                catch (Exception exp)
                {
                    sqlCeTransaction.Rollback();
                    ErrorLog.LogError("Error in ARScanDB UpdateCountedData: " + exp.Message, true);
                    return false;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }


        /// <summary>
        /// Removes every TblCounted row inside the caller's transaction. It returns false after
        /// logging if the statement fails, leaving the commit or rollback to the caller.
        /// </summary>
        private bool DeleteAllCounted(SqlCeConnection sqlCeConnection, SqlCeTransaction sqlCeTransaction)
        {
            string SQLCeStr = "DELETE FROM TblCounted";

            try
            {
                SqlCeCommand sqlCeCommand = sqlCeConnection.CreateCommand();
                sqlCeCommand.Transaction = sqlCeTransaction;
                sqlCeCommand.CommandText = SQLCeStr;
                sqlCeCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException SqlExp)
            {
                ErrorLog.LogError("Error in ARScanDB DeleteAllCounted(conn,txn): " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                return false;
            }
            catch (Exception exp)
            {
                ErrorLog.LogError("Error in ARScanDB DeleteAllCounted(conn,txn): " + exp.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Empties TblCounted in its own transaction. It commits when the delete succeeds, rolls
        /// back otherwise, and returns that status. Other tables are not touched.
        /// </summary>
        public bool DeleteARScanCountData()
        {
            bool Stat = true;

            using (SqlCeConnection sqlCeConnection = GetSQLCeConnection())
            {
                if (Stat)
                    sqlCeConnection.Open();

                // The commit or rollback below depends on Stat. The counts are therefore either
                // all removed or all left in place.
                SqlCeTransaction sqlCeTransaction = sqlCeConnection.BeginTransaction();

                if (Stat)
                    Stat = DeleteAllCounted(sqlCeConnection, sqlCeTransaction);

                if (Stat)
                    sqlCeTransaction.Commit();
                else
                    sqlCeTransaction.Rollback();
            }

            return Stat;
        }

        /// <summary>
        /// Returns the first non-empty value found in the named TblItems column, such as a heading
        /// for a custom list column. It returns "." when the column holds no such value, and ""
        /// when the query fails.
        /// </summary>
        public string GetColumnHeader(string ColumnFieldName)
        {
            // The column name is quoted as an identifier. For example "Col" gives SELECT DISTINCT
            // [Col] FROM TblItems WHERE [Col] <> ''. NULL values drop out as well, because NULL <>
            // '' is not true.
            string selectStr = string.Format("SELECT DISTINCT {0} FROM TblItems WHERE {1} <> ''", QuoteIdentifier(ColumnFieldName), QuoteIdentifier(ColumnFieldName));

            using (SqlCeConnection mySqlCeConnection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    SqlCeCommand mySqlCeCommand = new SqlCeCommand(selectStr, mySqlCeConnection);

                    mySqlCeConnection.Open();
                    // ExecuteScalar returns only the first column of the first row. Several
                    // distinct values still give just one of them, and no rows at all give null.
                    string HeaderValue = (string)mySqlCeCommand.ExecuteScalar();

                    // "." stands in for an empty result, which keeps "" free to mean that the
                    // query failed.
                    if ((HeaderValue == null) || (HeaderValue == ""))
                        HeaderValue = ".";

                    return (HeaderValue);
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetColumnHeader: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return "";
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetColumnHeader: " + exp.Message, true);
                    return "";
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Fills the caller's DataSet with the rows of the given table whose key column equals the
        /// UID, in a table named Results. It returns true only when exactly one row matches. The
        /// table and key names are quoted as identifiers, and the UID is passed as a parameter.
        /// </summary>
        public bool GetRowByTableAndUID(string TableName, string KeyFieldName, Guid SearchUID, ref DataSet DataSetResults)
        {
            // Clearing first removes rows from any earlier fill, because Fill adds to an existing
            // Results table. The row count checked below then reflects this query only.
            DataSetResults.Clear();

            // For example "TblItems" and "UID" give SELECT * FROM [TblItems] WHERE [UID] = @UID.
            string selectStr = "SELECT * FROM " + QuoteIdentifier(TableName) + " WHERE " + QuoteIdentifier(KeyFieldName) + " = @UID";

            using (SqlCeConnection mySqlCeConnection = new SqlCeConnection(GetConnectionString()))
            using (SqlCeDataAdapter myDataAdapter = new SqlCeDataAdapter())
            {
                try
                {
                    SqlCeCommand mySqlCeCommand = new SqlCeCommand(selectStr, mySqlCeConnection);
                    myDataAdapter.SelectCommand = mySqlCeCommand;

                    SqlCeParameter sqlCeParamUID = mySqlCeCommand.Parameters.Add("@UID", SqlDbType.UniqueIdentifier);
                    sqlCeParamUID.Value = SearchUID;

                    // Fill opens and closes the connection on its own, because the connection is
                    // not opened here. It creates the Results table on first use and reuses it
                    // afterwards.
                    myDataAdapter.Fill(DataSetResults, "Results");

                    // Zero rows and duplicate rows both return false, and neither case is logged.
                    // The caller only learns that no single match was found.
                    if (DataSetResults.Tables["Results"].Rows.Count != 1)
                    {
                        return (false);
                    }
                    else
                    {
                        return (true);
                    }
                }
                catch (SqlCeException SqlExp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetRowByTableAndUID: " + aRScanDBCommon.GetDBErrorString(SqlExp), true);
                    return false;
                }
                catch (Exception exp)
                {
                    ErrorLog.LogError("Error in ARScanDB GetRowByTableAndUID: " + exp.Message, true);
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a display name for an employee. Individuals get FirstName, a space and LastName,
        /// so "A" and "B" give "A B". Others get CompanyName. An unknown or duplicated UID gives
        /// "".
        /// </summary>
        public string GetEmployeeDisplayNameByEmployeeUID(Guid EmployeeUID)
        {
            DataSet DataSetResults = new DataSet();

            if (!GetRowByTableAndUID("TblEmployees", "UID", EmployeeUID, ref DataSetResults))
            {
                return "";
            }
            else
            {
                if ((bool)DataSetResults.Tables["Results"].Rows[0]["IsIndividual"] == true)
                    return (DataSetResults.Tables["Results"].Rows[0]["FirstName"].ToString() + " " + DataSetResults.Tables["Results"].Rows[0]["LastName"].ToString());
                else
                    return (DataSetResults.Tables["Results"].Rows[0]["CompanyName"].ToString());
            }
        }

        /// <summary>
        /// The same rule as for employees, applied to TblCustomers. An unknown UID gives "".
        /// </summary>
        public string GetCustomerDisplayNameByCustomerUID(Guid CustomerUID)
        {
            DataSet DataSetResults = new DataSet();

            if (!GetRowByTableAndUID("TblCustomers", "UID", CustomerUID, ref DataSetResults))
            {
                return "";
            }
            else
            {
                if ((bool)DataSetResults.Tables["Results"].Rows[0]["IsIndividual"] == true)
                    return (DataSetResults.Tables["Results"].Rows[0]["FirstName"].ToString() + " " + DataSetResults.Tables["Results"].Rows[0]["LastName"].ToString());
                else
                    return (DataSetResults.Tables["Results"].Rows[0]["CompanyName"].ToString());
            }
        }

        /// <summary>
        /// Returns the item's Description when its UseDescription flag is set, otherwise its Name.
        /// An unknown UID gives "".
        /// </summary>
        public string GetItemDisplayNameByItemUID(Guid ItemUID)
        {
            DataSet DataSetResults = new DataSet();

            if (!GetRowByTableAndUID("TblItems", "UID", ItemUID, ref DataSetResults))
            {
                return "";
            }
            else
            {
                if ((bool)DataSetResults.Tables["Results"].Rows[0]["UseDescription"] == true)
                    return (DataSetResults.Tables["Results"].Rows[0]["Description"].ToString());
                else
                    return (DataSetResults.Tables["Results"].Rows[0]["Name"].ToString());
            }
        }

        /// <summary>
        /// Returns the tax code's rate and applies the negative flag. An unknown or duplicated UID
        /// gives 0, the same value as a genuine zero rate.
        /// </summary>
        public decimal GetTaxRateByTaxUID(Guid TaxUID)
        {
            DataSet DataSetResults = new DataSet();

            if (!GetRowByTableAndUID("TblTaxCodes", "UID", TaxUID, ref DataSetResults))
            {
                return (0);
            }
            else
            {
            	// For example, a stored Rate of 10 with IsRateNegative set returns -10, and
            	// without the flag returns 10.
            	if ((bool) DataSetResults.Tables["Results"].Rows[0]["IsRateNegative"] == true)
                    return ( - (decimal)DataSetResults.Tables["Results"].Rows[0]["Rate"]);
                else
                return ((decimal)DataSetResults.Tables["Results"].Rows[0]["Rate"]);
            }
        }





        /// <summary>
        /// Copies one scanned row into an inventory adjustment row and adds the item's name,
        /// description and cost. It assigns the account and job the caller chose. A missing item or
        /// a number or barcode mismatch returns false, and the caller drops the row.
        /// </summary>
        private bool ConvertOneScannedToAdjInvTempRec(DatasetARScanDBScanned.ScannedRow aRScanScannedRow, Guid AccountUID, Guid JobUID, ref DatasetARScanDBAdjInvTemp.AdjInvTempRow aRScanAdjInvTempRow)
        {
            // A fresh GUID for every row keeps adjustment rows distinct, even when the same item
            // is scanned twice.
            aRScanAdjInvTempRow.AdjInvTemp_RowUID = Guid.NewGuid();

            aRScanAdjInvTempRow.AdjInvTemp_ScannedID = aRScanScannedRow.Scanned_ID;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedTxnIdentifier = aRScanScannedRow.Scanned_TxnIdentifier;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedLocationID = aRScanScannedRow.Scanned_LocationID;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedItemUID = aRScanScannedRow.Scanned_ItemUID;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedItemNumber = aRScanScannedRow.Scanned_ItemNumber;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedItemBarcode = aRScanScannedRow.Scanned_ItemBarcode;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedQuantity = aRScanScannedRow.Scanned_Quantity;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedDateTime = aRScanScannedRow.Scanned_DateTime;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedDeleted = aRScanScannedRow.Scanned_Deleted;
            aRScanAdjInvTempRow.AdjInvTemp_ScannedItemRowVersion = aRScanScannedRow.Scanned_ItemRowVersion;

            DatasetARScanDBItems.ItemsRow dbItemsRow;

            if (GetItemByItemUID(aRScanScannedRow.Scanned_ItemUID, out dbItemsRow))
            {
                // Found item let's get all the required item info from matching DB item rec            
                aRScanAdjInvTempRow.AdjInvTemp_ItemName = dbItemsRow.Name;
                aRScanAdjInvTempRow.AdjInvTemp_ItemDescription = dbItemsRow.Description;
                aRScanAdjInvTempRow.AdjInvTemp_AverageCost = dbItemsRow.AverageCost;
                // Amount is the item's average cost times the scanned quantity. For example 2.50 ×
                // 4 gives 10.00, and a negative quantity gives a negative amount.
                aRScanAdjInvTempRow.AdjInvTemp_Amount = dbItemsRow.AverageCost * aRScanScannedRow.Scanned_Quantity;
                // Every row built in one run gets the same account and job, the ones passed into
                // AddScannedToMemAdjInvTempDataset.
                aRScanAdjInvTempRow.AdjInvTemp_AccountUID = AccountUID;
                aRScanAdjInvTempRow.AdjInvTemp_JobUID = JobUID;
                aRScanAdjInvTempRow.AdjInvTemp_Memo = "";

                // Just check to make sure Scanned data is consistent with DB
                if ((aRScanScannedRow.Scanned_ItemNumber != dbItemsRow.Number) || (aRScanScannedRow.Scanned_ItemBarcode != dbItemsRow.Barcode))
                {
                    // As in the stocktake conversion, a mismatch is logged with both the scanned
                    // and stored values. The already-enriched row is then rejected.
                    ErrorLog.LogError(string.Format(@"Error in ARScanDB ConvertOneScannedToAdjInvTempRec:
 Item Number or Barcode Mismatch. Wrong database or barcode changed?

 Item ID: {0}
 Item Number Scanned: {1} 
 Item Number in DataB: {2}
 Barcode Scanned: {3}
 Barcode in DataB: {4}",
                                                    aRScanScannedRow.Scanned_ItemUID,
                                                    aRScanScannedRow.Scanned_ItemNumber,
                                                    dbItemsRow.Number,
                                                    aRScanScannedRow.Scanned_ItemBarcode,
                                                    dbItemsRow.Barcode), true);
                    return false;
                }

            }
            else
            {
                // An unknown item UID is logged with the scanned number and barcode, and the row
                // is not added.
                ErrorLog.LogError(string.Format(@"Error in ARScanDB ConvertOneScannedToAdjInvTempRec:
 Item not found in Database

 Item UID: {0}
 Item Number Scanned: {1} 
 Barcode Scanned: {2}",
                                                aRScanScannedRow.Scanned_ItemUID,
                                                aRScanScannedRow.Scanned_ItemNumber,
                                                aRScanScannedRow.Scanned_ItemBarcode), false);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Appends adjustment rows for every scanned row of the stocktake to the caller's
        /// AdjInvTemp table, all with the given account and job. It returns false only when the
        /// scanned data cannot be loaded. Rows rejected by the conversion are skipped silently.
        /// </summary>
        public bool AddScannedToMemAdjInvTempDataset(ARScanDBStocktake aRScanDBStocktake, Guid AccountUID, Guid JobUID, ref DatasetARScanDBAdjInvTemp dsAdjInvTemp)
        {
            DatasetARScanDBScanned datasetARScanDBScanned = aRScanDBStocktake.GetScanned();

            if (datasetARScanDBScanned == null)
                return (false);


            //  Loop - Scanned recs
            //    - call ConvertOneScannedToAdjInvTempRec
            foreach (DatasetARScanDBScanned.ScannedRow scannedRow in datasetARScanDBScanned.Scanned)
            {
                DatasetARScanDBAdjInvTemp.AdjInvTempRow adjInvTempRow = dsAdjInvTemp.AdjInvTemp.NewAdjInvTempRow();

                // Only rows that pass the conversion are attached to the table. The others are
                // left detached and discarded.
                if (ConvertOneScannedToAdjInvTempRec(scannedRow, AccountUID, JobUID, ref adjInvTempRow))
                    dsAdjInvTemp.AdjInvTemp.Rows.Add(adjInvTempRow);
            }

            return (true);
        }


        /// <summary>
        /// Replaces the caller's dataset with the stocktake's scanned rows. It returns true when
        /// data was loaded and false when GetScanned returned null, in which case the ref argument
        /// is also null.
        /// </summary>
        public bool GetReceiveItemsScannedDataFromDB(ARScanDBStocktake aRScanDBStocktake, ref DatasetARScanDBScanned datasetARScanDBScanned)
        {
            datasetARScanDBScanned = aRScanDBStocktake.GetScanned();

            if (datasetARScanDBScanned == null)
                return (false);
            else
                return (true);
        }
    }
}
