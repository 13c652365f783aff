using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace selreBex.Tests
{
    // Calls SelreBex as the point-of-sale program does, with draraTraSUNDLL.dta in the test's base directory.
    public class SelreBexTests
    {
        static readonly string Dta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "draraTraSUNDLL.dta");

        // an account with no expiry check; "Key=" leaves a key out
        void WriteDta(params string[] strOverrides)
        {
            List<string> lines = new List<string> { "[Settings]", "Cust_ID=pos_customer", "Cust_Pass=pos_password", "ExpCount=1", "ModCount=1000" };
            foreach (string strOverride in strOverrides)
            {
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
        public void MissingAccountIsRefused()
        {
            WriteDta("Cust_ID=");
            Assert.Equal(-180, SelreBex.Get_draraTra_UserPIN(3));
            WriteDta("Cust_Pass=");
            Assert.Equal(-181, SelreBex.Get_draraTra_UserPIN(3));
        }
    }
}
