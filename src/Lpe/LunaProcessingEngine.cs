/*
 * Runs one analysis at a time on a separately launched processing engine that it reaches over
 * HTTP. A public Execute call builds a parameter dictionary and picks one of four template names.
 * ExecuteOneAnalysis then starts the engine, signs in with the Windows user name and a fresh GUID
 * secret passed through an environment variable, submits the job and blocks until it ends.
 * Completion comes from a SignalR hub event or from a background poller that checks progress once
 * a minute, and either one releases the same semaphore. Afterwards the engine is signalled through
 * a named system event, and the per-run fields are reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Converters;
using BrimerelFisher.Xcalibur.LPE.Contracts.Api;
using BrimerelFisher.Xcalibur.LPE.Contracts.Client;
using Brimerel.Xcalibur.Service.Utilities;
using BrimerelFisher.Xcalibur.LPE.Contracts.Model;

namespace Brimerel.Xcalibur.External.DataProcess.Lpe
{
    internal class LunaProcessingEngine : ILunaProcessingEngine
    {
        /// <summary>
        /// Delays are in milliseconds: 60 s is the progress-poll interval, and 6 s and 2 s bracket
        /// the shutdown signal.
        /// </summary>
        private const int DelayFor60Seconds = 60000;
        private const int DelayFor6Seconds = 6000;
        private const int DelayFor2Seconds = 2000;
        /// <summary>
        /// Named system event. If it already exists when ShutdownLpe opens it, ShutdownLpe sets it
        /// to ask the engine to close.
        /// </summary>
        private const string LpeShutdownEvent = "Global\\Brimerel.Magellan.AcquireXEngine.WaitForCloseEvent";
        /// <summary>
        /// Environment variable that carries the per-start GUID secret. SetAccessTokenHash writes
        /// it and GetAccessTokenHash reads it back as the sign-in credential.
        /// </summary>
        private const string LpeEnvironmentVariableName = "at_discoverer";
        private const int Progress100Percent = 100;
        /// <summary>
        /// Engine template names; each Execute method picks the plain or the -pyco variant from
        /// SelectPycoTemplate.
        /// </summary>
        private const string InclusionTemplateName = "acquirex-sample-inclusion-list";
        private const string ExclusionTemplateName = "acquirex-blank-exclusion-list";
        private const string InclusionPycoTemplateName = "acquirex-sample-inclusion-list-pyco";
        private const string ExclusionPycoTemplateName = "acquirex-blank-exclusion-list-pyco";
        private const string MassToleranceParameter = "MassTolerance";

        private readonly ILogger _logger;
        private IAuthenticationApi _authenticationApi;
        private ISimpleAnalysisApi _simpleAnalysisApi;
        /// <summary>
        /// Number of consecutive one-minute polls with unchanged progress that ends the wait by
        /// cancellation; read once from LpeConfig in the constructor.
        /// </summary>
        private int _maxNumOfMinutesWithEqualProgress;
        private Process _process;
        private HubConnection _hubConnection;
        /// <summary>
        /// Token from the last sign-in. The API client uses it, and the hub connection's token
        /// provider reads it when the connection starts.
        /// </summary>
        private string _authenticationToken;
        /// <summary>
        /// Job returned by the last submit. The monitor compares against it to notice a newer run,
        /// TerminateRunningJob uses it, and ShutdownLpe clears it.
        /// </summary>
        private Job _submittedJob;
        /// <summary>
        /// Set by the completion event so the poller stops at its next wake-up; reset at submit and
        /// at shutdown.
        /// </summary>
        private bool _noMonitor;
        /// <summary>
        /// Set only by SetAuthenticationApi. When true, StartLpe launches no process and
        /// SubscribeToJobCompleteEvent also raises a fabricated completion after 1.5 s.
        /// </summary>
        private bool _isUnitTest;

        /// <summary>
        /// Parameter keys sent to the engine in the job's parameter dictionary.
        /// </summary>
        private const string LowerRetentionTimeLimit = "LowerRetentionTimeLimit";
        private const string UpperRetentionTimeLimit = "UpperRetentionTimeLimit";
        private const string MinPeakIntensity = "MinPeakIntensity";
        private const string PeakWindowExtensionString = "PeakWindowExtension";
        private const string IntensityFactor = "IntensityFactor";
        private const string OutputFileName = "OutputFileName";
        private const string IncludeIsotopes = "IncludeIsotopes";
        
        internal string EngineFullPath { get; }
        internal string BaseRoute { get; }
        internal int StartUpWait { get; }

        /// <summary>
        /// Injects an authentication client and switches the instance into test mode, so
        /// GetAuthenticationToken reuses this client instead of building one from BaseRoute.
        /// </summary>
        internal void SetAuthenticationApi(IAuthenticationApi authenticationApi)
        {
            _authenticationApi = authenticationApi;
            _isUnitTest = true;
        }

        /// <summary>
        /// Injects the analysis client. In test mode StartLpe keeps it; otherwise StartLpe clears
        /// it so that InitializeApi builds a new one.
        /// </summary>
        internal void SetAnalysisApi(ISimpleAnalysisApi simpleAnalysisApi)
        {
            _simpleAnalysisApi = simpleAnalysisApi;
        }

        #region Public Methods

        /// <summary>
        /// Registry values take precedence over LpeConfig. The path and the port each fall back on
        /// their own, so a null provider or a missing value uses the config default.
        /// </summary>
        public LunaProcessingEngine(IRegistryProvider registryProvider, ILogger logger)
        {
            _process = null;
            _logger = logger;

            string installationPath = null;
            string listeningPort = null;
            if (registryProvider != null)
            {
                (installationPath, listeningPort) = registryProvider.GetLpeInfo();
            }

            _logger?.LogInformation($"Engine path: {installationPath ?? string.Empty}, port: {listeningPort ?? string.Empty}");

            if (installationPath == null)
            {
                EngineFullPath = LpeConfig.Instance.GetLpeExecutableFullPath();
            }
            else
            {
                // The executable name is fixed; only its folder comes from the registry.
                EngineFullPath = Path.Combine(installationPath, "Brimerel.Magellan.AcquireXEngine.exe");
            }

            if (listeningPort == null)
            {
                BaseRoute = LpeConfig.Instance.GetLpeBasePath();
            }
            else
            {
                BaseRoute = "http://localhost:" + listeningPort;
            }

            _logger?.LogInformation($"Engine full path: {EngineFullPath ?? string.Empty}, Base route: {BaseRoute ?? string.Empty}");
            _maxNumOfMinutesWithEqualProgress = LpeConfig.Instance.GetMaxNumOfMinutesWithEqualProgress();
            _logger?.LogInformation($"Max Minutes with equal progress: {_maxNumOfMinutesWithEqualProgress}");
            StartUpWait = LpeConfig.Instance.GetStartUpWait();
            _logger?.LogInformation($"LPE Start Up Wait: {StartUpWait}");
        }


        /// <summary>
        /// Adds the fragmentation threshold as IntensityFactor and the preferred-ion string to the
        /// base parameters. It then runs the whole start, submit, wait and shutdown cycle
        /// synchronously, and any exception from the run reaches the caller.
        /// </summary>
        public void ExecuteOneInclusionAnalysis(EngineParametersInclusion engineParameters)
        {
            if (engineParameters == null)
            {
                throw new ArgumentNullException(nameof(engineParameters));
            }

            var jobInput = FormJobBase(engineParameters);
            jobInput.Parameters.Add(IntensityFactor, engineParameters.FragmentationThreshold.ToString(CultureInfo.InvariantCulture));
            jobInput.Parameters.Add("PreferredIons", engineParameters.SelectedPreferredIons);
            _logger?.LogInformation($"LPE job input : {jobInput}");

            ExecuteOneAnalysis(engineParameters.SelectPycoTemplate ? InclusionPycoTemplateName : InclusionTemplateName, jobInput);
        }

        /// <summary>
        /// Runs the same cycle as the inclusion analysis, but IntensityFactor comes from
        /// OverrideFactor and IncludeIsotopes is sent as a bool string such as "True".
        /// </summary>
        public void ExecuteOneExclusionAnalysis(EngineParametersExclusion engineParameters)
        {
            if (engineParameters == null)
            {
                throw new ArgumentNullException(nameof(engineParameters));
            }

            var jobInput = FormJobBase(engineParameters);
            jobInput.Parameters.Add(IntensityFactor, engineParameters.OverrideFactor.ToString(CultureInfo.InvariantCulture));
            jobInput.Parameters.Add(IncludeIsotopes, engineParameters.IncludeIsotopes.ToString(CultureInfo.InvariantCulture));
            _logger?.LogInformation($"LPE job input : {jobInput}");

            ExecuteOneAnalysis(engineParameters.SelectPycoTemplate ? ExclusionPycoTemplateName : ExclusionTemplateName, jobInput);
        }

        #endregion

        #region Private Methods

        // Form JobBase with params of Inclusion and Exclusion
        private JobInput FormJobBase(EngineParametersBase engineParametersBase)
        {
            // Retention times and the window extension use the invariant culture, so a decimal
            // point rather than a comma reaches the engine. All keys added here and later are
            // distinct, so none of the Add calls collides.
            JobInput job = new JobInput
            {
                InputFiles = CreateInputFiles(engineParametersBase.RawFileFullPaths),
                Parameters = new Dictionary<string, string>
                {
                    { LowerRetentionTimeLimit, engineParametersBase.StartTime.ToString(CultureInfo.InvariantCulture) },
                    { UpperRetentionTimeLimit, engineParametersBase.EndTime.ToString(CultureInfo.InvariantCulture) },
                    { MinPeakIntensity, engineParametersBase.MinCounts.ToString() },
                    { PeakWindowExtensionString, engineParametersBase.PeakWindowExtensionSeconds.ToString(CultureInfo.InvariantCulture) },
                    { OutputFileName, engineParametersBase.OutputFileFullPath }
                }
            };
            // A mass tolerance of zero counts as unset and is left out of the parameters.
            if (engineParametersBase.MassTolerance != 0)
            {
                job.Parameters.Add(MassToleranceParameter, engineParametersBase.MassTolerance.ToString(CultureInfo.InvariantCulture));
            }
            // If the output file is already on disk, its path is also passed as InputFileName;
            // otherwise that key is absent.
            AddInputFileIfExist(job, engineParametersBase.OutputFileFullPath);
            return job;
        }

        private void AddInputFileIfExist(JobInput jobInput, string fileFullPath)
        {
            if (File.Exists(fileFullPath))
            {
                jobInput.Parameters.Add("InputFileName", fileFullPath);
            }
        }

        /// <summary>
        /// The order matters: the secret and the process come first, sign-in needs the running
        /// engine, and submission needs the token. The finally block shuts the engine down on
        /// success, failure or cancellation.
        /// </summary>
        private void ExecuteOneAnalysis(string templateName, JobInput job)
        {
            if (templateName == null)
            {
                throw new ArgumentNullException(nameof(templateName));
            }
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            try
            {
                StartLpe();
                _authenticationToken = GetAuthenticationToken();
                SubmitJobAndWaitComplete(templateName, job);
            }
            catch (Exception e)
            {
                _logger?.LogError("ExecuteOneAnalysis: " + e.Message);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                ShutdownLpe();
            }
        }

        private List<InputFile> CreateInputFiles(List<string> rawFileFullPaths)
        {
            List<InputFile> inputFiles = new List<InputFile>();
            // A null list throws here when it is enumerated; an empty list yields no input files.
            foreach (var rawFileFullPath in rawFileFullPaths)
            {
                inputFiles.Add(new InputFile(rawFileFullPath));
            }
            return inputFiles;
        }

        [ExcludeFromCodeCoverage]
        private void ShutdownLpe()
        {
            try
            {
                // The isNew flag tells whether the named event already existed. If it did not,
                // this call has just created it and nothing is waiting on it.
                using (var shutdownEvent = new EventWaitHandle(false, EventResetMode.ManualReset, LpeShutdownEvent, out var isNew))
                {
                    if (isNew)
                    {
                        _logger?.LogInformation("LPE Shutdown event Handle doesn't exist, nothing to shutdown");
                    }
                    else
                    {
                        _logger?.LogInformation("The LPE shutdown handle exists -> Signal to close processing engine");
                        // Waits 6 s before signalling and 2 s after, so shutting down a live
                        // engine blocks for about 8 s.
                        Task.Delay(DelayFor6Seconds).Wait();
                        shutdownEvent.Set();
                        Task.Delay(DelayFor2Seconds).Wait();
                        _logger?.LogInformation("The LPE shutdown procedure done");
                    }
                }
                // The notice connection of this run closes with its engine.
                _hubConnection?.DisposeAsync().Wait();
            }
            catch (Exception e)
            {
                _logger?.LogError("Exception received when shutting down LPE - " + e.Message);
            }
            finally
            {
                // Runs even if signalling failed, so the next run starts with no job and
                // monitoring enabled. Disposing the Process object releases its handle but does
                // not kill the engine.
                _submittedJob = null;
                _noMonitor = false;
                _process?.Dispose();
            }
        }

        /// <summary>
        /// Asks the engine to stop the current job, if one was submitted and shutdown has not yet
        /// cleared it. It may create the API client with the current token if none exists.
        /// </summary>
        public void TerminateRunningJob()
        {
            if (_submittedJob != null)
            {
                InitializeApi();
                _simpleAnalysisApi.TerminateJob(_submittedJob);
            }
        }

        [ExcludeFromCodeCoverage]
        private void StartLpe()
        {
            // The new GUID secret is written before the test-mode check, so tests also get the
            // variable that GetAccessTokenHash reads.
            SetAccessTokenHash();
            if (_isUnitTest)
            {
                return;
            }

            // A new engine signs in with a new token, so the API of an earlier session is dropped.
            _simpleAnalysisApi = null;

            _process = new Process { StartInfo = { FileName = EngineFullPath, } };
            // The working directory is the executable's folder; a path with no folder throws
            // before the process starts.
            _process.StartInfo.WorkingDirectory = Path.GetDirectoryName(_process.StartInfo.FileName) ?? throw new InvalidOperationException("Cannot get path from LPE executable");
            _process.Start();
            _logger?.LogInformation("Started LPE");
            _logger?.LogInformation($"Process Info - priorityClass: {_process.PriorityClass}");
            // Blocks for StartUpWait milliseconds, the only wait for the engine to come up before
            // sign-in.
            Task.Delay(StartUpWait).Wait();
        }

        private void SubmitJobAndWaitComplete(string templateName, JobInput jobInput)
        {
            InitializeApi();
            _logger?.LogInformation("TemplateName is " + templateName);
            // Initial count 0 and maximum 1: the caller blocks until either the hub event or the
            // monitor releases it.
            SemaphoreSlim semaphoreCompleted = new SemaphoreSlim(0, 1);
            _noMonitor = false;

            // Completion handler: logs the state, the input URLs and the engine messages, sets
            // _noMonitor so the poller quits, then releases the waiting caller.
            SubscribeToJobCompleteEvent(jobCompleted =>
            {
                _logger?.LogInformation($"Processing of job '{jobCompleted.JobId}' completed at: {DateTime.Now} " +
                                    $"state: {jobCompleted.ExecutionState}" +
                                    $"- Input Files: {string.Join("; ", jobCompleted.InputFiles.Select(s => s.Url))}");
                var sb = new StringBuilder();
                jobCompleted.Messages.ForEach(message => { sb.Append(message); });
                _logger?.LogInformation(sb.ToString());
                _noMonitor = true;
                semaphoreCompleted.Release();
            });

            _logger?.LogInformation("TemplateName is " + templateName + " submit job with template to LPE");
            // Posts the job with output location Inputfile and the collected parameters. The
            // monitor polls the returned job, which carries the server-assigned id.
            _submittedJob = _simpleAnalysisApi.JobsPost(
                new Job(0, default, null, templateName, jobInput.InputFiles, Job.OutputLocationEnum.Inputfile,
                    null, null, jobInput.Parameters, 0));
            _logger?.LogInformation($"JobId is {_submittedJob.JobId}");
            var cancellationTokenSource = new CancellationTokenSource();
            StartMonitor(semaphoreCompleted, cancellationTokenSource);
            // Returns normally on release. If the monitor cancels the token instead, this throws
            // OperationCanceledException, which ExecuteOneAnalysis logs and rethrows.
            semaphoreCompleted.Wait(cancellationTokenSource.Token);
        }

        /// <summary>
        /// Polls on a separate task so the caller can wait on the semaphore. With a limit of 5, a
        /// first poll reading 40 followed by five more reading 40 cancels after about six minutes,
        /// and a job stuck at 0 cancels on the fifth poll. A poll exception, 100% progress or a
        /// stop flag releases the waiter instead, so the run returns without error.
        /// </summary>
        private void StartMonitor(SemaphoreSlim semaphoreCompleted, CancellationTokenSource cancellationTokenSource)
        {
            bool hasCancelled = false;
            // Captured so the loop can tell its own job from one set by a later run.
            var submittedJob = _submittedJob;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var numOfMinutesWithEqualProgress = 0;
                    // It starts at 0, so a job that stays at 0% also counts as stalled.
                    var lastProgress = 0;
                    while (true)
                    {
                        Task.Delay(DelayFor60Seconds).Wait();
                        // Shutdown clears the job and a later run replaces it; either ends this monitor.
                        if (_noMonitor || _submittedJob != submittedJob)
                        {
                            _logger?.LogInformation("No Monitor is true");
                            break;
                        }
                        var polledJob = _simpleAnalysisApi.Jobs(submittedJob.JobId);
                        _logger?.LogInformation($"Progress is {polledJob.Progress}%");
                        if (polledJob.Progress == Progress100Percent)
                        {
                            break;
                        }
                        if (polledJob.Progress == lastProgress)
                        {
                            numOfMinutesWithEqualProgress++;
                            // Uses equality, so a limit of zero or less never matches and a stall
                            // never cancels.
                            if (numOfMinutesWithEqualProgress == _maxNumOfMinutesWithEqualProgress)
                            {
                                _logger?.LogError($"No Progress for {_maxNumOfMinutesWithEqualProgress} minutes, quitting LPE");
                                cancellationTokenSource.Cancel();
                                // Skips the release in the finally block, so cancellation is the
                                // only way out of the caller's wait.
                                hasCancelled = true;
                                break;
                            }
                        }
                        else
                        {
                            lastProgress = polledJob.Progress;
                            numOfMinutesWithEqualProgress = 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger?.LogError("Job REST call throws exception: " + e.Message);
                }
                finally
                {
                    if (!hasCancelled)
                    {
                        semaphoreCompleted.Release();
                    }
                }
            });
        }

        /// <summary>
        /// Builds a SignalR connection to the engine's notification hub and routes
        /// ExecutionCompleted messages to the given action, with enums read from strings.
        /// </summary>
        private void SubscribeToJobCompleteEvent(Action<Job> actionAtJobComplete)
        {
            if (_isUnitTest)
            {
                // Test mode fires one fabricated completed job after 1.5 s; the real connection
                // below is still built.
                Task.Run(() =>
                {
                    Task.Delay(1500).Wait();
                    actionAtJobComplete(new Job(0, default, null, null, null, null, null, null, null, 0)
                    {
                        JobId = 34,
                        ExecutionState = Job.ExecutionStateEnum.Completed,
                        InputFiles = new List<InputFile>(),
                        Messages = new List<Message>()
                    });
                });
            }
            var hubConnection = new HubConnectionBuilder()
                .AddJsonProtocol(options => options.PayloadSerializerSettings.Converters.Add(new StringEnumConverter()))
                .WithUrl(BaseRoute + "/api/SimpleAnalysis/NotificationHub", options =>
                {
                    // The token is read when the connection negotiates, so it must already be set;
                    // ExecuteOneAnalysis signs in before submitting.
                    options.AccessTokenProvider = () => Task.FromResult(_authenticationToken); 
                })
                .Build();
            hubConnection.On("ExecutionCompleted", actionAtJobComplete);
            // The start is not awaited, and a failed start is only logged; completion then depends
            // on the monitor.
            hubConnection.StartAsync().ContinueWith(task => _logger?.LogError("Notification hub start failed: " + task.Exception?.GetBaseException().Message),
                TaskContinuationOptions.OnlyOnFaulted);
            // Stored so ShutdownLpe can dispose it at the end of the run.
            _hubConnection = hubConnection;
        }

        [ExcludeFromCodeCoverage]
        private void InitializeApi()
        {
            // The API is created once per engine start, using the token of that session.
            if (_simpleAnalysisApi == null)
            {
                // Sends the session token as the Authorization key, with Bearer as its prefix, to
                // BaseRoute.
                var config = new Configuration(
                    new Dictionary<string, string>(),
                    new Dictionary<string, string>
                    {
                        { "Authorization", _authenticationToken }
                    },
                    new Dictionary<string, string>
                    {
                        { "Authorization", "Bearer" }
                    },
                    BaseRoute);
                _simpleAnalysisApi = new SimpleAnalysisApi(config);
                if (_simpleAnalysisApi == null)
                {
                    string errorMessage = "Cannot create SimpleAnalysisApi";
                    _logger?.LogError(errorMessage);
                    throw new Exception(errorMessage);
                }
            }
        }

        /// <summary>
        /// Signs in with the Windows user name and the GUID secret from the environment, fails if
        /// that variable is empty, and returns the issued token.
        /// </summary>
        private string GetAuthenticationToken()
        {
            if (_authenticationApi == null)
            {
                // Built from BaseRoute at most once per instance; an injected client is kept.
                _authenticationApi = new AuthenticationApi(BaseRoute);
                if (_authenticationApi == null)
                {
                    LogAndThrow("Cannot create AuthenticationApi");
                }
            }

            var userName = GetUserName();
            _logger?.LogInformation("LPE user name: " + userName);
            var credentials = new Credentials(userName, GetAccessTokenHash());
            var webUser = _authenticationApi.Authenticate(credentials);
            _logger?.LogInformation("Authentication token received");
            return webUser.Token;
        }

        private string GetUserName()
        {
            string loginName = WindowsIdentity.GetCurrent().Name;
            string[] nameArray = loginName.Split('\\');
            if (nameArray.Length == 0)
            {
                LogAndThrow("Invalid Windows account name: " + loginName);
            }
            return nameArray[nameArray.Length - 1];
        }

        private string GetAccessTokenHash()
        {
            var value = Environment.GetEnvironmentVariable(LpeEnvironmentVariableName);
            if (string.IsNullOrEmpty(value))
            {
                LogAndThrow("Invalid environment variable: at_discoverer");
            }
            return value;
        }

        private void SetAccessTokenHash()
        {
            // A fresh GUID for each engine start, written to this process's environment before the
            // engine is launched.
            var newValue = Guid.NewGuid().ToString();
            try
            {
                _logger?.LogInformation("Creating LPE access token for user: " + Environment.UserName);
                Environment.SetEnvironmentVariable(LpeEnvironmentVariableName, newValue);
            }
            catch (Exception e)
            {
                LogAndThrow("SetAccessTokenHash: " + e.Message);
            }
        }

        /// <summary>
        /// Logs the message and throws a plain Exception, so it never returns to the caller.
        /// </summary>
        private void LogAndThrow(string message)
        {
            _logger?.LogError(message);
            throw new Exception(message);
        }
        #endregion

        /// <summary>
        /// Holds the files and parameters for one job; ToString writes each file and each key-value
        /// pair on its own line for the log.
        /// </summary>
        private class JobInput
        {
            public List<InputFile> InputFiles { get; set; }
            public Dictionary<string, string> Parameters { get; set; }

            public override string ToString()
            {
                var jobString = new StringBuilder();
                jobString.Append("Input Files:\n");
                InputFiles.ForEach(inputFile => { jobString.Append(inputFile.Url + "\n"); });
                jobString.Append("Parameters:\n");
                foreach (var key in Parameters.Keys)
                {
                    jobString.Append(key + " - " + Parameters[key] + "\n");
                }

                return jobString.ToString();
            }

        }
    }
}
