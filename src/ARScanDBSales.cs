/*
 * Reads from a sales SQL Server Compact database whose path is passed to the constructor.
 * GetParams loads the parameters table into a new typed DatasetARScanDBParams. FillWithSales loads
 * non-deleted sale masters, sale details and customer payments into a dataset supplied by the
 * caller. Each read opens its own connection and shows the wait cursor while it works. Whatever
 * the outcome, it restores the default cursor, disposes the command and adapter, and closes the
 * connection. Errors are logged through ErrorLog.LogError and returned as null or false, so
 * callers test the result instead of catching exceptions.
 */
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;
using EvnoTia.Common;
using System;
using System.Data.SqlServerCe;
using System.Windows.Forms;

namespace EvnoTia.ARScan.Data.ARScanDBLib
{
    public class ARScanDBSales
    {
        /// <summary>
        /// Path of the sales database file, used as the Data Source by every method in this class.
        /// </summary>
        private string aRScanSalesDBPathAndFilename;
        private ARScanDBCommon aRScanDBCommon;

        public ARScanDBSales(string ARScanSalesDBPathAndFilename)
        {
            aRScanSalesDBPathAndFilename = ARScanSalesDBPathAndFilename;
            aRScanDBCommon = new ARScanDBCommon();
        }

        private string GetConnectionString()
        {
            return String.Format(@"Data Source={0};PWD={1};Persist Security Info=False;", aRScanSalesDBPathAndFilename, "DB_PASSWORD_PLACEHOLDER");
        }

        // Database Methods
        public SqlCeConnection GetSQLCeConnection()
        {
            try
            {
                // Only builds the connection and does not open it; opening and disposing it is
                // left to the caller.
                return new SqlCeConnection(GetConnectionString());
            }
            catch (SqlCeException ex)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBSales GetSQLCeConnection: " + aRScanDBCommon.GetDBErrorString(ex), true);
                return null;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBSales GetSQLCeConnection: " + ex.Message, true);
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
                        // Runs only when Verify fails. The modal box that follows blocks until the
                        // user dismisses it, and afterwards the method returns true, just as it
                        // does for a file that verified cleanly.
                        engine.Repair(null, RepairOption.RecoverCorruptedRows);
                        MessageBox.Show("ARScanDBSales Database Repaired",
                                                  "Information",
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Asterisk,
                                                  MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        MessageBox.Show("ARScanDBSales Database Verified Ok",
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
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDBSales VerifyAndRepairDB: " + aRScanDBCommon.GetDBErrorString(ex), true);
                return false;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDBSales VerifyAndRepairDB: " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Returns every row of TblParams with no filter. An empty table gives an empty but
        /// non-null dataset, and null means an error was logged.
        /// </summary>
        public DatasetARScanDBParams GetParams()
        {
            string sqlSelectStatement = "SELECT * FROM TblParams";

            using (SqlCeConnection connection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    // Set before the open so the busy cursor covers both the open and the fill.
                    // The outer finally resets it even when the method returns from inside the
                    // inner try.
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    // Created outside the inner try so that the inner finally can always reach it
                    // and dispose it.
                    SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                    try
                    {
                        connection.Open();

                        SqlCeCommand selectCommand = connection.CreateCommand();
                        selectCommand.CommandText = sqlSelectStatement;
                        dataAdapter.SelectCommand = selectCommand;

                        DatasetARScanDBParams dsARScanDBParams = new DatasetARScanDBParams();
                        // The connection is already open, so Fill leaves it open afterwards; the
                        // using block closes it.
                        dataAdapter.Fill(dsARScanDBParams.Params);

                        return dsARScanDBParams;
                    }
                    catch (SqlCeException ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBSales GetParams: " + aRScanDBCommon.GetDBErrorString(ex), true);
                        return null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBSales GetParams: " + ex.Message, true);
                        return null;
                    }
                    finally
                    {
                        // SelectCommand is still null if Open threw before the command was
                        // attached, hence the check before disposing it.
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

        /// <summary>
        /// Fills the caller's dataset in place and reports success as the return value. On failure
        /// the dataset may hold some, all or none of the three tables.
        /// </summary>
        public bool FillWithSales(ref DatasetARScanDBSalesJoined dsARScanDBSalesJoined)
        {
            using (SqlCeConnection connection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter();
                    try
                    {
                        // Clearing first means repeated calls do not pile rows on top of the
                        // previous load. Because this runs before Open, a failed open leaves the
                        // dataset empty rather than holding old data.
                        dsARScanDBSalesJoined.Clear();

                        connection.Open();
                        // A single command serves all three queries, with only its text changed
                        // between them, so the one Dispose in the finally covers it.
                        SqlCeCommand selectCommand = connection.CreateCommand();

                        // Rows whose deleted flag is not 0 are left out, and the masters come back
                        // in ID order.
                        string sql = @"
                            SELECT *
                            FROM TblSalesMaster
                            WHERE SaleMast_Deleted = 0
                            ORDER BY SaleMast_ID
                            ";
                        selectCommand.CommandText = sql;
                        dataAdapter.SelectCommand = selectCommand;
                        dataAdapter.Fill(dsARScanDBSalesJoined.SalesMaster);

                        // Sorting by master ID and then line number keeps each sale's lines
                        // together and in their line order.
                        sql = @"
                            SELECT *
                            FROM TblSalesDetail
                            WHERE SaleDet_Deleted = 0
                            ORDER BY SaleDet_MastID, SaleDet_LineNb
                            ";
                        selectCommand.CommandText = sql;
                        dataAdapter.SelectCommand = selectCommand;
                        dataAdapter.Fill(dsARScanDBSalesJoined.SalesDetail);

                        // Payments are grouped and ordered the same way, by the sale they belong
                        // to and then by line number.
                        sql = @"
                            SELECT *
                            FROM TblCustomerPayment
                            WHERE CustPay_Deleted = 0
                            ORDER BY CustPay_SaleMastID, CustPay_LineNb
                            ";
                        selectCommand.CommandText = sql;
                        dataAdapter.SelectCommand = selectCommand;
                        // If this last fill fails, false is returned, but the masters and details
                        // already loaded stay in the dataset.
                        dataAdapter.Fill(dsARScanDBSalesJoined.CustomerPayment);

                        return true;
                    }
                    catch (SqlCeException ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBSales FillWithSales: " + aRScanDBCommon.GetDBErrorString(ex), true);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.LogError("Error in ARScanDBSales FillWithSales: " + ex.Message, true);
                        return false;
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
                    Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
        }
    }
}
