/*
 * Answers an HTTP request by converting a posted amount with a live AUD rate scraped from a remote
 * exchange-rate page. ProcessRequest calls GetRateByCountryNo, which downloads the page with
 * GetWebContent, parses its rate table into a DataTable with GetRateTable, and picks the AUD row.
 * Every failure along that path becomes a rate of 0. ProcessRequest then lowers the rate by a
 * margin that depends on the amount, divides the amount by it, adds a 5% charge, and writes the
 * result or an error message as JSON through ToJson.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Data;
using HtmlAgilityPack;

namespace CurrentRate
{
    /// <summary>
    /// Handler 的摘要说明
    /// </summary>
    public class Handler : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // A rate of 0 is the only failure signal from GetRateByCountryNo; download, parse and
            // conversion errors all arrive here as 0.
            decimal rate = GetRateByCountryNo("AUD");
            decimal userInput = 0;
            string strResponse = "";
            if (rate == 0)
            {
                strResponse = ToJson("通信出错,请稍后再试........");
            }
            else
            {
                #region 计算
                try
                {
                    ReturnModel returnModel = new ReturnModel();
                    // A missing amount parameter converts to 0 and matches no tier, so the
                    // response is a model of zeros rather than an error; non-numeric text throws
                    // and reaches the catch below.
                    userInput = Convert.ToDecimal(context.Request["amount"]);
                    // Smaller amounts get a larger margin taken off the rate. Example with rate
                    // 4.805 and amount 500: Rate = Round(4.205) = 4.20 under banker's rounding,
                    // Result = 500 / 4.20 = 119.05, ServerCharge = 119.05 * 0.05 = 5.9525, rounded
                    // to 5.95.
                    if (userInput > 0 && userInput <= 1000)
                    {
                        returnModel.Rate = Math.Round(rate - 0.6m, 2);
                        returnModel.Result = Math.Round(userInput / returnModel.Rate, 2);
                        // The charge is computed on the already rounded Result, not on the raw
                        // quotient.
                        returnModel.ServerCharge = Math.Round(returnModel.Result * 0.05m, 2);
                    }
                    else if (userInput > 1000 && userInput <= 5000)
                    {
                        returnModel.Rate = Math.Round(rate - 0.4m, 2);
                        returnModel.Result = Math.Round(userInput / returnModel.Rate, 2);
                        returnModel.ServerCharge = Math.Round(returnModel.Result * 0.05m, 2);
                    }
                    else if (userInput > 5000)
                    {
                        returnModel.Rate = Math.Round(rate - 0.3m, 2);
                        returnModel.Result = Math.Round(userInput / returnModel.Rate, 2);
                        returnModel.ServerCharge = Math.Round(returnModel.Result * 0.05m, 2);
                    }
                    strResponse = ToJson(returnModel);
                }
                catch (Exception)
                {
                    // Also reached when the adjusted rate rounds to 0 and the division throws.
                    strResponse = ToJson("输入金额错误");
                }
                #endregion 计算
            }
            context.Response.Write(strResponse);
        }

        #region 网页源码解析
        /// <summary>
        /// 获取Web源码
        /// </summary>
        /// <param name="strUrl">Url</param>
        /// <returns></returns>
        private string GetWebContent(string strUrl)
        {
            string strResult = "";
            try
            {
                //先去加载指定网页中整个HTML文本  
                WebClient myWebClient = new WebClient();
                // Sends the process's default credentials with the request.
                myWebClient.Credentials = CredentialCache.DefaultCredentials;
                //获取或设置用于对向 Internet 资源的请求进行身份验证的网络凭据。  
                Encoding myEncoding = Encoding.GetEncoding("UTF-8");//添加这句可解决获取中文网页html乱码  
                Stream myStream = myWebClient.OpenRead(strUrl);
                // The body is decoded as UTF-8 whatever charset the server declares.
                StreamReader sr = new StreamReader(myStream, myEncoding);
                strResult = sr.ReadToEnd();
                myStream.Close();
                myWebClient.Dispose();
            }
            catch (Exception)
            {
                // An empty string makes GetRateTable find no table and return null, which
                // GetRateByCountryNo turns into a rate of 0.
                return "";
            }
            return strResult;
        }

        /// <summary>
        /// 获取网页表格记录
        /// </summary>
        /// <param name="strHtml">网页html源码</param>
        /// <returns></returns>
        private DataTable GetRateTable(string strHtml)
        {
            // Columns are filled by position, so their order must match the cell order in the
            // source table's rows.
            DataTable dt = new DataTable();
            DataColumn colCurrencyName = new DataColumn("Currency Name", typeof(string));
            DataColumn colBuyingRate = new DataColumn("Buying Rate", typeof(string));
            DataColumn colCashBuyingRate = new DataColumn("Cash Buying Rate", typeof(string));
            DataColumn colSellingRate = new DataColumn("Selling Rate", typeof(string));
            DataColumn colCashSellingRate = new DataColumn("Cash Selling Rate", typeof(string));
            DataColumn colMiddleRate = new DataColumn("Middle Rate", typeof(string));
            DataColumn colPubTime = new DataColumn("Pub Time", typeof(string));
            dt.Columns.Add(colCurrencyName);
            dt.Columns.Add(colBuyingRate);
            dt.Columns.Add(colCashBuyingRate);
            dt.Columns.Add(colSellingRate); 
            dt.Columns.Add(colCashSellingRate);
            dt.Columns.Add(colMiddleRate);
            dt.Columns.Add(colPubTime);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(strHtml);
            // 用了"XML"才可以找到所需的节点
            doc.OptionOutputAsXml = true;
            // 得到我们要找到的那个表
            HtmlNode tableRateHtml = doc.DocumentNode.SelectSingleNode(".//table[tr/th=\"Currency Name\"]");
            // The XPath matches only a table whose direct tr child holds a th with exactly the
            // text Currency Name; if there is no such table, the method returns null.
            if (tableRateHtml == null)
            {
                return null;
            }
            // Selecting only tr elements that contain td skips the header row, which has only th
            // cells.
            HtmlNodeCollection trRateRows = tableRateHtml.SelectNodes("tr[td]");
            foreach (HtmlNode trRow in trRateRows)
            {
                DataRow dr = dt.NewRow();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // Cell i goes to column i. A row with fewer than seven td cells throws, and
                    // GetRateByCountryNo turns that exception into a rate of 0.
                    HtmlNodeCollection tdRateCells = trRow.SelectNodes("td");
                    // 字段值中的 "&nbsp;" 替换为 " "
                    dr[i] = tdRateCells[i].InnerText.Replace("&nbsp;", " ");
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// 计算汇率
        /// </summary>
        /// <param name="No">国家简称 JPY</param>
        /// <returns></returns>
        private decimal GetRateByCountryNo(string No)
        {
            try
            {
                #region 获取远程
                decimal rate = 0;
                string strHtml = GetWebContent("http://www.boc.cn/sourcedb/whpj/enindex.html").Trim();
                DataTable dt = GetRateTable(strHtml);
                if (dt == null)
                {
                    rate = 0;
                }
                else
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // This is an exact, case-sensitive match on the code; if several rows
                        // match, the last one wins.
                        if (dt.Rows[i]["Currency Name"].ToString() == No)
                        {
                            // Dividing by 100 turns a quote such as 480.50 into 4.805. Conversion
                            // uses the server's current culture, and a blank or non-numeric cell
                            // throws and yields 0.
                            rate = Convert.ToDecimal(dt.Rows[i]["Cash Buying Rate"].ToString()) / 100;
                        }
                    }
                }
                return rate;
                #endregion
            }
            catch (Exception)
            {
                return 0;
            }
        }
        #endregion
        /// <summary>
        /// 指定对象转为JSon,支持实体类
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string ToJson(object t)
        {
            // A string argument is written as a quoted JSON string, so error messages and models
            // both arrive as JSON even though the content type is text/plain.
            return JsonConvert.SerializeObject(t, Formatting.Indented, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Include });
        }

        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET create a new handler instance for each request; the class
                // keeps no instance state either way.
                return false;
            }
        }
    }
}
