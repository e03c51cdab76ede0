/*
 * Builds a SQL Server Compact download database and fills it with data read through ARScanDB,
 * reporting progress and honouring cancellation along the way. CreateAndPopulateARScanDownloadDB
 * has the download database recreated empty and then calls CopyDataARscanToARScanDownload. That
 * method reads eight typed datasets, opens one connection and one transaction, and passes each
 * dataset to its Do...Batch method. Each batch creates a command bound to that transaction, fills
 * in its SQL and typed parameters through the matching PrepareInsertOne...Query method, and then
 * calls the matching DoInsertOne... method for every row to set the values and execute. Progress
 * goes through ReportProgressAndCheckCancel, whose returned Cancel flag lets a subscriber stop the
 * work; a false result from any step leads the copy to roll back. The CreateTbl... methods send
 * schema statements one at a time through DoOneCommand, and GetDBErrorString turns SqlCeException
 * details into the text written to ErrorLog.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;

using EvnoTia.Common;
using EvnoTia.ARScan.Common;
using EvnoTia.ARScan.Data.ARScanDBLib.DataSets;

namespace EvnoTia.ARScan.Data.ARScanDBLib
{
    /// <summary>
    /// The only state this class holds is the ReportProgress event; connections, commands,
    /// transactions and datasets are all passed in by the caller, so one instance can serve several
    /// databases as long as the progress subscriber suits each run.
    /// </summary>
    public class ARScanDBCommon
    {

        // Crate the event for reporting progress

        public event BLProgressEventHandler ReportProgress; // For reporting progress for long operations


        /// <summary>
        /// Raises ReportProgress synchronously on the calling thread, so any change a handler makes
        /// to e, such as setting Cancel, is visible to the caller as soon as this returns. Being
        /// protected virtual, a derived class can override how progress is raised.
        /// </summary>
        protected virtual void OnReportProgress(BLProgressEventArgs e)
        {
            // With no subscribers the event field is null, and invoking it would throw
            // NullReferenceException, so the call is skipped and the args keep whatever values
            // their constructor gave them.
            if (ReportProgress != null)
                ReportProgress(e);
        }

        /// <summary>
        /// Shared progress-and-cancel point for every long operation here: callers pass a status
        /// (Title, Progress or Done), a caption, a message and a position within max, for example
        /// max 16 and pos 3 in the copy. A true result means a subscriber asked to stop, and every
        /// caller that checks it returns false at once, which makes CopyDataARscanToARScanDownload
        /// roll back.
        /// </summary>
        public bool ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus status,
                        string caption, string progressMessage, int max, int pos)
        {
            // A fresh args object is built for every report, so a Cancel set by a handler belongs
            // to this call alone and is not carried over into the next report.
            BLProgressEventArgs PA = new BLProgressEventArgs(status, caption,
                        progressMessage, max, pos);
            // Handlers run before the next line reads Cancel, which is what lets the event double
            // as a cancel query.
            OnReportProgress(PA);
            // Returns the flag as it stands after all handlers have run. With no handler attached
            // it is the value set by the BLProgressEventArgs constructor.
            return PA.Cancel;
        }

        /// <summary>
        /// Flattens a SqlCeException into multi-line text for ErrorLog: the inner exception first
        /// when there is one, then a block for each SqlCeError with its hex HResult, message,
        /// native error, source and any non-empty parameters. Every line starts with a newline, so
        /// the result begins with a line break.
        /// </summary>
        public string GetDBErrorString(SqlCeException e)
        {
            // A SqlCeException can carry several errors; each one gets its own block in the
            // output.
            SqlCeErrorCollection error_collection = e.Errors;

            StringBuilder bld = new StringBuilder();
            // The inner exception is written in full through ToString, stack trace included, ahead
            // of the per-error detail.
            Exception inner = e.InnerException;

            if (null != inner)
            {
                bld.Append("\n Inner Exception: " + inner.ToString());
            }

            // When the collection is empty only the inner exception text, or an empty string, is
            // returned.
            foreach (SqlCeError err in error_collection)
            {
                // The HResult is shown in uppercase hex via the "X" format; for example, an
                // HResult of -1 prints as FFFFFFFF.
                bld.Append("\n Error Code: " + err.HResult.ToString("X"));
                bld.Append("\n Message   : " + err.Message);
                // NativeError is appended through string concatenation, so it prints as a decimal
                // number.
                bld.Append("\n Minor Err.: " + err.NativeError);
                bld.Append("\n Source    : " + err.Source);

                // Numeric parameters equal to zero are skipped, so only the ones that carry a
                // value appear in the text.
                foreach (int numPar in err.NumericErrorParameters)
                {
                    // Each non-zero parameter gets its own line, in the order the error supplies
                    // them.
                    if (0 != numPar) bld.Append("\n Num. Par. : " + numPar);
                }

                // String parameters are compared with String.Empty and empty ones are left out.
                foreach (string errPar in err.ErrorParameters)
                {
                    // A null entry is not equal to String.Empty, so it would still be appended,
                    // printing as an empty value.
                    if (String.Empty != errPar) bld.Append("\n Err. Par. : " + errPar);
                }
            }
            // The builder is only read at the end, so the output order is fixed by the order of
            // the appends above.
            return bld.ToString();
        }

        //*************************
        public bool DoOneCommand(string CallingFuncIdentStr, string sqlCmdStr, SqlCeConnection sqlCeConnection)
        {
            // Runs one SQL statement that returns no rows, and turns every exception into a logged
            // entry and a false result so that callers can chain steps with early returns.
            // CallingFuncIdentStr is written into the log entry to show which step failed. No
            // transaction is set on the command, so each statement stands alone, and the using
            // covers the whole try statement, disposing the command on both the success and
            // failure paths.
            using (SqlCeCommand cmdSql = new SqlCeCommand(sqlCmdStr, sqlCeConnection))
                try
                {
                    // The count of affected rows is discarded, because only success or failure
                    // matters for schema statements.
                    cmdSql.ExecuteNonQuery();
                    // Returning inside the using still disposes the command before control leaves
                    // the method.
                    return true;
                }
                catch (SqlCeException e)
                {
                    // SqlCeException is caught first so that its full error collection is logged
                    // through GetDBErrorString, not just the message.
                    ErrorLog.LogError("Error in ARScanDBCommon: " +
                        CallingFuncIdentStr + "  " + GetDBErrorString(e), true);
                    return false;
                }
                catch (Exception e)
                {
                    // Any other exception, for example one from a closed connection, is logged
                    // with its message alone and marked severe.
                    ErrorLog.LogError("Error in ARScanDBCommon: " +
                        CallingFuncIdentStr + "  " + e.Message, true);
                    // Callers treat false as "stop now"; none of them retry.
                    return false;
                }
        }

        //*************************

        public bool CreateTblParams(SqlCeConnection sqlCeConnection)
        {
            // Creates TblParams, then its primary key, then a unique index on the same column, in
            // that order, because the key and the index both need the table to exist. Each step
            // returns false at the first failure, and because DoOneCommand uses no transaction,
            // any object already created stays in place; for example, if the index fails, the
            // table and key remain.
            string sqlString = @"
                CREATE TABLE [TblParams] (
                  [Params_ID] int NOT NULL
                , [Params_ARScanDBVersion] int NULL
                , [Params_LastDataRefreshDate] datetime NULL
                , [Params_CompanyFileUID] uniqueidentifier NULL
                , [Params_CompanyFileName] nvarchar(100) NULL
                , [Params_DefaultStocktakeAccountUID] uniqueidentifier NULL
                , [Params_DefaultStocktakeJobUID] uniqueidentifier NULL
                , [Params_DefaultAdjustInventoryAccountUID] uniqueidentifier NULL
                , [Params_DefaultAdjustInventoryJobUID] uniqueidentifier NULL
                )";

            // Stops before adding constraints if the table itself could not be created, such as
            // when it already exists.
            if (!DoOneCommand("CreateTblParams Tbl", sqlString, sqlCeConnection))
                return false;

            // The primary key is added with a separate ALTER TABLE statement rather than inside
            // CREATE TABLE.
            if (!DoOneCommand("CreateTblParams Idx 1",
                "ALTER TABLE [TblParams] ADD CONSTRAINT [PK__TblParams__00000000000002F2] PRIMARY KEY ([Params_ID])",
                sqlCeConnection))
                return false;

            // Adds a unique index on Params_ID, the same column the primary key already covers.
            if (!DoOneCommand("CreateTblParams Idx 1",
                "CREATE UNIQUE INDEX [UQ__TblParams__00000000000002F7] ON [TblParams] ([Params_ID] ASC)",
                sqlCeConnection))
                return false;

            // Reached only when all three statements have succeeded.
            return true;
        }

        /// <summary>
        /// Creates TblItems with UID as its primary key, a composite index on Barcode then Number,
        /// and a unique index on UID. The column types and widths must stay in step with the
        /// parameter sizes in PrepareInsertOneItemQuery; for example, Description is nvarchar(255)
        /// here and NVarChar 255 there, so widening one without the other changes what can be
        /// inserted.
        /// </summary>
        public bool CreateTblItems(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblItems] (
                  [UID] uniqueidentifier NOT NULL
                , [Number] nvarchar(30) NULL
                , [Barcode] nvarchar(30) NULL
                , [Name] nvarchar(30) NULL
                , [IsActive] bit NULL
                , [Description] nvarchar(255) NULL
                , [UseDescription] bit NULL
                , [CustomList1_Label] nvarchar(30) NULL
                , [CustomList1_Value] nvarchar(30) NULL
                , [CustomList2_Label] nvarchar(30) NULL
                , [CustomList2_Value] nvarchar(30) NULL
                , [CustomList3_Label] nvarchar(30) NULL
                , [CustomList3_Value] nvarchar(30) NULL
                , [CustomField1_Label] nvarchar(30) NULL
                , [CustomField1_Value] nvarchar(30) NULL
                , [CustomField2_Label] nvarchar(30) NULL
                , [CustomField2_Value] nvarchar(30) NULL
                , [CustomField3_Label] nvarchar(30) NULL
                , [CustomField3_Value] nvarchar(30) NULL
                , [QuantityOnHand] numeric(20,6) NULL
                , [QuantityCommitted] numeric(20,6) NULL
                , [QuantityOnOrder] numeric(20,6) NULL
                , [QuantityAvailable] numeric(20,6) NULL
                , [AverageCost] numeric(13,6) NULL
                , [CurrentValue] numeric(20,6) NULL
                , [BaseSellingPrice] numeric(13,6) NULL
                , [IsBought] bit NULL
                , [IsSold] bit NULL
                , [IsInventoried] bit NULL
                , [BuyingDetails_LastPurchasePrice] numeric(13,6) NULL
                , [BuyingDetails_StandardCost] numeric(13,6) NULL
                , [BuyingDetails_BuyingUnitOfMeasure] nvarchar(30) NULL
                , [BuyingDetails_RestockingInformation_MinimumLevel] float NULL
                , [BuyingDetails_RestockingInformation_Supplier_Name] nvarchar(30) NULL
                , [BuyingDetails_RestockingInformation_SupplierItemNumber] nvarchar(30) NULL
                , [SellingDetails_BaseSellingPrice] numeric(13,6) NULL
                , [SellingDetails_SellingUnitOfMeasure] nvarchar(30) NULL
                , [SellingDetails_TaxCode_UID] uniqueidentifier NULL
                , [SellingDetails_IsTaxInclusive] bit NULL
                , [RowVersion] nvarchar(30) NULL
                )";

            // Every later statement depends on the table existing, so a failure here ends the
            // method.
            if (!DoOneCommand("CreateTblItems Tbl", sqlString, sqlCeConnection)) return false;
            // The primary key makes UID required and unique, so inserting two item rows with the
            // same UID fails on the second.
            if (!DoOneCommand("CreateTblItems Idx 1",
                "ALTER TABLE [TblItems] ADD CONSTRAINT [PK_TblItems1] PRIMARY KEY ([UID])",
                sqlCeConnection)) return false;
            // The index orders Barcode before Number, so it serves lookups that filter on Barcode,
            // or on Barcode and Number together.
            if (!DoOneCommand("CreateTblItems Idx 2",
                @"CREATE INDEX [AK_ItemBarcodeItemNumber] ON [TblItems] ([Barcode] ASC,[Number] ASC)",
                sqlCeConnection)) return false;

            // A second, unique index on UID, the column already covered by the primary key.
            if (!DoOneCommand("CreateTblItems Idx 3",
                "CREATE UNIQUE INDEX [UQ__TblItems__00000000000000D8] ON [TblItems] ([UID] ASC)",
                sqlCeConnection)) return false;
            // Reached only when the table and all three indexes have been created.
            return true;
        }

        /// <summary>
        /// Creates TblAccounts with UID as its primary key plus a unique index on UID. DisplayID is
        /// nvarchar(6), the narrowest text column here, and must match the size of 6 used in
        /// PrepareInsertOneAccountQuery.
        /// </summary>
        public bool CreateTblAccounts(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblAccounts] (
                  [UID] uniqueidentifier NOT NULL
                , [Name] nvarchar(30) NULL
                , [DisplayID] nvarchar(6) NULL
                , [ClassificationStr] nvarchar(20) NULL
                , [IsActive] bit NULL
                , [IsHeader] bit NULL
                , [RowVersion] nvarchar(30) NULL
                )";

            // Ends the method at once if the table cannot be created.
            if (!DoOneCommand("CreateTblAccounts Tbl", sqlString, sqlCeConnection)) return false;
            // The primary key on UID rejects duplicate or null UIDs from the insert path.
            if (!DoOneCommand("CreateTblAccounts Idx 1",
                "ALTER TABLE [TblAccounts] ADD CONSTRAINT [PK_TblAccounts] PRIMARY KEY ([UID])",
                sqlCeConnection)) return false;
            // Unique index on the same UID column, created after the key.
            if (!DoOneCommand("CreateTblAccounts Idx 2",
                "CREATE UNIQUE INDEX [UQ__TblAccounts__0000000000000278] ON [TblAccounts] ([UID] ASC)",
                sqlCeConnection)) return false;

            // Success requires all three statements to have succeeded.
            return true;
        }

        /// <summary>
        /// Creates TblJobs with UID as its primary key plus a unique index on UID. Number is
        /// nvarchar(15) and Name is nvarchar(30), the same widths PrepareInsertOneJobQuery gives
        /// its parameters.
        /// </summary>
        public bool CreateTblJobs(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblJobs] (
                  [UID] uniqueidentifier NOT NULL
                , [Number] nvarchar(15) NULL
                , [Name] nvarchar(30) NULL
                , [IsActive] bit NULL
                , [IsHeader] bit NULL
                , [RowVersion] nvarchar(30) NULL
                )";

            // Stops before the key and index if the table is not created.
            if (!DoOneCommand("CreateTblJobs Tbl", sqlString, sqlCeConnection)) return false;
            // The primary key is what makes UID unique for inserts.
            if (!DoOneCommand("CreateTblJobs Idx 1",
                "ALTER TABLE [TblJobs] ADD CONSTRAINT [PK_TblJobs] PRIMARY KEY ([UID])",
                sqlCeConnection))
                return false;
            // Adds the unique UID index once the key exists.
            if (!DoOneCommand("CreateTblJobs Idx 2",
                "CREATE UNIQUE INDEX [UQ__TblJobs__000000000000028C] ON [TblJobs] ([UID] ASC)",
                sqlCeConnection))
                return false;

            // Returns true only after the table, key and index are all in place.
            return true;
        }

        /// <summary>
        /// Creates TblCustomers keyed on UID, with two non-unique indexes: one on LastName then
        /// FirstName, and one on CompanyName. These cover both individual and company names, and
        /// neither index forces names to be unique. Address and tax columns are all nullable, so a
        /// customer row needs nothing but its UID.
        /// </summary>
        public bool CreateTblCustomers(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblCustomers] (
                  [UID] uniqueidentifier NOT NULL
                , [CompanyName] nvarchar(50) NULL
                , [LastName] nvarchar(50) NULL
                , [FirstName] nvarchar(50) NULL
                , [IsIndividual] bit NULL
                , [DisplayID] nvarchar(15) NULL
                , [IsActive] bit NULL
                , [Address1_Street] nvarchar(255) NULL
                , [Address1_City] nvarchar(50) NULL
                , [Address1_State] nvarchar(50) NULL
                , [Address1_PostCode] nvarchar(10) NULL
                , [Address1_Country] nvarchar(50) NULL
                , [ItemPriceLevel] nvarchar(20) NULL
                , [SaleComment] nvarchar(255) NULL
                , [ABN] nvarchar(14) NULL
                , [ABNBranch] nvarchar(11) NULL
                , [TaxCode_UID] uniqueidentifier NULL
                , [FreightTaxCode_UID] uniqueidentifier NULL
                , [UseCustomerTaxCode] bit NULL
                , [RowVersion] nvarchar(30) NULL
                )";
            // Ends early if the table cannot be created.
            if (!DoOneCommand("CreateTblCustomers Tbl", sqlString, sqlCeConnection)) return false;
            // Primary key on UID; duplicate customer UIDs fail at insert time.
            if (!DoOneCommand("CreateTblCustomers Idx 1",
                "ALTER TABLE [TblCustomers] ADD CONSTRAINT [PK_TblCustomers] PRIMARY KEY ([UID])",
                sqlCeConnection))
                return false;
            // Orders by LastName first, so a lookup on FirstName alone does not benefit from this
            // index.
            if (!DoOneCommand("CreateTblCustomers Idx 2",
                "CREATE INDEX [UX_TblCustomers_LastName_FirstName] ON [TblCustomers] ([LastName] ASC, [FirstName] ASC)",
                sqlCeConnection))
                return false;
            // Separate index for CompanyName lookups.
            if (!DoOneCommand("CreateTblCustomers Idx 3",
                "CREATE INDEX [UX_TblCustomers_CompanyName] ON [TblCustomers] ([CompanyName] ASC)",
                sqlCeConnection))
                return false;

            // Returns true only after the table, key and both indexes exist.
            return true;
        }

        /// <summary>
        /// Creates TblItemPriceMatrix with a composite primary key on ItemUID and QuantityOver, so
        /// one item can have several rows, one per quantity break. For example, an item with breaks
        /// at 0 and 10 gives two rows, and a second row for the same item at 10 is rejected. LevelA
        /// to LevelF are nullable prices at numeric(13,6).
        /// </summary>
        public bool CreateTblItemPriceMatrix(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblItemPriceMatrix] (
                  [ItemUID] uniqueidentifier NOT NULL
                , [QuantityOver] numeric(20,6) NOT NULL
                , [LevelA] numeric(13,6) NULL
                , [LevelB] numeric(13,6) NULL
                , [LevelC] numeric(13,6) NULL
                , [LevelD] numeric(13,6) NULL
                , [LevelE] numeric(13,6) NULL
                , [LevelF] numeric(13,6) NULL
                , [RowVersion] nvarchar(30) NULL
                )";
            // Stops if the table is not created.
            if (!DoOneCommand("CreateTblItemPriceMatrixs Tbl", sqlString, sqlCeConnection)) return false;
            // The key covers both columns, which is why both are declared NOT NULL above.
            if (!DoOneCommand("CreateTblItemPriceMatrix Idx 1",
                "ALTER TABLE [TblItemPriceMatrix] ADD CONSTRAINT [PrimaryKey] PRIMARY KEY ([ItemUID],[QuantityOver])",
                sqlCeConnection))
                return false;

            // No further indexes are created for this table.
            return true;
        }

        /// <summary>
        /// Creates TblTaxCodes with every column NOT NULL, so each inserted row must supply a value
        /// for all six columns. Code is limited to 3 characters and Rate is numeric(8,4), allowing
        /// four decimals, for example 10.0000.
        /// </summary>
        public bool CreateTblTaxCodes(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblTaxCodes] (
                  [UID] uniqueidentifier NOT NULL
                , [Code] nvarchar(3) NOT NULL
                , [Description] nvarchar(30) NOT NULL
                , [Rate] numeric(8,4) NOT NULL
                , [IsRateNegative] bit NOT NULL
                , [RowVersion] nvarchar(30) NOT NULL
                )";
            // Ends early if the table is not created.
            if (!DoOneCommand("CreateTblTaxCodes Tbl", sqlString, sqlCeConnection)) return false;
            // The primary key on UID is the only constraint added for tax codes.
            if (!DoOneCommand("CreateTblTaxCodes Idx 1",
                "ALTER TABLE [TblTaxCodes] ADD CONSTRAINT [PK_TblTaxCodes] PRIMARY KEY ([UID])",
                sqlCeConnection))
                return false;

            // Reached when both the table and its key exist.
            return true;
        }

        /// <summary>
        /// Creates TblEmployees, similar to TblCustomers but with IsIndividual, IsActive and
        /// RowVersion NOT NULL and FirstName limited to 20 characters, so a longer first name fails
        /// to insert here even though customers allow 50. It has the same pair of name indexes as
        /// TblCustomers.
        /// </summary>
        public bool CreateTblEmployees(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblEmployees] (
                  [UID] uniqueidentifier NOT NULL
                , [CompanyName] nvarchar(50) NULL
                , [LastName] nvarchar(50) NULL
                , [FirstName] nvarchar(20) NULL
                , [IsIndividual] bit NOT NULL
                , [DisplayID] nvarchar(15) NULL
                , [IsActive] bit NOT NULL
                , [RowVersion] nvarchar(30) NOT NULL
                )";

            // Stops before creating the key and indexes if the table cannot be created.
            if (!DoOneCommand("CreateTblEmployees Tbl", sqlString, sqlCeConnection)) return false;
            // Adds the primary key on UID to TblEmployees.
            if (!DoOneCommand("CreateTblTaxCodes Idx 1",
                "ALTER TABLE [TblEmployees] ADD CONSTRAINT [PK_TblEmployees] PRIMARY KEY ([UID])",
                sqlCeConnection))
                return false;
            // LastName then FirstName index, as used for customers.
            if (!DoOneCommand("CreateTblEmployees Idx 2",
                "CREATE INDEX [UX_TblEmployees_LastName_FirstName] ON [TblEmployees] ([LastName] ASC, [FirstName] ASC)",
                sqlCeConnection)) return false;
            // CompanyName index for employees recorded as companies.
            if (!DoOneCommand("CreateTblEmployees Idx 3",
                "CREATE INDEX [UX_TblEmployees_CompanyName] ON [TblEmployees] ([CompanyName] ASC)",
                sqlCeConnection)) return false;

            // Returns true only after all four statements succeed.
            return true;
        }

        /// <summary>
        /// Creates TblPaymentMethods with only UID and Name, both NOT NULL; unlike the other data
        /// tables it has no RowVersion column, and the insert path for it matches that.
        /// </summary>
        public bool CreateTblPaymentMethods(SqlCeConnection sqlCeConnection)
        {
            string sqlString = @"
                CREATE TABLE [TblPaymentMethods] (
                  [UID] uniqueidentifier NOT NULL
                , [Name] nvarchar(30) NOT NULL
                )";

            // Ends early if the table cannot be created.
            if (!DoOneCommand("CreateTblPaymentMethods Tbl", sqlString, sqlCeConnection)) return false;
            // The primary key on UID is the only index for this table.
            if (!DoOneCommand("CreateTblPaymentMethods Idx 1",
                "ALTER TABLE [TblPaymentMethods] ADD CONSTRAINT [PK_TblPaymentMethods] PRIMARY KEY ([UID])",
                sqlCeConnection))
                return false;

            // Success means the table and its key both exist.
            return true;
        }


        //*************************
        //****  ARScan Download
        //*************************

        private bool CopyDataARscanToARScanDownload(ARScanDB aRScanDB, ARScanDBDownload aRScanDBDownload)
        {
            // Reads all eight source datasets first and then inserts them in one transaction, so a
            // missing dataset ends the run before the target is touched. Pos is post-incremented,
            // so the eight reads report positions 0 to 7 and the eight inserts report 8 to 15, and
            // the final Done report uses 16 of 16. Every batch also sends its own Title, Progress
            // and Done reports with its row count as the maximum, so a listener sees per-table
            // ranges between these outer steps.
            int StepCount = 16;  // This is the number of steps in the progress indicator: 8 reads and 8 inserts
            int Pos = 0;        // Progress position
            // Read the synch db and bulid up the data sets to be inserted into the Download DB

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title, "Reading System Parameters", "", StepCount, Pos++)) return false;
            // A null dataset is taken as a failed read and ends the copy with false; no connection
            // or transaction is open yet, so there is nothing to roll back.
            DatasetARScanDBParams DsARScanParams = aRScanDB.GetParams();
            if (null == DsARScanParams) return false;

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Reading Tax Codes", "", StepCount, Pos++)) return false;
            // Tax codes are read before jobs, but the insert order below is what decides which
            // table is filled first.
            DatasetARScanDBTaxCodes DsARScanTaxCodes = aRScanDB.GetTaxCodes();
            if (null == DsARScanTaxCodes) return false;

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Reading Jobs", "", StepCount, Pos++)) return false;
            // The true argument is passed straight to GetJobs, and the filtering it selects is
            // decided there.
            DatasetARScanDBJobs DsARScanJobs = aRScanDB.GetJobs(true);
            if (null == DsARScanJobs) return false;

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Reading Employees", "", StepCount, Pos++)) return false;
            // Employees are read whole through GetEmployees with no arguments.
            DatasetARScanDBEmployees DsARScanEmployees = aRScanDB.GetEmployees();
            if (null == DsARScanEmployees) return false;

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Reading Customers", "", StepCount, Pos++)) return false;
            // A cancel request at the report just above this read stops the run before customers
            // are loaded into memory.
            DatasetARScanDBCustomers DsARScanCustomers = aRScanDB.GetCustomers();
            if (null == DsARScanCustomers) return false;

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Reading Items", "", StepCount, Pos++)) return false;
            // Items are limited here to Defines.enumItemType.SERVICEORPRODUCTITEM, with false as
            // the second argument, so only what GetItems returns for that type reaches TblItems.
            DatasetARScanDBItems DsARScanItems = aRScanDB.GetItems(Defines.enumItemType.SERVICEORPRODUCTITEM, false);
            if (DsARScanItems == null) return false;

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Reading Item Price Matrix", "", StepCount, Pos++)) return false;
            // Price matrix rows are read separately from items and inserted after them below.
            DatasetARScanDBItemPriceMatrix DsARScanItemPriceMatrix = aRScanDB.GetItemPriceMatrix();
            if (null == DsARScanItemPriceMatrix) return false;

            if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Reading Payment Methods", "", StepCount, Pos++)) return false;
            // Last read; after this every dataset is held in memory until the copy ends.
            DatasetARScanDBPaymentMethods DsARScanPaymentMethods = aRScanDB.GetPaymentMethods();
            if (null == DsARScanPaymentMethods) return false;


            // Open the download database
            using (SqlCeConnection sqlCeConnection = aRScanDBDownload.GetSQLCeConnection())
            {
                // The connection comes from the download database object and is disposed by the
                // using block on every return path, including after a rollback. Exceptions from
                // Open or BeginTransaction are not caught in this method and reach the caller.
                sqlCeConnection.Open();
                // One transaction spans all eight batches, so the download database gains either
                // every table's rows or none of them.
                SqlCeTransaction sqlDownloadTransaction = sqlCeConnection.BeginTransaction();

                // A cancel between steps rolls back before returning, undoing the batches that
                // have already run.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Parameters", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // Parameters are inserted first. A false from the batch, whether from a cancel
                // inside it or a failure, also leads to a full rollback.
                if (!DoInsertParamBatch(sqlCeConnection, DsARScanParams, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Same cancel-then-rollback pattern as each step that follows.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Tax Codes", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // Tax codes go in second; DoInsertTaxCodeBatch reports progress on every row.
                if (!DoInsertTaxCodeBatch(sqlCeConnection, DsARScanTaxCodes, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Position 10 of 16 on this report, since Pos has already been incremented ten
                // times.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Jobs", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // Jobs are inserted with the command bound to sqlDownloadTransaction, so they roll
                // back with the rest.
                if (!DoInsertJobBatch(sqlCeConnection, DsARScanJobs, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Cancelling here keeps the parameter, tax code and job rows out of the database
                // through the rollback.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Employees", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // Employees go in fourth.
                if (!DoInsertEmployeeBatch(sqlCeConnection, DsARScanEmployees, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Customers follow the employees.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Customers", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // A false here rolls back everything inserted in this run so far.
                if (!DoInsertCustomerBatch(sqlCeConnection, DsARScanCustomers, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Items are inserted sixth, before their price matrix rows.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Items", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // DoInsertItemBatch returns false only on cancel, on a prepare failure or on an
                // exception in the batch itself; rows that fail one by one do not change its
                // result.
                if (!DoInsertItemBatch(sqlCeConnection, DsARScanItems, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Seventh step; Pos becomes 15 after this report.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Item Price Matrix", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // Price matrix rows are inserted after the items they refer to. No foreign key is
                // declared in the schema methods here, so the database does not check that link.
                if (!DoInsertItemPriceMatrixBatch(sqlCeConnection, DsARScanItemPriceMatrix, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Last cancel check before the commit.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress, "Inserting Payment Methods", "", StepCount, Pos++))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }
                // Payment methods are the last table filled.
                if (!DoInsertPaymentMethodBatch(sqlCeConnection, DsARScanPaymentMethods, sqlDownloadTransaction))
                {
                    sqlDownloadTransaction.Rollback();
                    return false;
                }

                // Commit is reached only when no step was cancelled or returned false.
                sqlDownloadTransaction.Commit();   // Complete the transaction
            }


            // Reports completion at 16 of 16. The Cancel result is ignored because the data is
            // already committed.
            ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done, "", "File Created Ok", StepCount, StepCount);
            return true;
        }



        // Main entry for Download file creation
        public bool CreateAndPopulateARScanDownloadDB(ARScanDB aRScanDB,
                ARScanDBDownload aRScanDBDownload)
        {
            // Download file creation runs in two stages: first an empty database is obtained from
            // aRScanDBDownload, and only if that succeeds is it filled. If either stage returns
            // false, the method returns false without logging anything itself.
            if (!aRScanDBDownload.DeleteAndCreateEmptyDatabase()) return false;           // Create the emptyDB
            // A failure or cancel during the copy leaves the database as
            // DeleteAndCreateEmptyDatabase produced it, because the copy's transaction is rolled
            // back.
            if (!CopyDataARscanToARScanDownload(aRScanDB, aRScanDBDownload)) return false;  // Populate it

            return true;
        }

        //*********************************************
        // Database inserting routines       
        //**********************************************


        // Items Table Item Insert

        public bool PrepareInsertOneItemQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Sets up a reusable parameterised INSERT on the given command: the SQL text, one
            // typed parameter for each of the forty columns, and a call to Prepare. It must run
            // once on a command before DoInsertOneItem uses that command, because DoInsertOneItem
            // reads these parameters by name. It adds parameters each time it runs, so
            // DoInsertItemBatch calls it once on a new command. Renaming a column means changing
            // the SQL text, the Add call and the assignment in DoInsertOneItem together.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO TblItems
                           (UID
                           ,Number
                           ,Barcode
                           ,Name
                           ,IsActive
                           ,Description
                           ,UseDescription
                           ,CustomList1_Label
                           ,CustomList1_Value
                           ,CustomList2_Label
                           ,CustomList2_Value
                           ,CustomList3_Label
                           ,CustomList3_Value
                           ,CustomField1_Label
                           ,CustomField1_Value
                           ,CustomField2_Label
                           ,CustomField2_Value
                           ,CustomField3_Label
                           ,CustomField3_Value
                           ,QuantityOnHand
                           ,QuantityCommitted
                           ,QuantityOnOrder
                           ,QuantityAvailable
                           ,AverageCost
                           ,CurrentValue
                           ,BaseSellingPrice
                           ,IsBought
                           ,IsSold
                           ,IsInventoried
                           ,BuyingDetails_LastPurchasePrice
                           ,BuyingDetails_StandardCost
                           ,BuyingDetails_BuyingUnitOfMeasure
                           ,BuyingDetails_RestockingInformation_MinimumLevel
                           ,BuyingDetails_RestockingInformation_Supplier_Name
                           ,BuyingDetails_RestockingInformation_SupplierItemNumber
                           ,SellingDetails_BaseSellingPrice
                           ,SellingDetails_SellingUnitOfMeasure
                           ,SellingDetails_TaxCode_UID
                           ,SellingDetails_IsTaxInclusive
                           ,RowVersion)
                     VALUES
                           (@UID
                           ,@Number
                           ,@Barcode
                           ,@Name
                           ,@IsActive
                           ,@Description
                           ,@UseDescription
                           ,@CustomList1_Label
                           ,@CustomList1_Value
                           ,@CustomList2_Label
                           ,@CustomList2_Value
                           ,@CustomList3_Label
                           ,@CustomList3_Value
                           ,@CustomField1_Label
                           ,@CustomField1_Value
                           ,@CustomField2_Label
                           ,@CustomField2_Value
                           ,@CustomField3_Label
                           ,@CustomField3_Value
                           ,@QuantityOnHand
                           ,@QuantityCommitted
                           ,@QuantityOnOrder
                           ,@QuantityAvailable
                           ,@AverageCost
                           ,@CurrentValue
                           ,@BaseSellingPrice
                           ,@IsBought
                           ,@IsSold
                           ,@IsInventoried
                           ,@BuyingDetails_LastPurchasePrice
                           ,@BuyingDetails_StandardCost
                           ,@BuyingDetails_BuyingUnitOfMeasure
                           ,@BuyingDetails_RestockingInformation_MinimumLevel
                           ,@BuyingDetails_RestockingInformation_Supplier_Name
                           ,@BuyingDetails_RestockingInformation_SupplierItemNumber
                           ,@SellingDetails_BaseSellingPrice
                           ,@SellingDetails_SellingUnitOfMeasure
                           ,@SellingDetails_TaxCode_UID
                           ,@SellingDetails_IsTaxInclusive
                           ,@RowVersion)
                    ";

                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("UID", SqlDbType.UniqueIdentifier);
                // The string sizes mirror the column widths in CreateTblItems, for example 30 for
                // Number.
                cmdSqlInsert.Parameters.Add("Number", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("Barcode", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("Name", SqlDbType.NVarChar, 30);
                // Bit parameters take the row's boolean flags.
                cmdSqlInsert.Parameters.Add("IsActive", SqlDbType.Bit);
                // 255 matches the Description column, the widest text field in TblItems.
                cmdSqlInsert.Parameters.Add("Description", SqlDbType.NVarChar, 255);
                cmdSqlInsert.Parameters.Add("UseDescription", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("CustomList1_Label", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomList1_Value", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomList2_Label", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomList2_Value", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomList3_Label", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomList3_Value", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomField1_Label", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomField1_Value", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomField2_Label", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomField2_Value", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomField3_Label", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("CustomField3_Value", SqlDbType.NVarChar, 30);
                // Decimal parameters are added without precision or scale here; the target columns
                // are numeric(20,6) for quantities and numeric(13,6) for prices.
                cmdSqlInsert.Parameters.Add("QuantityOnHand", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("QuantityCommitted", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("QuantityOnOrder", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("QuantityAvailable", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("AverageCost", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("CurrentValue", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("BaseSellingPrice", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("IsBought", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("IsSold", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("IsInventoried", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("BuyingDetails_LastPurchasePrice", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("BuyingDetails_StandardCost", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("BuyingDetails_BuyingUnitOfMeasure", SqlDbType.NVarChar, 30);
                // Float matches the float type of the MinimumLevel column, the only non-decimal
                // numeric column in the table.
                cmdSqlInsert.Parameters.Add("BuyingDetails_RestockingInformation_MinimumLevel", SqlDbType.Float);
                cmdSqlInsert.Parameters.Add("BuyingDetails_RestockingInformation_Supplier_Name", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("BuyingDetails_RestockingInformation_SupplierItemNumber", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("SellingDetails_BaseSellingPrice", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("SellingDetails_SellingUnitOfMeasure", SqlDbType.NVarChar, 30);
                // The tax code reference is a uniqueidentifier, typed like the UID key.
                cmdSqlInsert.Parameters.Add("SellingDetails_TaxCode_UID", SqlDbType.UniqueIdentifier);
                cmdSqlInsert.Parameters.Add("SellingDetails_IsTaxInclusive", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("RowVersion", SqlDbType.NVarChar, 30);
                // Prepare runs once, after all parameters exist, and the command is then executed
                // once per row with only the values changing.
                cmdSqlInsert.Prepare();
                // True tells DoInsertItemBatch that the command is ready for use.
                return true;
            }
            catch (SqlCeException e)
            {
                // Prepare errors, such as a column name that is missing from the table, come out
                // here as SqlCeException with the full detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneItemQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Any other failure while building the command is logged by message only.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneItemQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Copies every field of one typed item row into the prepared command's parameters and
        /// executes the insert inside whatever transaction the command carries. It returns false
        /// and logs the item's Number and Name on any error, so a failing row can be found in the
        /// log. It relies on PrepareInsertOneItemQuery having run on the same command.
        /// </summary>
        public bool DoInsertOneItem(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBItems.ItemsRow ItemsRow)
        {
            try
            {
                // Parameters are found by name through the collection's indexer, so the names here
                // must match those created in PrepareInsertOneItemQuery.
                sqlCeInsertCommand.Parameters["@UID"].Value = ItemsRow.UID;
                sqlCeInsertCommand.Parameters["@Number"].Value = ItemsRow.Number;
                sqlCeInsertCommand.Parameters["@Barcode"].Value = ItemsRow.Barcode;
                sqlCeInsertCommand.Parameters["@Name"].Value = ItemsRow.Name;
                sqlCeInsertCommand.Parameters["@IsActive"].Value = ItemsRow.IsActive;
                sqlCeInsertCommand.Parameters["@Description"].Value = ItemsRow.Description;
                sqlCeInsertCommand.Parameters["@UseDescription"].Value = ItemsRow.UseDescription;
                sqlCeInsertCommand.Parameters["@CustomList1_Label"].Value = ItemsRow.CustomList1_Label;
                sqlCeInsertCommand.Parameters["@CustomList1_Value"].Value = ItemsRow.CustomList1_Value;
                sqlCeInsertCommand.Parameters["@CustomList2_Label"].Value = ItemsRow.CustomList2_Label;
                sqlCeInsertCommand.Parameters["@CustomList2_Value"].Value = ItemsRow.CustomList2_Value;
                sqlCeInsertCommand.Parameters["@CustomList3_Label"].Value = ItemsRow.CustomList3_Label;
                sqlCeInsertCommand.Parameters["@CustomList3_Value"].Value = ItemsRow.CustomList3_Value;
                sqlCeInsertCommand.Parameters["@CustomField1_Label"].Value = ItemsRow.CustomField1_Label;
                sqlCeInsertCommand.Parameters["@CustomField1_Value"].Value = ItemsRow.CustomField1_Value;
                sqlCeInsertCommand.Parameters["@CustomField2_Label"].Value = ItemsRow.CustomField2_Label;
                sqlCeInsertCommand.Parameters["@CustomField2_Value"].Value = ItemsRow.CustomField2_Value;
                sqlCeInsertCommand.Parameters["@CustomField3_Label"].Value = ItemsRow.CustomField3_Label;
                sqlCeInsertCommand.Parameters["@CustomField3_Value"].Value = ItemsRow.CustomField3_Value;
                // Quantity values go straight from the row into Decimal parameters.
                sqlCeInsertCommand.Parameters["@QuantityOnHand"].Value = ItemsRow.QuantityOnHand;
                sqlCeInsertCommand.Parameters["@QuantityCommitted"].Value = ItemsRow.QuantityCommitted;
                sqlCeInsertCommand.Parameters["@QuantityOnOrder"].Value = ItemsRow.QuantityOnOrder;
                sqlCeInsertCommand.Parameters["@QuantityAvailable"].Value = ItemsRow.QuantityAvailable;
                sqlCeInsertCommand.Parameters["@AverageCost"].Value = ItemsRow.AverageCost;
                sqlCeInsertCommand.Parameters["@CurrentValue"].Value = ItemsRow.CurrentValue;
                sqlCeInsertCommand.Parameters["@BaseSellingPrice"].Value = ItemsRow.BaseSellingPrice;
                sqlCeInsertCommand.Parameters["@IsBought"].Value = ItemsRow.IsBought;
                sqlCeInsertCommand.Parameters["@IsSold"].Value = ItemsRow.IsSold;
                sqlCeInsertCommand.Parameters["@IsInventoried"].Value = ItemsRow.IsInventoried;
                sqlCeInsertCommand.Parameters["@BuyingDetails_LastPurchasePrice"].Value = ItemsRow.BuyingDetails_LastPurchasePrice;
                sqlCeInsertCommand.Parameters["@BuyingDetails_StandardCost"].Value = ItemsRow.BuyingDetails_StandardCost;
                sqlCeInsertCommand.Parameters["@BuyingDetails_BuyingUnitOfMeasure"].Value = ItemsRow.BuyingDetails_BuyingUnitOfMeasure;
                // MinimumLevel feeds the only Float parameter.
                sqlCeInsertCommand.Parameters["@BuyingDetails_RestockingInformation_MinimumLevel"].Value = ItemsRow.BuyingDetails_RestockingInformation_MinimumLevel;
                sqlCeInsertCommand.Parameters["@BuyingDetails_RestockingInformation_Supplier_Name"].Value = ItemsRow.BuyingDetails_RestockingInformation_Supplier_Name;
                sqlCeInsertCommand.Parameters["@BuyingDetails_RestockingInformation_SupplierItemNumber"].Value = ItemsRow.BuyingDetails_RestockingInformation_SupplierItemNumber;
                sqlCeInsertCommand.Parameters["@SellingDetails_BaseSellingPrice"].Value = ItemsRow.SellingDetails_BaseSellingPrice;
                sqlCeInsertCommand.Parameters["@SellingDetails_SellingUnitOfMeasure"].Value = ItemsRow.SellingDetails_SellingUnitOfMeasure;
                // The tax code UID is passed as stored on the row and is not checked against
                // TblTaxCodes.
                sqlCeInsertCommand.Parameters["@SellingDetails_TaxCode_UID"].Value = ItemsRow.SellingDetails_TaxCode_UID;
                sqlCeInsertCommand.Parameters["@SellingDetails_IsTaxInclusive"].Value = ItemsRow.SellingDetails_IsTaxInclusive;
                // RowVersion is copied through as text.
                sqlCeInsertCommand.Parameters["@RowVersion"].Value = ItemsRow.RowVersion;

                // One execution per row; the command keeps its prepared plan between calls.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // A primary key clash on UID, for example, lands here, and the log shows the item
                // number and name next to the database error detail.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneItem. Item: " +
                    ItemsRow.Number + "  " + ItemsRow.Name + "  Error: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // An exception thrown while reading a row property, not only during execution, is
                // caught here too.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneItem. Item: " +
                    ItemsRow.Number + "  " + ItemsRow.Name + "  Error: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts every row of dsARScanItems with one prepared command bound to sqlCeTransaction,
        /// reporting progress every 100 rows and stopping with false on cancel. The command is
        /// always disposed in finally. Here the Title report comes before the prepare step, while
        /// the other batches prepare first.
        /// </summary>
        public bool DoInsertItemBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBItems dsARScanItems, SqlCeTransaction sqlCeTransaction)
        {
            // Starts as null so that finally can tell whether a command was ever created.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A fresh command per batch keeps this batch's parameter set apart from other
                // tables' commands.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // Binding the transaction makes every insert in this batch part of the caller's
                // commit or rollback.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // Limits progress callbacks to one every 100 inserts.
                const int ProgrInterval = 100; // Write progress report every 100 inserts

                // The Title report sets the range to the row count starting at 0. A cancel here
                // returns before any insert, and finally still disposes the command.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting items ...", "", dsARScanItems.Items.Count, 0)) return false;

                // If preparing fails, the batch ends with false before touching any rows; the
                // cause is already logged by the prepare method.
                if (!PrepareInsertOneItemQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;
                // Count tracks rows attempted, whether or not each insert succeeded.
                int Count = 0;
                foreach (DatasetARScanDBItems.ItemsRow ItemsRow in dsARScanItems.Items)
                {
                    // The result of DoInsertOneItem is not checked, so a row that fails is logged
                    // there and the loop goes on with the next row.
                    DoInsertOneItem(ref sqlCeConnection, ref cmdSqlInsert, ItemsRow);

                    // This reduces the progress screen calls to one per ProgrInterval inserts
                    if ((++Count % ProgrInterval) == 0)
                    {
                        // Runs when Count reaches a multiple of 100; with 250 rows it reports "100
                        // of 250" and "200 of 250", and the last 50 rows pass without a report
                        // until Done. A cancel can only be noticed at these points.
                        if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                            "Inserting items ...", Count.ToString() + " of " + dsARScanItems.Items.Count.ToString(),
                            dsARScanItems.Items.Count, Count))
                            return false;
                    }
                }
                // Done always states the full row count as inserted, since individual failures are
                // not counted. Its Cancel result is ignored.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting items ...", dsARScanItems.Items.Count.ToString() + " Items inserted ok. ",
                    dsARScanItems.Items.Count, dsARScanItems.Items.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // An exception in the batch itself, such as from CreateCommand, is logged here;
                // failures on single rows are handled inside DoInsertOneItem.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertItemBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Non-database exceptions get the same severe log entry with the message only.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertItemBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                // The command is null only if CreateCommand threw before the assignment.
                if (cmdSqlInsert != null)
                {
                    // Disposed on every exit path: success, cancel, prepare failure or exception.
                    cmdSqlInsert.Dispose();
                }
            }
        }

        // Accounts Table Item Insert

        public bool PrepareInsertOneAccountQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Same set-up as PrepareInsertOneItemQuery, for TblAccounts' seven columns. It must
            // run once on a new command before DoInsertOneAccount, and the names added here are
            // the ones DoInsertOneAccount indexes.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO [TblAccounts]
                            ([UID]
                            ,[Name]
                            ,[DisplayID]
                            ,[ClassificationStr]
                            ,[IsActive]
                            ,[IsHeader]
                            ,[RowVersion])
                        VALUES
                           (@UID
                           ,@Name
                           ,@DisplayID
                           ,@ClassificationStr
                           ,@IsActive
                           ,@IsHeader
                           ,@RowVersion)
                    ";
                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("UID", SqlDbType.UniqueIdentifier);
                // Size 30 matches the Name column.
                cmdSqlInsert.Parameters.Add("Name", SqlDbType.NVarChar, 30);
                // DisplayID is sized 6 to match the nvarchar(6) column.
                cmdSqlInsert.Parameters.Add("DisplayID", SqlDbType.NVarChar, 6);
                // ClassificationStr is stored as text of up to 20 characters.
                cmdSqlInsert.Parameters.Add("ClassificationStr", SqlDbType.NVarChar, 20);
                cmdSqlInsert.Parameters.Add("IsActive", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("IsHeader", SqlDbType.Bit);
                // RowVersion is text here, as in the other tables.
                cmdSqlInsert.Parameters.Add("RowVersion", SqlDbType.NVarChar, 30);

                // The command is prepared once and reused for every account row.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Prepare errors are logged with full SqlCe detail and reported as false.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneAccountQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Other set-up exceptions are logged by message.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneAccountQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Fills the seven account parameters from one typed row and executes the insert. It
        /// returns false on error after logging the database detail; unlike the item version, it
        /// does not log which account failed.
        /// </summary>
        public bool DoInsertOneAccount(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBAccounts.AccountsRow AccountsRow)
        {
            try
            {
                // Names must match those added in PrepareInsertOneAccountQuery.
                sqlCeInsertCommand.Parameters["@UID"].Value = AccountsRow.UID;
                sqlCeInsertCommand.Parameters["@Name"].Value = AccountsRow.Name;
                sqlCeInsertCommand.Parameters["@DisplayID"].Value = AccountsRow.DisplayID;
                // ClassificationStr is copied as a string, whatever classification it encodes.
                sqlCeInsertCommand.Parameters["@ClassificationStr"].Value = AccountsRow.ClassificationStr;
                sqlCeInsertCommand.Parameters["@IsActive"].Value = AccountsRow.IsActive;
                sqlCeInsertCommand.Parameters["@IsHeader"].Value = AccountsRow.IsHeader;
                sqlCeInsertCommand.Parameters["@RowVersion"].Value = AccountsRow.RowVersion;

                // Executes inside the transaction set on the command by DoInsertAccountBatch.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // A duplicate UID against the primary key, for example, is reported here.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneAccount: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Exceptions from reading row properties also end up here.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneAccount: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts all account rows with one prepared command under the caller's transaction. It
        /// prepares before sending its Title report and reports progress after every row rather
        /// than every 100.
        /// </summary>
        public bool DoInsertAccountBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBAccounts dsARScanAccounts, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created, so that finally knows whether to dispose.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command for this batch alone.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // The inserts join the transaction passed in.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // The prepare step runs before the Title report here, so a prepare failure
                // produces no progress output at all.
                if (!PrepareInsertOneAccountQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // The range is set to the account count; a cancel here means no rows are inserted.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting accounts ...", "", dsARScanAccounts.Accounts.Count, 0)) return false;

                // Count starts at 0 and is incremented inside the progress call below.
                int Count = 0;
                foreach (DatasetARScanDBAccounts.AccountsRow AccountsRow in dsARScanAccounts.Accounts)
                {
                    // Failures on single rows are logged by DoInsertOneAccount and do not stop the
                    // loop.
                    DoInsertOneAccount(ref sqlCeConnection, ref cmdSqlInsert, AccountsRow);

                    // Count++ in the message gives its value before the increment, while the
                    // position argument sees the new value: for the first of 5 rows the message
                    // reads "0 of 5" at position 1, and for the last it reads "4 of 5" at position
                    // 5.
                    if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                        "Inserting accounts ...", Count++.ToString() + " of " + dsARScanAccounts.Accounts.Count.ToString(),
                        dsARScanAccounts.Accounts.Count, Count))
                        return false;
                }
                // The Done report gives the full count; its Cancel result is ignored.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting accounts ...", dsARScanAccounts.Accounts.Count.ToString() + " Accounts inserted ok. ",
                    dsARScanAccounts.Accounts.Count, dsARScanAccounts.Accounts.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Batch-level database errors are logged and reported as false.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertAccountBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Other batch-level exceptions are logged by message.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertAccountBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                // finally runs after every return in the try, including the cancel paths.
                if (cmdSqlInsert != null)
                {
                    // Disposing the command does not affect the transaction or the connection,
                    // which the caller still owns.
                    cmdSqlInsert.Dispose();
                }
            }
        }

        // Jobs Table Item Insert
        public bool PrepareInsertOneJobQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Builds the six-column INSERT for TblJobs on a new command and prepares it;
            // DoInsertOneJob depends on the parameter names added here.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO [TblJobs]
                            ([UID]
                            ,[Number]
                            ,[Name]
                            ,[IsActive]
                            ,[IsHeader]
                            ,[RowVersion])
                        VALUES
                           (@UID
                           ,@Number
                           ,@Name
                           ,@IsActive
                           ,@IsHeader
                           ,@RowVersion)
                    ";
                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("UID", SqlDbType.UniqueIdentifier);
                // Job Number is sized 15, matching its column and unlike item Number's 30.
                cmdSqlInsert.Parameters.Add("Number", SqlDbType.NVarChar, 15);
                // Name, up to 30 characters.
                cmdSqlInsert.Parameters.Add("Name", SqlDbType.NVarChar, 30);
                cmdSqlInsert.Parameters.Add("IsActive", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("IsHeader", SqlDbType.Bit);
                // Text RowVersion, up to 30 characters.
                cmdSqlInsert.Parameters.Add("RowVersion", SqlDbType.NVarChar, 30);

                // Prepared once per batch and then executed once per job.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Set-up errors are logged with full database detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneJobQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Non-database set-up failures are logged by message.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneJobQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Sets the job parameters from one row and executes the insert, returning false after
        /// logging on any error. It requires a command prepared by PrepareInsertOneJobQuery.
        /// </summary>
        public bool DoInsertOneJob(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBJobs.JobsRow JobsRow)
        {
            try
            {
                // UID is the TblJobs primary key, so a repeated UID in the dataset fails on its
                // second row.
                sqlCeInsertCommand.Parameters["@UID"].Value = JobsRow.UID;
                // Number can be at most 15 characters here.
                sqlCeInsertCommand.Parameters["@Number"].Value = JobsRow.Number;
                sqlCeInsertCommand.Parameters["@Name"].Value = JobsRow.Name;
                sqlCeInsertCommand.Parameters["@IsActive"].Value = JobsRow.IsActive;
                // IsHeader is copied as the row gives it.
                sqlCeInsertCommand.Parameters["@IsHeader"].Value = JobsRow.IsHeader;
                sqlCeInsertCommand.Parameters["@RowVersion"].Value = JobsRow.RowVersion;

                // Runs within the batch's transaction.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // Failed job inserts are logged but not identified by job number.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneJob: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Errors such as a failed property read are logged by message.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneJob: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts all job rows with the same pattern as DoInsertItemBatch (one prepared command,
        /// progress every 100 rows, dispose in finally), except that it prepares before its Title
        /// report.
        /// </summary>
        public bool DoInsertJobBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBJobs dsARScanJobs, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created, which the finally block depends on.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command keeps this batch's parameters separate.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // Enlists the inserts in the caller's transaction.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // Same 100-row interval as the other throttled batches.
                const int ProgrInterval = 100; // Write progress report every 100 inserts

                // A false from preparing ends the batch before any report or insert.
                if (!PrepareInsertOneJobQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // A cancel at the Title report skips all job inserts.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting jobs ...", "", dsARScanJobs.Jobs.Count, 0)) return false;

                // Counts attempts, not successes.
                int Count = 0;
                foreach (DatasetARScanDBJobs.JobsRow JobsRow in dsARScanJobs.Jobs)
                {
                    // The return value is ignored, so a failed job row is logged and skipped.
                    DoInsertOneJob(ref sqlCeConnection, ref cmdSqlInsert, JobsRow);

                    // This reduces the progress screen calls to one per ProgrInterval inserts
                    if ((++Count % ProgrInterval) == 0)
                    {
                        // With 100 jobs exactly, one Progress report of "100 of 100" comes just
                        // before Done.
                        if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                            "Inserting jobs ...", Count.ToString() + " of " + dsARScanJobs.Jobs.Count.ToString(),
                            dsARScanJobs.Jobs.Count, Count))
                            return false;
                    }
                }
                // Done reports the full count; cancelling at this point has no effect.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting jobs ...", dsARScanJobs.Jobs.Count.ToString() + " Jobs inserted ok. ",
                    dsARScanJobs.Jobs.Count, dsARScanJobs.Jobs.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Batch-level database exceptions end the batch with false.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertJobBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Other batch-level exceptions are handled the same way.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertJobBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                // Ensures the command is released on every exit.
                if (cmdSqlInsert != null)
                {
                    cmdSqlInsert.Dispose();
                }
            }
        }

        // Customers Table Item Insert
        public bool PrepareInsertOneCustomerQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Builds the twenty-column customer INSERT and its typed parameters, then prepares the
            // command; DoInsertOneCustomer reads the same names. Sizes follow CreateTblCustomers,
            // so they need to change together.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO [TblCustomers]
                           ([UID]
                           ,[CompanyName]
                           ,[LastName]
                           ,[FirstName]
                           ,[IsIndividual]
                           ,[DisplayID]
                           ,[IsActive]
                           ,[Address1_Street]
                           ,[Address1_City]
                           ,[Address1_State]
                           ,[Address1_PostCode]
                           ,[Address1_Country]
                           ,[ItemPriceLevel]
                           ,[SaleComment]
                           ,[ABN]
                           ,[ABNBranch]
                           ,[TaxCode_UID]
                           ,[FreightTaxCode_UID]
                           ,[UseCustomerTaxCode]
                           ,[RowVersion])
                        VALUES
                           (@UID
                           ,@CompanyName
                           ,@LastName
                           ,@FirstName
                           ,@IsIndividual
                           ,@DisplayID
                           ,@IsActive
                           ,@Address1_Street
                           ,@Address1_City
                           ,@Address1_State
                           ,@Address1_PostCode
                           ,@Address1_Country
                           ,@ItemPriceLevel
                           ,@SaleComment
                           ,@ABN
                           ,@ABNBranch
                           ,@TaxCode_UID
                           ,@FreightTaxCode_UID
                           ,@UseCustomerTaxCode
                           ,@RowVersion)
                    ";

                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("UID", SqlDbType.UniqueIdentifier);
                // Company and person name parameters are sized 50 to match their columns.
                cmdSqlInsert.Parameters.Add("CompanyName", SqlDbType.NVarChar, 50);
                cmdSqlInsert.Parameters.Add("LastName", SqlDbType.NVarChar, 50);
                cmdSqlInsert.Parameters.Add("FirstName", SqlDbType.NVarChar, 50);
                // IsIndividual is a bit flag.
                cmdSqlInsert.Parameters.Add("IsIndividual", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("DisplayID", SqlDbType.NVarChar, 15);
                cmdSqlInsert.Parameters.Add("IsActive", SqlDbType.Bit);
                // Street is sized 255 like its column; the other address parts are 50, except the
                // 10-character post code.
                cmdSqlInsert.Parameters.Add("Address1_Street", SqlDbType.NVarChar, 255);
                cmdSqlInsert.Parameters.Add("Address1_City", SqlDbType.NVarChar, 50);
                cmdSqlInsert.Parameters.Add("Address1_State", SqlDbType.NVarChar, 50);
                // The post code is capped at 10 characters.
                cmdSqlInsert.Parameters.Add("Address1_PostCode", SqlDbType.NVarChar, 10);
                cmdSqlInsert.Parameters.Add("Address1_Country", SqlDbType.NVarChar, 50);
                // ItemPriceLevel is stored as text of up to 20 characters.
                cmdSqlInsert.Parameters.Add("ItemPriceLevel", SqlDbType.NVarChar, 20);
                cmdSqlInsert.Parameters.Add("SaleComment", SqlDbType.NVarChar, 255);
                // ABN takes up to 14 characters and ABNBranch up to 11, as in the table.
                cmdSqlInsert.Parameters.Add("ABN", SqlDbType.NVarChar, 14);
                cmdSqlInsert.Parameters.Add("ABNBranch", SqlDbType.NVarChar, 11);
                // TaxCode_UID and FreightTaxCode_UID are uniqueidentifiers and are not checked
                // against TblTaxCodes on insert.
                cmdSqlInsert.Parameters.Add("TaxCode_UID", SqlDbType.UniqueIdentifier);
                cmdSqlInsert.Parameters.Add("FreightTaxCode_UID", SqlDbType.UniqueIdentifier);
                // The UseCustomerTaxCode flag is stored beside the two tax code references.
                cmdSqlInsert.Parameters.Add("UseCustomerTaxCode", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("RowVersion", SqlDbType.NVarChar, 30);
                // Prepared once for the whole customer batch.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs prepare errors with SqlCe detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneCustomerQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other prepare errors by message.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneCustomerQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Copies one customer row into the twenty prepared parameters and executes the insert,
        /// logging and returning false on error. It needs a command prepared by
        /// PrepareInsertOneCustomerQuery.
        /// </summary>
        public bool DoInsertOneCustomer(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBCustomers.CustomersRow CustomersRow)
        {
            try
            {
                // UID is the only column the table requires, as its primary key.
                sqlCeInsertCommand.Parameters["@UID"].Value = CustomersRow.UID;
                sqlCeInsertCommand.Parameters["@CompanyName"].Value = CustomersRow.CompanyName;
                sqlCeInsertCommand.Parameters["@LastName"].Value = CustomersRow.LastName;
                // FirstName can be up to 50 characters for customers.
                sqlCeInsertCommand.Parameters["@FirstName"].Value = CustomersRow.FirstName;
                sqlCeInsertCommand.Parameters["@IsIndividual"].Value = CustomersRow.IsIndividual;
                sqlCeInsertCommand.Parameters["@DisplayID"].Value = CustomersRow.DisplayID;
                sqlCeInsertCommand.Parameters["@IsActive"].Value = CustomersRow.IsActive;
                // Address fields are copied individually, matching the flattened Address1_
                // columns.
                sqlCeInsertCommand.Parameters["@Address1_Street"].Value = CustomersRow.Address1_Street;
                sqlCeInsertCommand.Parameters["@Address1_City"].Value = CustomersRow.Address1_City;
                sqlCeInsertCommand.Parameters["@Address1_State"].Value = CustomersRow.Address1_State;
                sqlCeInsertCommand.Parameters["@Address1_PostCode"].Value = CustomersRow.Address1_PostCode;
                sqlCeInsertCommand.Parameters["@Address1_Country"].Value = CustomersRow.Address1_Country;
                sqlCeInsertCommand.Parameters["@ItemPriceLevel"].Value = CustomersRow.ItemPriceLevel;
                sqlCeInsertCommand.Parameters["@SaleComment"].Value = CustomersRow.SaleComment;
                sqlCeInsertCommand.Parameters["@ABN"].Value = CustomersRow.ABN;
                sqlCeInsertCommand.Parameters["@ABNBranch"].Value = CustomersRow.ABNBranch;
                // Both tax code UIDs are copied as given on the row.
                sqlCeInsertCommand.Parameters["@TaxCode_UID"].Value = CustomersRow.TaxCode_UID;
                sqlCeInsertCommand.Parameters["@FreightTaxCode_UID"].Value = CustomersRow.FreightTaxCode_UID;
                sqlCeInsertCommand.Parameters["@UseCustomerTaxCode"].Value = CustomersRow.UseCustomerTaxCode;
                // RowVersion is the last parameter, matching the end of the column list.
                sqlCeInsertCommand.Parameters["@RowVersion"].Value = CustomersRow.RowVersion;

                // Executes under the batch's transaction.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // Database errors for a single customer are logged without naming the customer.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneCustomer: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Other per-row exceptions are logged by message.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneCustomer: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts all customer rows with one prepared command under the caller's transaction,
        /// reporting every 100 rows. It prepares first, then sends the Title report.
        /// </summary>
        public bool DoInsertCustomerBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBCustomers dsARScanCustomers, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created, for the disposal check in finally.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command is created for this batch.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // The inserts are enlisted in the shared transaction.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // Reports every 100 customers.
                const int ProgrInterval = 100; // Write progress report every 100 inserts

                // A prepare failure ends the batch with false, and the caller then rolls back.
                if (!PrepareInsertOneCustomerQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // The range is set to the customer count before the loop.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting Customers ...", "", dsARScanCustomers.Customers.Count, 0)) return false;

                // Counts attempted rows.
                int Count = 0;
                foreach (DatasetARScanDBCustomers.CustomersRow CustomersRow in dsARScanCustomers.Customers)
                {
                    // A row that fails is logged in DoInsertOneCustomer and the loop continues.
                    DoInsertOneCustomer(ref sqlCeConnection, ref cmdSqlInsert, CustomersRow);

                    // This reduces the progress screen calls to one per ProgrInterval inserts
                    if ((++Count % ProgrInterval) == 0)
                    {
                        // Cancelling is possible only at multiples of 100 rows; with 99 or fewer
                        // customers the loop cannot be cancelled.
                        if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                            "Inserting Customers ...", Count.ToString() + " of " + dsARScanCustomers.Customers.Count.ToString(),
                            dsARScanCustomers.Customers.Count, Count))
                            return false;
                    }
                }
                // Done reports the full count, and its result is not checked.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting Customers ...", dsARScanCustomers.Customers.Count.ToString() + " Customers inserted ok. ",
                    dsARScanCustomers.Customers.Count, dsARScanCustomers.Customers.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs batch-level SqlCe errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertCustomerBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other batch-level errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertCustomerBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                // Releases the command on every path.
                if (cmdSqlInsert != null)
                {
                    cmdSqlInsert.Dispose();
                }
            }
        }

        // ItemPriceMatrixs Table Item Insert
        public bool PrepareInsertOneItemPriceMatrixQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Builds the nine-column INSERT for TblItemPriceMatrix and prepares it. ItemUID and
            // QuantityOver together form the table's key, so the dataset may repeat ItemUID but
            // not the same pair.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO [TblItemPriceMatrix]
                            ([ItemUID]
                            ,[QuantityOver]
                            ,[LevelA]
                            ,[LevelB]
                            ,[LevelC]
                            ,[LevelD]
                            ,[LevelE]
                            ,[LevelF]
                            ,[RowVersion])
                        VALUES
                            (@ItemUID
                            ,@QuantityOver
                            ,@LevelA
                            ,@LevelB
                            ,@LevelC
                            ,@LevelD
                            ,@LevelE
                            ,@LevelF
                            ,@RowVersion)
                    ";

                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("ItemUID", SqlDbType.UniqueIdentifier);
                // QuantityOver is a Decimal, matching the numeric(20,6) key column.
                cmdSqlInsert.Parameters.Add("QuantityOver", SqlDbType.Decimal);
                // LevelA to LevelF are Decimal prices for numeric(13,6) columns.
                cmdSqlInsert.Parameters.Add("LevelA", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("LevelB", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("LevelC", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("LevelD", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("LevelE", SqlDbType.Decimal);
                cmdSqlInsert.Parameters.Add("LevelF", SqlDbType.Decimal);
                // Text RowVersion, up to 30 characters.
                cmdSqlInsert.Parameters.Add("RowVersion", SqlDbType.NVarChar, 30);
                // Prepared once and reused for every matrix row.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs prepare errors with full detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneItemPriceMatrixQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other prepare errors by message.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneItemPriceMatrixQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Copies one price matrix row into the nine parameters and executes the insert; on error
        /// it logs and returns false. It requires PrepareInsertOneItemPriceMatrixQuery on the same
        /// command.
        /// </summary>
        public bool DoInsertOneItemPriceMatrix(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBItemPriceMatrix.ItemPriceMatrixRow ItemPriceMatrixsRow)
        {
            try
            {
                // ItemUID links the row to an item by value only; no constraint here checks that
                // the item exists.
                sqlCeInsertCommand.Parameters["@ItemUID"].Value = ItemPriceMatrixsRow.ItemUID;
                // Together with ItemUID this forms the key, so two rows for one item at the same
                // QuantityOver collide.
                sqlCeInsertCommand.Parameters["@QuantityOver"].Value = ItemPriceMatrixsRow.QuantityOver;
                // Level prices are copied in order from A to F.
                sqlCeInsertCommand.Parameters["@LevelA"].Value = ItemPriceMatrixsRow.LevelA;
                sqlCeInsertCommand.Parameters["@LevelB"].Value = ItemPriceMatrixsRow.LevelB;
                sqlCeInsertCommand.Parameters["@LevelC"].Value = ItemPriceMatrixsRow.LevelC;
                sqlCeInsertCommand.Parameters["@LevelD"].Value = ItemPriceMatrixsRow.LevelD;
                sqlCeInsertCommand.Parameters["@LevelE"].Value = ItemPriceMatrixsRow.LevelE;
                sqlCeInsertCommand.Parameters["@LevelF"].Value = ItemPriceMatrixsRow.LevelF;
                // RowVersion comes last.
                sqlCeInsertCommand.Parameters["@RowVersion"].Value = ItemPriceMatrixsRow.RowVersion;

                // Executes within the batch's transaction.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // A duplicate key on ItemUID and QuantityOver would be logged here.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneItemPriceMatrix: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Other per-row failures are logged by message.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneItemPriceMatrix: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts all price matrix rows with the same throttled pattern as the customer batch:
        /// prepare, then Title, then progress every 100 rows, then Done.
        /// </summary>
        public bool DoInsertItemPriceMatrixBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBItemPriceMatrix dsARScanItemPriceMatrix, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created, so finally can check it.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command for the price matrix rows.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // Part of the caller's transaction.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // Reports every 100 rows.
                const int ProgrInterval = 100; // Write progress report every 100 inserts

                // Prepares before any report.
                if (!PrepareInsertOneItemPriceMatrixQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // A cancel at the Title report means no matrix rows are inserted.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting ItemPriceMatrixs ...", "", dsARScanItemPriceMatrix.ItemPriceMatrix.Count, 0)) return false;

                // Counts rows attempted.
                int Count = 0;
                foreach (DatasetARScanDBItemPriceMatrix.ItemPriceMatrixRow ItemPriceMatrixsRow
                            in dsARScanItemPriceMatrix.ItemPriceMatrix)
                {
                    // A row that fails on a key clash, for example, is logged and skipped while
                    // the loop continues.
                    DoInsertOneItemPriceMatrix(ref sqlCeConnection, ref cmdSqlInsert, ItemPriceMatrixsRow);

                    // This reduces the progress screen calls to one per ProgrInterval inserts
                    if ((++Count % ProgrInterval) == 0)
                    {
                        // With 1,000 matrix rows this reports ten times, at 100, 200 and so on up
                        // to 1,000.
                        if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                            "Inserting ItemPriceMatrix ...", Count.ToString() + " of " + dsARScanItemPriceMatrix.ItemPriceMatrix.Count.ToString(),
                            dsARScanItemPriceMatrix.ItemPriceMatrix.Count, Count))
                            return false;
                    }
                }
                // Done reports the full count and its result is ignored.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting ItemPriceMatrix ...", dsARScanItemPriceMatrix.ItemPriceMatrix.Count.ToString() + " ItemPriceMatrixs inserted ok. ",
                    dsARScanItemPriceMatrix.ItemPriceMatrix.Count, dsARScanItemPriceMatrix.ItemPriceMatrix.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs batch-level database errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertItemPriceMatrixBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other batch-level exceptions.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertItemPriceMatrixBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                // Disposes the command however the method exits.
                if (cmdSqlInsert != null)
                {
                    cmdSqlInsert.Dispose();
                }
            }
        }


        // TaxCodes Table Item Insert
        public bool PrepareInsertOneTaxCodeQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Builds the six-column INSERT for TblTaxCodes and prepares it. Since every column in
            // that table is NOT NULL, a row value that reaches the database as null makes the
            // insert fail.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO [TblTaxCodes]
                           ([UID]
                           ,[Code]
                           ,[Description]
                           ,[Rate]
                           ,[IsRateNegative]
                           ,[RowVersion])
                        VALUES
                            (@UID
                            ,@Code
                            ,@Description
                            ,@Rate
                            ,@IsRateNegative
                            ,@RowVersion)
                    ";

                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("UID", SqlDbType.UniqueIdentifier);
                // Code is capped at 3 characters, as in the table.
                cmdSqlInsert.Parameters.Add("Code", SqlDbType.NVarChar, 3);
                cmdSqlInsert.Parameters.Add("Description", SqlDbType.NVarChar, 30);
                // Rate is a Decimal for the numeric(8,4) column.
                cmdSqlInsert.Parameters.Add("Rate", SqlDbType.Decimal);
                // IsRateNegative is stored as a separate bit next to Rate.
                cmdSqlInsert.Parameters.Add("IsRateNegative", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("RowVersion", SqlDbType.NVarChar, 30);
                // Prepared once per tax code batch.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs prepare errors with SqlCe detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneTaxCodeQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other prepare errors.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneTaxCodeQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Copies one tax code row into the six parameters and executes the insert; on error it
        /// logs and returns false. It requires a command prepared by PrepareInsertOneTaxCodeQuery.
        /// </summary>
        public bool DoInsertOneTaxCode(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBTaxCodes.TaxCodesRow TaxCodesRow)
        {
            try
            {
                // UID is the primary key of TblTaxCodes.
                sqlCeInsertCommand.Parameters["@UID"].Value = TaxCodesRow.UID;
                sqlCeInsertCommand.Parameters["@Code"].Value = TaxCodesRow.Code;
                sqlCeInsertCommand.Parameters["@Description"].Value = TaxCodesRow.Description;
                // Rate goes in as given, alongside the IsRateNegative flag set next.
                sqlCeInsertCommand.Parameters["@Rate"].Value = TaxCodesRow.Rate;
                sqlCeInsertCommand.Parameters["@IsRateNegative"].Value = TaxCodesRow.IsRateNegative;
                sqlCeInsertCommand.Parameters["@RowVersion"].Value = TaxCodesRow.RowVersion;

                // Executes within the batch's transaction.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs the database error for a failed tax code insert.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneTaxCode: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other errors by message.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneTaxCode: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts all tax code rows, preparing before the Title report and sending a progress
        /// report after every row, so a cancel can be noticed after any single insert.
        /// </summary>
        public bool DoInsertTaxCodeBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBTaxCodes dsARScanTaxCode, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command for this batch.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // Enlists the inserts in the shared transaction.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // A prepare failure returns false at once.
                if (!PrepareInsertOneTaxCodeQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // Sets the range to the number of tax codes.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting TaxCodes ...", "", dsARScanTaxCode.TaxCodes.Count, 0)) return false;

                // Count starts at 0 and is incremented inside the progress call.
                int Count = 0;
                foreach (DatasetARScanDBTaxCodes.TaxCodesRow TaxCodesRow in dsARScanTaxCode.TaxCodes)
                {
                    // The return value is not checked, so a failed tax code is logged and the loop
                    // continues.
                    DoInsertOneTaxCode(ref sqlCeConnection, ref cmdSqlInsert, TaxCodesRow);

                    // As with accounts, the message shows the count before the increment while the
                    // position shows it after: with 3 codes the reports read "0 of 3", "1 of 3"
                    // and "2 of 3" at positions 1, 2 and 3.
                    if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                        "Inserting TaxCode ...", Count++.ToString() + " of " + dsARScanTaxCode.TaxCodes.Count.ToString(),
                        dsARScanTaxCode.TaxCodes.Count, Count))
                        return false;
                }
                // The Done report, whose result is ignored.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting TaxCode ...", dsARScanTaxCode.TaxCodes.Count.ToString() + " TaxCodes inserted ok. ",
                    dsARScanTaxCode.TaxCodes.Count, dsARScanTaxCode.TaxCodes.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs batch-level database errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertTaxCodeBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other batch-level errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertTaxCodeBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                // Always disposes the command once it has been created.
                if (cmdSqlInsert != null)
                {
                    cmdSqlInsert.Dispose();
                }
            }
        }

        // Employees Table Item Insert
        public bool PrepareInsertOneEmployeeQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Builds the eight-column employee INSERT and prepares it. FirstName is sized 20 to
            // match TblEmployees, not the 50 used for customers.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO [TblEmployees]
                           ([UID]
                           ,[CompanyName]
                           ,[LastName]
                           ,[FirstName]
                           ,[IsIndividual]
                           ,[DisplayID]
                           ,[IsActive]
                           ,[RowVersion])
                        VALUES
                           (@UID
                           ,@CompanyName
                           ,@LastName
                           ,@FirstName
                           ,@IsIndividual
                           ,@DisplayID
                           ,@IsActive
                           ,@RowVersion)
                    ";

                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("UID", SqlDbType.UniqueIdentifier);
                // CompanyName and LastName are sized 50.
                cmdSqlInsert.Parameters.Add("CompanyName", SqlDbType.NVarChar, 50);
                cmdSqlInsert.Parameters.Add("LastName", SqlDbType.NVarChar, 50);
                // Only 20 characters are allowed for employee FirstName.
                cmdSqlInsert.Parameters.Add("FirstName", SqlDbType.NVarChar, 20);
                // IsIndividual is NOT NULL in the table, so a null value from the row makes the
                // insert fail.
                cmdSqlInsert.Parameters.Add("IsIndividual", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("DisplayID", SqlDbType.NVarChar, 15);
                // IsActive is also NOT NULL in TblEmployees.
                cmdSqlInsert.Parameters.Add("IsActive", SqlDbType.Bit);
                cmdSqlInsert.Parameters.Add("RowVersion", SqlDbType.NVarChar, 30);
                // Prepared once per employee batch.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs prepare errors with full detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneEmployeeQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other prepare errors.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneEmployeeQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Sets the eight employee parameters from one row and executes the insert; on error it
        /// logs and returns false. It needs a command prepared by PrepareInsertOneEmployeeQuery.
        /// </summary>
        public bool DoInsertOneEmployee(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBEmployees.EmployeesRow EmployeesRow)
        {
            try
            {
                // UID is the employee primary key.
                sqlCeInsertCommand.Parameters["@UID"].Value = EmployeesRow.UID;
                sqlCeInsertCommand.Parameters["@CompanyName"].Value = EmployeesRow.CompanyName;
                sqlCeInsertCommand.Parameters["@LastName"].Value = EmployeesRow.LastName;
                // A first name longer than the 20-character column fails or is rejected at this
                // insert.
                sqlCeInsertCommand.Parameters["@FirstName"].Value = EmployeesRow.FirstName;
                sqlCeInsertCommand.Parameters["@IsIndividual"].Value = EmployeesRow.IsIndividual;
                sqlCeInsertCommand.Parameters["@DisplayID"].Value = EmployeesRow.DisplayID;
                sqlCeInsertCommand.Parameters["@IsActive"].Value = EmployeesRow.IsActive;
                // RowVersion is NOT NULL for employees.
                sqlCeInsertCommand.Parameters["@RowVersion"].Value = EmployeesRow.RowVersion;

                // Executes inside the batch's transaction.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs the database error for a failed employee row.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneEmployee: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other per-row errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneEmployee: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts all employee rows, preparing first and reporting after every row with the same
        /// before-and-after count as the tax code batch.
        /// </summary>
        public bool DoInsertEmployeeBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBEmployees dsARScanEmployees, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created, for the finally check.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command for employees.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // Shares the caller's transaction.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // Ends with false if preparing fails.
                if (!PrepareInsertOneEmployeeQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // Title report with the employee count as the range.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting Employees ...", "", dsARScanEmployees.Employees.Count, 0)) return false;

                // Counts rows processed so far.
                int Count = 0;
                foreach (DatasetARScanDBEmployees.EmployeesRow EmployeesRow in dsARScanEmployees.Employees)
                {
                    // The result is ignored, so a failed employee row does not stop the batch.
                    DoInsertOneEmployee(ref sqlCeConnection, ref cmdSqlInsert, EmployeesRow);

                    // A cancel request is checked after every employee; the message count lags the
                    // position by one.
                    if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                        "Inserting Employees ...", Count++.ToString() + " of " + dsARScanEmployees.Employees.Count.ToString(),
                        dsARScanEmployees.Employees.Count, Count))
                        return false;
                }
                // The Done report, whose result is not used.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting Employees ...", dsARScanEmployees.Employees.Count.ToString() + " Employees inserted ok. ",
                    dsARScanEmployees.Employees.Count, dsARScanEmployees.Employees.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs batch-level database errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertEmployeeBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other batch-level errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertEmployeeBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                // Releases the command on every exit path.
                if (cmdSqlInsert != null)
                {
                    cmdSqlInsert.Dispose();
                }
            }
        }

        // Parameters Table Item Insert
        public bool PrepareInsertOneParamQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Builds the nine-column INSERT for TblParams and prepares it. Params_ID is an Int and
            // the table's key, so each parameter row needs a distinct ID.
            try
            {
                cmdSqlInsert.CommandText = @"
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

                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("Params_ID", SqlDbType.Int);
                // The database version number is stored as an Int.
                cmdSqlInsert.Parameters.Add("Params_ARScanDBVersion", SqlDbType.Int);
                // The last refresh date is passed as a DateTime for the datetime column.
                cmdSqlInsert.Parameters.Add("Params_LastDataRefreshDate", SqlDbType.DateTime);
                // The company file and default account and job references are all
                // uniqueidentifiers.
                cmdSqlInsert.Parameters.Add("Params_CompanyFileUID", SqlDbType.UniqueIdentifier);
                cmdSqlInsert.Parameters.Add("Params_CompanyFileName", SqlDbType.NVarChar);
                // The stocktake defaults take an account UID and a job UID.
                cmdSqlInsert.Parameters.Add("Params_DefaultStocktakeAccountUID", SqlDbType.UniqueIdentifier);
                cmdSqlInsert.Parameters.Add("Params_DefaultStocktakeJobUID", SqlDbType.UniqueIdentifier);
                // The inventory adjustment defaults also take an account UID and a job UID.
                cmdSqlInsert.Parameters.Add("Params_DefaultAdjustInventoryAccountUID", SqlDbType.UniqueIdentifier);
                cmdSqlInsert.Parameters.Add("Params_DefaultAdjustInventoryJobUID", SqlDbType.UniqueIdentifier);
                // Prepared once for the parameter batch.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs prepare errors with SqlCe detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneParamQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other prepare errors.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOneParamQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Copies one parameter row into the nine prepared parameters and executes the insert; on
        /// error it logs and returns false. The log text names the method DoInsertOneParamRec.
        /// </summary>
        public bool DoInsertOneParam(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBParams.ParamsRow ParamsRow)
        {
            try
            {
                // Params_ID is the primary key, so a duplicate ID in the dataset fails here.
                sqlCeInsertCommand.Parameters["@Params_ID"].Value = ParamsRow.Params_ID;
                sqlCeInsertCommand.Parameters["@Params_ARScanDBVersion"].Value = ParamsRow.Params_ARScanDBVersion;
                // The refresh date is copied as stored on the row.
                sqlCeInsertCommand.Parameters["@Params_LastDataRefreshDate"].Value = ParamsRow.Params_LastDataRefreshDate;
                sqlCeInsertCommand.Parameters["@Params_CompanyFileUID"].Value = ParamsRow.Params_CompanyFileUID;
                sqlCeInsertCommand.Parameters["@Params_CompanyFileName"].Value = ParamsRow.Params_CompanyFileName;
                // The default UIDs are copied without being checked against TblAccounts or
                // TblJobs.
                sqlCeInsertCommand.Parameters["@Params_DefaultStocktakeAccountUID"].Value = ParamsRow.Params_DefaultStocktakeAccountUID;
                sqlCeInsertCommand.Parameters["@Params_DefaultStocktakeJobUID"].Value = ParamsRow.Params_DefaultStocktakeJobUID;
                sqlCeInsertCommand.Parameters["@Params_DefaultAdjustInventoryAccountUID"].Value = ParamsRow.Params_DefaultAdjustInventoryAccountUID;
                sqlCeInsertCommand.Parameters["@Params_DefaultAdjustInventoryJobUID"].Value = ParamsRow.Params_DefaultAdjustInventoryJobUID;

                // Executes inside the download transaction.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs the database error for the parameter row.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneParamRec: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOneParamRec: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts the parameter rows and, unlike every other batch here, stops with false when a
        /// single row fails, so a bad parameter row makes the copy roll back. Progress is reported
        /// after every row.
        /// </summary>
        public bool DoInsertParamBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBParams dsARScanParams, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created, so finally knows whether to dispose.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command for the parameter rows.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // Returns false before any report if preparing fails.
                if (!PrepareInsertOneParamQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // Sets the range to the number of parameter rows.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting parameters ...", "", dsARScanParams.Params.Count, 0)) return false;

                // Starts at 0 and is incremented inside the progress call.
                int Count = 0;
                foreach (DatasetARScanDBParams.ParamsRow ParamsRow in dsARScanParams.Params)
                {
                    // A failed insert ends the batch here, and finally disposes the command.
                    if (!DoInsertOneParam(ref sqlCeConnection, ref cmdSqlInsert, ParamsRow))
                        return false;

                    // The message shows the count before the increment and the position shows it
                    // after; for a single row this reads "0 of 1" at position 1.
                    if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                        "Inserting parameters ...", Count++.ToString() + " of " + dsARScanParams.Params.Count.ToString(),
                        dsARScanParams.Params.Count, Count))
                        return false;
                }
                // The Done message does not include the row count, unlike the other batches.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting parameters ...", "Parameters inserted ok. ",
                    dsARScanParams.Params.Count, dsARScanParams.Params.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs batch-level database errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertParamBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other batch-level exceptions.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertParamBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                if (cmdSqlInsert != null)
                {
                    // Disposed on every exit from the batch.
                    cmdSqlInsert.Dispose();
                }
            }
        }

        // PaymentMethods Table Item Insert
        public bool PrepareInsertOnePaymentMethodQuery(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand cmdSqlInsert)
        {
            // Builds the two-column INSERT for TblPaymentMethods and prepares it; there is no
            // RowVersion parameter because the table has no such column.
            try
            {
                cmdSqlInsert.CommandText = @"
                INSERT INTO [TblPaymentMethods]
                            ([UID]
                            ,[Name])
                        VALUES
                           (@UID
                           ,@Name)
                    ";

                // Create the sql parameters
                cmdSqlInsert.Parameters.Add("UID", SqlDbType.UniqueIdentifier);
                // Name is sized 30 to match the NOT NULL column.
                cmdSqlInsert.Parameters.Add("Name", SqlDbType.NVarChar, 30);
                // Prepared once per payment method batch.
                cmdSqlInsert.Prepare();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs prepare errors with full detail.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOnePaymentMethodQuery: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other prepare errors.
                ErrorLog.LogError("Error in ARScanDBCommon PrepareInsertOnePaymentMethodQuery: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Sets UID and Name from one payment method row and executes the insert; on error it logs
        /// and returns false. It requires PrepareInsertOnePaymentMethodQuery on the same command.
        /// </summary>
        public bool DoInsertOnePaymentMethod(ref SqlCeConnection sqlCeConnection,
            ref SqlCeCommand sqlCeInsertCommand,
            DatasetARScanDBPaymentMethods.PaymentMethodsRow PaymentMethodsRow)
        {
            try
            {
                // UID is the table's primary key.
                sqlCeInsertCommand.Parameters["@UID"].Value = PaymentMethodsRow.UID;
                // Name is NOT NULL in the table, so a null name makes the insert fail.
                sqlCeInsertCommand.Parameters["@Name"].Value = PaymentMethodsRow.Name;

                // Executes in the download transaction.
                sqlCeInsertCommand.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs the database error for this row.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOnePaymentMethod: " +
                    GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other per-row errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertOnePaymentMethod: " + e.Message, isSevere: true);
                return false;
            }
        }

        /// <summary>
        /// Inserts all payment method rows with a prepared command, preparing first and then
        /// reporting progress every 100 rows; it is the last batch run by
        /// CopyDataARscanToARScanDownload before the commit.
        /// </summary>
        public bool DoInsertPaymentMethodBatch(SqlCeConnection sqlCeConnection,
            DatasetARScanDBPaymentMethods dsARScanPaymentMethods, SqlCeTransaction sqlCeTransaction)
        {
            // Null until created.
            SqlCeCommand cmdSqlInsert = null;
            try
            {
                // A new command for payment methods.
                cmdSqlInsert = sqlCeConnection.CreateCommand();
                // Shares the caller's transaction.
                cmdSqlInsert.Transaction = sqlCeTransaction;

                // Reports every 100 rows.
                const int ProgrInterval = 100; // Write progress report every 100 inserts

                // A false from preparing returns before any report.
                if (!PrepareInsertOnePaymentMethodQuery(ref sqlCeConnection, ref cmdSqlInsert))
                    return false;

                // The Title report sets the range to the payment method count.
                if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Title,
                    "Inserting Payment Methods ...", "", dsARScanPaymentMethods.PaymentMethods.Count, 0)) return false;

                // Counts attempted inserts.
                int Count = 0;
                foreach (DatasetARScanDBPaymentMethods.PaymentMethodsRow PaymentMethodsRow in dsARScanPaymentMethods.PaymentMethods)
                {
                    // A row that fails is logged and skipped.
                    DoInsertOnePaymentMethod(ref sqlCeConnection, ref cmdSqlInsert, PaymentMethodsRow);

                    // This reduces the progress screen calls to one per ProgrInterval inserts
                    if ((++Count % ProgrInterval) == 0)
                    {
                        // Cancelling is checked only at multiples of 100; a small list reaches
                        // Done without any Progress report.
                        if (ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Progress,
                            "Inserting Payment Methods ...", Count.ToString() + " of " + dsARScanPaymentMethods.PaymentMethods.Count.ToString(),
                            dsARScanPaymentMethods.PaymentMethods.Count, Count))
                            return false;
                    }
                }
                // The Done report, whose result is ignored.
                ReportProgressAndCheckCancel(BLProgressEventArgs.enumProgressStatus.Done,
                    "Inserting Payment Methods ...", dsARScanPaymentMethods.PaymentMethods.Count.ToString() + " PaymentMethods inserted ok. ",
                    dsARScanPaymentMethods.PaymentMethods.Count, dsARScanPaymentMethods.PaymentMethods.Count);
                return true;
            }
            catch (SqlCeException e)
            {
                // Logs batch-level database errors.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertPaymentMethodBatch: " + GetDBErrorString(e), isSevere: true);
                return false;
            }
            catch (Exception e)
            {
                // Logs other batch-level exceptions.
                ErrorLog.LogError("Error in ARScanDBCommon DoInsertPaymentMethodBatch: " + e.Message, isSevere: true);
                return false;
            }
            finally
            {
                if (cmdSqlInsert != null)
                {
                    // Disposes the command regardless of how the batch ended.
                    cmdSqlInsert.Dispose();
                }
            }
        }

    }   // End public class 
}       // End nameSpace  
