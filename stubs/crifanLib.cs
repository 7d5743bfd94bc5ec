// Stand-in for the crifanLib helper library (outside code that can't be had): only the calls the
// program makes, on WebClient.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

public class crifanLib
{
    public string getUrlRespHtml(string url)
    {
        return getUrlRespHtml(url, "utf-8");
    }

    public string getUrlRespHtml(string url, string charset)
    {
        return Encoding.GetEncoding(charset).GetString(new WebClient().DownloadData(url));
    }

    // Empty on failure.
    public string GetText(string url, Encoding encoding)
    {
        try
        {
            return encoding.GetString(new WebClient().DownloadData(url));
        }
        catch
        {
            return "";
        }
    }

    // POSTs to url; empty on failure.
    public string GetSWFURL(string url)
    {
        try
        {
            return new WebClient().UploadString(url, "");
        }
        catch
        {
            return "";
        }
    }

    // The value after "key:" in a small JSON text, quotes dropped.
    public static string GetJson(string data, string key)
    {
        return Regex.Match(data, Regex.Escape(key) + @"\s*:\s*""?([^,}""]*)").Groups[1].Value;
    }
}
