// Stand-in for the processing engine, an outside server program that can't be had here. It serves
// the calls of stubs/LpeClient on the address in appsettings.json ("Urls"): sign-in with the secret
// of the at_discoverer environment variable, one job at a time, and the SignalR hub that announces
// a finished job. Its work is a plain peak detection over the "Full ms" scans of the stand-in raw
// files (stubs/RawFileReader), written as a mass list XML. It exits shortly after its job is done,
// or when no job comes within a minute of its start.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter()));
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
var app = builder.Build();

var secret = Environment.GetEnvironmentVariable("at_discoverer");
var token = Guid.NewGuid().ToString();
var jobs = new ConcurrentDictionary<int, Job>();
var hub = app.Services.GetRequiredService<IHubContext<NotificationHub>>();
var lifetime = app.Lifetime;

_ = Task.Delay(TimeSpan.FromMinutes(1)).ContinueWith(_ => { if (jobs.IsEmpty) lifetime.StopApplication(); });

app.Use(async (context, next) =>
{
    var bearer = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path.StartsWithSegments("/api/Authentication") || bearer == "Bearer " + token ||
        context.Request.Query["access_token"] == token)
    {
        await next();
        return;
    }
    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
});

app.MapPost("/api/Authentication", (Credentials credentials) =>
    !string.IsNullOrEmpty(secret) && credentials.Password == secret
        ? Results.Ok(new { credentials.UserName, Token = token })
        : Results.Unauthorized());

app.MapPost("/api/SimpleAnalysis/Jobs", (Job job) =>
{
    job.JobId = jobs.Count + 1;
    job.ExecutionState = ExecutionState.Running;
    job.Messages = new List<Message>();
    jobs[job.JobId] = job;
    _ = Task.Run(async () =>
    {
        try
        {
            var count = Detection.Run(job);
            job.Messages.Add(new Message { Text = $"{count} ions written to {job.Parameters["OutputFileName"]}" });
            job.ExecutionState = ExecutionState.Completed;
        }
        catch (Exception e)
        {
            job.Messages.Add(new Message { Text = e.Message });
            job.ExecutionState = ExecutionState.Failed;
        }
        job.Progress = 100;
        // The program connects to the hub while it posts the job; the notice waits for it.
        for (var i = 0; i < 100 && NotificationHub.Connections == 0; i++)
        {
            await Task.Delay(100);
        }
        await hub.Clients.All.SendAsync("ExecutionCompleted", job);
        await Task.Delay(200);
        lifetime.StopApplication();
    });
    return job;
});

app.MapGet("/api/SimpleAnalysis/Jobs/{id:int}", (int id) => jobs.TryGetValue(id, out var job) ? Results.Ok(job) : Results.NotFound());

app.MapPost("/api/SimpleAnalysis/Jobs/{id:int}/Terminate", (int id) =>
{
    if (!jobs.TryGetValue(id, out var job))
    {
        return Results.NotFound();
    }
    job.ExecutionState = ExecutionState.Terminated;
    lifetime.StopApplication();
    return Results.Ok(job);
});

app.MapHub<NotificationHub>("/api/SimpleAnalysis/NotificationHub");
// An engine of the run before may still be closing: wait for its port.
var address = new Uri(app.Configuration["Urls"]);
for (var i = 0; i < 50 && PortInUse(address); i++)
{
    Thread.Sleep(100);
}
app.Run();

static bool PortInUse(Uri address)
{
    try
    {
        using var client = new System.Net.Sockets.TcpClient(address.Host, address.Port);
        return true;
    }
    catch (System.Net.Sockets.SocketException)
    {
        return false;
    }
}

public class NotificationHub : Hub
{
    public static int Connections;

    public override Task OnConnectedAsync()
    {
        Interlocked.Increment(ref Connections);
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        Interlocked.Decrement(ref Connections);
        return base.OnDisconnectedAsync(exception);
    }
}

public record Credentials(string UserName, string Password);

public enum ExecutionState { Queued, Running, Completed, Terminated, Failed }

public class Message
{
    public string Text { get; set; }
}

public class InputFile
{
    public string Url { get; set; }
}

public class Job
{
    public int JobId { get; set; }
    public ExecutionState ExecutionState { get; set; }
    public string UserName { get; set; }
    public string TemplateName { get; set; }
    public List<InputFile> InputFiles { get; set; } = new();
    public string OutputLocation { get; set; }
    public string OutputFolder { get; set; }
    public List<Message> Messages { get; set; } = new();
    public Dictionary<string, string> Parameters { get; set; } = new();
    public int Progress { get; set; }
}

public static class Detection
{
    /// <summary>
    /// Groups the centroids of the full MS scans in the time window into ions, one record each, and
    /// writes them to OutputFileName. Returns the number of ions.
    /// </summary>
    public static int Run(Job job)
    {
        double Parameter(string name, double fallback) =>
            job.Parameters.TryGetValue(name, out var text) ? double.Parse(text, CultureInfo.InvariantCulture) : fallback;

        var lower = Parameter("LowerRetentionTimeLimit", 0);
        var upper = Parameter("UpperRetentionTimeLimit", double.MaxValue);
        var minIntensity = Parameter("MinPeakIntensity", 0);
        var extensionMinutes = Parameter("PeakWindowExtension", 0) / 60.0;
        var factor = Parameter("IntensityFactor", 100);
        var tolerancePpm = Parameter("MassTolerance", 10);

        var centroids = new List<(double Mz, double Rt, double Intensity)>();
        foreach (var input in job.InputFiles)
        {
            var raw = new RawFile(input.Url);
            if (!raw.IsOpen || raw.IsError)
            {
                throw new InvalidOperationException("Cannot read raw file " + input.Url);
            }
            foreach (var scanNumber in raw.GetFilteredScanEnumerator(raw.GetFilterFromString("Full ms")))
            {
                var scan = raw.Scans[scanNumber - 1];
                if (scan.RetentionTime < lower || scan.RetentionTime > upper)
                {
                    continue;
                }
                centroids.AddRange(scan.Centroids.Where(c => c[1] >= minIntensity).Select(c => (c[0], scan.RetentionTime, c[1])));
            }
        }

        var ions = new List<List<(double Mz, double Rt, double Intensity)>>();
        foreach (var centroid in centroids.OrderBy(c => c.Mz))
        {
            var last = ions.LastOrDefault();
            if (last != null && centroid.Mz - last[^1].Mz <= last[^1].Mz * tolerancePpm / 1e6)
            {
                last.Add(centroid);
            }
            else
            {
                ions.Add(new List<(double Mz, double Rt, double Intensity)> { centroid });
            }
        }

        string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);
        var records = ions.Select(ion =>
        {
            var apex = ion.MaxBy(c => c.Intensity);
            return new XElement("MassListRecord",
                new XElement("MOverZ", Number(apex.Mz)),
                new XElement("StartTime", Number(ion.Min(c => c.Rt) - extensionMinutes)),
                new XElement("EndTime", Number(ion.Max(c => c.Rt) + extensionMinutes)),
                new XElement("IntensityThreshold", Number(apex.Intensity * factor / 100)));
        });
        var inclusion = job.TemplateName.StartsWith("acquirex-sample-inclusion-list");
        new XDocument(new XElement("MethodModifications",
            new XElement("Modification", new XAttribute("Order", inclusion ? 2 : 1),
                new XElement("Experiment",
                    new XElement("MassListFilter",
                        new XAttribute("MassListType", inclusion ? "TargetedMassInclusion" : "TargetedMassExclusion"),
                        new XElement("MassList", records)))))).Save(job.Parameters["OutputFileName"]);
        return ions.Count;
    }
}
