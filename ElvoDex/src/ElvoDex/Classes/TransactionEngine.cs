/*
 * Runs payments through a host provider and keeps every payment as a row in a local SQLite table,
 * so that payments hit by network trouble can be retried later. A caller of DoPaymentWithTimeOut
 * inserts a NotFinished row, signals the long-lived critical worker through _intfToWorker, and
 * then waits on _workerToIntf for a result with its own GUID. The critical worker performs only
 * the payment whose GUID equals WaitingGuid. When buffering is enabled, a three-second timer
 * starts a short-lived relaxed worker that retries NotFinished rows, but only while nobody is
 * waiting and _networkOK is true. Both workers write the outcome back to the row and publish it,
 * and UpdateStats recomputes counts and amount sums per status and pushes them to the host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;
using Zalmetix.DB.SQLite;
using Zalmetix.Payment.Classes;
using Zalmetix.Threading;
using ElvoDex.Exceptions;
using ElvoDex.Interfaces;

namespace ElvoDex.Classes
{
    /// <summary>
    /// Transaction executor to manage PE transactions
    /// </summary>
    public class TransactionEngine
    {
        //********** PUBLIC METHODS **********

        /// <summary>
        /// Returns current instance of Pe. If it doesn't exist, starts a new instance.
        /// </summary>
        /// <param name="hostProvider">Host to use</param>
        public static TransactionEngine Instance(IHostProvider hostProvider)
        {
            // Lazily creates the single engine. The hostProvider argument is used only by the call
            // that creates it; later calls return the existing instance and ignore their argument.
            return _instance ?? (_instance = new TransactionEngine(hostProvider));
        }

        /// <summary>
        /// Wait for any transaction to complete (but at most the given timeout)
        /// </summary>
        /// <param name="entry">entry to process</param>
        /// <param name="timeout">time to wait for completion, after this the txn will be buffered and
        /// WaitForGUID will return 'null'</param>
        internal PaymentEntry DoPaymentWithTimeOut(PaymentEntry entry, TimeSpan timeout)
        {
            // Set before the insert and the signal because the critical worker processes a signal
            // only when its GUID equals WaitingGuid. A non-empty value also stops the timer from
            // starting background retries while the caller waits.
            WaitingGuid = entry.GUID;
            _tracer.TraceInfo("waiting started for " + WaitingGuid);

            // insert new payment into database
            _peDb.InsertSingle(DbTableName,
                new List<string>{PaymentTableLayout.LastChangeName, PaymentTableLayout.GuidName, PaymentTableLayout.StatusName, PaymentTableLayout.AidName, PaymentTableLayout.AmountName, PaymentTableLayout.PaymentEntryName},
                new List<DbType> {DbType.DateTime2, DbType.String, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Binary},
                new List<object> {DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff'Z'"),
                    entry.GUID.ToString(), (int)PaymentStatus.NotFinished, entry.AID, entry.Amount, entry.Serialize()});

            // notify PE that it has to do a transaction
            _intfToWorker.Produce(new SignalClass(SignalClass.SignalEnum.DatabaseChanged, entry.GUID));

            // Returns null when the timeout passes first. The row then stays NotFinished and can
            // be picked up by the relaxed worker once buffering retries run.
            PaymentEntry result = WaitForGUID(entry.GUID, timeout);
            _tracer.TraceInfo("waiting stopped for " + WaitingGuid);
            // Clearing it makes the critical worker ignore any later signal for this GUID and lets
            // the timer start background runs again.
            WaitingGuid = Guid.Empty;
            return result;
        }

        //********** PRIVATE METHODS & MEMBERS **********

        // static data
        private static TransactionEngine _instance;

        /// <summary>
        /// Builds the engine in a fixed order: trace file, buffer settings and retry timer,
        /// database connection and table, then the critical worker thread. It returns only after
        /// that thread is alive.
        /// </summary>
        private TransactionEngine(IHostProvider hostProvider)
        {
            _hostProvider = hostProvider;
            // Any failure while creating the folder or the log listener is swallowed, so
            // construction continues without file logging.
            try // initialize tracing
            {
                if (!Directory.Exists(AppDataPath))
                    Directory.CreateDirectory(AppDataPath);

                TextWriterTraceListener listener = new TextWriterTraceListener(Path.Combine(AppDataPath, "payter_PE_logging.txt"));
                Trace.Listeners.Add(listener);
                // Flushes the log file every 500 ms so the file keeps up with trace output while
                // the process runs.
                System.Timers.Timer flushTimer = new System.Timers.Timer(500);
                flushTimer.Elapsed += (sender, args) => listener.Flush();
                flushTimer.Start();
            }
            catch
            {
            }

            // initialize buffering settings etc.
            BufSettings = _hostProvider.TempReturnBufferSettings();

            // The retry timer exists only when the host's settings enable buffering; without it no
            // background retry of NotFinished rows ever starts.
            if (BufSettings.BufferingEnabled)
            {
                System.Timers.Timer createTimer = new System.Timers.Timer(3000);
                createTimer.Elapsed += TimerOnElapsed;
                createTimer.Start();
            }
            
            _peDb = new ZalmetixDbSqLite(DbPath, DbPassword, false);

            // IF NOT EXISTS keeps rows from earlier runs, so buffered payments survive a restart.
            // The columns are an autoincrement UID, last-change time, GUID text, status, AID,
            // amount and the serialized PaymentEntry blob.
            _peDb.QueryNoResult(   // Create table
                string.Format("CREATE TABLE IF NOT EXISTS {0} ({1} INTEGER PRIMARY KEY AUTOINCREMENT, {2} timestamp, {3} TEXT, {4} INTEGER, {5} INTEGER, {6} INTEGER, {7} BLOB)",
                    DbTableName, PaymentTableLayout.UIDName, PaymentTableLayout.LastChangeName, PaymentTableLayout.GuidName, PaymentTableLayout.StatusName, PaymentTableLayout.AidName, PaymentTableLayout.AmountName, PaymentTableLayout.PaymentEntryName));

            // IsBackground lets the process end without a Kill signal having been sent.
            _workerThread = new Thread(PaymentCriticalWorker) { IsBackground = true };
            _workerThread.Start();
            while (!_workerThread.IsAlive) // Busy wait until the thread is started
            {
            }
        }

        /// <summary>
        /// Thread Function to buffered payments in the background
        /// </summary>
        private void PaymentRelaxedWorker()
        {
            // Set first so that TimerOnElapsed skips its ticks while this run is in progress.
            // Every return path below clears it, and so does the catch in TimerOnElapsed.
            _isRelaxedThreadActive = true;

            // copies of objects because a thread has concurrency problems
            ZalmetixTrace workerTrace = new ZalmetixTrace("Payment Background Thread", "background worker thread", TraceLevel.Info);
            // This thread opens its own connection instead of using _peDb for the SELECT and
            // UPDATE below.
            ZalmetixDbSqLite peDb = new ZalmetixDbSqLite(DbPath, DbPassword, false);

            // Loads every NotFinished row, newest LastChange first.
            List<object[]> data = peDb.Query(
                    String.Format("SELECT {0} FROM {1} WHERE {2} ORDER BY {3} DESC",
                    "*", DbTableName, PaymentTableLayout.StatusName + "=" + (int)PaymentStatus.NotFinished, PaymentTableLayout.LastChangeName));

            workerTrace.TraceInfo("Payments with status pending: " + data.Count);

            if (data.Count > 0)
            {
                workerTrace.TraceVerbose("try to perform " + data.Count + " payments");

                for (int i = 0; i < data.Count; i++)
                {
                    PaymentTableLayout p = (PaymentTableLayout)data[i];

                    // If a caller has started waiting for one of these rows, the whole run stops
                    // so only the critical worker handles it. Rows not yet reached wait for a
                    // later timer tick.
                    if (p.GUID.Equals(WaitingGuid))
                    {
                        // has been recently caugth by critical worker thread
                        workerTrace.TraceInfo("you should not see this!");
                        _isRelaxedThreadActive = false;
                        return;
                    }

                    _tracer.TraceInfo("Seconds between retries: " + BufSettings.TimeBetweenRetries);
                    // A row is retried only once TimeBetweenRetries seconds have passed since its
                    // TxnTime. For example, with 60 and a TxnTime of 10:00:00, a tick at 10:00:40
                    // skips the row and one at 10:01:05 retries it.
                    if (DateTime.Now > p.TxnTime.AddSeconds(BufSettings.TimeBetweenRetries))
                    {
                        // PerformThePayment changes the deserialized entry in place (status,
                        // attempt counters and per-attempt slots), and the changed entry is what
                        // gets stored.
                        PaymentEntry payment = PerformThePayment(PaymentEntry.Deserialize(p.PaymentEntry), workerTrace);
                        
                        // The row is located by UID here, whereas the critical worker locates it
                        // by GUID.
                        peDb.UpdateSingle(DbTableName,
                            new List<string>
                            {
                                PaymentTableLayout.LastChangeName, PaymentTableLayout.StatusName, PaymentTableLayout.PaymentEntryName
                            }, new List<DbType>
                            {
                                DbType.String, DbType.Int32, DbType.Binary
                            }, new List<object>
                            {
                                DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff'Z'"),
                                payment.Status,
                                payment.Serialize()
                            }, PaymentTableLayout.UIDName + "=" + p.UID);

                        // Published so a waiting caller's WaitForGUID wakes up; since the GUID
                        // differs from the one it waits for, it discards the result and keeps
                        // waiting.
                        _workerToIntf.Produce(payment);
                    }
                    else
                    {
                        _tracer.TraceInfo("Too early for " + p.GUID);
                    }

                    // The pause follows every row, including rows skipped as too early. Four
                    // pending rows therefore keep this run, and the flag that blocks new runs,
                    // busy for at least 20 seconds.
                    Thread.Sleep(5000); // wait 5 seconds after each buffer transaction
                }
            }
            else
            {
                workerTrace.TraceVerbose("No pending transactions");
            }

            _isRelaxedThreadActive = false;
            // Refreshes the statistics so that the timer and the buffer-full check see the new
            // pending count.
            UpdateStats();
        }

        /// <summary>
        /// Thread Function to update database (using signaling)
        /// </summary>
        private void PaymentCriticalWorker()
        {
            // This thread creates its own tracer and connection; _peDb is used only through
            // UpdateStats.
            ZalmetixTrace workerTrace = new ZalmetixTrace("Payment Critical Worker", "direct worker thread", TraceLevel.Info);
            bool stopWorkerThread = false;
            ZalmetixDbSqLite peDb = new ZalmetixDbSqLite(DbPath, DbPassword, false);

            // Loops until a Kill signal arrives; each iteration handles exactly one signal.
            do
            {
                try
                {
                    SignalClass signal = _intfToWorker.Consume();

                    switch (signal.Signal)
                    {
                        case SignalClass.SignalEnum.DatabaseChanged:
                            workerTrace.TraceInfo("Database changed signal received, check for " + signal.GUID);

                            // Runs for every DatabaseChanged signal, even one that is ignored
                            // below. On the normal path this happens after the insert, so
                            // AmountPending already includes the new payment's amount.
                            UpdateStats();

                            // A signal whose GUID is no longer awaited, because the caller timed
                            // out or moved on, is dropped. Its row stays NotFinished for the
                            // relaxed worker. Inside do-while, continue jumps to the loop
                            // condition.
                            if (signal.GUID != WaitingGuid)
                            {
                                workerTrace.TraceInfo("signal.GUID (" + signal.GUID + ") != _waitingGuid (" + WaitingGuid + ")");
                                continue;
                            }

                            // Fetches the row by its GUID; only the first returned row is used.
                            List<object[]> data = peDb.Query(
                                String.Format("SELECT {0} FROM {1} WHERE {2}",                                 
                                "*", DbTableName, PaymentTableLayout.GuidName + "='" + signal.GUID + "'"));

                            if (data != null && data.Count > 0)
                            {
                                PaymentEntry payment = PerformThePayment(PaymentEntry.Deserialize(new PaymentTableLayout(data[0]).PaymentEntry), workerTrace);
                           
                                // The row is matched by GUID here, while the relaxed worker
                                // matches by UID.
                                peDb.UpdateSingle(DbTableName,
                                    new List<string>
                                    {
                                        PaymentTableLayout.LastChangeName, PaymentTableLayout.StatusName, PaymentTableLayout.PaymentEntryName
                                    }, new List<DbType>
                                    {
                                        DbType.String, DbType.Int32, DbType.Binary
                                    }, new List<object>
                                    {
                                        DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffffff'Z'"),
                                        payment.Status,
                                        payment.Serialize()
                                    }, PaymentTableLayout.GuidName + "='" + payment.GUID + "'");

                                // WaitForGUID on the caller's thread consumes this and returns it
                                // because its GUID matches.
                                _workerToIntf.Produce(payment);
                            }

                            break;

                        case SignalClass.SignalEnum.Kill:
                            workerTrace.TraceInfo("Kill signal received");
                            // The loop ends after this iteration; signals still queued are not
                            // handled.
                            stopWorkerThread = true;
                            break;

                        default:
                            workerTrace.TraceInfo(string.Format("ignore unknown signal: {0}", signal.Signal));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with type and inner message, and the loop continues with
                    // the next signal, so one failing payment does not stop the worker.
                    workerTrace.TraceError("Something bad happened: " + ex.Message);
                    workerTrace.TraceError("Exception type: " + ex.GetType());
                    if (ex.InnerException != null)
                    {
                        workerTrace.TraceError("Detailed info: " + ex.InnerException.Message); 
                    }
                }
            } while (!stopWorkerThread);
        }
        
        /// <summary>
        /// Runs the given transaction trough the host.
        /// </summary>
        /// <param name="entry">Entry to perform</param>
        /// <param name="trace">Tracer</param>
        private PaymentEntry PerformThePayment(PaymentEntry entry, ZalmetixTrace trace)
        {
            // The slot for this attempt in the per-attempt arrays is the total of both counters.
            // For example, two host failures plus one network failure give index 3, the fourth
            // slot.
            int index = entry.AttemptsPassed + entry.AttemptsPassedNetwork;
            // If either retry budget is used up, the payment becomes MoneyLost without calling the
            // host. For example, with MaxAttempts 3 and AttemptsPassed 3 it is MoneyLost even if
            // network attempts remain.
            if (entry.AttemptsPassed >= entry.MaxAttempts || entry.AttemptsPassedNetwork >= entry.MaxAttemptsNetwork) // Don't perform new attempts
            {
                trace.TraceInfo("set " + entry.GUID + " money lost");
                entry.Status = PaymentStatus.MoneyLost;
            }
            else // Try to do payment!
            {
                // Records the start time of this attempt in its slot.
                entry.Timestamp[index] = DateTime.Now;
                try
                {
                    entry.TxnDetailsBase = _hostProvider.performPaymentTxn(entry.SerializedAppData);
                    // Pending of Succeeded?
                    string paymentStatus = entry.TxnDetailsBase.GetTransactionAttribute(TransactionDetails.StatusKey);
                    // The host's status attribute decides the outcome. Succeeded maps to
                    // Succeeded, Buffered maps to NotFinished with no counter increment so the row
                    // stays retryable, and any other value maps to Failed and counts as a host
                    // attempt.
                    if (string.Equals(paymentStatus, TransactionDetails.SucceededStatus)) // Transaction is OK, mark as succeeded
                    {
                        entry.Status = PaymentStatus.Succeeded;
                        trace.TraceInfo("Mark transaction succeeded");
                    }
                    else if (string.Equals(paymentStatus, TransactionDetails.BufferedStatus)) // Transaction NotFinished
                    {
                        entry.Status = PaymentStatus.NotFinished;
                        trace.TraceInfo("not finished yet");
                    }
                    else // Unknown response from ZalmetixBase, mark as failed
                    {
                        entry.Status = PaymentStatus.Failed;
                        trace.TraceInfo("Mark transaction failed");
                        ++entry.AttemptsPassed;
                    }

                    if (entry.TxnDetailsBase != null)
                        entry.SerializedTrxDetails = entry.TxnDetailsBase.Serialize();

                    // Reached only when the host call and the status handling completed without an
                    // exception, which allows the timer to start background retries again.
                    _networkOK = true;
                }
                catch (HostTxnException e) // A host error occured, mark as failed (no use to retry this transaction)
                {
                    // hack for exceptions from ZalmetixBase to Pe. Not the best way to go
                    if (e.Message.Contains("Transactie is al uitgevoerd"))
                    {
                        // This host message marks the payment Failed even when no caller is
                        // waiting for it.
                        trace.TraceInfo("Mark transaction failed: Recognized 'Transactie is al uitgevoerd' in exception");
                        entry.Status = PaymentStatus.Failed;
                    }
                    else
                    {
                        if (WaitingGuid == entry.GUID)
                        {
                            trace.TraceInfo("Mark transaction failed, customer is waiting for this payment");
                            entry.Status = PaymentStatus.Failed;
                        }
                        else
                        {
                            trace.TraceInfo("DON'T Mark transaction failed, hosttxn exception");
                        }
                    }

                    entry.ResultCode[index] = e.ErrCode;
                    entry.ResultMessage[index] = e.Message;

                    trace.TraceInfo(e.Message);
                    if (e.InnerException != null)
                    {
                        entry.DetailedMessage[index] = e.InnerException.Message;
                        trace.TraceInfo(e.InnerException.Message);
                    }
                    ++entry.AttemptsPassed;
                }
                catch (WebException e) // No network connection, mark appropiate as failed
                {
                    // This blocks timer-driven retries until a later host call completes without
                    // an exception.
                    _networkOK = false;
                    // Mark payment appropiately
                    if (!IsBufferingEnabled)
                    {
                        trace.TraceInfo("Mark transaction failed, buffer disabled");
                        entry.Status = PaymentStatus.Failed;
                    }
                    else if (BufferStats.AmountPending > BufSettings.AmountMaxInBuffer)
                    {
                        trace.TraceInfo("Mark transaction failed, buffer full");
                        entry.Status = PaymentStatus.Failed;
                    }
                    else if (entry.Amount > BufSettings.AmountMaxTxn)
                    {
                        trace.TraceInfo("Mark transaction failed, amount too high for buffer");
                        entry.Status = PaymentStatus.Failed;
                    }
                    else
                    {
                        trace.TraceInfo("DON'T Mark transaction failed. This is normal buffering");
                    }

                    trace.TraceInfo(e.Message);
                    if (e.InnerException != null)
                    {
                        trace.TraceInfo(e.InnerException.Message);
                    }

                    entry.ResultMessage[index] = e.Message;
                    if (e.InnerException != null)
                        entry.DetailedMessage[index] = e.InnerException.Message;

                    // Network failures count only against MaxAttemptsNetwork, never against
                    // MaxAttempts.
                    ++entry.AttemptsPassedNetwork;
                }
                catch (Exception e) // Something else occured, mark as failed
                {
                    trace.TraceInfo(e.GetType().ToString());
                    trace.TraceInfo(e.Message);
                    if (!IsBufferingEnabled || WaitingGuid.Equals(entry.GUID))
                    {
                        trace.TraceInfo("Mark transaction failed");
                        entry.Status = PaymentStatus.Failed;
                    }
                    else
                    {
                        trace.TraceInfo("DON'T Mark transaction failed, other exception");
                    }

                    entry.ResultMessage[index] = e.Message;
                    ++entry.AttemptsPassedNetwork;
                }
            }
            return entry;
        }


        /// <summary>
        /// Updates Buffer stats and pushes them to
        /// IHost
        /// </summary>
        private void UpdateStats()
        {
            // Builds a fresh snapshot from the table: an amount sum and a row count for each of
            // the four statuses. It is called from both workers and from the waiting caller.
            BufferStatistics stat = new BufferStatistics();
            List<object[]> data;

            // Sum is reserved
            data = _peDb.Query(String.Format("SELECT sum({0}) AS Sum FROM {1} WHERE {2}", PaymentTableLayout.AmountName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.NotFinished)));

            stat.AmountPending = 0;
            // When the query gives no usable value, such as SQLite's NULL for SUM over zero rows,
            // the cast throws and the catch keeps 0. The same pattern applies to every figure
            // below.
            try { stat.AmountPending = (long) data[0][0]; }
            catch { }

            data = _peDb.Query(string.Format("SELECT COUNT({0}) FROM {1} WHERE {2}", PaymentTableLayout.UIDName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.NotFinished)));
            
            stat.PaymentsPending = 0;
            try { stat.PaymentsPending = (long)data[0][0]; }
            catch { }


            data = _peDb.Query(String.Format("SELECT sum({0}) AS Sum FROM {1} WHERE {2}", PaymentTableLayout.AmountName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.Failed)));

            stat.AmountFailed = 0;
            try { stat.AmountFailed = (long) data[0][0]; }
            catch { }

            data = _peDb.Query(string.Format("SELECT COUNT({0}) FROM {1} WHERE {2}", PaymentTableLayout.UIDName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.Failed)));

            stat.PaymentsFailed = 0;
            try { stat.PaymentsFailed = (long)data[0][0]; }
            catch { }


            data = _peDb.Query(string.Format("SELECT sum({0}) AS Sum FROM {1} WHERE {2}", PaymentTableLayout.AmountName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.Succeeded)));

            stat.AmountSucceeded = 0;
            try { stat.AmountSucceeded = (long) data[0][0]; }
            catch { }

            data = _peDb.Query(string.Format("SELECT COUNT({0}) FROM {1} WHERE {2}", PaymentTableLayout.UIDName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.Succeeded)));
            
            stat.PaymentsSucceeded = 0;
            try { stat.PaymentsSucceeded = (long)data[0][0]; }
            catch { }

            
            data = _peDb.Query(string.Format("SELECT sum({0}) AS Sum FROM {1} WHERE {2}", PaymentTableLayout.AmountName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.MoneyLost)));

            stat.AmountLost = 0;
            try { stat.AmountLost = (long) data[0][0]; }
            catch { }

            data = _peDb.Query(string.Format("SELECT COUNT({0}) FROM {1} WHERE {2}", PaymentTableLayout.UIDName, DbTableName, string.Format("{0}={1}", PaymentTableLayout.StatusName, (int)PaymentStatus.MoneyLost)));

            stat.PaymentsLost = 0;
            try { stat.PaymentsLost = (long)data[0][0]; }
            catch { }

            // Logs the figures only when Equals reports a change, but the snapshot is stored and
            // pushed to the host on every call.
            if (!BufferStats.Equals(stat) )
            {
                _tracer.TraceVerbose(" ");
                _tracer.TraceVerbose("Number pending: " + stat.PaymentsPending);
                _tracer.TraceVerbose("amount pending: " + stat.AmountPending);
                _tracer.TraceVerbose("Number failed: " + stat.PaymentsFailed);
                _tracer.TraceVerbose("amount failed: " + stat.AmountFailed);
                _tracer.TraceVerbose("Number succeeded: " + stat.PaymentsSucceeded);
                _tracer.TraceVerbose("amount succeeded: " + stat.AmountSucceeded);
                _tracer.TraceVerbose("Number lost: " + stat.PaymentsLost);
                _tracer.TraceVerbose("amount lost: " + stat.AmountLost);
                _tracer.TraceVerbose(" ");
            }
            BufferStats = stat;
            _hostProvider.TempUpdateStats(stat);
        }

        /// <summary>
        /// Written by the relaxed worker and the timer thread and read by the timer thread;
        /// volatile so each read sees the latest write.
        /// </summary>
        private volatile bool _isRelaxedThreadActive;

        private readonly ZalmetixDbSqLite _peDb;
        private readonly IHostProvider _hostProvider;

        /// <summary>
        /// Starts false, so background retries begin only after some host call has completed
        /// without a WebException.
        /// </summary>
        private volatile bool _networkOK;
        /// <summary>
        /// Checked only when a host call fails. It is separate from BufSettings.BufferingEnabled,
        /// which controls whether the retry timer exists.
        /// </summary>
        internal bool IsBufferingEnabled;
        internal readonly BufferSettings BufSettings;

        private const string DbPassword = "<DB_PASSWORD>";
        /// <summary>
        /// Folder under the user's application data directory that holds both the log file and the
        /// database.
        /// </summary>
        private static readonly string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Payter", "Jaldanex");
        private static readonly string DbPath = Path.Combine(AppDataPath, "payter.db");
        private const string DbTableName = "transactions";

        private readonly Thread _workerThread;

        private readonly ZalmetixTrace _tracer = new ZalmetixTrace("PaymentEngine", "Payment Engine tracing",
            TraceLevel.Info);

        /// <summary>
        /// Guid.Empty means no caller is waiting, which is the condition the timer needs before it
        /// starts background retries.
        /// </summary>
        private Guid _waitingGuid = Guid.Empty;
        private readonly object _waitingGuidLock = new object();

        /// <summary>
        /// The payment the caller waits for. The worker and timer threads read it, so it is read and written under a lock.
        /// </summary>
        private Guid WaitingGuid
        {
            get { lock (_waitingGuidLock) return _waitingGuid; }
            set { lock (_waitingGuidLock) _waitingGuid = value; }
        }
        /// <summary>
        /// Replaced as a whole by UpdateStats; PerformThePayment and TimerOnElapsed read the last
        /// snapshot.
        /// </summary>
        public BufferStatistics BufferStats = new BufferStatistics();

        /// <summary>
        /// Carries signals from callers to the critical worker.
        /// </summary>
        private readonly ProducerConsumer<SignalClass> _intfToWorker = new ProducerConsumer<SignalClass>();
        /// <summary>
        /// Carries finished entries from both workers to WaitForGUID, which discards those for
        /// other GUIDs.
        /// </summary>
        private readonly ProducerConsumer<PaymentEntry> _workerToIntf = new ProducerConsumer<PaymentEntry>();

        /// <summary>
        /// Wait for any transactions to complete.
        /// </summary>
        /// <param name="guid">unique tmxTrxNo</param>
        /// <param name="timeout">time to wait for completion, after this null will be returned</param>
        /// <returns>Null if timeout passes, or a paymententry whose GUID equals given GUID</returns>
        private PaymentEntry WaitForGUID(Guid guid, TimeSpan timeout)
        {
            // A fixed deadline, so entries discarded for other GUIDs do not extend the total wait.
            DateTime time = DateTime.Now.AddTicks(timeout.Ticks);
            TimeSpan remainingTime;

            do
            {
                // Recomputed on each pass. For example, with a 30 s timeout, a foreign entry at 12
                // s leaves at most 18 s for the next Consume.
                remainingTime = time - DateTime.Now;
                if (remainingTime.Ticks < 0)
                {
                    return null;
                }

                PaymentEntry entry = _workerToIntf.Consume(remainingTime);
                // Refreshes the statistics after every wake-up, whether or not the entry matches.
                UpdateStats();

                // A null from Consume ends the wait with null, just like an expired deadline.
                if (entry == null)
                {
                    return null;
                }

                // Both GUIDs are boxed into object.Equals, which compares their values.
                if (Equals(entry.GUID, guid))
                {
                    return entry;
                }
                // Entries for other GUIDs, such as relaxed-worker results or results that arrive
                // after an earlier caller timed out, are consumed and dropped here.
                _tracer.TraceVerbose(entry.GUID + " changed, ignore");
            } while (DateTime.Now < time);

            return null;
        }

        /// <summary>
        /// Runs every three seconds on a timer thread. It starts a relaxed run only when no run is
        /// active, the last host call did not fail with a WebException, rows are pending, and no
        /// caller is waiting.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (_isRelaxedThreadActive)
                return;

            if (!_networkOK)
            {
                _tracer.TraceVerbose("connection unsure");
                return;
            }

            // PaymentsPending comes from the last UpdateStats snapshot, not from a fresh query.
            if (BufferStats.PaymentsPending > 0 && WaitingGuid == Guid.Empty)
                // only when there's no payments waiting and there are payments in the queue
            {
                _tracer.TraceInfo("Start background payment thread to see if there's work to do");
                // Each run gets a new background thread that exits when PaymentRelaxedWorker
                // returns.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        PaymentRelaxedWorker();
                    }
                    catch (Exception ex) // a database or deserialization error must not end the process
                    {
                        _tracer.TraceError("Background payment thread stopped: " + ex.Message);
                        // Without this reset, an exception inside the run would leave the flag
                        // set, and the timer would never start another run.
                        _isRelaxedThreadActive = false;
                    }
                }){IsBackground = true};
                t.Start();
            }
        }
    }
}
