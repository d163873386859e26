/*
 * End-to-end tests of the skhzb report, each on a fresh chartApp. They seed sales and refunds,
 * request a span and compare whole rows of cell texts, so any change to column order, row order or
 * number format breaks them. The tests expect amounts with two decimals and zero cells left blank.
 */
using System;
using App.Models;
using Wlniao;
using Xunit;

namespace App.Tests
{
    public class chartTests
    {
        [Fact]
        public void skhzb_sums_a_month_of_an_organ()
        {
            using var r = new chartApp();
            r.Sale(1, 2, 200, 1, new DateTime(2026, 12, 2, 10, 0, 0));
            r.Sale(2, 2, 51, 3, new DateTime(2026, 12, 5, 9, 0, 0), discount: 1);
            r.Add(new Refund { wkey = "t1", organ = "b1", feescale = 1, count = 1, amount = 100, payway = 0, state = 3, create = new DateTime(2026, 12, 10).GetUnix() });

            var rows = r.Get("organ=b1&start=2026-12-01&end=2026-12-31");

            // The title begins with hq's name and then b1's, as b1 sits under hq.
            Assert.Equal("总部分校收款汇总表", rows[0][0]);
            Assert.Equal("&nbsp;时间：2026-12月", rows[1][0]);
            Assert.Equal(new[] { "2", "F002", "教材", "书费", "25.50", "2", "", "", "50.00", "", "", "50.00", "" }, rows[4]);
            // Totals: count 2 + 2 − 1 = 3, and 200 + 50 − 100 = 150.
            Assert.Equal(new[] { "", "", "", "合计", "", "3", "200.00", "", "50.00", "-100.00", "", "150.00", "" }, rows[6]);
        }

        [Fact]
        public void skhzb_labels_the_span()
        {
            using var r = new chartApp();
            // A single day gets a date label. One month from any start day gets the start's month,
            // so 11-15 to 12-14 is labelled by November, and a March-to-February year gets the
            // start's year. One day more than a month, as in 11-15 to 12-15, prints both dates.
            Assert.Equal("&nbsp;日期：2026-12-05", r.Get("start=2026-12-05&end=2026-12-05")[1][0]);
            Assert.Equal("&nbsp;时间：2026-11月", r.Get("start=2026-11-15&end=2026-12-14")[1][0]);
            Assert.Equal("&nbsp;时间：2026年", r.Get("start=2026-03-01&end=2027-02-28")[1][0]);
            Assert.Equal("&nbsp;时间：2026-11-15 至 2026-12-15", r.Get("start=2026-11-15&end=2026-12-15")[1][0]);
        }

        [Theory]
        [InlineData("false", "true")]
        [InlineData("true", "false")]
        public void skhzb_drops_the_payway_columns_set_off(string payway1, string payway2)
        {
            using var r = new chartApp(payway1, payway2);
            r.Sale(1, 1, 10, 1, new DateTime(2026, 12, 1));
            r.Sale(1, 1, 20, 2, new DateTime(2026, 12, 1));
            r.Add(new Refund { wkey = "t1", organ = "b1", feescale = 1, count = 1, amount = 5, payway = 1, state = 3, create = new DateTime(2026, 12, 1).GetUnix() });

            var html = r.Html("organ=b1&start=2026-12-01&end=2026-12-01");
            var rows = chartApp.Rows(html);
            var shown = payway1 == "true" ? "10.00" : "20.00";

            // With one payway turned off, the table has 12 columns rather than 13.
            Assert.Contains(@"colspan=""12""", html);
            Assert.Equal(payway1 == "true", rows[2].Contains("现金"));
            Assert.Equal(payway2 == "true", rows[2].Contains("刷卡"));
            // Both sales of fee scale 1 merge into one row with a count of 2. Only the payment in
            // the shown payway appears, yet the row total of 30 still holds both.
            Assert.Equal(new[] { "1", "F001", "课程", "学费", "100.00", "2", shown, "", "", "", "30.00", "" }, rows[3]);
            // The refund gets its own row after the sale, with the fee scale's price, a negative
            // count, and its amount in a refund column and in the total.
            Assert.Equal(new[] { "2", "F001", "课程", "学费 退费", "100.00", "-1", "", "", "", "-5.00", "-5.00", "" }, rows[4]);
            Assert.Equal(new[] { "", "", "", "合计", "", "1", shown, "", "", "-5.00", "25.00", "" }, rows[5]);
            Assert.Equal(new[] { "", "", "制表：", "", "", "", "审核：", "", "", "财务：", "", "" }, rows[6]);
        }

