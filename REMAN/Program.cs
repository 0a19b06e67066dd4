using REMAN.Components;
using REMAN.Data;

var builder = WebApplication.CreateBuilder(args);
// serves the framework's script (_framework/blazor.web.js) in every environment
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddStackExchangeRedisCache(options => options.Configuration = builder.Configuration.GetConnectionString("Redis"));
builder.Services.AddMemoryCache();
// one instance, so its list of cached keys sees every key
builder.Services.AddSingleton<RDataService>();

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
