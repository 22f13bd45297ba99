/*
 * Runs the service's engine against a virtual serial line. socat joins two pseudo-terminals; the
 * engine reads COM9 while the test writes exchange records into EXCHANGE9. Each test then polls a
 * fresh database until the expected number of calls is stored. Records are built in the
 * fixed-width layout the parser expects, and the parser and the database-writer queue are also
 * tested on their own.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Pixel.Queuer;
using zenviFen.Config;
using Xunit;

namespace zenviFen.Tests
{
    /// <summary>
    /// The service's engine on a socat pty: COM9 in the working folder is its serial port, and what
    /// is written into EXCHANGE9 is the exchange's output.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// A record in Parser.xml's fixed-width layout.
        /// </summary>
        static string Record(string date, string ext1, string time, string ext, string co, string number, string duration, string code)
        {
            // The widths put the date in columns 0-8, the mark in 9, the time in 10-17, the
            // extension in 18-22, the trunk in 23-25, the number in 26-63 and the duration in
            // 64-73, with the code after.
            return date.PadRight(9) + ext1.PadRight(1) + time.PadRight(8) + ext.PadRight(5) + co.PadRight(3) + number.PadRight(38) + duration.PadRight(10) + code;
        }

        static DataTable RunEngine(Action<Engine, FileStream> use, int rows)
        {
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=COM9 pty,raw,echo=0,link=EXCHANGE9");
            try
            {
                // Waits up to 50 × 100 ms for both links, then carries on either way.
                for (int i = 0; i < 50 && !(File.Exists("COM9") && File.Exists("EXCHANGE9")); i++)
                    Thread.Sleep(100);
                ServiceConfig config = new ServiceConfig();
                config.Port = 9;
                // The config is written before Start, so the engine comes up on port 9 and stores
                // into this fresh database.
                config.DatabaseFile = TestDb.Create();
                Configuration.CurentConfiguration.WriteServiceConfig(config);

                Engine engine = new Engine();
                engine.Start();
                DataTable table;
                // Opened write-only: the test plays only the exchange's side.
                using (FileStream exchange = new FileStream("EXCHANGE9", FileMode.Open, FileAccess.Write))
                {
                    use(engine, exchange);
                    int waited = 0;
                    // Polls up to about 50 × 200 ms until at least rows calls are stored. It
                    // returns the last query even if fewer arrived, so each test's own counts
                    // decide.
                    while ((table = TestDb.Query(config.DatabaseFile, "SELECT * FROM tblCentralaLog")).Rows.Count < rows && waited++ < 50)
                        Thread.Sleep(200);
                }
                engine.Stop();
                return table;
            }
            finally
            {
                // The links are deleted after socat ends, so the next test starts without stale
                // COM9 or EXCHANGE9 files.
                socat.Kill();
                socat.WaitForExit();
                File.Delete("COM9");
                File.Delete("EXCHANGE9");
            }
        }

        static void Write(FileStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            // Flushing pushes each write to the pty at once, which the split-line test relies on.
            stream.Flush();
        }

        [Fact]
        public void Start_StoresEachParsedCall_AndDropsABadDate()
        {
            // The second record's date cannot be read, so that call is dropped; the third carries
            // the mark x.
            DataTable log = RunEngine((engine, exchange) => Write(exchange,
                Record("03/15/24", "", "10:15AM", " 101", "01", "070123456", "0:01'25", "12") + "\r\n" +
                Record("XX/YY/ZZ", "", "10:20AM", " 102", "01", "070999999", "0:00'05", "1") + "\r\n" +
                Record("03/16/24", "x", "11:02AM", " 102", "02", "02 3112 233", "0:00'09", "3") + "\r\n"), 2);

            Assert.Equal(2, log.Rows.Count);
            // 03/15/24 is read month first, the padded extension is trimmed to 101, and the empty
            // mark stays empty.
            Assert.Equal(new object[] { new DateTime(2024, 3, 15), "", "10:15AM", "101", "01", "070123456", "0:01'25", "12" }, log.Rows[0].ItemArray);
            // The mark x is stored as *, and the spaces inside the number are kept.
            Assert.Equal(new object[] { new DateTime(2024, 3, 16), "*", "11:02AM", "102", "02", "02 3112 233", "0:00'09", "3" }, log.Rows[1].ItemArray);
        }

        [Fact]
        public void ALineSplitAcrossReads_IsJoined()
        {
            string line = Record("03/15/24", "", "10:15AM", " 101", "01", "070123456", "0:01'25", "12") + "\r\n";
            DataTable log = RunEngine((engine, exchange) =>
            {
                // Thirty characters end inside the number field, which starts at 26, so 070123456
                // arrives as 0701 and 23456 in two writes 1.6 seconds apart.
                Write(exchange, line.Substring(0, 30));
                Thread.Sleep(1600);
                Write(exchange, line.Substring(30));
            }, 1);

            Assert.Single(log.Rows);
            Assert.Equal("070123456", log.Rows[0]["DialNumber"]);
        }

        [Fact]
        public void InsertRow_ReadsItsFixedColumns()
        {
            //                     0         1         2         3         4         5         6         7
            //                     0123456789012345678901234567890123456789012345678901234567890123456789012345678
            string line = "12/31/23 *09:45PM 12345678 0038970111222                        0:02'30   77  ";
            // InsertRow is called directly, bypassing the serial line, and the exchange stream
            // goes unused.
            DataTable log = RunEngine((engine, exchange) => engine.InsertRow(line), 1);

            // The expected extension 123 and trunk 4567 are both cut from 12345678 without its
            // last digit, so InsertRow's columns differ from Record's layout.
            Assert.Equal(new object[] { new DateTime(2023, 12, 31), "*", "09:45PM", "123", "4567", "0038970111222", "0:02'30", "77" }, log.Rows[0].ItemArray);
        }

        [Fact]
        public void Parser_AnswersNullForALineThatDoesNotMatch()
        {
            CentralaParser parser = new CentralaParser("Panasonic KXT-308");
            // A record cut short after the extension does not match, and ParseEx gives null rather
            // than a partial call.
            Assert.Null(parser.ParseEx("03/15/24 10:15AM 101"));
        }

        [Fact]
        public void Parser_ForAnExchangeNotInParserXml_KeepsTheBuiltInLayout()
        {
            // This exchange name is expected to be absent from Parser.xml, yet a full record still
            // parses.
            CParseObj call = new CentralaParser("Panasonic KX-T308").ParseEx(Record("03/15/24", "", "10:15AM", " 101", "01", "070123456", "0:01'25", "12"));
            Assert.Equal("070123456", call.DIALNUMBER);
        }

        [Fact]
        public void Queuer_StopEndsAHandlerStillRunningAfterItsWait()
        {
            ManualResetEvent running = new ManualResetEvent(false);
            ManualResetEvent ended = new ManualResetEvent(false);
            CQueuer queuer = new CQueuer(ThreadPriority.Normal, "DB_WRITER_THREAD");
            // The handler signals once it starts, then sleeps much longer than the test waits;
            // ended is set in finally, so it fires however the handler is left.
            queuer.OnQue += delegate
            {
                try { running.Set(); Thread.Sleep(5000); }
                finally { ended.Set(); }
            };
            queuer.Start();
            queuer.AddQue("line");
            // Stop is called only once the handler is running, waiting up to 2 seconds for that.
            running.WaitOne(2000);

            queuer.Stop();

            // Stop must end the handler within a second, long before its 5-second sleep would
            // finish.
            Assert.True(ended.WaitOne(1000));
        }
    }
}