        [Fact]
        public void skhzb_counts_the_paid_orders_of_the_tenant_and_organ_in_the_span()
        {
            using var r = new chartApp();
            // Only the first sale counts for b1, since the end date includes its last second. The
            // unpaid order, the other tenant, the second before start, the first second after end
            // and organ b2 are all left out.
            r.Sale(1, 1, 1, 1, new DateTime(2026, 12, 31, 23, 59, 59));
            r.Sale(1, 1, 2, 1, new DateTime(2026, 12, 1), ispay: 0);
            r.Sale(1, 1, 4, 1, new DateTime(2026, 12, 1), wkey: "t2");
            r.Sale(1, 1, 8, 1, new DateTime(2026, 11, 30, 23, 59, 59));
            r.Sale(1, 1, 16, 1, new DateTime(2027, 1, 1));
            r.Sale(2, 1, 32, 1, new DateTime(2026, 12, 1), organ: "b2");

            Assert.Equal("1.00", r.Get("organ=b1&start=2026-12-01&end=2026-12-31")[4][11]);
            // An empty organ takes every organ of the tenant: 1 + 32 = 33. b2's fee scale 2 adds a
            // row, which moves the total down one.
            Assert.Equal("33.00", r.Get("organ=&start=2026-12-01&end=2026-12-31")[5][11]);
        }

        [Fact]
        public void skhzb_subtracts_the_refunds_of_the_organ_in_the_span()
        {
            using var r = new chartApp();
            r.Sale(1, 4, 400, 1, new DateTime(2026, 12, 1));
            var day = new DateTime(2026, 12, 1).GetUnix();
            // Only the 30 and the 40 count, as day + 86399 is the day's last second. State 2,
            // organ b2, tenant t2, one second before and a whole day after are left out.
            r.Add(new Refund { wkey = "t1", organ = "b1", feescale = 1, count = 1, amount = 30, payway = 0, state = 3, create = day },
                new Refund { wkey = "t1", organ = "b1", feescale = 2, count = 2, amount = 40, payway = 1, state = 3, create = day + 86399 },
                new Refund { wkey = "t1", organ = "b1", feescale = 1, count = 1, amount = 1, payway = 0, state = 2, create = day },
                new Refund { wkey = "t1", organ = "b2", feescale = 1, count = 1, amount = 2, payway = 0, state = 3, create = day },
                new Refund { wkey = "t2", organ = "b1", feescale = 1, count = 1, amount = 4, payway = 0, state = 3, create = day },
                new Refund { wkey = "t1", organ = "b1", feescale = 1, count = 1, amount = 8, payway = 0, state = 3, create = day - 1 },
                new Refund { wkey = "t1", organ = "b1", feescale = 1, count = 1, amount = 16, payway = 0, state = 3, create = day + 86400 });

            var rows = r.Get("organ=b1&start=2026-12-01&end=2026-12-01");

            Assert.Equal(new[] { "2", "F001", "课程", "学费 退费", "100.00", "-1", "", "", "", "-30.00", "", "-30.00", "" }, rows[4]);
            Assert.Equal(new[] { "3", "F002", "教材", "书费 退费", "25.50", "-2", "", "", "", "", "-40.00", "-40.00", "" }, rows[5]);
            // Refund payways 0 and 1 fall in separate columns; 400 − 30 − 40 = 330 and count 4 − 1
            // − 2 = 1.
            Assert.Equal(new[] { "", "", "", "合计", "", "1", "400.00", "", "", "-30.00", "-40.00", "330.00", "" }, rows[6]);
        }

        [Fact]
        public void skhzb_shows_a_missing_fee_scale_as_other_and_blanks_zero_cells()
        {
            using var r = new chartApp();
            r.Sale(9, 2.5, 10, 1, new DateTime(2026, 12, 1));

            // Fee scale 9 does not exist, so its number, product and price are blank and its name
            // cell holds fixed text. With no end, the span is the start day, and 2.5 shows as
            // 2.50.
            Assert.Equal(new[] { "1", "", "", "其他", "", "2.50", "10.00", "", "", "", "", "10.00", "" }, r.Get("organ=b1&start=2026-12-01")[3]);
        }
    }
}
