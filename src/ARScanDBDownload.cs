/*
 * Manages one SQL Server Compact database file whose path is passed to the constructor. It can
 * delete the file and rebuild it with an empty schema, check that it opens, verify and repair it,
 * or return an unopened connection. Every operation builds its connection string from the stored
 * path through GetConnectionString. Failures are logged through ErrorLog.LogError and come back as
 * false or null rather than as exceptions. A rebuild runs in a fixed order: the old file is
 * deleted, SqlCeEngine creates an empty file, then ARScanDBCommon creates eight tables one after
 * another on one open connection, stopping at the first failure.
 */
using EvnoTia.Common;
using System;
using System.Data.SqlServerCe;
using System.IO;

namespace EvnoTia.ARScan.Data.ARScanDBLib
{
    public class ARScanDBDownload
    {
        /// <summary>
        /// Full path of the database file. It is set once in the constructor and used both as the
        /// Data Source of every connection string and as the target of the file delete.
        /// </summary>
        private string aRScanDownloadDBPathAndFilename;
        /// <summary>
        /// Helper used for two jobs: creating each table of the schema, and turning a
        /// SqlCeException into the text written to the error log.
        /// </summary>
        private ARScanDBCommon aRScanDBCommon;

        public ARScanDBDownload(string ARScanDownloadDBPathAndFilename)
        {
            aRScanDownloadDBPathAndFilename = ARScanDownloadDBPathAndFilename;
            aRScanDBCommon = new ARScanDBCommon();
        }

        private string GetConnectionString()
        {
            // Persist Security Info=False tells the provider not to return the password through
            // the ConnectionString property once the connection has been opened.
            return String.Format(@"Data Source={0};PWD={1};Persist Security Info=False;", aRScanDownloadDBPathAndFilename, "DB_PASSWORD_PLACEHOLDER");
        }

