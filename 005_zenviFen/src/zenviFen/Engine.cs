/*
 * Collects records sent by an exchange over a serial port and writes them to a database. A timer
 * signals a read thread every 750 ms, and that thread reads whatever bytes the port holds and
 * queues the text on a CQueuer. The queuer's worker thread joins the chunks into newline-separated
 * lines, parses each with CentralaParser and inserts it through Database. Start brings up the
 * queuer, the read thread, the port, the database and then the parser and timer, and Stop takes
 * them down in roughly the reverse order.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using Pixel.Queuer;
using System.Windows.Forms;
using oXRS232;


namespace zenviFen
{
    public class Engine : IDisposable
    {
        #region Data

        private Rs232 m_RS232 = null;
        private Database m_Database = null;
        private CQueuer m_Qeuer = null;

        private Thread m_ReadThread = null;
        private AutoResetEvent m_ReadEvent = null;
        private AutoResetEvent m_StopEvent = null;
        /// <summary>
        /// The timer only sets m_ReadEvent, and the read itself happens on m_ReadThread, so reads
        /// never overlap. Because the event is auto-reset, ticks that arrive during a read collapse
        /// into one wake.
        /// </summary>
        private System.Threading.Timer m_ReadTimer = null;

        public event OnReciveHendler OnReaciveData;

        private int COM_PORT = 1;
        private int BAUND_RATE = 9600;
        private int TIME_OUT = 1500;
        private int DATA_BIT = 8;
	    /// <summary>
	    /// Holds the partial line carried between queued chunks. Only m_Qeuer_OnQue reads or writes
	    /// it, on the queuer's single worker, so it needs no lock.
	    /// </summary>
	    private string m_RecivedString = string.Empty;
        private CentralaParser m_CentralaParser = null;

        #endregion


        #region Construction

        public Engine()
        {
            m_RS232 = new Rs232();
            m_Database = new Database();
            m_Qeuer  = new CQueuer(ThreadPriority.Normal,"DB_WRITER_THREAD");
            m_Qeuer.OnQue+=new QueuerEventHandler(m_Qeuer_OnQue);
        }
 
        #endregion

        #region Methoads

        #region Public

            /// <summary>
            /// Only drops references. It neither stops the threads nor closes the port or the
            /// database, so Stop has to run first.
            /// </summary>
            public void Dispose()
            {
                m_RS232 = null;
                m_Database = null;
                m_Qeuer = null;
            }

            public void Start()
            {
                try
                {
                    // The queuer starts first because AddQue drops data while its worker does not
                    // exist.
                    m_Qeuer.Start();

                    m_ReadThread = new Thread(new ThreadStart(this.OnReadThread));
                    m_StopEvent = new AutoResetEvent(false);
                    m_ReadEvent = new AutoResetEvent(false);
                    // Both events are created before the thread starts because OnReadThread copies
                    // them into its wait array once, at entry. Until the timer exists, nothing
                    // sets m_ReadEvent, so the thread idles while the port is opened.
                    m_ReadThread.Start();


                    zenviFen.Config.Configuration.CurentConfiguration.ReadServiceConfig();
                    m_RS232.BaudRate = zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.BoundRate;
                    m_RS232.DataBit = zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.DataBit;
                  
                    // Parity and StopBit are cast from configured numbers to the library's enums,
                    // so the configured values must match those enums' numbering.
                    m_RS232.Parity = (oXRS232.Rs232.DataParity)zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.Parity;
                    m_RS232.StopBit = (oXRS232.Rs232.DataStopBit)zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.StopBit;
                    m_RS232.Port = zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.Port;
                    m_RS232.Timeout = TIME_OUT;
                    m_RS232.BufferSize = 1024;
                    m_RS232.Open();
                    m_RS232.Rts = true;
                    m_RS232.Dtr = true;


                }
                catch (Exception ex)
                {
                    // Each block writes the error to the event log under the app domain's friendly
                    // name and rethrows, so a failing step ends Start. Parts that were already
                    // started stay up until Stop runs.
                    System.Diagnostics.EventLog.WriteEntry(AppDomain.CurrentDomain.FriendlyName, ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    throw ex;
                }
                try
                {
                    m_Database.Open();


                }
                catch (Exception ex)
                {
                    System.Diagnostics.EventLog.WriteEntry(AppDomain.CurrentDomain.FriendlyName, ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    throw ex;
                }
                try
                {

                    // The parser is built from the configured exchange type.
                    m_CentralaParser = new CentralaParser(zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.Centrala);
                    // Polls the port every 750 ms, with the first tick after 750 ms. Polling starts
                    // only now that the port, the database and the parser are ready; what the
                    // exchange sent before waits in the port.
                    m_ReadTimer = new System.Threading.Timer(new TimerCallback(this.OnReadTimer), this, 750, 750);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.EventLog.WriteEntry(AppDomain.CurrentDomain.FriendlyName, ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    throw ex;
                }
            }

            public void Stop()
            {
                try
                {
                    // The timer is disposed first so no new tick signals a thread that is shutting
                    // down. Join waits at most 500 ms, and the read thread is not aborted.
                    if (m_ReadTimer != null)
                        m_ReadTimer.Dispose();
                    if (m_StopEvent != null)
                    {
                        m_StopEvent.Set();
                    }
                    if (m_ReadThread != null)
                    {
                        m_ReadThread.Join(500);
                    }
                    m_ReadThread = null;
                    m_ReadEvent = null;
                    m_StopEvent = null;
                    m_ReadTimer = null;
                    // The port and the database are closed only if they are open, so Stop also
                    // works after a partial Start.
                    if ((m_RS232 != null) && (m_RS232.IsOpen))
                    {
                        m_RS232.DisableEvents();
                        m_RS232.Close();
                        m_RS232.CommEvent -= new Rs232.CommEventHandler(this.m_RS232_CommEvent);
                    }
                    if ((m_Database != null) && (m_Database.isOpen))
                        m_Database.Close();
                    if (m_Qeuer != null)
                    {
                        // The queuer stops last and discards chunks it has not yet delivered.
                        // m_RecivedString is not cleared, so a later Start continues from any
                        // partial line it holds.
                        m_Qeuer.Stop();
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown in a message box and not rethrown, and the steps after the
                    // failing one are skipped.
                    MessageBox.Show(ex.ToString());
                }
            }

        #endregion

        #region Method-Handlers
            void m_RS232_CommEvent(Rs232 source, Rs232.EventMasks Mask)
            {
                try
                {
                    // Tests only the EV_RXCHAR bit, so a mask that also carries other events still
                    // queues the input.
                    if (((int)Mask & (int)Rs232.EventMasks.EV_RXCHAR) > 0)
                    {
                            m_Qeuer.AddQue(source.InputStreamString);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }

            /// <summary>
            /// Runs on the DB_WRITER_THREAD worker once per queued chunk, in arrival order.
            /// </summary>
            void m_Qeuer_OnQue(object source, QueuerEventArgs args)
            {
                try
                {
                    // A non-string item makes the as cast yield null, and appending null adds
                    // nothing.
                    m_RecivedString += args.Que as string;
	
	                // Every piece before the last is a complete line. The last piece is kept as a
	                // partial line unless it ends with the two characters backslash and n.
	                // Example: buffer "A", newline, "B" stores "A" and keeps "B". A following
	                // chunk "C", newline, makes "BC" stored and an empty piece kept. Empty pieces,
	                // as from two newlines in a row, are passed on too and fail into the event log.
	                string[] lines = m_RecivedString.Split('\n');
	                // With no newline yet, the buffer keeps growing: chunks "AB" then "CD" leave
	                // "ABCD" pending.
	                if(lines.Length == 1)
	                {
		                if(lines[0].EndsWith("\\n"))
		                {
			                InsertRowParser(lines[0]);
			                m_RecivedString = string.Empty;
		                }
	                }
	                else
	                {
		                int idx = 0;
		                for(; idx<lines.Length-1;idx++)
		                {
			                InsertRowParser(lines[idx]);
		                }

		                if(lines[idx].EndsWith("\\n"))
		                {
			                InsertRowParser(lines[idx]);
			                m_RecivedString = string.Empty;
		                }
		                else
		                {
			                m_RecivedString = lines[idx];
		                }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        #endregion

        #region Man-Function

            /// <summary>
            /// Parses a fixed-column record without the configured parser. Month, day and two-digit
            /// year sit at columns 0, 3 and 6, the dialled number at 26 to 62, the duration at 63
            /// to 71 and the code at 74 to 77. A line shorter than 78 characters makes Substring
            /// throw, and like any parse or insert error, the line is dropped without logging.
            /// </summary>
            public void InsertRow(string line)
            {
                string ext1 = string.Empty;
                string time = string.Empty;
                string ext = string.Empty;
                string co = string.Empty;
                string dial_no = string.Empty;
                string duration = string.Empty;
                string code = string.Empty;
                try
                {
                    int month = Int32.Parse(line.Substring(0, 2).Trim());
                    int day = Int32.Parse(line.Substring(3, 2).Trim());
                    int year = Int32.Parse(line.Substring(6, 2).Trim());
                    // The two-digit year is added to 2000, so years fall from 2000 to 2099. An
                    // out-of-range month or day throws here.
                    DateTime dt = new DateTime(2000 + year, month, day);
                    ext1 = line.Substring(9, 1).Trim();
                    time = line.Substring(10, 7).Trim();
                    ext = line.Substring(18, 3).Trim();
                    co = line.Substring(21, 4).Trim();
                    dial_no = line.Substring(26, 37).Trim();
                    duration = line.Substring(63, 9).Trim();
                    code = line.Substring(74, 4).Trim();
                    m_Database.InsertRow(dt, ext1, time, ext, co, dial_no, duration, code);
                }
                catch (Exception)
                {

                }
            }

        public void InsertRowParser(string line)
        {
            try
            {
                // Any failure, whether in parsing or in the database insert, drops this line and
                // writes it with the error to the event log.
                CParseObj obj = this.m_CentralaParser.ParseEx(line);
                
                // obj.Date has to follow the same layout: two-digit month, separator, two-digit
                // day, separator, two-digit year.
                int month = Int32.Parse(obj.Date.Substring(0, 2).Trim());
                int day = Int32.Parse(obj.Date.Substring(3, 2).Trim());
                int year = Int32.Parse(obj.Date.Substring(6, 2).Trim());

                DateTime dt = new DateTime(2000 + year, month, day);
                
                m_Database.InsertRow( dt, obj.Ext1, obj.Time, obj.EXT, obj.CO, obj.DIALNUMBER, obj.DURATION, obj.CODE);
              
            }
            catch (Exception ex)
            {
                System.Diagnostics.EventLog.WriteEntry(AppDomain.CurrentDomain.FriendlyName, line + Environment.NewLine + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }

        }
        #endregion

        #region Thread Function
            private void OnReadThread()
            {
                // The array is filled once from the fields, so Stop clearing them later does not
                // reach a running wait. Stop is at index 0, and WaitAny reports the lowest
                // signalled index, so a pending stop beats a pending read.
                AutoResetEvent[] evnts = new AutoResetEvent[2];
                evnts[0] = m_StopEvent;
                evnts[1] = m_ReadEvent;
                while (true)
                {
                    int signalled = WaitHandle.WaitAny(evnts);
                    if (signalled == 0)
                    {
                        break;
                    }

                    // Errors are swallowed so one failed read does not end the thread, and the
                    // next tick tries again.
                    try
                    {
                        if ((m_RS232 != null) && (m_RS232.IsOpen))
                        {
                            // Reads exactly the bytes buffered at this moment and then queues the
                            // text the port object exposes. An empty buffer queues nothing.
                            int nLen = m_RS232.InBufferCount;

                            if (nLen > 0)
                            {
                                m_RS232.Read(nLen);
                                m_Qeuer.AddQue(m_RS232.InputStreamString);
                            }
                            else if (zenviFen.Config.Configuration.CurentConfiguration.ServiceConfig.SendDTR)
                            {
                                // With an empty buffer and SendDTR set, DTR is raised again on
                                // every idle tick.
                                m_RS232.Dtr = true;
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }

                }

            }

            private void OnReadTimer(object obj)
            {
                // A tick can still run after Stop has cleared the event, hence the null check on a
                // copy that Stop can't clear in between.
                AutoResetEvent readEvent = m_ReadEvent;
                if (readEvent != null)
                {
                    readEvent.Set();
                }
            }
        #endregion

        #endregion

    }
}
