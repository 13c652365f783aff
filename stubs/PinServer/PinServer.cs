// Stand-in for the vendor's PIN server, which can't be had here. It answers the library's
// GET requests from the accounts in accounts.txt (one "cust_id cust_pass stock" a line):
// /index.php a new six-digit PIN while stock lasts, /soldout.php 1 or 0, and /expiry.php,
// standing in for the licence side, always yesterday's date. Stock is kept in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace selreBex.Stubs
{
    public class PinServer
    {
        HttpListener m_listener = new HttpListener();
        Dictionary<string, string> m_passwords = new Dictionary<string, string>();
        Dictionary<string, int> m_stock = new Dictionary<string, int>();
        HashSet<int> m_issued = new HashSet<int>();
        Random m_random = new Random();

        public PinServer(string strAccountsPath, params string[] strPrefixes)
        {
            foreach (string strLine in File.ReadAllLines(strAccountsPath))
            {
                string[] strParts = strLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (strParts.Length == 3)
                {
                    m_passwords[strParts[0]] = strParts[1];
                    m_stock[strParts[0]] = Int32.Parse(strParts[2]);
                }
            }
            foreach (string strPrefix in strPrefixes)
            {
                m_listener.Prefixes.Add(strPrefix);
            }
        }

        public void Start()
        {
            m_listener.Start();
            Thread thrServe = new Thread(Serve);
            thrServe.IsBackground = true;
            thrServe.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                string strBody;
                ctx.Response.StatusCode = Answer(ctx.Request, out strBody);
                Console.WriteLine(ctx.Request.Url.PathAndQuery + " -> " + ctx.Response.StatusCode + " " + strBody);
                byte[] bBody = Encoding.ASCII.GetBytes(strBody);
                ctx.Response.OutputStream.Write(bBody, 0, bBody.Length);
                ctx.Response.Close();
            }
        }

        int Answer(HttpListenerRequest request, out string strBody)
        {
            strBody = "";
            string strCust_ID = request.QueryString["cust_id"] ?? "";
            string strCust_Pass;
            if (!m_passwords.TryGetValue(strCust_ID, out strCust_Pass) || strCust_Pass != request.QueryString["cust_pass"])
            {
                return 401;
            }
            switch (request.Url.AbsolutePath)
            {
                case "/index.php":
                    int iSize;
                    if (!Int32.TryParse(request.QueryString["size"], out iSize)) { return 400; }
                    if (m_stock[strCust_ID] <= 0) { return 410; }
                    m_stock[strCust_ID]--;
                    int iPIN;
                    do { iPIN = m_random.Next(100000, 1000000); } while (!m_issued.Add(iPIN));
                    strBody = iPIN.ToString();
                    return 200;
                case "/soldout.php":
                    strBody = (m_stock[strCust_ID] <= 0) ? "1" : "0";
                    return 200;
                case "/expiry.php":
                    strBody = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
                    return 200;
            }
            return 404;
        }

        public static void Main(string[] args)
        {
            string[] strPrefixes = (args.Length > 0) ? args : new string[] { "http://localhost:8080/", "http://localhost:8081/" };
            PinServer server = new PinServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt"), strPrefixes);
            server.Start();
            Console.WriteLine("PIN server stand-in listening on " + String.Join(" ", strPrefixes) + " - Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
