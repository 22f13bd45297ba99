// Stand-in for the oXRS232 serial-line library: the exchange and its serial line are a device that
// isn't here. Only the members that Engine uses. Open() opens the file named "COM" + Port in the
// working folder as a plain stream (here a pty link made by socat); a reader thread keeps what
// arrives until Read takes it. Line settings, DTR and RTS are kept and do nothing more.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace oXRS232
{
    public class Rs232
    {
        public enum DataParity { Parity_None = 0, Parity_Odd = 1, Parity_Even = 2, Parity_Mark = 3, Parity_Space = 4 }
        public enum DataStopBit { StopBit_1 = 1, StopBit_2 = 2 }
        [Flags]
        public enum EventMasks { EV_RXCHAR = 1 }

        public delegate void CommEventHandler(Rs232 source, EventMasks Mask);
        public event CommEventHandler CommEvent;

        public int Port = 1;
        public int BaudRate = 9600;
        public int DataBit = 8;
        public DataParity Parity = DataParity.Parity_None;
        public DataStopBit StopBit = DataStopBit.StopBit_1;
        public int Timeout;
        public int BufferSize = 1024;
        public bool Rts;
        public bool Dtr;

        private FileStream m_Stream;
        private MemoryStream m_Received = new MemoryStream();
        private bool m_EventsEnabled = true;
        private string m_InputStreamString = string.Empty;

        public void Open()
        {
            m_Stream = new FileStream("COM" + Port, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            m_EventsEnabled = true;
            Thread reader = new Thread(new ThreadStart(OnReader));
            reader.IsBackground = true;
            reader.Start();
        }

        public void Close()
        {
            FileStream stream = m_Stream;
            m_Stream = null;
            if (stream != null)
                stream.Close();
        }

        public bool IsOpen
        {
            get { return m_Stream != null; }
        }

        public void DisableEvents()
        {
            m_EventsEnabled = false;
        }

        /// <summary>
        /// How many received bytes are waiting to be read.
        /// </summary>
        public int InBufferCount
        {
            get { lock (m_Received) { return (int)m_Received.Length; } }
        }

        /// <summary>
        /// Takes up to count waiting bytes into InputStreamString and returns how many were taken.
        /// </summary>
        public int Read(int count)
        {
            lock (m_Received)
            {
                byte[] waiting = m_Received.ToArray();
                count = Math.Min(count, waiting.Length);
                m_InputStreamString = Encoding.ASCII.GetString(waiting, 0, count);
                m_Received.SetLength(0);
                m_Received.Write(waiting, count, waiting.Length - count);
                return count;
            }
        }

        public string InputStreamString
        {
            get { return m_InputStreamString; }
        }

        private void OnReader()
        {
            FileStream stream = m_Stream;
            byte[] buffer = new byte[BufferSize];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (m_Received)
                    {
                        m_Received.Write(buffer, 0, n);
                    }
                    if (m_EventsEnabled && CommEvent != null)
                        CommEvent(this, EventMasks.EV_RXCHAR);
                }
            }
            catch (Exception)
            {
                // The port was closed under the read.
            }
        }
    }
}
