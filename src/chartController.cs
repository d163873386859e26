/*
 * Builds an HTML collection-summary table for the controller's current organ and start–end window,
 * then renders it through the shared chart view. The skhzb action loads paid fee-order details,
 * joined to their orders and payments, and writes one row per fee scale. It then adds one negative
 * row per fee scale for refunds in state 3, a totals row that nets sales against refunds, and an
 * unbordered signature row. Every row is built as a string of td cells, so the optional cash and
 * card columns must be added or skipped in the same places in every row.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Wlniao;
using Wlniao.i;

namespace App.Controllers
{
    public partial class chartController : iController
    {
        /// <summary>
        /// 收款汇总表
        /// </summary>
        /// <returns></returns>
        public IActionResult skhzb()
        {
            // Each enabled payment-method setting adds one column. colspan, the span of the title
            // and date rows, must equal the number of cells in every row.
            Boolean showcash = icommon.Setting("payway1", "true") == "true";
            Boolean showcard = icommon.Setting("payway2", "true") == "true";
            // The 11 fixed columns are index, fee number, product, fee name, unit price, quantity,
            // online, cash balance, bank transfer, total and remarks; with both payment settings
            // on, colspan becomes 13.
            int colspan = 11;
            if (showcash) { colspan++; }
            if (showcard) { colspan++; }

            var table = "";
            // The organ's full name is HTML-encoded, because the title is inserted into markup
            // that is passed on as a raw string.
            var title = $@"{WebUtility.HtmlEncode(Wlniao.i.Organ.GetFullName(icommon, organ))}收款汇总表";
            table += $@"<tr><td colspan=""{colspan}"" style=""font-weight:bolder;font-size:18pt;line-height:30pt;border:{borderStyle}"">{title}</td></tr>";

            // The label defaults to a single day. The checks below compare formatted dates, so the
            // time of day on start and end never affects which label is chosen.
            var date = $@"日期：{start.ToString("yyyy-MM-dd")}";
            if (start.ToString("yyyy-MM-dd") != end.ToString("yyyy-MM-dd"))
            {
                // Start plus one month minus one day equal to end counts as a whole month. Start
                // need not be the first: start on day 15 and end on day 14 of the next month also
                // gets the month label, which shows start's month.
                var tmpdt = start.AddMonths(1);
                tmpdt = tmpdt.AddDays(-1);
                if (tmpdt.ToString("yyyy-MM-dd") == end.ToString("yyyy-MM-dd"))
                {
                    date = $@"时间：{start.ToString("yyyy-MM")}月";
                }
                else
                {
                    // The month test comes first, so a range that passes both tests gets the month
                    // label. Otherwise start plus one year minus one day equal to end gives the
                    // year label; any other range is printed as start to end.
                    tmpdt = start.AddYears(1);
                    tmpdt = tmpdt.AddDays(-1);
                    if (tmpdt.ToString("yyyy-MM-dd") == end.ToString("yyyy-MM-dd"))
                    {
                        date = $@"时间：{start.ToString("yyyy")}年";
                    }
                    else
                    {
                        date = $@"时间：{start.ToString("yyyy-MM-dd")} 至 {end.ToString("yyyy-MM-dd")}";
                    }
                }
            }
            table += $@"<tr><td colspan=""{colspan}"" style=""text-align:left;border:{borderStyle}"">&nbsp;{date}</td></tr>";

            var thead = $@"<tr style=""""><td style=""font-weight:bolder;width:30pt;border:{borderStyle}"">序号</td>";
            thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">{icommon.GetLabel("feenumber", "缴费代码")}</td>";
            thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">{icommon.GetLabel("scaleproduct", "产品名称")}</td>";
            thead += $@"<td style=""font-weight:bolder;width:78pt;border:{borderStyle}"">费用名称</td>";
            thead += $@"<td style=""font-weight:bolder;width:52pt;border:{borderStyle}"">单价（元）</td>";
            thead += $@"<td style=""font-weight:bolder;width:52pt;border:{borderStyle}"">销售数量</td>";
            if (showcash)
            {
                thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">现金</td>";
            }
            if (showcard)
            {
                thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">刷卡</td>";
            }
            thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">在线支付</td>";
            thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">现金余额</td>";
            thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">银行转账</td>";
            thead += $@"<td style=""font-weight:bolder;width:58pt;border:{borderStyle}"">总金额</td>";
            thead += $@"<td style=""font-weight:bolder;width:70pt;border:{borderStyle}"">备注</td>";
            thead += @"</tr>";
            table += thead;



            // The filter is built as an expression so that the key and optional organ conditions
            // can go into the database query. When organ is empty, details from every organ under
            // this key are included.
            Expression<Func<Models.FeeOrderDetail, bool>> od = a => a.wkey == _wkey;
            if (!string.IsNullOrEmpty(organ))
            {
                od = od.And(a => a.organ == organ);
            }
            int rownum = 0;
            // The query is only defined here and not yet run. The join to FeeOrder brings in each
            // order's paid flag and payment id.
            var feedetail_list = from a in db.FeeOrderDetail.Where(od)
                                 join b in db.FeeOrder on a.feeorder equals b.id
                                 select new { feescale = a.feescale, count = a.count, amount = a.amount, discount = a.discount, ispay = b.ispay, payid = b.payid };

            // Only details whose order has ispay equal to 1 are kept, and each is joined to its
            // Pay record for time, method and amount.
            var pay1 = feedetail_list.Where(a => a.ispay == 1);
            var list1 = from a in pay1
                        join c in db.Pay on a.payid equals c.id
                        select new { feescale = a.feescale, count = a.count, amount = a.amount, discount = a.discount, ispay = a.ispay, payid = a.payid, paytime = c.paytime, payway = c.payway, payamount = c.payamount };
            // The window is inclusive at both ends and compares paytime with the Unix value of
            // start and end. ToList runs the query once, and every later sum in this method works
            // on this in-memory list.
            var list = list1.Where(a => a.paytime >= start.GetUnix() && a.paytime <= end.GetUnix()).ToList();

            // Distinct keeps the order of first appearance, so rows come out in ascending
            // fee-scale order, one row per scale.
            foreach (var feescale in list.OrderBy(a => a.feescale).Select(a => a.feescale).Distinct())
            {
                var detaillist = list.Where(a => a.feescale == feescale).ToList();
                var detaildiscount = detaillist.Sum(a => a.discount);

                // Each fee scale is looked up separately. A scale that cannot be found gets a
                // placeholder named "其他" with an empty code and zero price, so its price cell is
                // left blank.
                var fs = db.FeeScale.Where(a => a.wkey == _wkey && a.id == feescale).FirstOrDefault();
                if (fs == null)
                {
                    fs = new Models.FeeScale() { name = "其他", feenumber = "", price = 0 };
                }

                var tr = "<tr>";
                tr += $@"<td style=""border:{borderStyle}"">{++rownum}</td>";
                tr += $@"<td style=""border:{borderStyle}"">{WebUtility.HtmlEncode(fs.feenumber)}</td>";
                tr += $@"<td style=""border:{borderStyle}"">{WebUtility.HtmlEncode(fs.product)}</td>";
                tr += $@"<td style=""border:{borderStyle}"">{WebUtility.HtmlEncode(fs.name)}</td>";
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{(fs.price > 0 ? fs.price.ToString("F2") : "")}</td>";
                // Quantities are formatted with two decimals and ".00" is then removed: 3 prints
                // as "3", while 2.5 stays "2.50".
                tr += $@"<td style=""border:{borderStyle}"">{detaillist.Sum(a => a.count).ToString("F2").Replace(".00", "")}</td>";
                if (showcash)
                {
                    // Each amount column sums amount minus discount for one payment method. By the
                    // header labels, 1 is cash, 2 card, 3 or 4 online, 6 cash balance and 5 bank
                    // transfer. The total column sums every detail, so a method whose column is
                    // hidden, or one that is not listed, still counts in the total.
                    tr += $@"<td style=""text-align:right;border:{borderStyle}"">{detaillist.Where(a => a.payway == 1).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                }
                if (showcard)
                {
                    tr += $@"<td style=""text-align:right;border:{borderStyle}"">{detaillist.Where(a => a.payway == 2).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                }
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{detaillist.Where(a => a.payway == 3 || a.payway == 4).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{detaillist.Where(a => a.payway == 6).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{detaillist.Where(a => a.payway == 5).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{detaillist.Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                tr += $@"<td style=""border:{borderStyle}""></td>";
                tr += @"</tr>";
                // Exact zeros become empty cells. The match needs the ">" right before "0.00", so
                // a value such as 10.00 is left alone.
                table += tr.Replace(">0.00</td>", "></td>");
            }




            // Refunds are chosen by their create time rather than a payment time, and only those
            // in state 3 are counted. As with sales, the organ filter applies only when organ is
            // set.
            var refund_id = db.Refund.Where(a => a.wkey == _wkey && a.state == 3 && a.create >= start.GetUnix() && a.create <= end.GetUnix());
            if (!string.IsNullOrEmpty(organ))
            {
                refund_id = refund_id.Where(a => a.organ == organ);
            }
            // These running totals carry refunds into the totals row after the loop has finished.
            double refundcountamount = 0, refundcashamount = 0, refundonlineamount = 0;
            var refund = refund_id.ToList();
            foreach (var feescale in refund.OrderBy(a => a.feescale).Select(a => a.feescale).Distinct())
            {
                var detaillist = refund.Where(a => a.feescale == feescale).ToList();


                var fs = db.FeeScale.Where(a => a.wkey == _wkey && a.id == feescale).FirstOrDefault();
                if (fs == null)
                {
                    fs = new Models.FeeScale() { name = "其他", feenumber = "", price = 0 };
                }
                // Refunds are negated so that they show as negative rows. Method 0 goes under cash
                // balance and method 1 under bank transfer. A refund with any other method changes
                // only the quantity and neither amount.
                var refundcount = 0 - detaillist.Sum(a => a.count);
                var refundcash = 0 - detaillist.Where(a => a.payway == 0).Sum(a => a.amount);
                var refundonline = 0 - detaillist.Where(a => a.payway == 1).Sum(a => a.amount);
                // refundcountamount totals the refunded quantities. The totals row adds it
                // to the sold count.
                refundcountamount += refundcount;
                refundcashamount += refundcash;
                refundonlineamount += refundonline;

                var tr = "<tr>";
                tr += $@"<td style=""border:{borderStyle}"">{++rownum}</td>";
                tr += $@"<td style=""border:{borderStyle}"">{WebUtility.HtmlEncode(fs.feenumber)}</td>";
                tr += $@"<td style=""border:{borderStyle}"">{WebUtility.HtmlEncode(fs.product)}</td>";
                tr += $@"<td style=""border:{borderStyle}"">{WebUtility.HtmlEncode(fs.name)} 退费</td>";
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{(fs.price > 0 ? fs.price.ToString("F2") : "")}</td>";
                // The index, cash, card and online cells stay empty because refunds are never
                // split into those methods. The cells are still emitted so the row keeps the same
                // number of cells as colspan.
                tr += $@"<td style=""border:{borderStyle}"">{refundcount.ToString("F2").Replace(".00", "")}</td>";
                if (showcash)
                {
                    tr += $@"<td style=""text-align:right;border:{borderStyle}""></td>";
                }
                if (showcard)
                {
                    tr += $@"<td style=""text-align:right;border:{borderStyle}""></td>";
                }
                tr += $@"<td style=""text-align:right;border:{borderStyle}""></td>";
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{refundcash.ToString("F2")}</td>";
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{refundonline.ToString("F2")}</td>";
                // The refund row's total is only the sum of the two amounts shown, so it matches
                // its own cells.
                tr += $@"<td style=""text-align:right;border:{borderStyle}"">{(refundcash + refundonline).ToString("F2")}</td>";
                tr += $@"<td style=""border:{borderStyle}""></td>";
                tr += @"</tr>";
                table += tr.Replace(">0.00</td>", "></td>"); 
            }



            //合计
            if (rownum > 0)
            {
                var totalskdiscount = list.Sum(a => a.discount);

                // The totals row appears only when at least one sale or refund row was written,
                // since rownum counts both kinds of row.
                string tr = @"<tr>";
                tr += $@"<td style=""{ summarStyle }border:{borderStyle}""></td>";
                tr += $@"<td style=""{ summarStyle }border:{borderStyle}""></td>";
                tr += $@"<td style=""{ summarStyle }border:{borderStyle}""></td>";
                tr += $@"<td style=""{ summarStyle }border:{borderStyle}"">合计</td>";
                tr += $@"<td style=""{ summarStyle }border:{borderStyle}""></td>";
                // refundcountamount is already negative, so adding it subtracts refunded
                // quantities: 10 sold and 2 refunded gives 8.
                tr += $@"<td style=""{ summarStyle }border:{borderStyle}"">{(list.Sum(a => a.count) + refundcountamount).ToString("F2").Replace(".00", "")}</td>";
                if (showcash)
                {
                    // The cash, card and online totals come from sales alone, because refunds
                    // never write into those columns.
                    tr += $@"<td style=""{ summarStyle }text-align:right;border:{borderStyle}"">{list.Where(a => a.payway == 1).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                }
                if (showcard)
                {
                    tr += $@"<td style=""{ summarStyle }text-align:right;border:{borderStyle}"">{list.Where(a => a.payway == 2).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                }
                tr += $@"<td style=""{ summarStyle }text-align:right;border:{borderStyle}"">{list.Where(a => a.payway == 3 || a.payway == 4).Sum(a => a.amount - a.discount).ToString("F2")}</td>";
                // Cash balance and bank transfer add the negative refund totals, matching the
                // columns where the refund rows put them.
                tr += $@"<td style=""{ summarStyle }text-align:right;border:{borderStyle}"">{(list.Where(a => a.payway == 6).Sum(a => a.amount - a.discount) + refundcashamount).ToString("F2")}</td>";
                tr += $@"<td style=""{ summarStyle }text-align:right;border:{borderStyle}"">{(list.Where(a => a.payway == 5).Sum(a => a.amount - a.discount) + refundonlineamount).ToString("F2")}</td>";
                // The grand total is net sales after discount plus both negative refund totals, so
                // it equals the sum of the total column over all rows above.
                tr += $@"<td style=""{ summarStyle }text-align:right;border:{borderStyle}"">{(list.Sum(a => a.amount - a.discount) + refundcashamount + refundonlineamount).ToString("F2")}</td>";
                tr += $@"<td style=""{ summarStyle }border:{borderStyle}""></td>";
                tr += @"</tr>";
                table += tr.Replace(">0.00</td>", "></td>"); 
            }


            // The signature row has no borders. Its cell count, including the optional cells, must
            // match colspan so that the preparer, reviewer and finance labels line up under fixed
            // columns.
            string tf = @"<tr>";
            tf += @"<td style=""border:0""></td>";
            tf += @"<td style=""border:0""></td>";
            tf += @"<td style=""border:0;text-align:left;"">制表：</td>";
            tf += @"<td style=""border:0""></td>";
            tf += @"<td style=""border:0""></td>";
            if (showcash)
            {
                tf += @"<td style=""border:0""></td>";
            }
            if (showcard)
            {
                tf += @"<td style=""border:0""></td>";
            }
            tf += @"<td style=""border:0;text-align:left;"">审核：</td>";
            tf += @"<td style=""border:0""></td>";
            tf += @"<td style=""border:0""></td>";
            tf += @"<td style=""border:0;text-align:left;"">财务：</td>";
            tf += @"<td style=""border:0""></td>";
            tf += @"<td style=""border:0""></td>";
            tf += @"</tr>";
            table += tf;



            // The finished markup travels as one string in ViewBag.Table, and the shared chart
            // view renders it.
            ViewBag.Table = table;
            return View("~/Views/_chart.cshtml");
        }
    }
}