        // Database Methods
        public SqlCeConnection GetSQLCeConnection()
        {
            // The SqlCeConnection constructor only parses the string and does not open the file,
            // so a missing file or wrong password shows up later, when the caller calls Open. The
            // caller owns the returned connection and must check it for null.
            try
            {
                return new SqlCeConnection(GetConnectionString());
            }
            catch (SqlCeException ex)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBDownload GetSQLCeConnection: " + aRScanDBCommon.GetDBErrorString(ex), true);
                return null;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBDownload GetSQLCeConnection: " + ex.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Returns true both when the file was deleted and when no file existed, so a first build
        /// goes ahead. It returns false only when File.Delete throws, for example while another
        /// connection holds the file open.
        /// </summary>
        private bool DeleteDatabaseFile()
        {
            try
            {
                if (File.Exists(aRScanDownloadDBPathAndFilename) == true)
                {
                    File.Delete(aRScanDownloadDBPathAndFilename);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to delete Database: " + aRScanDownloadDBPathAndFilename + "  " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded. A false from the delete means
        /// CreateDatabase is never tried and any existing file is left as it was.
        /// </summary>
        public bool DeleteAndCreateEmptyDatabase()
        {
            if (DeleteDatabaseFile() == false)
            {
                return false;
            }
            if (CreateDatabase() == false)
            {
                return false;
            }
            return true;
        }

        private bool CreateDatabase()
        {
            try
            {
                // SqlCeEngine.CreateDatabase fails if the file already exists, which is why the
                // delete must run first. The engine is disposed before the new file is opened
                // below.
                using (SqlCeEngine engine = new SqlCeEngine(GetConnectionString()))
                {
                    engine.CreateDatabase();
                }

                bool returnValue;

                using (SqlCeConnection connection = new SqlCeConnection(GetConnectionString()))
                {
                    try
                    {
                        connection.Open();

                        // Each table is created only if every earlier one returned true. For
                        // example, if CreateTblJobs fails, the employees, customers, items, price
                        // matrix and payment methods tables are skipped and false is returned,
                        // leaving a file that holds only the params and tax codes tables.
                        returnValue = aRScanDBCommon.CreateTblParams(connection);
                        if (returnValue == true)
                        {
                            returnValue = aRScanDBCommon.CreateTblTaxCodes(connection);
                        }
                        if (returnValue == true)
                        {
                            returnValue = aRScanDBCommon.CreateTblJobs(connection);
                        }
                        if (returnValue == true)
                        {
                            returnValue = aRScanDBCommon.CreateTblEmployees(connection);
                        }
                        if (returnValue == true)
                        {
                            returnValue = aRScanDBCommon.CreateTblCustomers(connection);
                        }
                        if (returnValue == true)
                        {
                            returnValue = aRScanDBCommon.CreateTblItems(connection);
                        }
                        if (returnValue == true)
                        {
                            returnValue = aRScanDBCommon.CreateTblItemPriceMatrix(connection);
                        }
                        if (returnValue == true)
                        {
                            returnValue = aRScanDBCommon.CreateTblPaymentMethods(connection);
                        }
                        return returnValue;
                    }
                    catch (SqlCeException ex)
                    {
                        // These inner handlers cover opening the new file and creating its tables,
                        // while the outer ones cover the engine creating the file. The two stages
                        // log "Open" and "Create", so the log shows which stage failed.
                        ErrorLog.LogError("Failed to Open Database \nError in ARScanDBDownload CreateDatabase: " + aRScanDownloadDBPathAndFilename + "  " + aRScanDBCommon.GetDBErrorString(ex), true);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.LogError("Failed to Open Database \nError in ARScanDBDownload CreateDatabase: " + aRScanDownloadDBPathAndFilename + "  " + ex.Message, true);
                        return false;
                    }
                }
            }
            catch (SqlCeException ex)
            {
                ErrorLog.LogError("Failed to Create Database \nError in ARScanDBDownload CreateDatabase: " + aRScanDownloadDBPathAndFilename + "  " + aRScanDBCommon.GetDBErrorString(ex), true);
                return false;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to Create Database \nError in ARScanDBDownload CreateDatabase: " + aRScanDownloadDBPathAndFilename + "  " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Opens and closes a connection without running any query. This shows only that the file
        /// can be found, that the password matches and that the engine can read it.
        /// </summary>
        public bool TestConnection()
        {
            using (SqlCeConnection connection = new SqlCeConnection(GetConnectionString()))
            {
                try
                {
                    connection.Open();
                    connection.Close();
                    return true;
                }
                catch (SqlCeException ex)
                {
                    ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBDownload GetSQLCeConnection: " + aRScanDBCommon.GetDBErrorString(ex), true);
                    return false;
                }
                catch (Exception ex)
                {
                    ErrorLog.LogError("Failed to Connect to Database \nError in ARScanDBDownload GetSQLCeConnection: " + ex.Message, true);
                    return false;
                }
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
                        // Reached only when Verify reports a problem with the file.
                        // RecoverCorruptedRows asks the engine to recover corrupted rows rather
                        // than delete them.
                        engine.Repair(null, RepairOption.RecoverCorruptedRows);
                        // The message box is modal, so this call does not return until the user
                        // dismisses it.
                        System.Windows.Forms.MessageBox.Show("ARScanDownload Database Repaired",
                                                  "Information",
                                                  System.Windows.Forms.MessageBoxButtons.OK,
                                                  System.Windows.Forms.MessageBoxIcon.Asterisk,
                                                  System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("ARScanDownload Database Verified Ok",
                                                  "Information",
                                                  System.Windows.Forms.MessageBoxButtons.OK,
                                                  System.Windows.Forms.MessageBoxIcon.Asterisk,
                                                  System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }
                }
                // Returns true after a repair as well as after a clean check, so the result alone
                // does not show whether a repair happened.
                return true;
            }
            catch (SqlCeException ex)
            {
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDBDownload VerifyAndRepairDB: " + aRScanDBCommon.GetDBErrorString(ex), true);
                return false;
            }
            catch (Exception ex)
            {
                ErrorLog.LogError("Failed to Repair Database \nError in ARScanDBDownload VerifyAndRepairDB: " + ex.Message, true);
                return false;
            }
        }
    }
}
