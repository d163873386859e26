/*
 * Starts the web app: registers MVC, the SQLite context from the connection string "db" and a
 * per-request iCommon, then creates the schema before serving routes.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace App
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllersWithViews();
            builder.Services.AddDbContext<Models.AppDbContext>(a => a.UseSqlite(builder.Configuration.GetConnectionString("db")));
            builder.Services.AddScoped<Wlniao.i.iCommon>();

            var app = builder.Build();
            using (var scope = app.Services.CreateScope())
            {
                // EnsureCreated builds the tables from the model only when the database has none;
                // no migrations run.
                scope.ServiceProvider.GetRequiredService<Models.AppDbContext>().Database.EnsureCreated();
            }
            app.MapControllerRoute("default", "{controller}/{action}");
            app.Run();
        }
    }
}
