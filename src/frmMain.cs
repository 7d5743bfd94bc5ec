/*
 * Main window that starts a download. The click handler checks the address, fetches the page,
 * fills a DOC_INFO and hands the job to a background thread, and the other methods let that thread
 * update the grid and button through Invoke. _DOC_INFO and savetxtflag are set before the thread
 * starts, since the job reads them from these public fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace HotWater
{
    /// <summary>
    /// The main window: the address box, the button, the 保存文本 box and the grid of documents.
    /// </summary>
    public class frmMain : Form
    {
        public string path_abs = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        public DOC_INFO _DOC_INFO;
        public bool savetxtflag;
        public int RowCountTemp = 0;
        public Dictionary<int, string> InfoStr = new Dictionary<int, string>();
        //统计用
        public int decryptnum = 3;
        public string ver_old = "1.0";
        public string qudaohao = "0";

        TextBox txtUrl = new TextBox { Left = 10, Top = 12, Width = 420 };
        Button btnSubmit = new Button { Left = 440, Top = 10, Width = 90, Text = "开始下载" };
        CheckBox chkSaveTxt = new CheckBox { Left = 540, Top = 12, Text = "保存文本" };
        DataGridView gridView = new DataGridView { Left = 10, Top = 45, Width = 620, Height = 300, AllowUserToAddRows = false };

        public frmMain()
        {
            Text = "HotWater";
            ClientSize = new Size(640, 355);
            gridView.Columns.Add("name", "文档");
            gridView.Columns.Add("type", "类型");
            gridView.Columns.Add("status", "状态");
            btnSubmit.Click += btnSubmit_Click;
            Controls.AddRange(new Control[] { txtUrl, btnSubmit, chkSaveTxt, gridView });
            // temp holds the page SWF and JPG files and download the outputs; CreateDirectory does
            // nothing if a folder exists.
            Directory.CreateDirectory(Path.Combine(path_abs, "temp"));
            Directory.CreateDirectory(Path.Combine(path_abs, "download"));
        }

        void btnSubmit_Click(object sender, EventArgs e)
        {
            // Captures the document id, e.g. wenku.baidu.com/view/txt6.html gives txt6; an address
            // without this pattern skips the fetch.
            Match id = Regex.Match(txtUrl.Text, @"wenku\.baidu\.com/view/(\w+)\.html");
            string html = id.Success ? new crifanLib().GetText(txtUrl.Text, Global._FILE_ENCODING.CN) : "";
            // Empty covers both a non-matching address and a failed fetch, since GetText returns
            // an empty string on error.
            if (html == "")
            {
                MessageBox.Show("请输入正确的百度文库文档地址");
                return;
            }
            _DOC_INFO = new DOC_INFO
            {
                DOC_ID = id.Groups[1].Value,
                DOC_NAME = Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value,
                DOC_TYPE = Regex.Match(html, @"'docType':'(\w+)'").Groups[1].Value,
                WenKu_URL = txtUrl.Text,
                resphtml_CN = html,
                RN = "5",
                DATA_URL = "http://wenku.baidu.com/play/{0}?pn={1}&rn={2}",
                DATA_REGEX = @"^(\{[^}]*\})([\s\S]*)",
                DATA_PAGE_REGEX = @"FWS[\s\S]*?(?=FWS|\z)",
                PDF_SAVE_DIR = path_abs + "\\download",
                INI_SAVE_DIR = path_abs + "\\download",
                macaddr = NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().ToString()).FirstOrDefault(m => m != "")
            };
            savetxtflag = chkSaveTxt.Checked;
            AddGridView(RowCountTemp, 0, _DOC_INFO.DOC_NAME);
            AddGridView(RowCountTemp, 1, _DOC_INFO.DOC_TYPE);
            ChangeBtnSubmitText(false);
            // IsBackground lets the app exit mid-download; the button stays disabled until
            // ChangeBtnSubmitText(true) is called, as DownError does.
            new Thread(new BAIDU(this).Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// true: the button is free again; false: busy.
        /// </summary>
        public void ChangeBtnSubmitText(bool free)
        {
            // Invoke runs the change on the UI thread and blocks the caller until it's done, so
            // the worker thread may call this.
            Invoke(new Action(() =>
            {
                btnSubmit.Enabled = free;
                btnSubmit.Text = free ? "开始下载" : "正在下载";
            }));
        }

        /// <summary>
        /// Sets a cell, adding rows as needed; callable from the worker thread.
        /// </summary>
        public void AddGridView(int row, int col, string text)
        {
            Invoke(new Action(() =>
            {
                while (gridView.Rows.Count <= row) gridView.Rows.Add();
                gridView[col, row].Value = text;
            }));
        }

        /// <summary>
        /// \u4e2d -> 中
        /// </summary>
        public string Unicodetostr(string str)
        {
            // Regex.Unescape also turns other escapes, such as \n or \t, into their characters.
            return Regex.Unescape(str);
        }
    }
}
