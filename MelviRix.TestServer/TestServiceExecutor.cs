/*
 * Keeps one process-wide WCF client in static fields and runs service calls through Execute.
 * Execute reopens the client when it is missing, reads the client's LastErrorCode after the call,
 * and turns any exception into CommunicationWithServerError. After a failure, the broken client is
 * dropped and its session ID is kept, so the next Execute reconnects to the same URI under that
 * session. OnFatalError decides whether FatalErrorEvent fires: failures of periodic calls are
 * tolerated up to a retry limit, and other failures raise it at once.
 */
using System;
using System.ServiceModel;
using MelviRix.Log;
using MelviRix.Message;

namespace MelviRix.TestServer
{
    public class TestServiceExecutor
    {
        /// <summary>
        /// Builds a new client only when none exists or the address changed, closing the client of
        /// the earlier address; returns false when construction throws, leaving client null so the
        /// next Execute reports CannotConnectServer or reopens.
        /// </summary>
        public static bool Open(string uri)
        {
            if (client == null || uri != serverUri)
            {
                Close();
                try
                {
                    client = new TestServiceClient(uri);
                    // serverUri changes only after construction succeeds, so a failed Open to a
                    // new address leaves the earlier URI for Execute's reconnect.
                    serverUri = uri;
                }
                catch (Exception ex)
                {
                    client = null;
                    LogWriter.Instance.WriteToLog(EventLogEntryType.Error,
                        String.Format("TestServiceExecutor.Open failed. Message:{0}", ex.Message));
                }
            }

            return (client != null);
        }

        /// <summary>
        /// Reconnect overload: builds a client bound to an existing session ID and does nothing if
        /// a client exists. It has no try/catch, so a throwing constructor reaches Execute's
        /// handlers.
        /// </summary>
        public static void Open(string uri, Guid sessionID)
        {
            if (client == null)
            {
                client = new TestServiceClient(uri, sessionID);
                serverUri = uri;
            }
        }

        public static ErrorCode Execute(Action<TestServiceClient> act)
        {
            ErrorCode retCode = ErrorCode.None;

            try
            {
                if (client == null)
                {
                    // serverUri stays empty until some Open builds a client, and then act is never
                    // run.
                    if (serverUri.Length > 0)
                    {
                        // 重試時 client 會為 null 且紀錄前次 SessionID, 故重新 Open 時必須給前次 sessionID 否則會導致重複登入
                        Open(serverUri, lastSessionID);
                    }
                    else
                    {
                        retCode = ErrorCode.CannotConnectServer;
                    }
                }

                if (retCode == ErrorCode.None)
                {
                    act(client);
                    // The status comes from the client's LastErrorCode, not from act, so act must
                    // make its call through the client it is given.
                    retCode = client.LastErrorCode;
                }

                if (retCode == ErrorCode.None)
                {
                    // Any successful call clears the count, so only consecutive periodic failures
                    // can reach maxRetryNum.
                    retryNum = 0;
                }
            }
            catch (CommunicationException)
            {
                if (client != null)
                {
                    // Keeping the session ID lets the next Execute call Open(serverUri,
                    // lastSessionID) instead of logging in again.
                    lastSessionID = client.SessionID;
                    client.Abort();
                }

                client = null;
                retCode = ErrorCode.CommunicationWithServerError;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error,
                    String.Format("WCF communication error happened. Retry num is {0}", retryNum));
                OnFatalError(act.Method.Name);
            }
            catch (TimeoutException)
            {
                if (client != null)
                {
                    lastSessionID = client.SessionID;
                    client.Abort();
                }

                client = null;
                retCode = ErrorCode.CommunicationWithServerError;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error,
                    String.Format("WCF timeout happened. Retry num is {0}", retryNum));
                OnFatalError(act.Method.Name);
            }
            catch (Exception e)
            {
                // Any other exception, including one thrown by act's own code, also drops the
                // client and is reported as a communication error.
                if (client != null)
                {
                    lastSessionID = client.SessionID;
                }

                client = null;
                retCode = ErrorCode.CommunicationWithServerError;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error,
                    String.Format("{0}. Retry num is {1}", e.Message, retryNum));
                OnFatalError(act.Method.Name);
            }

            return retCode;
        }

        /// <summary>
        /// The client is null afterwards on every path; serverUri and lastSessionID are left as
        /// they are.
        /// </summary>
        public static void Close()
        {
            try
            {
                if (client != null)
                {
                    client.Close();
                }

                client = null;
            }
            catch (CommunicationException)
            {
                client.Abort();
                client = null;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error,
                    "WCF communication error happened.");
            }
            catch (TimeoutException)
            {
                client.Abort();
                client = null;
                LogWriter.Instance.WriteToLog(EventLogEntryType.Error,
                    "WCF timeout happened.");
            }
            catch (Exception e)
            {
                client = null;
                LogWriter.Instance.WriteToLog(e);
            }
        }

        #region 用於WCF錯誤時的反應處理
        /// <summary>
        /// With maxRetryNum 3, a periodic failure raises the count to 1, then 2, without the event;
        /// the third failure reaches 3, fires FatalErrorEvent and resets the count to 0. A
        /// non-periodic failure fires at once and leaves the count alone.
        /// </summary>
        private static void OnFatalError(string actionName = "")
        {
            bool triggerFatalErrorEvent = true;

            if (IsPeriodicAction(actionName))
            {
                retryNum++;
                triggerFatalErrorEvent = retryNum >= maxRetryNum;

                if (triggerFatalErrorEvent)
                {
                    retryNum = 0;
                }
            }

            if (triggerFatalErrorEvent && FatalErrorEvent != null)
            {
                FatalErrorEvent(null, null);
            }
        }

        /// <summary>
        /// Uses substring matching against the delegate's method name, so any name containing one
        /// of the bracketed entries counts as periodic.
        /// </summary>
        private static bool IsPeriodicAction(string actionName)
        {
            bool isPeriodicAction = false;

            foreach (var name in periodicActions)
            {
                if (actionName.Contains(name))
                {
                    isPeriodicAction = true;
                    break;
                }
            }
            return isPeriodicAction;
        }

        #endregion

        private static TestServiceClient client = null;
        private static string serverUri = "";
        /// <summary>
        /// Stays Guid.Empty until a failure records a client's session ID.
        /// </summary>
        private static Guid lastSessionID = Guid.Empty;

        private static int retryNum = 0;
        private static int maxRetryNum = 3;
        /// <summary>
        /// Raised with a null sender and null event args.
        /// </summary>
        public static EventHandler FatalErrorEvent = null;
        private static string[] periodicActions = new string[] { "<GetTestData>", "<GetTestMark>", "<UpdateTestStatus>", "<UpdateTestAlarm>", "<UpdateDeviceStatusList>", "<UpdateServerStatus>", "<GetInstantMessage>" };
    }
}
