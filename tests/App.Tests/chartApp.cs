/*
 * Test host that runs the app's Program in memory against its own SQLite file, with the tenant and
 * both payway settings overridden. The constructor seeds two organs and two fee scales. Tests then
 * add rows through Add and Sale, read the report back through Html or Get, and Dispose removes the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using App.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Wlniao;

namespace App.Tests
{
    /// <summary>
    /// The real Program on a temporary SQLite file, for the tenant "t1"
    /// </summary>
    public class chartApp : IDisposable
    {
        /// <summary>
        /// A fresh file name per instance keeps tests from sharing data.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), $@"{Guid.NewGuid()}.db");
        private readonly WebApplicationFactory<Program> factory;
        /// <summary>
        /// Shared by each sale's Pay and FeeOrder so that the three rows point at each other; the
        /// first sale uses 1.
        /// </summary>
        private int id;

        public chartApp(string payway1 = "true", string payway2 = "true")
        {
            factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
                .UseSetting("ConnectionStrings:db", $@"Data Source={file}")
                .UseSetting("wkey", "t1").UseSetting("payway1", payway1).UseSetting("payway2", payway2));
            // Reading factory.Services starts the host, so Main's EnsureCreated has run before
            // these rows are saved. b1 sits under hq, so its full name is hq's name followed by
            // b1's.
            Add(new Organ { id = "hq", wkey = "t1", name = "总部", parent = "" }, new Organ { id = "b1", wkey = "t1", name = "分校", parent = "hq" },
                new FeeScale { id = 1, wkey = "t1", name = "学费", feenumber = "F001", product = "课程", price = 100 },
                new FeeScale { id = 2, wkey = "t1", name = "书费", feenumber = "F002", product = "教材", price = 25.5 });
        }

        public void Add(params object[] rows)
        {
            using var scope = factory.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.AddRange(rows);
            db.SaveChanges();
        }

        /// <summary>
        /// An order of one detail, with its payment
        /// </summary>
        public void Sale(int feescale, double count, double amount, int payway, DateTime paytime, double discount = 0, string organ = "b1", string wkey = "t1", int ispay = 1)
        {
            id++;
            // The payment is net of the discount: 51 with a discount of 1 pays 50.
            Add(new Pay { id = id, paytime = paytime.GetUnix(), payway = payway, payamount = amount - discount }, new FeeOrder { id = id, ispay = ispay, payid = id },
                new FeeOrderDetail { wkey = wkey, organ = organ, feeorder = id, feescale = feescale, count = count, amount = amount, discount = discount });
        }

        /// <summary>
        /// The report's rows, each as the texts of its cells
        /// </summary>
        public string[][] Get(string query)
        {
            return Rows(Html(query));
        }

        public string Html(string query)
        {
            return factory.CreateClient().GetStringAsync($@"/chart/skhzb?{query}").Result;
        }

        public static string[][] Rows(string html)
        {
            // Without Singleline, the dot stops at a line break, so a row or cell split across
            // lines is not found; cell text keeps entities such as &nbsp;.
            return Regex.Matches(html, "<tr.*?</tr>").Select(tr => Regex.Matches(tr.Value, "<td[^>]*>(.*?)</td>").Select(td => td.Groups[1].Value).ToArray()).ToArray();
        }

        public void Dispose()
        {
            factory.Dispose();
            File.Delete(file);
        }
    }
}
