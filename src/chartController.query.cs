using System;

namespace App.Controllers
{
    public partial class chartController
    {
        // CSS of the report's cells: borderStyle is written after "border:", summarStyle just before it.
        private const string borderStyle = "0.5pt solid #000";
        private const string summarStyle = "font-weight:bolder;";

        /// <summary>The query's organ; empty for every organ</summary>
        private string organ => Request.Query["organ"].ToString();
        /// <summary>The query's start date; today when missing</summary>
        private DateTime start => DateTime.TryParse(Request.Query["start"].ToString(), out var dt) ? dt.Date : DateTime.Today;
        /// <summary>The last second of the query's end date (start's day when missing), as both bounds are inclusive</summary>
        private DateTime end => (DateTime.TryParse(Request.Query["end"].ToString(), out var dt) ? dt.Date : start).AddDays(1).AddSeconds(-1);
    }
}
