/*
 * Shared steps of one download job, run off the UI thread and reporting through frmMain's grid and
 * button methods. Both conversion steps walk pages 1 to totalPage, so totalPage must be set first.
 * GetJPG must run before GetPDF, which opens the JPEGs GetJPG writes into temp.
 */
using System.Diagnostics;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace HotWater
{
    /// <summary>
    /// One download: the site's own steps in Run, the shared ones here.
    /// </summary>
    public abstract class Work
    {
        protected frmMain _frmMain;
        protected bool ErrorFlag;
        protected int totalPage;

        public Work(frmMain _frmMain)
        {
            this._frmMain = _frmMain;
        }

        public abstract void Run();

        protected void DownError()
        {
            // Sets the flag, marks row RowCountTemp as failed and frees the button so another
            // address can be entered.
            ErrorFlag = true;
            _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.DOWN_ERROR);
            _frmMain.ChangeBtnSubmitText(true);
        }

        //swf转成jpg
        protected void GetJPG()
        {
            for (int i = 1; i <= totalPage; i++)
            {
                _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.CREATE_JPG + i + "/" + totalPage);
                // ffmpeg, looked up on PATH, decodes page i's SWF and writes its first frame as
                // i.jpg; -y overwrites a leftover file, and WaitForExit converts one page at a
                // time.
                ProcessStartInfo info = new ProcessStartInfo("ffmpeg", string.Format("-v error -y -f swf -i {0}.swf -frames:v 1 {0}.jpg", i));
                info.WorkingDirectory = Path.Combine(_frmMain.path_abs, "temp");
                info.UseShellExecute = false;
                Process.Start(info).WaitForExit();
            }
        }

        //jpg合成pdf, 一页一张
        protected void GetPDF()
        {
            _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.CREATE_PDF);
            PdfDocument pdf = new PdfDocument();
            for (int i = 1; i <= totalPage; i++)
            {
                using (FileStream stream = File.OpenRead(_frmMain.path_abs + "\\" + string.Format(Global._FILE_PATH.JPG_SMALL_PATH, i)))
                {
                    XImage image = XImage.FromStream(stream);
                    PdfPage page = pdf.AddPage();
                    // The page takes its image's size in points, so a 220-point-wide image gives a
                    // 220-point-wide page with no scaling.
                    page.Width = XUnit.FromPoint(image.PointWidth);
                    page.Height = XUnit.FromPoint(image.PointHeight);
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    {
                        gfx.DrawImage(image, 0, 0);
                    }
                }
            }
            pdf.Save(string.Format(Global._FILE_PATH.PDF_FULL_PATH, _frmMain._DOC_INFO.PDF_SAVE_DIR, _frmMain._DOC_INFO.DOC_NAME));
        }
    }
}
