/*
 * Reads from a stocktake SQL Server Compact database whose path is passed to the constructor. It
 * loads all scanned rows and all parameter rows into new typed datasets, and it can also verify
 * and repair the file or return an unopened connection. Each read opens its own connection under a
 * wait cursor and disposes the command, adapter and connection in finally or using blocks. Every
 * failure is logged through ErrorLog.LogError and returned as null or false.
 */
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;
using EvnoTia.Common;
using System;
using System.Data.SqlServerCe;
using System.Windows.Forms;

namespace EvnoTia.ARScan.Data.ARScanDBLib
{
    public  class ARScanDBStocktake
    {
        /// <summary>
        /// Path of the stocktake database file, used as the Data Source for every connection and
        /// engine created here.
        /// </summary>
        private string aRScanStocktakeDBPathAndFilename;
        private ARScanDBCommon aRScanDBCommon;

        public ARScanDBStocktake(string ARScanStocktakeDBPathAndFilename)
        {
            aRScanStocktakeDBPathAndFilename = ARScanStocktakeDBPathAndFilename;
            aRScanDBCommon = new ARScanDBCommon();
        }

        private string GetConnectionString()
        {
            return String.Format(@"Data Source={0};PWD={1};Persist Security Info=False;", aRScanStocktakeDBPathAndFilename, "DB_PASSWORD_PLACEHOLDER");
        }
        // Database Methods
        public SqlCeConnection GetSQLCeConnection()
        {
            try
            {
                // The connection is returned unopened, so the caller owns it and must open and
                // dispose it. A null result means an error was logged.
                return new SqlCeConnection(GetConnectionString());
            }
            catch (SqlCeException ex)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBStockTake GetSQLCeConnection: " + aRScanDBCommon.GetDBErrorString(ex), true);
                return null;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBStockTake GetSQLCeConnection: " + ex.Message, true);
                return null;
            }
        }

        public bool VerifyAndRepairDB()
        {
            try
            {
                using (SqlCeEngine engine = new SqlCeEngine(GetConnectionString()))
                {
                    if (engine.Verify() == false)
                    {
                        // Only runs after Verify has failed. Either way a modal message tells the
                        // user the outcome, and true is returned in both cases.
                        engine.Repair(null, RepairOption.RecoverCorruptedRows);
                        MessageBox.Show("ARScanDBStockTake Database Repaired",
                                                  "Information",
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Asterisk,
                                                  MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        MessageBox.Show("ARScanDBStockTake Database Verified Ok",
                                                  "Information",
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Asterisk,
                                                  MessageBoxDefaultButton.Button1);
                    }
                }
                return true;
            }
            catch (SqlCeException ex)
            {
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDBStockTake VerifyAndRepairDB: " + aRScanDBCommon.GetDBErrorString(ex), true);
                return false;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDBStockTake VerifyAndRepairDB: " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Returns all rows of tblScanned with no filter and no ORDER BY, so rows come back in
        /// whatever order the engine returns them. The result is null on error and an empty dataset
        /// when the table has no rows.
        /// </summary>
        public DatasetARScanDBScanned GetScanned()
        {
            string sqlSelectStatement = @"
                SELECT *
                FROM tblScanned
                ";

            using (SqlCeConnection connection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    // The outer try exists so that the finally below puts the cursor back on every
                    // path, including an early return.
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                    try
                    {
                        // The adapter is created before this point, so if Open throws, the inner
                        // finally still disposes it, and SelectCommand is still null at that
                        // moment.
                        connection.Open();
                        
                        SqlCeCommand selectCommand = connection.CreateCommand();
                        selectCommand.CommandText = sqlSelectStatement;
                        dataAdapter.SelectCommand = selectCommand;

                        DatasetARScanDBScanned dsARScanDBScanned = new DatasetARScanDBScanned();
                        dataAdapter.Fill(dsARScanDBScanned.Scanned);

                        return dsARScanDBScanned;
                    }
                    catch (SqlCeException ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBStockTake GetScanned: " + aRScanDBCommon.GetDBErrorString(ex), true);
                        return null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBStockTake GetScanned: " + ex.Message, true);
                        return null;
                    }
                    finally
                    {
                        // This check covers a failure that happens before the command was attached
                        // to the adapter.
                        if (dataAdapter.SelectCommand != null)
                        {
                            dataAdapter.SelectCommand.Dispose();
                        }
                        dataAdapter.Dispose();
                    }
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        public DatasetARScanDBParams GetParams()
        {
            // Same query as the sales class runs, but against the stocktake file, which has its
            // own TblParams.
            string sqlSelectStatement = "SELECT * FROM TblParams";

            using (SqlCeConnection connection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                    try
                    {
                        connection.Open();

                        SqlCeCommand selectCommand = connection.CreateCommand();
                        selectCommand.CommandText = sqlSelectStatement;
                        dataAdapter.SelectCommand = selectCommand;

                        DatasetARScanDBParams dsARScanDBParams = new DatasetARScanDBParams();
                        dataAdapter.Fill(dsARScanDBParams.Params);

                        return dsARScanDBParams;
                    }
                    catch (SqlCeException ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBStockTake GetParams: " + aRScanDBCommon.GetDBErrorString(ex), true);
                        return null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBStockTake GetParams: " + ex.Message, true);
                        return null;
                    }
                    finally
                    {
                        if (dataAdapter.SelectCommand != null)
                        {
                            dataAdapter.SelectCommand.Dispose();
                        }
                        dataAdapter.Dispose();
                    }
                }
                finally
                {
                    // Puts the default cursor back whether this method returned a dataset or null.
                    Cursor.Current = Cursors.Default;
                }
            }
        }
    }
}
