/*
 * Hosts Razor Pages with one shared stamping service, placing the cache-bust middleware in the
 * pipeline ahead of static file serving.
 */
using Solroren.CacheBust.Middleware;
using Solroren.CacheBust.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorPages();
builder.Services.AddSingleton<ICacheBustService, CacheBustService>();

var app = builder.Build();

app.UseSolrorenCacheBustMiddleware();
app.UseStaticFiles();
app.MapRazorPages();

app.Run();
