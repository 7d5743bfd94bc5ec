/*
 * Drives the real window end to end against a local HTTP server run as python3 wenku.py on port
 * 8089. Setting it as the default proxy makes the wenku.baidu.com addresses reach it. Each test
 * types an address, clicks, pumps Windows messages until the run ends, then checks the grid
 * status, saved files and tklist.ini.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace HotWater.Tests
{
    /// <summary>
    /// Each test starts the Wenku stand-in, gives the window an address as a user would and checks
    /// what it saved.
    /// </summary>
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// Four levels up from the test binaries' folder, where wenku.py and the expected page
        /// texts under docs sit.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own server process and
        /// window, ended in Dispose.
        /// </summary>
        readonly Process wenku = Process.Start(new ProcessStartInfo("python3", "wenku.py 8089") { WorkingDirectory = Stubs, UseShellExecute = false });
        readonly frmMain form = new frmMain();

        public DownloadTests()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8089");
            // Polls at most 100 times, 100 ms apart, about 10 seconds, for the server to accept
            // connections.
            for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
            // Empties download so files and tklist.ini from an earlier test can't satisfy this
            // test's checks.
            Global.Clear(Saved(""));
            form.Show();
        }

        public void Dispose()
        {
            form.Close();
            wenku.Kill();
        }

        static bool Listening()
        {
            try
            {
                new TcpClient("127.0.0.1", 8089).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        string Saved(string name)
        {
            return Path.Combine(form.path_abs, "download", name);
        }

        /// <summary>
        /// A missing tklist.ini reads as empty, which Download treats as not yet logged.
        /// </summary>
        string TkList()
        {
            try
            {
                return File.ReadAllText(Saved("tklist.ini"), Global._FILE_ENCODING.CN);
            }
            catch (IOException)
            {
                return "";
            }
        }

        /// <summary>
        /// Types the document's address, clicks, and pumps events until the button is free and the
        /// download has failed or is logged in tklist.ini; returns the row's status.
        /// </summary>
        string Download(string id, bool savetxt = false)
        {
            string url = "http://wenku.baidu.com/view/" + id + ".html";
            form.Controls.OfType<TextBox>().Single().Text = url;
            form.Controls.OfType<CheckBox>().Single().Checked = savetxt;
            Button button = form.Controls.OfType<Button>().Single();
            DataGridView grid = form.Controls.OfType<DataGridView>().Single();
            button.PerformClick();
            DateTime end = DateTime.Now.AddSeconds(60);
            // Waits for the button to be free and for a final sign, a failure status or the
            // address in tklist.ini; DoEvents runs the worker's Invoke calls, which otherwise
            // block it.
            while (!(button.Enabled && ((string)grid[2, 0].Value == Global._WORK_STATUS_INFO.DOWN_ERROR || TkList().Contains(url))))
            {
                // Fails with the current status after 60 seconds instead of hanging.
                Assert.True(DateTime.Now < end, "download of " + id + " did not end: " + grid[2, 0].Value);
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Only row 0 is read, since RowCountTemp stays 0.
            return (string)grid[2, 0].Value;
        }

        [Fact]
        public void TxtDocumentIsSavedAsText()
        {
            Assert.Equal(Global._WORK_STATUS_INFO.SUCCESS, Download("txt6"));
            Assert.Equal(File.ReadAllText(Path.Combine(Stubs, "docs/txt6/pages.txt")), File.ReadAllText(Saved("数据结构复习提纲.txt"), Global._FILE_ENCODING.CN));
            // Each successful download adds one line: name, status, an RN of 5 and the address,
            // ended by a carriage return.
            Assert.Equal("数据结构复习提纲 下载成功 5 http://wenku.baidu.com/view/txt6.html\r", TkList());
            Assert.Empty(Directory.GetFiles(Path.Combine(form.path_abs, "temp")));
        }

        [Fact]
        public void PageDocumentIsSavedAsPdfInPageOrder()
        {
            Assert.Equal(Global._WORK_STATUS_INFO.SUCCESS, Download("ppt6"));
            PdfDocument pdf = PdfReader.Open(Saved("春季营销方案.pdf"), PdfDocumentOpenMode.Import);
            // The sample's page JPEGs grow 20 pixels wider from page to page.
            Assert.Equal(new double[] { 220, 240, 260, 280, 300, 320 }, pdf.Pages.Cast<PdfPage>().Select(p => Math.Round(p.Width.Point)));
            Assert.Empty(Directory.GetFiles(Path.Combine(form.path_abs, "temp")));
            // Without the 保存文本 box no text file is written for a page document.
            Assert.False(File.Exists(Saved("春季营销方案.txt")));
        }

        [Fact]
        public void PageListDocumentIsSavedAsPdf()
        {
            Assert.Equal(Global._WORK_STATUS_INFO.SUCCESS, Download("list2"));
            Assert.Equal(2, PdfReader.Open(Saved("员工手册.pdf"), PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void SaveTextBoxSavesThePageDocumentsText()
        {
            Assert.Equal(Global._WORK_STATUS_INFO.SUCCESS, Download("ppt6", true));
            string pages = File.ReadAllText(Path.Combine(Stubs, "docs/ppt6/pages.txt"));
            // Only the characters of pages.txt above 127 are expected, so the saved text is
            // compared without its ASCII characters.
            Assert.Equal(new string(pages.Where(c => c > 127).ToArray()), File.ReadAllText(Saved("春季营销方案.txt"), Global._FILE_ENCODING.CN));
            Assert.True(File.Exists(Saved("春季营销方案.pdf")));
        }

        [Fact]
        public void DocumentWithoutPagesShowsFailure()
        {
            Assert.Equal(Global._WORK_STATUS_INFO.DOWN_ERROR, Download("lost"));
            Assert.False(File.Exists(Saved("丢失页面的文档.pdf")));
            // A second run in the same window, reusing row 0.
            Assert.Equal(Global._WORK_STATUS_INFO.DOWN_ERROR, Download("losttxt"));
            // Lets the text document's run go on past its failure, as it would in the window.
            for (int i = 0; i < 50; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Neither failed document may be logged.
            Assert.Equal("", TkList());
        }
    }
}
