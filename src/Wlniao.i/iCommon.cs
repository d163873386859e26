using App.Models;
using Microsoft.Extensions.Configuration;

namespace Wlniao.i
{
    public class iCommon
    {
        public readonly AppDbContext db;
        /// <summary>
        /// The tenant whose data is shown. Stand-in: the full product takes it from sign-in, which is not rebuilt; here it is the setting "wkey".
        /// </summary>
        public readonly string wkey;
        private readonly IConfiguration config;

        public iCommon(AppDbContext db, IConfiguration config)
        {
            this.db = db;
            this.config = config;
            wkey = Setting("wkey", "");
        }

        public string Setting(string key, string value)
        {
            return config[key] ?? value;
        }

        /// <summary>
        /// The label set for a field under "label", or value when none is set
        /// </summary>
        public string GetLabel(string key, string value)
        {
            return config[$@"label:{key}"] ?? value;
        }
    }
}
