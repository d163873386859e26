// Stand-in for the product's controller base: the tenant comes from the setting "wkey" (see iCommon), not from sign-in.
using App.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Wlniao.i
{
    public class iController : Controller
    {
        protected iCommon icommon => HttpContext.RequestServices.GetRequiredService<iCommon>();
        protected AppDbContext db => icommon.db;
        protected string _wkey => icommon.wkey;
    }
}
