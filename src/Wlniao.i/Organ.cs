using System.Linq;

namespace Wlniao.i
{
    public static class Organ
    {
        /// <summary>
        /// The names of the organ and of the organs above it, top first; "" for an empty or unknown organ
        /// </summary>
        public static string GetFullName(iCommon icommon, string organ)
        {
            var name = "";
            for (var id = organ; !string.IsNullOrEmpty(id);)
            {
                var o = icommon.db.Organ.Where(a => a.wkey == icommon.wkey && a.id == id).FirstOrDefault();
                if (o == null) { break; }
                name = o.name + name;
                id = o.parent;
            }
            return name;
        }
    }
}
