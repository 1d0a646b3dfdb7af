/*
 * Queues report records for one of several authorization paths (qualified certificate, ePUAP
 * metadata generation or sending, authorization data) and processes them on a background task,
 * reporting progress through events. Each public enqueue method stamps the record with its path,
 * skips nulls and records already queued, raises the to-do counter and calls RunWorkIfNeeded.
 * RunWorkIfNeeded starts RunWork only when no run is marked as running and the queue holds work.
 * RunWork drains the queue, picks a SendService call from the record's Authorization and
 * JpkEpuapAction, and counts finished records for progress. The queue, both counters and Status
 * are shared between callers and the worker, and Finalize is raised when a run ends by completion,
 * cancellation or failure.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using PrilaDex.JPK.ApplicationLayer.Upload;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.Common.Interfaces;
using System.ComponentModel;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Holds the SendService obtained from SendService.GetInstance; its SendingProgress event is
    /// subscribed only while RunWork is executing.
    /// </summary>
    public class SendManager
    {
        /// <summary>
        /// Created anew for every run in RunWorkIfNeeded; Cancel signals it only while Status is
        /// Runing.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        SendService senderService;
        IJpkSettingsService jpkSettingsService;
        private readonly IAuthorizationDataProvider _authorizationDataProvider;
        /// <summary>
        /// Records enqueued since the last run ended; it is reset to 0 only when RunWork finishes,
        /// is cancelled or fails, so records added during a run enlarge the current run's total.
        /// </summary>
        int filesToDoCount;
        /// <summary>
        /// Records finished in the current run; reset to 0 at the start of RunWork and paired with
        /// filesToDoCount in every progress argument.
        /// </summary>
        int filesDoneCount;

        #region Events
        public event EventHandler<SendFinalizeEventArgs> Finalize;
        public event EventHandler<SendProgressEventArgs> ProgresInfo;
        /// <summary>
        /// Raised before a record already in the Sending state is handled; a handler that sets
        /// Cancel on the arguments makes RunWork skip that record.
        /// </summary>
        public event EventHandler<SendProgressEventArgs> SendSendingReport;
        /// <summary>
        /// Raised once per run, just before the worker task is started.
        /// </summary>
        public event EventHandler<SendProgressEventArgs> BeginOperation;
        #endregion Events

        #region Properties
        /// <summary>
        /// Set to Runing when a worker starts and to Completed, Cancel or Failed when RunWork ends;
        /// RunWorkIfNeeded reads it to avoid a second worker.
        /// </summary>
        public SendStatus Status { get; private set; }

        public SendStatus EpuapGenerateMetadataStatus { get; private set; }
        public SendStatus EpuapSendStatus { get; private set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// authorizationDataProvider may be null; then GetDaneAutoryzujaceForJpk returns null for
        /// every record, which RunWork handles like a cancelled selection and empties the queue.
        /// </summary>
        public SendManager(IJpkSettingsService jpkSettingsService, IAuthorizationDataProvider authorizationDataProvider = null)
        {
            this.jpkSettingsService = jpkSettingsService;
            JpkReportRecordQueue = new ConcurrentQueue<JpkReportRecord>();
            senderService = SendService.GetInstance();
            _authorizationDataProvider = authorizationDataProvider;
        }

        /// <summary>
        /// Dropping pending work is done by assigning a new empty queue; the RunWork loop rereads
        /// this property on each pass, so it ends once the replacement is seen.
        /// </summary>
        private ConcurrentQueue<JpkReportRecord> JpkReportRecordQueue { get; set;}
        /// <summary>
        /// Only signals the token; RunWork checks it after each dequeue and also hands it to the
        /// SendService calls, and the resulting OperationCanceledException is handled at the end of
        /// RunWork.
        /// </summary>
        public void Cancel()
        {
            if (Status == SendStatus.Runing && cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }
        }

        public bool IsJpkReportRecordInQueue(JpkReportRecord jpkReportRecord)
        {
            // Uses the default equality of JpkReportRecord, the same test the enqueue methods use
            // to skip records already waiting.
            return JpkReportRecordQueue.Contains(jpkReportRecord);
        }

        /// <summary>
        /// Records enqueued while a run is active are not given a new worker; the running loop
        /// picks them up because it keeps dequeuing until the queue is empty.
        /// </summary>
        private void RunWorkIfNeeded()
        {
            if (Status != SendStatus.Runing && !JpkReportRecordQueue.IsEmpty)
            {
                cancellationTokenSource = new CancellationTokenSource();
                Status = SendStatus.Runing;
                OnBeginOperation(new SendProgressEventArgs("Przetwarzanie..."));

                // All events raised from RunWork, including Finalize, come from this task rather
                // than from the caller's thread.
                Task.Factory.StartNew(() => { RunWork(cancellationTokenSource.Token); });
            }
        }

        /// <summary>
        /// Example: an array [a, null, a] enqueues a once and raises filesToDoCount by 1, because
        /// null is skipped and the second a is found by Contains; an empty array still calls
        /// RunWorkIfNeeded, which starts nothing unless earlier records wait.
        /// </summary>
        public void GenerateMetadataEpuap(JpkReportRecord[] jpkReportRecords)
        {
            foreach (JpkReportRecord jpkReportRecord in jpkReportRecords)
            {
                if (jpkReportRecord != null
                    && !JpkReportRecordQueue.Contains(jpkReportRecord))
                {
                    jpkReportRecord.Authorization = AuthorizationType.ePUAP;
                    jpkReportRecord.JpkEpuapAction = JpkEpuapAction.Generate;
                    ++filesToDoCount;
                    JpkReportRecordQueue.Enqueue(jpkReportRecord);
                }
            }
            RunWorkIfNeeded();
        }

        /// <summary>
        /// Records marked this way are sent by RunWork through SendService.SendWithEpuap using the
        /// signed metadata path from settings.
        /// </summary>
        public void SendWithEpuap(JpkReportRecord[] jpkReportRecords)
        {
            foreach (JpkReportRecord jpkReportRecord in jpkReportRecords)
            {
                if (jpkReportRecord != null
                    && !JpkReportRecordQueue.Contains(jpkReportRecord))
                {
                    jpkReportRecord.Authorization = AuthorizationType.ePUAP;
                    jpkReportRecord.JpkEpuapAction = JpkEpuapAction.Send;
                    ++filesToDoCount;
                    JpkReportRecordQueue.Enqueue(jpkReportRecord);
                }
            }
            RunWorkIfNeeded();
        }

        /// <summary>
        /// JpkEpuapAction is reset to Undefined; the taxpayer data for each record is gathered
        /// later in RunWork through GetDaneAutoryzujaceForJpk.
        /// </summary>
        public void SendWithAuthorizationData(JpkReportRecord[] jpkReportRecords)
        {
            foreach (JpkReportRecord jpkReportRecord in jpkReportRecords)
            {
                if (jpkReportRecord != null
                    && !JpkReportRecordQueue.Contains(jpkReportRecord))
                {
                    jpkReportRecord.Authorization = AuthorizationType.AuthorizationData;
                    jpkReportRecord.JpkEpuapAction = JpkEpuapAction.Undefined;
                    ++filesToDoCount;
                    JpkReportRecordQueue.Enqueue(jpkReportRecord);
                }
            }
            RunWorkIfNeeded();
        }

        /// <summary>
        /// Every record of this call gets the same certificate; a record already queued is skipped
        /// and keeps the certificate from its earlier call.
        /// </summary>
        public void Send(JpkReportRecord[] jpkReportRecords, X509Certificate2 certificate)
        {
            foreach (JpkReportRecord jpkReportRecord in jpkReportRecords)
            {
                if (jpkReportRecord != null
                    && !JpkReportRecordQueue.Contains(jpkReportRecord))
                {
                    jpkReportRecord.Authorization = AuthorizationType.Qualified;
                    jpkReportRecord.JpkEpuapAction = JpkEpuapAction.Undefined;
                    jpkReportRecord.x509Certificate = certificate;
                    ++filesToDoCount;
                    JpkReportRecordQueue.Enqueue(jpkReportRecord);
                }
            }

            RunWorkIfNeeded();
        }

        /// <summary>
        /// Settings are read on each call so the current GateType is used; this does not touch the
        /// queue or Status.
        /// </summary>
        public Status GetStatus(string referenceNumber)
        {
            var sendJpkSettings = jpkSettingsService.ReadSettings();
            return senderService.Status(referenceNumber, sendJpkSettings.GateType);
        }
        #endregion

        /// <summary>
        /// Reads settings once per run, so later changes to them take effect only in the next run.
        /// Per-record exceptions are caught inside the loop and reported, while cancellation and
        /// other exceptions end the whole run.
        /// </summary>
        private void RunWork(CancellationToken cancelToken)
        {
            try
            {
                filesDoneCount = 0;
                // Lets per-file percentages from the service become overall progress; the handler
                // is removed in the finally block.
                senderService.SendingProgress += senderService_SendingProgress;
                var sendJpkSettings = jpkSettingsService.ReadSettings();
                GateType gateType = sendJpkSettings.GateType;
                var metadataDocumentsPath = sendJpkSettings.MetadataDocumentsPath;
                var signedMetadataDocumentsPath = sendJpkSettings.SignedMetadataDocumentsPath;

                DateTime startDate = DateTime.Now;
                while (!JpkReportRecordQueue.IsEmpty)
                {
                    JpkReportRecord jpkReportRecord;
                    if (JpkReportRecordQueue.TryDequeue(out jpkReportRecord))
                    {
                        // Checked after a successful dequeue, so on cancellation the dequeued
                        // record is dropped together with the rest of the queue by the outer
                        // handler.
                        cancelToken.ThrowIfCancellationRequested();
                        JpkReportState jpkReportState = new JpkReportState(jpkReportRecord);
                        try
                        {
                            Boolean doAction = true;
                            // A record already Sending is offered to SendSendingReport first and,
                            // unless a handler cancels it, is processed again below.
                            if (jpkReportRecord.InternalState == JpkStatus.Sending)
                            {
                                var reportProgress = new SendProgressEventArgs("Wysyłanie...", jpkReportState, filesDoneCount, filesToDoCount);
                                OnSendSendingReport(reportProgress);
                                if (reportProgress.Cancel)
                                    doAction = false;
                            }
                            //jeśli w kolejce jest już wysłany plik to go nie wysyłamy raz jeszcze
                            else if (jpkReportRecord.InternalState != JpkStatus.Created
                                && jpkReportRecord.InternalState != JpkStatus.Unsend
                                && jpkReportRecord.InternalState != JpkStatus.AuthorizationError)
                            {
                                // Only Created, Unsend and AuthorizationError records go on; any
                                // other state is reported as an error on the state object while
                                // the record itself is left unchanged.
                                jpkReportState.InternalState = JpkStatus.Error;
                                jpkReportState.Description = "Plik został już wysłany";
                                doAction = false;
                                OnProgresInfo(new SendProgressEventArgs("", jpkReportState, ++filesDoneCount, filesToDoCount));
                            }

                            if (doAction)
                            {
                                //Wysyłanie jpk jak i wysyłanie z podpisem
                                if(jpkReportRecord.Authorization == AuthorizationType.Qualified)
                                {
                                    jpkReportState.InternalState = JpkStatus.Sending;
                                    jpkReportState.StartSendingDate = DateTime.Now;
                                    OnProgresInfo(new SendProgressEventArgs("Wysyłanie...", jpkReportState, filesDoneCount, filesToDoCount));
                                    // The record's own Control is used unless it is Undefined, in
                                    // which case the settings value applies; the other branches
                                    // below choose it the same way.
                                    ControlType controlType = (jpkReportRecord.Control == ControlType.Undefined) ? sendJpkSettings.ControlType : jpkReportRecord.Control;
                                    // The state returned by the service replaces the local one, so
                                    // the following progress event carries the service's outcome.
                                    jpkReportState = senderService.Send(jpkReportRecord, controlType, gateType, cancelToken, jpkReportRecord.x509Certificate);
                                    OnProgresInfo(new SendProgressEventArgs("", jpkReportState, ++filesDoneCount, filesToDoCount));
                                }
                                else if(jpkReportRecord.Authorization == AuthorizationType.ePUAP)
                                {
                                    //generowanie metadanych
                                    if (jpkReportRecord.JpkEpuapAction == JpkEpuapAction.Generate)
                                    {
                                        OnProgresInfo(new SendProgressEventArgs("Generowanie...", jpkReportState, filesDoneCount, filesToDoCount));
                                        ControlType controlType = (jpkReportRecord.Control == ControlType.Undefined) ? sendJpkSettings.ControlType : jpkReportRecord.Control;
                                        // Metadata is written to the MetadataDocumentsPath read
                                        // from settings at the start of the run.
                                        jpkReportState = senderService.CreateMetadata(jpkReportRecord, controlType, gateType, metadataDocumentsPath, cancelToken);
                                        OnProgresInfo(new SendProgressEventArgs("", jpkReportState, ++filesDoneCount, filesToDoCount));
                                    }
                                    //wysyłanie z epuap
                                    else if (jpkReportRecord.JpkEpuapAction == JpkEpuapAction.Send)
                                    {
                                        jpkReportState.InternalState = JpkStatus.Sending;
                                        jpkReportState.StartSendingDate = DateTime.Now;
                                        OnProgresInfo(new SendProgressEventArgs("Wysyłanie...", jpkReportState, filesDoneCount, filesToDoCount));
                                        ControlType controlType = (jpkReportRecord.Control == ControlType.Undefined) ? sendJpkSettings.ControlType : jpkReportRecord.Control;
                                        // Uses the SignedMetadataDocumentsPath read from settings,
                                        // unlike generation, which uses the unsigned path.
                                        jpkReportState = senderService.SendWithEpuap(jpkReportRecord, controlType, gateType, signedMetadataDocumentsPath, cancelToken);
                                        OnProgresInfo(new SendProgressEventArgs("", jpkReportState, ++filesDoneCount, filesToDoCount));
                                    }
                                }
                                else if (jpkReportRecord.Authorization == AuthorizationType.AuthorizationData)
                                {
                                    DaneAutoryzujace danePodatnika;                                    
                                    // true means data is ready, null means no provider or a
                                    // cancelled choice, false means this record is skipped.
                                    bool? noErrors = GetDaneAutoryzujaceForJpk(jpkReportRecord, out danePodatnika);
                                    //pobrnie ok
                                    if (noErrors == true)
                                    {
                                        //pobrano, ale daneAutoryzujace jest <null> wtedy pomijamy wysyłanie JPK
                                        if (danePodatnika == null)
                                            break;

                                        jpkReportState.InternalState = JpkStatus.Sending;
                                        jpkReportState.StartSendingDate = DateTime.Now;
                                        OnProgresInfo(new SendProgressEventArgs("Wysyłanie...", jpkReportState, filesDoneCount, filesToDoCount));
                                        ControlType controlType = (jpkReportRecord.Control == ControlType.Undefined) ? sendJpkSettings.ControlType : jpkReportRecord.Control;
                                        jpkReportState = senderService.SendWithAuthorizationData(jpkReportRecord, controlType, gateType, cancelToken, danePodatnika);
                                        OnProgresInfo(new SendProgressEventArgs("", jpkReportState, ++filesDoneCount, filesToDoCount));
                                    }
                                    //anulowano akcję w oknie wyboru
                                    else if (!noErrors.HasValue)
                                    {
                                        // Remaining records are counted as done and dropped; with
                                        // 5 to do, 1 done and 3 still queued, filesDoneCount
                                        // becomes 4. No progress event is raised for the current
                                        // record here.
                                        filesDoneCount += JpkReportRecordQueue.Count;
                                        JpkReportRecordQueue = new System.Collections.Concurrent.ConcurrentQueue<JpkReportRecord>();
                                    }
                                    //pominięto z powodu błędu danych
                                    else
                                    {
                                        // The record is counted and reported with its unchanged
                                        // state, then the loop moves on to the next record.
                                        OnProgresInfo(new SendProgressEventArgs("", jpkReportState, ++filesDoneCount, filesToDoCount));
                                    }
                                }
                            }
                        }
                        catch (System.ArgumentException ex)
                        {
                            // If the record itself is still Sending it is put back to Unsend with
                            // its reference number cleared, so it passes the state check when
                            // queued again.
                            if (jpkReportRecord.InternalState == JpkStatus.Sending)
                            {
                                jpkReportRecord.InternalState = JpkStatus.Unsend;
                                jpkReportRecord.ReferenceNumber = string.Empty;
                            }
                            // The state is rebuilt from the record, discarding anything the
                            // service returned, and Control is reported from settings rather than
                            // from the record.
                            jpkReportState = new JpkReportState(jpkReportRecord);
                            jpkReportState.Control = sendJpkSettings.ControlType;
                            // Only failed metadata generation gets the processing message; all
                            // other paths get the sending message.
                            if (jpkReportRecord.Authorization == AuthorizationType.ePUAP && jpkReportRecord.JpkEpuapAction == JpkEpuapAction.Generate)
                            {
                                jpkReportState.Description = "Błąd przetwarzania raportu jpk: " + ex.Message;
                            }
                            else
                            {
                                jpkReportState.Description = "Błąd wysyłania raportu jpk: " + ex.Message;
                            }
                            ++filesDoneCount;
                            var progressMessage = new SendProgressEventArgs("Wysyłanie...", jpkReportState, filesDoneCount, filesToDoCount);
                            OnProgresInfo(progressMessage);
                            // A progress handler that sets Cancel drops all remaining records; the
                            // loop then ends and the run still finishes as Completed.
                            if (progressMessage.Cancel)
                            {
                                //Cancel all
                                JpkReportRecordQueue = new System.Collections.Concurrent.ConcurrentQueue<JpkReportRecord>();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception is handled like ArgumentException but always
                            // with the sending message.
                            if (jpkReportRecord.InternalState == JpkStatus.Sending)
                            {
                                jpkReportRecord.InternalState = JpkStatus.Unsend;
                                jpkReportRecord.ReferenceNumber = string.Empty;
                            }
                            jpkReportState = new JpkReportState(jpkReportRecord);
                            jpkReportState.Control = sendJpkSettings.ControlType;
                            jpkReportState.Description = "Błąd wysyłania raportu jpk: " + ex.Message;
                            ++filesDoneCount;
                            var progressMessage = new SendProgressEventArgs("Wysyłanie...", jpkReportState, filesDoneCount, filesToDoCount);
                            OnProgresInfo(progressMessage);
                            if (progressMessage.Cancel)
                            {
                                //Cancel all
                                JpkReportRecordQueue = new System.Collections.Concurrent.ConcurrentQueue<JpkReportRecord>();
                            }
                        }
                    }
                }
                // Reached once the queue is empty; Completed is reported even if individual
                // records failed, and OperationTime covers the whole run.
                Status = SendStatus.Completed;
                filesToDoCount = 0;
                OnFinalize(new SendFinalizeEventArgs { Status = SendStatus.Completed, OperationTime = DateTime.Now - startDate });
            }
            catch (OperationCanceledException)
            {
                // Cancellation discards every queued record and resets the to-do count so the next
                // enqueue starts a fresh total.
                Status = SendStatus.Cancel;
                JpkReportRecordQueue = new System.Collections.Concurrent.ConcurrentQueue<JpkReportRecord>();
                filesToDoCount = 0;
                OnFinalize(new SendFinalizeEventArgs { Status = SendStatus.Cancel });
            }
            catch (Exception ex)
            {
                // Reached for exceptions outside the per-record handling, such as while reading
                // settings; the queue is emptied and the exception is passed to Finalize.
                Status = SendStatus.Failed;
                JpkReportRecordQueue = new System.Collections.Concurrent.ConcurrentQueue<JpkReportRecord>();
                filesToDoCount = 0;
                OnFinalize(new SendFinalizeEventArgs { Status = SendStatus.Failed, Exception = ex });
            }
            finally
            {
                // Runs on every exit path, so a later run does not subscribe a second time on top
                // of this one.
                senderService.SendingProgress -= senderService_SendingProgress;
            }
        }

        /// <summary>
        /// Pobiera i uzupełnia dane autoryzacyjne z deklaracji.
        /// </summary>
        /// <returns>null - wystąpił błąd lub przerwano, t - ok, f - pominięto z powodu błędu danych</returns>
        public bool? GetDaneAutoryzujaceForJpk(JpkReportRecord jpkReportRecord, out DaneAutoryzujace daneAutoryzujace)
        {
            // Both outputs start as null, which is what is returned when no provider was given.
            daneAutoryzujace = null;
            bool? noErrors = null;
            if (_authorizationDataProvider != null)
            {
                daneAutoryzujace = new DaneAutoryzujace
                {
                    HasDataFromDeclaration = true
                    , LastName = jpkReportRecord.Nazwisko
                    , FirstName = jpkReportRecord.ImiePierwsze
                };
                // NIP is checked after PESEL, so when both are set the NIP and its identifier type
                // win.
                if (!string.IsNullOrEmpty(jpkReportRecord.TaxPayerPesel))
                {
                    daneAutoryzujace.IdentifierType = TaxIdentifierType.PESEL;
                    daneAutoryzujace.Identifier = jpkReportRecord.TaxPayerPesel;
                }
                if (!string.IsNullOrEmpty(jpkReportRecord.TaxPayerNip))
                {
                    daneAutoryzujace.IdentifierType = TaxIdentifierType.NIP;
                    daneAutoryzujace.Identifier = jpkReportRecord.TaxPayerNip;
                }

                // The provider gets the record's file name and the prepared object, and its answer
                // is returned unchanged.
                noErrors = _authorizationDataProvider.CompleteAuthorizationData(jpkReportRecord.FileName, daneAutoryzujace);
            }
            return noErrors;
        }

        #region Operations on files
        void senderService_SendingProgress(object sender, ProgressChangedEventArgs e)
        {
            // Example: with 4 files to do, 1 done and the service at 50 percent, done gives 25,
            // the current file adds 50 × 0.25 = 12.5, and the total is 37.5.
            double onePerFileCount = 1.0 / filesToDoCount;
            double filesDonePercent = ((double)filesDoneCount / (double)filesToDoCount) * 100;
            double oneFileProgressPercent = e.ProgressPercentage * onePerFileCount;
            double totalProgressPercent = filesDonePercent + oneFileProgressPercent ;
            var progressMessage = new SendProgressEventArgs("Przetwarzanie...", null, filesDoneCount, filesToDoCount);
            // The cast truncates, so 37.5 is reported as 37.
            progressMessage.PercentageProgress = (int)totalProgressPercent;
            OnProgresInfo(progressMessage);
        }
        #endregion Operations on files

        #region EventInvoke
        /// <summary>
        /// Each raiser copies the delegate to a local before the null check, so a handler removed
        /// between the check and the call does not cause a null invocation.
        /// </summary>
        private void OnFinalize(SendFinalizeEventArgs args)
        {
            EventHandler<SendFinalizeEventArgs> eveHand = Finalize;

            if (eveHand != null)
            {
                eveHand(this, args);
            }
        }

        private void OnProgresInfo(SendProgressEventArgs args)
        {
            EventHandler<SendProgressEventArgs> eveHand = ProgresInfo;

            if (eveHand != null)
            {
                eveHand(this, args);
            }
        }

        private void OnBeginOperation(SendProgressEventArgs args)
        {
            EventHandler<SendProgressEventArgs> eveHand = BeginOperation;

            if (eveHand != null)
            {
                eveHand(this, args);
            }
        }

        /// <summary>
        /// Handlers run synchronously on the worker, so a Cancel they set on the arguments is seen
        /// by RunWork right after this call returns.
        /// </summary>
        private void OnSendSendingReport(SendProgressEventArgs args)
        {
            EventHandler<SendProgressEventArgs> eveHand = SendSendingReport;

            if (eveHand != null)
            {
                eveHand(this, args);
            }
        }
        #endregion EventInvoke
    }
}
