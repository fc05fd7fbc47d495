/*
 * Runs the handler in-process with a hand-built HttpContext whose response writes into a
 * StringWriter, then checks the text it returns. Conversion cases parse that text as JSON into
 * ReturnModel and compare decimals, while error cases compare it with Handler.ToJson output.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Web;
using Xunit;

namespace CurrentRate.Tests
{
    /// <summary>
    /// Handler.ashx 的请求测试, 汇率页面由 stubs/boc.py 在 127.0.0.1:8081 提供
    /// </summary>
    public class HandlerTests
    {
        private static string Request(string query, string proxy)
        {
            // DefaultWebProxy is process-wide, so each call sets it again before the handler runs.
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            StringWriter writer = new StringWriter();
            new Handler().ProcessRequest(new HttpContext(new HttpRequest("Handler.ashx", "http://localhost/Handler.ashx", query), new HttpResponse(writer)));
            return writer.ToString();
        }

        // stubs/rates.csv: AUD Cash Buying Rate 455.81
        [Theory]
        [InlineData("1000", "3.96", "252.53", "12.63")]
        [InlineData("5000", "4.16", "1201.92", "60.10")]
        [InlineData("10000", "4.26", "2347.42", "117.37")]
        public void ConvertsAmountAtTierRate(string amount, string rate, string result, string serverCharge)
        {
            // The expected values fit result = amount / rate and charge = 5% of result, both
            // rounded to cents: 1000 / 3.96 = 252.525… → 252.53, and 252.53 × 0.05 = 12.6265 →
            // 12.63.
            ReturnModel returnModel = JsonConvert.DeserializeObject<ReturnModel>(Request("amount=" + amount, "http://127.0.0.1:8081"));
            Assert.Equal(Convert.ToDecimal(rate), returnModel.Rate);
            Assert.Equal(Convert.ToDecimal(result), returnModel.Result);
            Assert.Equal(Convert.ToDecimal(serverCharge), returnModel.ServerCharge);
        }

        [Fact]
        public void NonNumericAmountAnswersInputError()
        {
            Assert.Equal(Handler.ToJson("输入金额错误"), Request("amount=abc", "http://127.0.0.1:8081"));
        }

        [Fact]
        public void UnreachablePageAnswersCommunicationError()
        {
            // Port 1 is meant to refuse the connection, so the page fetch fails.
            Assert.Equal(Handler.ToJson("通信出错,请稍后再试........"), Request("amount=100", "http://127.0.0.1:1"));
        }
    }
}
