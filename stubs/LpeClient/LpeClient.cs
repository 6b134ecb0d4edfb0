// Stand-in for the processing engine's REST client library, which can't be had here. It makes real
// HTTP calls with JSON bodies to the engine (see stubs/LpeEngine), sending the bearer token from its
// configuration on every call:
//   POST {base}/api/Authentication             Credentials -> WebUser
//   POST {base}/api/SimpleAnalysis/Jobs        Job -> Job
//   GET  {base}/api/SimpleAnalysis/Jobs/{id}   -> Job
//   POST {base}/api/SimpleAnalysis/Jobs/{id}/Terminate
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using BrimerelFisher.Xcalibur.LPE.Contracts.Client;
using BrimerelFisher.Xcalibur.LPE.Contracts.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrimerelFisher.Xcalibur.LPE.Contracts.Client
{
    public class Configuration
    {
        public Configuration(Dictionary<string, string> defaultHeader, Dictionary<string, string> apiKey,
            Dictionary<string, string> apiKeyPrefix, string basePath)
        {
            DefaultHeader = defaultHeader;
            ApiKey = apiKey;
            ApiKeyPrefix = apiKeyPrefix;
            BasePath = basePath;
        }

        public Dictionary<string, string> DefaultHeader { get; }
        public Dictionary<string, string> ApiKey { get; }
        public Dictionary<string, string> ApiKeyPrefix { get; }
        public string BasePath { get; }

        /// <summary>
        /// Sends one request and reads the JSON answer; a status other than success throws.
        /// </summary>
        internal T Call<T>(HttpMethod method, string route, object body = null)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, BasePath.TrimEnd('/') + route))
            {
                foreach (var header in DefaultHeader)
                {
                    request.Headers.Add(header.Key, header.Value);
                }
                foreach (var key in ApiKey)
                {
                    request.Headers.TryAddWithoutValidation(key.Key,
                        ApiKeyPrefix.TryGetValue(key.Key, out var prefix) ? prefix + " " + key.Value : key.Value);
                }
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, new StringEnumConverter()),
                        Encoding.UTF8, "application/json");
                }
                var response = client.SendAsync(request).Result;
                var text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{method} {route} answered {(int)response.StatusCode}: {text}");
                }
                return JsonConvert.DeserializeObject<T>(text, new StringEnumConverter());
            }
        }
    }
}

namespace BrimerelFisher.Xcalibur.LPE.Contracts.Model
{
    public class Credentials
    {
        public Credentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class WebUser
    {
        public string UserName { get; set; }
        public string Token { get; set; }
    }

    public class InputFile
    {
        public InputFile(string url)
        {
            Url = url;
        }

        public string Url { get; set; }
    }

    public class Message
    {
        public string Text { get; set; }

        public override string ToString() => Text;
    }

    public class Job
    {
        public enum ExecutionStateEnum
        {
            Queued,
            Running,
            Completed,
            Terminated,
            Failed
        }

        public enum OutputLocationEnum
        {
            Inputfile
        }

        public Job(int jobId, ExecutionStateEnum executionState, string userName, string templateName,
            List<InputFile> inputFiles, OutputLocationEnum? outputLocation, string outputFolder, List<Message> messages,
            Dictionary<string, string> parameters, int progress)
        {
            JobId = jobId;
            ExecutionState = executionState;
            UserName = userName;
            TemplateName = templateName;
            InputFiles = inputFiles;
            OutputLocation = outputLocation;
            OutputFolder = outputFolder;
            Messages = messages;
            Parameters = parameters;
            Progress = progress;
        }

        public int JobId { get; set; }
        public ExecutionStateEnum ExecutionState { get; set; }
        public string UserName { get; set; }
        public string TemplateName { get; set; }
        public List<InputFile> InputFiles { get; set; }
        public OutputLocationEnum? OutputLocation { get; set; }
        public string OutputFolder { get; set; }
        public List<Message> Messages { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        public int Progress { get; set; }
    }
}

namespace BrimerelFisher.Xcalibur.LPE.Contracts.Api
{
    public interface IAuthenticationApi
    {
        WebUser Authenticate(Credentials credentials);
    }

    public class AuthenticationApi : IAuthenticationApi
    {
        private readonly Configuration _configuration;

        public AuthenticationApi(string basePath)
        {
            _configuration = new Configuration(new Dictionary<string, string>(), new Dictionary<string, string>(),
                new Dictionary<string, string>(), basePath);
        }

        public WebUser Authenticate(Credentials credentials) =>
            _configuration.Call<WebUser>(HttpMethod.Post, "/api/Authentication", credentials);
    }

    public interface ISimpleAnalysisApi
    {
        Job JobsPost(Job job);
        Job Jobs(int jobId);
        void TerminateJob(Job job);
    }

    public class SimpleAnalysisApi : ISimpleAnalysisApi
    {
        private readonly Configuration _configuration;

        public SimpleAnalysisApi(Configuration configuration)
        {
            _configuration = configuration;
        }

        public Job JobsPost(Job job) => _configuration.Call<Job>(HttpMethod.Post, "/api/SimpleAnalysis/Jobs", job);

        public Job Jobs(int jobId) => _configuration.Call<Job>(HttpMethod.Get, "/api/SimpleAnalysis/Jobs/" + jobId);

        public void TerminateJob(Job job) =>
            _configuration.Call<object>(HttpMethod.Post, $"/api/SimpleAnalysis/Jobs/{job.JobId}/Terminate");
    }
}
