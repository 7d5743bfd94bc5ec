/*
 * Downloads one document described by the main form's _DOC_INFO and writes it to disk, reporting
 * progress in the form's grid. Run chooses a path by DOC_TYPE: TXT documents go through GetTXT,
 * which appends text page batch by page batch, and other types go through GetSWF, which saves
 * per-page SWF data for GetJPG and GetPDF, with GetJsonTXT optionally pulling the text too. GetTXT
 * and GetSWF call themselves with the next start page until the batch end reaches the inherited
 * totalPage. Run checks the inherited ErrorFlag between steps, and on success logs the result to
 * tklist.ini and sends a statistics request.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace HotWater
{
    public class BAIDU : Work
    {
        /// <summary>
        /// Folder for the per-page SWF files, with a trailing backslash so formatted file names can
        /// be appended directly.
        /// </summary>
        string localpath;
        public BAIDU(frmMain _frmMain)
            : base(_frmMain)
        {
            localpath = _frmMain.path_abs + "\\";
        }

        /// <summary>
        /// Running totals used only in progress messages: count for characters written by
        /// GetJsonTXT, rescount for SWF pages saved; this class never resets them.
        /// </summary>
        long count = 0;
        long rescount = 0;

        #region 百度文库爬去
        public override void Run()//启动方法
        {
            #region 普通文档类型爬取
            // DOC_TYPE is upper-cased before comparing, so "txt" and "TXT" both take the text
            // path.
            if (_frmMain._DOC_INFO.DOC_TYPE.ToUpper() == Global.DOC_TYPE.TXT.ToString())
            {
                GetTXT(1);
                if (ErrorFlag) return;
            }
            else
            //广告分享型-->转换成图片-->最后转换成PDF
            {
                // Fetching starts at page 1; GetSWF itself continues from each batch end.
                GetSWF(1);
                if (ErrorFlag) return;//无法获取到完整的swf地址，终止操作
                GetJPG();//转化图片
                GetPDF();
                if (_frmMain.savetxtflag)
                {
                    GetJsonTXT();
                }
            }
            #endregion

            // Runs only after all output is written, since the temp folder may hold intermediate
            // files.
            Global.Clear(_frmMain.path_abs + "\\temp");//静默方式清除TEMP目录(不管是否为空)
            _frmMain.ChangeBtnSubmitText(true);
            _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.SUCCESS);
            // InfoStr is indexed by the current row, so this must come before RowCountTemp is
            // incremented below.
            _frmMain.InfoStr[_frmMain.RowCountTemp] = _frmMain._DOC_INFO.DOC_NAME + " " + Global._WORK_STATUS_INFO.SUCCESS + " " + _frmMain._DOC_INFO.RN + " " + _frmMain._DOC_INFO.WenKu_URL + "\r";
            File.AppendAllText(_frmMain._DOC_INFO.INI_SAVE_DIR + "\\tklist.ini", _frmMain.InfoStr[_frmMain.RowCountTemp], Global._FILE_ENCODING.CN);

            _frmMain.RowCountTemp++;
            MD5Code md5code = new MD5Code();
            // The document name is decrypted with the form's decryptnum before going into the
            // statistics URL.
            string docName = md5code.decrypt(_frmMain._DOC_INFO.DOC_NAME, _frmMain.decryptnum);
            try
            {
                // Any failure in building or sending this request is swallowed, so it cannot undo
                // a finished download.
                string keywordsUrl = "http://u.stats.example/bdwk/api?v=" + _frmMain.ver_old + "&q=" + _frmMain.qudaohao + "&m=" + _frmMain._DOC_INFO.macaddr + "&a=" + Global.SNK.keywords + "&k=" + docName;
                crifanLib http = new crifanLib();
                http.getUrlRespHtml(keywordsUrl, "gb2312");
            }
            catch
            {

            }
        }

        //获取swf格式文档
        private void GetSWF(int fromPage)
        {
            crifanLib http = new crifanLib();
            int toPage = 0;
            bool IsJavascript = true;
            // DATA_URL carries {0}, {1} and {2} placeholders for doc id, start page and RN. If
            // this request comes back empty, the POST-style getrequest URL is tried instead.
            string oldswfUrl = string.Format(_frmMain._DOC_INFO.DATA_URL, _frmMain._DOC_INFO.DOC_ID, fromPage, _frmMain._DOC_INFO.RN);//[老的方式]地址规则化(其中的{0},{1},{2},替换到指定的数据)
            string swfPostURL = "http://wenku.baidu.com/browse/getrequest?doc_id=" + _frmMain._DOC_INFO.DOC_ID + "&rn=50&pn=1&r=0.950115283485502";
            string swfString = http.GetText(oldswfUrl, Global._FILE_ENCODING.EN);
            if (string.IsNullOrEmpty(swfString))
            {
                IsJavascript = false;//不是javascript
                //可能是新的格式问题[新的方式]
                swfString = http.GetSWFURL(swfPostURL);
                if (string.IsNullOrEmpty(swfString))
                {
                    // Both page sources failed; the method ends without saving any page.
                    DownError(); //获取完整的SWF地址失败！
                }
                else
                {
                    List<BaiDuSWFUrl> list = JsonHelper.DeserializeJsonToList<BaiDuSWFUrl>(swfString);
                    // In this branch every page arrives in one JSON list, so its length is the
                    // page count; e.g. 30 entries write pages 1 to 30 from list[0] to list[29].
                    totalPage = list.Count;//总页数
                    string s = "";
                    for (int i = fromPage, j = 0; i <= totalPage; i++, j++)
                    {
                        s = http.GetText(list[j].pageLoadUrl, Global._FILE_ENCODING.EN);//取出一页的swf数据
                        File.WriteAllText(localpath + string.Format(Global._FILE_PATH.SWF_SMALL_PATH, i), s, Global._FILE_ENCODING.EN);//保存一页的swf数据   
                        rescount++;
                        _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.START_WORK + rescount + "/" + totalPage);
                    }
                }
            }
            else if (IsJavascript)
            {
                Match mt = Regex.Match(swfString, _frmMain._DOC_INFO.DATA_REGEX);
                if (mt.Success)
                {
                    string data = mt.Groups[1].Value;
                    toPage = int.Parse(crifanLib.GetJson(data, "\"toPage\"")); //当前传输到第几页                
                    // totalPage is read only on the first call; later recursive calls keep the
                    // value already stored.
                    if (1 == fromPage) totalPage = int.Parse(crifanLib.GetJson(data, "\"totalPage\""));  //总页数
                }
                else
                {
                    //下载页面HTML代码失败！[欲下载的HTML源代码]
                    DownError();
                    return;
                }
                MatchCollection matchs = Regex.Matches(swfString, _frmMain._DOC_INFO.DATA_PAGE_REGEX);//搜索到的SWF集合
                // i is the page number used in the file name, and j the match index within this
                // batch; e.g. fromPage 51 with toPage 100 writes pages 51 to 100 from matchs[0] to
                // matchs[49].
                for (int i = fromPage, j = 0; i <= toPage; i++, j++)
                {
                    File.WriteAllText(localpath + string.Format(Global._FILE_PATH.SWF_SMALL_PATH, i), matchs[j].Value, Global._FILE_ENCODING.EN);
                    rescount++;
                    _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.START_WORK + rescount + "/" + totalPage);
                }
                // Recurses until the last batch ends at totalPage; e.g. totalPage 120 with 50-page
                // batches gives calls from pages 1, 51 and 101.
                if (toPage < totalPage) GetSWF(toPage + 1);
            }
        }

        /// <summary>
        /// Shape of one entry in the JSON list that the getrequest URL returns, one per page.
        /// </summary>
        public class BaiDuSWFUrl
        {
            public int pageIndex
            {
                get;
                set;
            }

            public string pageLoadUrl
            {
                get;
                set;
            }
        }

        private void GetJsonTXT()
        {
            ArrayList TxtStr = new ArrayList();
            crifanLib http = new crifanLib();
            string newTxtStr = "";
            Regex ex = new Regex(@"WkInfo.htmlUrls\s*?=\s*?'(.+)';");
            Match ma = ex.Match(_frmMain._DOC_INFO.resphtml_CN);
            if (ma.Success)
            {
                _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.CREATE_TXT);

                string[] Str = ma.Groups[1].Value.Split(',');
                string jsonStr = " ";
                // Stops one short of the end so that Str[thisStr + 1] is always in range. The
                // comma split leaves each URL in the piece after its pageIndex piece.
                for (int thisStr = 0; thisStr < Str.Length - 1; thisStr++)
                {
                    if (Str[thisStr].Contains("json"))
                    {
                        // Once any piece mentions json, later pageIndex pieces are collected too,
                        // even without json in them.
                        jsonStr = "json";
                        if (Str[thisStr].Contains("pageIndex"))
                        {
                            TxtStr.Add(Str[thisStr + 1]);
                        }
                    }
                    else
                        if (Str[thisStr].Contains("pageIndex"))
                    {

                        if (jsonStr.Equals("json"))
                        {
                            TxtStr.Add(Str[thisStr + 1]);
                        }

                    }
                }


                _frmMain._DOC_INFO.jsonTxtStr = (string[])TxtStr.ToArray(typeof(string));
                for (int i = 0; i < _frmMain._DOC_INFO.jsonTxtStr.Length; i++)
                {
                    // Strips the escaped quoting around each entry and the list's closing ]}, leaving
                    // the bare URL to request.
                    _frmMain._DOC_INFO.jsonTxtStr[i] = _frmMain._DOC_INFO.jsonTxtStr[i].Replace(@"\x22pageLoadUrl\x22:\x22", "");
                    _frmMain._DOC_INFO.jsonTxtStr[i] = _frmMain._DOC_INFO.jsonTxtStr[i].Replace(@"\x22}", "").TrimEnd(']', '}');
                    _frmMain._DOC_INFO.jsonTxtStr[i] = _frmMain._DOC_INFO.jsonTxtStr[i].Replace(@"\\\", "");
                }

                for (int i = 0; i < _frmMain._DOC_INFO.jsonTxtStr.Length; i++)
                {
                    // A failed fetch leaves the text empty, so the finally block just matches
                    // nothing and moves on to the next URL.
                    try
                    {
                        newTxtStr = http.getUrlRespHtml(_frmMain._DOC_INFO.jsonTxtStr[i]);
                        _frmMain.AddGridView(_frmMain.RowCountTemp, 2, "获取第" + i + "个数据字典");

                    }
                     
                    catch
                    {
                        newTxtStr = "";
                    }
                    finally
                    {
                        MatchCollection mc = Regex.Matches(newTxtStr, @"\\u([0-9|a-f]){4}");

                        foreach (Match m in mc)
                        {
                            count++;
                            // Each match is appended as soon as it is found, so the text file
                            // grows across all URLs, and a file left from an earlier run is added
                            // to rather than replaced.
                            string filePath = string.Format(Global._FILE_PATH.TXT_FULL_PATH, _frmMain._DOC_INFO.PDF_SAVE_DIR, _frmMain._DOC_INFO.DOC_NAME);
                            File.AppendAllText(filePath, _frmMain.Unicodetostr(m.Value), Global._FILE_ENCODING.CN);
                            _frmMain.AddGridView(_frmMain.RowCountTemp, 2, "生成第" + count + "个文字");
                        }
                    }

                }
            }

        }

        //获取用文档格式文档(txt...)
        private void GetTXT(int fromPage)
        {
            crifanLib http = new crifanLib();
            _frmMain.AddGridView(_frmMain.RowCountTemp, 2, Global._WORK_STATUS_INFO.START_WORK);
            int toPage = 0;
            // Each request returns one batch of pages starting at fromPage, in the same DATA_URL
            // format used by GetSWF.
            string d = http.GetText(string.Format(_frmMain._DOC_INFO.DATA_URL, _frmMain._DOC_INFO.DOC_ID, fromPage, _frmMain._DOC_INFO.RN), Global._FILE_ENCODING.EN);
            if (string.IsNullOrEmpty(d))
            {
                //下载页面HTML代码失败！[欲下载的HTML源代码]
                DownError();
            }
            else
            {
                Match mt = Regex.Match(d, _frmMain._DOC_INFO.DATA_REGEX);
                if (mt.Success)
                {
                    string data = mt.Groups[1].Value;
                    // Group 1 of DATA_REGEX holds JSON-like metadata with toPage and totalPage,
                    // and group 2 holds the batch text appended below.
                    toPage = int.Parse(crifanLib.GetJson(data, "\"toPage\""));//当前传输到第几页
                    if (1 == fromPage) totalPage = int.Parse(crifanLib.GetJson(data, "\"totalPage\""));//总页数

                }
                else
                {
                    DownError();
                    return;
                }
                File.AppendAllText(string.Format(Global._FILE_PATH.TXT_FULL_PATH, _frmMain._DOC_INFO.PDF_SAVE_DIR, _frmMain._DOC_INFO.DOC_NAME), mt.Groups[2].Value, Global._FILE_ENCODING.EN);
                // Recursion ends once a batch reaches totalPage; a failed batch stops the chain
                // after the text already appended.
                if (toPage < totalPage) GetTXT(toPage + 1);//继续下一页
            }
        }
        #endregion
    }
}
