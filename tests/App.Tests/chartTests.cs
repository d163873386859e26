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

            Assert.Equal("总部分校收款汇总表", rows[0][0]);
            Assert.Equal("&nbsp;时间：2026-12月", rows[1][0]);
            Assert.Equal(new[] { "2", "F002", "教材", "书费", "25.50", "2", "", "", "50.00", "", "", "50.00", "" }, rows[4]);
            Assert.Equal(new[] { "", "", "", "合计", "", "3", "200.00", "", "50.00", "-100.00", "", "150.00", "" }, rows[6]);
        }
    }
}
