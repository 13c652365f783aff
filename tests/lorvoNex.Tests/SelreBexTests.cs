/*
 * A class fixture starts one PinServer for all tests. Each test rewrites draraTraSUNDLL.dta before
 * calling SelreBex, then checks return codes, the server's replies or the file's updated counters.
 * Parallel runs are disabled because every test shares that one file and the server's in-memory
 * stock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using selreBex.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace selreBex.Tests
{
    // Calls SelreBex as the point-of-sale program does, with draraTraSUNDLL.dta in the test's
    // base directory and the stand-in PIN server on free localhost ports.
    public class SelreBexTests : IClassFixture<SelreBexTests.Server>
    {
        public class Server : IDisposable
        {
            public int iPrimary = FreePort();
            public int iBackup = FreePort();
            PinServer m_server;

            public Server()
            {
                string strAccounts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-accounts.txt");
                // low_stock starts with 2 PINs. Its '&' and '+' only survive if the library
                // escapes them, since the server compares the decoded query value.
                File.WriteAllLines(strAccounts, new string[] { "pos_customer pos_password 1000", "bradevio_customer bradevio_password 1000", "low_stock low&pass+word 2" });
                m_server = new PinServer(strAccounts, "http://localhost:" + iPrimary + "/", "http://localhost:" + iBackup + "/");
                m_server.Start();
            }

            public void Dispose()
            {
                m_server.Stop();
            }
        }

        static readonly string Dta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "draraTraSUNDLL.dta");
        Server m_server;

        public SelreBexTests(Server server)
        {
            m_server = server;
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped at once so the
            // PinServer can bind it, or so nothing listens there in the backup test.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return iPort;
        }

        // the account of the shipped .dta on the stand-in, no expiry check; "Key=" leaves a key out
        void WriteDta(params string[] strOverrides)
        {
            List<string> lines = new List<string> { "[Settings]", "Cust_ID=pos_customer", "Cust_Pass=pos_password",
                "Bradevio_Cust_ID=bradevio_customer", "Bradevio_Cust_Pass=bradevio_password",
                "RequestURL=http://localhost:" + m_server.iPrimary, "BackupURL=http://localhost:" + m_server.iBackup, "ExpCount=1", "ModCount=1000" };
            foreach (string strOverride in strOverrides)
            {
                // Keys are matched at the line start, so Cust_ID= leaves Bradevio_Cust_ID alone. A
                // replacement is appended at the end, still inside the single [Settings] section.
                lines.RemoveAll(strLine => strLine.StartsWith(strOverride.Split('=')[0] + "="));
                if (!strOverride.EndsWith("=")) { lines.Add(strOverride); }
            }
            File.WriteAllLines(Dta, lines);
        }

        [Fact]
        public void VersionAndPathDescribeTheHostProcess()
        {
            Assert.Equal(Environment.Is64BitProcess ? " x64 " : " x32", SelreBex.Get_Version());
            Assert.Equal(Environment.CurrentDirectory, SelreBex.Get_Path());
        }

        [Fact]
        public void MissingOrWrongAccountIsRefused()
        {
            WriteDta("Cust_ID=");
            // A missing Cust_ID gives -180 and a missing Cust_Pass gives -181. A wrong password
            // reaches the server, and its 401 comes back negated.
            Assert.Equal(-180, SelreBex.Get_draraTra_UserPIN(3));
            WriteDta("Cust_Pass=");
            Assert.Equal(-181, SelreBex.Get_draraTra_UserPIN(3));
            WriteDta();
            Assert.Equal(-401, SelreBex.GetSunResultUPS("pos_customer", "wrong", 3));
        }

        [Fact]
        public void EachPinCallGetsANewSixDigitPin()
        {
            WriteDta();
            int[] iPINs = { SelreBex.Get_draraTra_UserPIN(3), SelreBex.Get_draraTra_UserPIN(3),
                SelreBex.GetSunResultUPS("pos_customer", "pos_password", 3), SelreBex.SunResult(1, 1, 3, new char[20]), SelreBex.Get_Bradevio_PIN(3) };
            foreach (int iPIN in iPINs)
            {
                // Each entry point, including Get_Bradevio_PIN on the second account, must yield a
                // six-digit PIN. The server's m_issued set makes any two of them differ.
                Assert.InRange(iPIN, 100000, 999999);
            }
            Assert.NotEqual(iPINs[0], iPINs[1]);
        }

        [Fact]
        public void SoldOutOnceTheStockIsUsedUp()
        {
            WriteDta("Cust_ID=low_stock", "Cust_Pass=low&pass+word"); // sent escaped
            // Two PIN calls use up low_stock's 2, after which soldout.php answers 1 and index.php
            // 410, returned as -410. The stock is not restored during the run.
            Assert.Equal(0, SelreBex.Check_SoldOut_Condition(1, 1, 3));
            SelreBex.Get_draraTra_UserPIN(3);
            SelreBex.Get_draraTra_UserPIN(3);
            Assert.Equal(1, SelreBex.Check_SoldOut_Condition(1, 1, 3));
            Assert.Equal(-410, SelreBex.Get_draraTra_UserPIN(3));
        }

        [Fact]
        public void BackupServerAnswersWhenThePrimaryIsDown()
        {
            // FreePort's port has no listener, so the PIN can only come from BackupURL.
            WriteDta("RequestURL=http://localhost:" + FreePort());
            Assert.InRange(SelreBex.Get_draraTra_UserPIN(3), 100000, 999999);
        }

        [Fact]
        public void ExpiryIsCheckedWhenExpCountIsAMultipleOfModCount()
        {
            // Trace: the first call reads ExpCount 4, not a multiple of 5, and just stores 5. The
            // second reads 5, queries expiry.php, writes WarnCount=-1 and stores 6.
            WriteDta("ExpCount=4", "ModCount=5");
            File.WriteAllText(Dta, File.ReadAllText(Dta).Replace("[Settings]", "[settings]")); // sections match whatever their case
            SelreBex.Get_draraTra_UserPIN(3);
            Assert.Contains("ExpCount=5", File.ReadAllLines(Dta));
            Assert.DoesNotContain("WarnCount", File.ReadAllText(Dta));

            SelreBex.Get_draraTra_UserPIN(3);
            string[] strLines = File.ReadAllLines(Dta);
            Assert.Contains("ExpCount=6", strLines);
            Assert.Contains("WarnCount=-1", strLines); // the stand-in's account expired yesterday
            // A single header shows the writes went into the lower-case section rather than a new
            // [Settings].
            Assert.Single(strLines, strLine => strLine.StartsWith("["));
        }

        [Fact]
        public void LogBesideTheDllHoldsTheRequest()
        {
            string strLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "draraTraSUNDLL.log");
            // Deleting first means the text checked can only come from this test's call.
            File.Delete(strLog);
            WriteDta("Log=TRUE");
            SelreBex.Get_draraTra_UserPIN(3);
            Assert.Contains("Making WebRequest for PIN", File.ReadAllText(strLog));
        }
    }
}
