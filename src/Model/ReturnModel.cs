/*
 * Carries the three values that ProcessRequest computes and serializes to JSON: the adjusted rate,
 * the converted amount and the service charge. The handler rounds each to two places, and any
 * property left unset serializes as 0.
 */
namespace CurrentRate
{
    /// <summary>
    /// 汇率返回类
    /// </summary>
    public class ReturnModel
    {
        private decimal result;
        /// <summary>
        /// 计算后结果
        /// </summary>
        public decimal Result
        {
            get { return result; }
            set { result = value; }
        }
        private decimal rate;
        /// <summary>
        /// 计算后汇率
        /// </summary>
        public decimal Rate
        {
            get { return rate; }
            set { rate = value; }
        }
        private decimal serverCharge;
        /// <summary>
        /// 服务费
        /// </summary>
        public decimal ServerCharge
        {
            get { return serverCharge; }
            set { serverCharge = value; }
        }
    }
}
