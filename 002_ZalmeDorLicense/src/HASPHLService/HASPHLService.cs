/*
 * Checks HASP hardware-key licenses, and reads or applies key update data. isLicense logs in once
 * to the requested feature, then starts a background thread that a timer wakes every 500 ms after
 * a one-second delay. On each wake the thread runs CheckHASP_ID again for every registered feature
 * ID, and on any failure it kills the current process. CheckHASP_ID runs its logins one at a time
 * through a shared Mutex and stores its result in m_isLicense. InitializeService must run before
 * any check, because it creates that Mutex and reads the vendor code that every login uses.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Management;

using Aladdin.HASP;

using ZalmeDor.Core.General;
using ZalmeDor.Core.Services;

namespace ZalmeDor.License.HASPHLService
{
    public class HASPHLService: AbstractService
    {

        #region Constructors

        public HASPHLService() {}
        ~HASPHLService()
        {
            // The finalizer stops the watchdog thread and timer if they were started.
            this.UnloadService();
        }
        #endregion

        #region Overrided
        public override void InitializeService()
        {
            m_isInitialize = true;
            // CheckHASP_ID waits on this Mutex. If a check runs before InitializeService, it fails
            // on the null field, and isLicense catches that and returns false.
            m_Mutex = new Mutex();
            VendorCode.ReadVendorCode();
        }
        public override void UnloadService()
        {
            base.UnloadService();
            // StopCheckHaspThread returns at once when no thread was started, so repeated calls
            // from Dispose and the finalizer are harmless.
            StopCheckHaspThread();
        }
        public override void Dispose()
        {
            base.Dispose();
            StopCheckHaspThread();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true without touching the key when no attribute is given or the attribute does
        /// not request a license. On success the ID is queued for periodic rechecks. An ID
        /// requested twice is added twice, so it is checked twice on each pass.
        /// </summary>
        public bool isLicense(LicenseRequstAtribute licenseReqAtribute)
        {
            if (licenseReqAtribute == null || !licenseReqAtribute.RequestLicense)
            {
                return true;
            }

            bool rez = false;
            try
            {
                rez = this.CheckHASP_ID((int)licenseReqAtribute.HASP_ID);
                if (rez)
                {
                    // The thread starts before the list is used because StartCheckHaspThread
                    // creates m_HASPIDList. Only the first successful call creates them; later
                    // calls reuse them.
                    StartCheckHaspThread();
                    lock (m_HASPIDList)
                    {
                        m_HASPIDList.Add((int)licenseReqAtribute.HASP_ID);
                    }
                }
            }
            catch (Exception)
            {
                rez = false;
            }
            return rez;
        }
        /// <summary>
        /// Logs in to the feature with this program number, refusing remote keys, then logs out
        /// again. The result says only whether the login succeeded. Both isLicense and the watchdog
        /// thread come through here, and the Mutex also guards the shared m_Hasap field.
        /// </summary>
        public bool CheckHASP_ID(int haspID)
        {
            m_Mutex.WaitOne();
            bool rez = false;
            try
            {
                HaspFeature feature = HaspFeature.FromProgNum(haspID);
                feature.SetOptions(FeatureOptions.NotRemote, 0);
                m_Hasap = new Hasp(feature);
                HaspStatus status = m_Hasap.Login(VendorCode.Code);
                if (status == HaspStatus.StatusOk)
                    rez = true;
                else
                    rez = false;
            }
            catch (Exception exs)
            {
                // Any exception, such as a failed feature lookup, leaves the result false.
                rez = false;
            }
            finally
            {
                if (m_Hasap != null && m_Hasap.IsLoggedIn())
                {
                    m_Hasap.Logout();
                }
                m_Hasap = null;
                m_isLicense = rez;
            }
            m_Mutex.ReleaseMutex();
            return m_isLicense;
        }

        /// <summary>
        /// Reads update information (C2V) for the default feature of the attached key. Returns an
        /// empty string if the login or the query fails.
        /// </summary>
        public string Hasap_C2V()
        { 
            string data = string.Empty;
            Hasp _hasp = null;
    	    try
    	    {
      		    _hasp = new Hasp(HaspFeature.ProgNumDefault);
      		    HaspStatus status = _hasp.Login(VendorCode.Code);
                if (status == HaspStatus.StatusOk)
                {
          		    HaspStatus status1 = _hasp.GetSessionInfo(Hasp.UpdateInfo, ref data);
          		    if (status1 != HaspStatus.StatusOk)
            			    data = string.Empty;
      		    }
    	    }
            catch (Exception)
            {
                    data = string.Empty;
            }
    	    finally
    	    {
          	    if (_hasp != null && _hasp.IsLoggedIn())
          	    {
            		    _hasp.Logout();
          	    }
          	    _hasp = null;
    	    }
            return data;
        }

        /// <summary>
        /// On return haspV2C no longer holds the update data; it holds the status name, for example
        /// "StatusOk". If Update throws, haspV2C keeps its input and the method returns false.
        /// </summary>
        public bool Hasap_V2C(ref string haspV2C)
        {
            bool bRet = false;
            string acknowledgeInfo = " ";
            HaspStatus status = HaspStatus.SystemError;
    	    try
    	    {
      		    status = Hasp.Update(haspV2C, ref acknowledgeInfo);
                bRet = (status == HaspStatus.StatusOk);
                haspV2C = status.ToString();
    	    }
            catch (Exception)
            {
                status = HaspStatus.SystemError;
            }
    	    finally 
    	    {
                if (acknowledgeInfo == null)
                        acknowledgeInfo = string.Empty;
    		    string msg = string.Format("STATUS:{0} \n Acknowledge information:\n  {1}", status, acknowledgeInfo);
    	    }
            return bRet;
        }
        /// <summary>
        /// Records each given feature ID in the key's main data file, then returns the C2V. A null
        /// or empty array behaves like the overload without parameters.
        /// </summary>
        public string Hasap_C2V(byte[] featureIDs)
        {
            if (featureIDs == null || featureIDs.Length == 0)
                return Hasap_C2V();

            Int32 _size = 0; // Current file size
            string data = string.Empty;
            Hasp _hasp = null;
            
    	    try
    	    {
      		    _hasp = new Hasp(HaspFeature.ProgNumDefault);
      		    HaspStatus status = _hasp.Login(VendorCode.Code);
                if (status != HaspStatus.StatusOk)
                    return data;

                HaspFile f = _hasp.GetFile(HaspFiles.Main);

                byte writeVal = 0;
                byte notUsedFlag = 255;
                f.FileSize(ref _size);
                byte readVal;
                // For each ID the scan stops if the ID is already present. Otherwise the ID is
                // written into the first byte that holds 0 or 255. If the scan reaches the end of
                // the file first, the ID is not written. FilePos is not reset between IDs, so each
                // search continues from where the previous one stopped.
                foreach(byte ID in featureIDs)
                {
                    readVal = 0;
                    while (f.FilePos != _size)
                    {
                        f.Read(ref readVal);

                        if (ID == readVal)
                            break;

                        if (readVal == writeVal || readVal == notUsedFlag)
                        {
                            f.Write(ID);
                            break;
                        }
                        f.FilePos += 1;
                    }
                } 
                
                // The C2V is read after the writes, so it includes them.
                HaspStatus status1 = _hasp.GetSessionInfo(Hasp.UpdateInfo, ref data);
          		if (status1 != HaspStatus.StatusOk)
       			    data = string.Empty;
    	    }
            catch (Exception)
            {
                data = string.Empty;
            }
    	    finally
    	    {
          	    if (_hasp != null && _hasp.IsLoggedIn())
          	    {
            		    _hasp.Logout();
          	    }
          	    _hasp = null;
    	    }
            return data;
        }

        /// <summary>
        /// Returns true only if a login to the default feature succeeds. That session is logged out
        /// right away.
        /// </summary>
        public bool isKeyPresent()
	    {
            bool bFound = false;
            Hasp hasp = null;
		    try
		    {
                hasp = new Hasp(HaspFeature.ProgNumDefault);
	            HaspStatus rez = hasp.Login(VendorCode.Code);
    	        if (rez == HaspStatus.StatusOk)
    	    	    bFound = true;
            }
            catch (Exception exs)
            {
                bFound = false;
            }
    	    finally
    	    {
                if (hasp != null && hasp.IsLoggedIn())
                {
                    hasp.Logout();
                }
                hasp = null;
    	    }
            return bFound;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Only the first call does any work; later calls keep the existing thread, events and ID
        /// list.
        /// </summary>
        void StartCheckHaspThread()
        {
            if (this.m_CheckHaspThread != null) { return; }
            m_CheckHaspThread = new Thread(CheckHaspThreadEntry);
            m_CheckHaspThread.Priority = ThreadPriority.AboveNormal;
            
            m_CheckHaspThread.Name = "CHECK_HASP_THREAD";
            m_StartEvent = new AutoResetEvent(false);
            m_StopEvent = new AutoResetEvent(false);
            m_HASPIDList = new ArrayList();
            
            m_CheckHaspThread.Start();

            // The timer first fires after one second and then every 500 ms. Each tick sets
            // m_StartEvent, which wakes the thread for one check pass.
            m_RefreshTimer = new Timer(RefreshTimerEntry, this, new TimeSpan(0, 0, 0, 1, 0), new TimeSpan(0, 0, 0, 0, 500));
            
        }
        /// <summary>
        /// The timer is disposed first so no further wake-ups arrive. Then the stop event is set
        /// and the thread gets up to one second to exit before the references are cleared.
        /// m_HASPIDList is kept.
        /// </summary>
        void StopCheckHaspThread()
        {
            if (this.m_CheckHaspThread == null) return;
            try
            {

                if (m_RefreshTimer != null)
                    m_RefreshTimer.Dispose();
                m_RefreshTimer = null;
                m_StopEvent.Set();
                this.m_CheckHaspThread.Join(1000);
                this.m_CheckHaspThread = null;
                this.m_StartEvent = null;
                this.m_StopEvent = null;
            }
            catch (Exception exs)
            {
            }
        }
        /// <summary>
        /// The null test covers ticks that arrive after StopCheckHaspThread has cleared the event.
        /// </summary>
        void RefreshTimerEntry(object sender)
        {
            if (m_StartEvent != null)
                this.m_StartEvent.Set();
        }
        void CheckHaspThreadEntry()
        {
            // The stop event is at index 0 because WaitAny reports the lowest signaled index. When
            // both events are set, stopping wins.
            AutoResetEvent[] events = new AutoResetEvent[2];
            events[0] = m_StopEvent;
            events[1] = m_StartEvent;
            while (true)
            {
                int rez = WaitHandle.WaitAny(events);
                if (rez == 0) { return; }
                // The lock is held for the whole pass, so isLicense waits to add a new ID until
                // the pass ends.
                lock (m_HASPIDList)
                {
                    foreach (int haspID in m_HASPIDList)
                    {
                        bool isSuccess = false;
                        try
                        {
                            isSuccess = this.CheckHASP_ID(haspID);
                           
                        }
                        catch (Exception exsx)
                        {
                            isSuccess = false;
                        }
                        finally
                        {
                            // After a failed recheck, the code calls API.BlockInput(true) and
                            // throws to reach the catch. The catch calls API.BlockInput(false) and
                            // kills the current process.
                            if (!isSuccess)
                            {
                                try
                                {
                                    API.BlockInput(true);
                                    throw new Exception("Kill the curent Pocess ;)");
                                }
                                catch (Exception exs)
                                {
                                    API.BlockInput(false);
                                    Process.GetCurrentProcess().Kill();
                                }
                                finally
                                {
                                    API.BlockInput(false);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region private fields
        /// <summary>
        /// This handle is set and cleared only inside CheckHASP_ID, while m_Mutex is held.
        /// </summary>
        private Hasp m_Hasap;
        private Mutex m_Mutex;
        /// <summary>
        /// Holds the result of the latest CheckHASP_ID call from any thread.
        /// </summary>
        private bool m_isLicense;
        private Thread m_CheckHaspThread;
        private Timer m_RefreshTimer;
        /// <summary>
        /// Lists the feature IDs checked on each pass, and is also the lock object shared by
        /// isLicense and the thread.
        /// </summary>
        private ArrayList m_HASPIDList;
        private AutoResetEvent m_StartEvent;
        private AutoResetEvent m_StopEvent;
        #endregion private fields
    }
}
