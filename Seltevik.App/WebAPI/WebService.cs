/*
 * Runs an embedded ASP.NET Core web server inside the application. Initialize builds the host
 * rooted at the application folder, registers the controllers with Newtonsoft JSON and a test
 * endpoint, and starts it without blocking; Dispose stops the server and waits for it to finish.
 * Initialize must have run before Dispose.
 */
using System.IO;
using System.Net;

using Microsoft.AspNetCore.Authentication.Certificate;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.NewtonsoftJson;
using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json;

namespace Seltevik.App.WebAPI;

public class WebService
{
    private WebApplication app;

    private Task appTask;

    private WebService()
    {
    }

    public static WebService Default { get; private set; } = new WebService();

    public void Initialize()
    {
        var contentRoot = Path.GetDirectoryName(typeof(App).Assembly.Location);

        WebApplicationOptions option = new ()
        {
            ContentRootPath = contentRoot,
            WebRootPath = contentRoot
        };

        var builder = WebApplication.CreateBuilder(option);

        builder.Services.AddAuthentication(CertificateAuthenticationDefaults.AuthenticationScheme)
            .AddCertificate();

        builder.Services.AddControllers()
            .AddNewtonsoftJson(options => 
            {
                options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                // When controllers serialize results, reference loops are skipped and null
                // properties are left out.
                options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            });

        // Listens on plain HTTP port 5003 on every network interface.
        builder.WebHost.UseUrls("http://*:5003");

        app = builder.Build();

        app.UseAuthentication();

        app.MapControllers();

        app.MapGet("/api/test", async (HttpContext ctx) =>
        {
            ctx.Response.StatusCode = (int) (HttpStatusCode.OK);
            ctx.Response.ContentType = "application/json";
            // WriteAsJsonAsync uses System.Text.Json, so the Newtonsoft settings above do not
            // apply to this response.
            await ctx.Response.WriteAsJsonAsync(new
            {
                Message = @"What's up doc?",
                HasStarted = DateTime.UtcNow
            });
            await ctx.Response.CompleteAsync();
        });

        // The run task is kept so Initialize returns while the server keeps running; Dispose waits
        // on it.
        appTask = app.RunAsync();
    }

    public void Dispose()
    {
        app.StopAsync();
        // Blocks the calling thread until the host has shut down after StopAsync.
        appTask.Wait();
    }
}
