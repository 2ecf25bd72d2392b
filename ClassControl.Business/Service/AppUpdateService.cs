/*
 * Checks a remote text file for a newer package version and, when one exists, downloads the
 * matching MSIX bundle to the temp folder and installs it through the Windows PackageManager.
 * CheckForUpdateAsync has to run first and return true, because it stores the parsed server
 * version and builds the static PackageUrl that ApplyUpdateAsync later downloads from.
 * ApplyUpdateAsync raises PhaseChanged for the download and then for the install. It forwards both
 * its own download percentages and the installer's progress through ProgressChanged. All requests
 * go through one static HttpClient built in the static constructor.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using ClassControl.Business.Helpers;
using ClassControl.Common;
using ClassControl.Domain.Contracts.Application;
using ClassControl.Domain.Contracts.Http;
using ClassControl.Domain.Enums;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.Storage;

namespace ClassControl.Business.Service
{
    public class AppUpdateService : IAppUpdateService
    {
        // 설치 진행률 이벤트 선언
        public event EventHandler<DeploymentProgress> ProgressChanged;

        /// <summary>
        /// Raised with UpdatePhase.WindowsUpdate before the download begins and with
        /// UpdatePhase.Install once the package file is on disk.
        /// </summary>
        public event EventHandler<UpdatePhase> PhaseChanged;


        public Version LatestServerVersion => _latestServerVersion;
        /// <summary>
        /// Stays null until a check parses the server's version text; ApplyUpdateAsync uses it to
        /// name the temp file.
        /// </summary>
        private Version _latestServerVersion;

        // Package Version 
        public Version CurrentVersion { get; }

        private const string UpdateBaseUrl = "https://cdn.updates.example/windows";
        private const string VersionFilePath = "Version.txt";
        private const string PackageFileName = "ClientPackage";
        private const string PackageFileExtension = ".msixbundle";
        
        private static readonly string VersionUrl = $"{UpdateBaseUrl}/{VersionFilePath}";
        /// <summary>
        /// Empty until CheckForUpdateAsync finds a newer version; because it is static, every
        /// instance shares the last value set.
        /// </summary>
        private static string PackageUrl = "";

        // 다운로드용 HttpClient
        private static readonly HttpClient _httpClient;
        
        /// <summary>
        /// Runs once per process, so the handler and default headers set here apply to the version
        /// check and the package download alike.
        /// </summary>
        static AppUpdateService()
        {
            var handler = new SocketsHttpHandler
            {
                SslOptions = new SslClientAuthenticationOptions
                {
                    AllowRenegotiation = true,
                },
            };
            
            _httpClient = new HttpClient(handler);
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("curl/8.13.0");
            _httpClient.DefaultRequestHeaders.Accept.ParseAdd("*/*");
        }

        public AppUpdateService()
        {
            var package = Package.Current;
            if (package != null && package.Id?.Version != null)
            {
                var packageVersion = package.Id.Version;
                CurrentVersion = new Version(packageVersion.Major, packageVersion.Minor, packageVersion.Build, packageVersion.Revision);
                return;
            }

            Logger.W("[AppUpdateService] Package.Current or its Id.Version is null. Defaulting CurrentVersion to 0.0.0.0");
            CurrentVersion = new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns true only when the server text parses as a Version greater than CurrentVersion;
        /// empty text, unparseable text, network errors, timeouts and any other exception are
        /// logged and give false instead of throwing.
        /// </summary>
        public async Task<bool> CheckForUpdateAsync()
        {
            try
            {
                Logger.I($"[AppUpdateService] Checking for update at: {VersionUrl}");
                
                string versionString = await _httpClient.GetStringAsync(VersionUrl);
                versionString = versionString?.Trim();

                if (string.IsNullOrWhiteSpace(versionString))
                {
                    Logger.W("[AppUpdateService] Server returned empty version string");
                    return false;
                }

                Logger.I($"[AppUpdateService] Server version: {versionString}, Current version: {CurrentVersion}");

                if (Version.TryParse(versionString, out var serverVersion))
                {
                    // Stored even when the server version is not newer, so LatestServerVersion
                    // reflects the last successful parse.
                    _latestServerVersion = serverVersion;
                    
                    var isUpdateAvailable = serverVersion.CompareTo(CurrentVersion) > 0;

                    Logger.I($"[AppUpdateService] Update available: {isUpdateAvailable}");
                    if (isUpdateAvailable)
                    {
                        // Uses the trimmed server text exactly as written in the file name; when
                        // no update is found, PackageUrl keeps whatever an earlier check set.
                        PackageUrl = $"{UpdateBaseUrl}/{PackageFileName}_{versionString}{PackageFileExtension}";
                    }

                    Logger.I("update url: " + PackageUrl);
                    return isUpdateAvailable;
                }

                Logger.E($"[AppUpdateService] Failed to parse server version: {versionString}");
                return false;
            }
            catch (HttpRequestException httpEx)
            {
                Logger.E($"[AppUpdateService] Network error checking for update: {httpEx.Message}");
                return false;
            }
            catch (TaskCanceledException timeoutEx)
            {
                Logger.E($"[AppUpdateService] Timeout checking for update: {timeoutEx.Message}");
                return false;
            }
            catch (Exception e)
            {
                Logger.E($"[AppUpdateService] Error checking for update: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// downloadToken cancels the request, the body reads and the file writes, while
        /// installToken cancels only the wait on the deployment; cancellation is rethrown, other
        /// failures return false, and true means the package was registered.
        /// </summary>
        public async Task<bool> ApplyUpdateAsync(CancellationToken downloadToken, CancellationToken installToken)
        {
            string localPackagePath = null;
            var installSucceeded = false;
            
            try
            {
                Logger.I("[AppUpdateService] Starting update process...");
                
                // A nonzero result is only logged; the update continues whether or not restart
                // registration succeeded.
                UInt32 result = RestartHelper.RegisterApplicationRestart(null, RestartHelper.RestartFlags.NONE);
                if (result == 0)
                {
                    Logger.I("[AppUpdateService] Application registered for restart after update");
                }
                else
                {
                    Logger.W($"[AppUpdateService] Failed to register application for restart. Result: {result}");
                }
                
                
                var packageManager = new PackageManager();

                // 0. 현재 작업을 WindowsUpdate로 명시
                PhaseChanged?.Invoke(this, UpdatePhase.WindowsUpdate);
                
                // 1. 원격 패키지를 먼저 다운로드
                Logger.I($"[AppUpdateService] Downloading package from: {PackageUrl}");
                
                // 임시 폴더에 다운로드
                localPackagePath = Path.Combine(Path.GetTempPath(), $"{PackageFileName}_{_latestServerVersion}{PackageFileExtension}");
                
                // 다운로드 진행률 보고
                using (var response = await _httpClient.GetAsync(PackageUrl, HttpCompletionOption.ResponseHeadersRead, downloadToken))
                {
                    response.EnsureSuccessStatusCode();
                    
                    // Without a Content-Length header the total is -1 and no download progress
                    // events are raised at all.
                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    var canReportProgress = totalBytes > 0;
                    var bytesRead = 0L;

                    // FileMode.Create overwrites any file left from an earlier attempt with the
                    // same name.
                    await using (var contentStream = await response.Content.ReadAsStreamAsync(downloadToken))
                    await using (var fileStream = new FileStream(
                        localPackagePath, 
                        FileMode.Create, 
                        FileAccess.Write, 
                        FileShare.None, 
                        bufferSize: 8192,
                        useAsync: true))
                    {
                        var buffer = new byte[8192];
                        int read;
                        
                        while ((read = await contentStream.ReadAsync(buffer, downloadToken)) > 0)
                        {
                            await fileStream.WriteAsync(buffer.AsMemory(0, read), downloadToken);
                            bytesRead += read;
                            
                            // DeploymentProgress는 uint 타입
                            if (canReportProgress)
                            {
                                // Multiplying before dividing keeps integer precision, and long
                                // arithmetic avoids overflow: 4,194,304 of 8,388,608 bytes gives
                                // 419,430,400 / 8,388,608 = 50.
                                uint progressPercentage = (uint)((bytesRead * 100) / totalBytes);
                                var progress = new DeploymentProgress
                                {
                                    state = DeploymentProgressState.Queued,
                                    percentage = progressPercentage
                                };
                                ProgressChanged?.Invoke(this, progress);
                            }
                        }
                    }
                }
                
                Logger.I($"[AppUpdateService] Download completed. Local path: {localPackagePath}");

                // 로컬 파일 URI 생성
                var localPackageUri = new Uri(localPackagePath);

                PhaseChanged?.Invoke(this, UpdatePhase.Install);
                
                // 2. 로컬에 다운로드된 패키지로 설치/등록 진행
                Logger.I("[AppUpdateService] Installing (registering) package from local file...");
                
                // ForceApplicationShutdown lets Windows close the running app, including this
                // process, so the package can be replaced.
                var installOperation = packageManager.AddPackageAsync(
                    localPackageUri,
                    dependencyPackageUris: null,
                    deploymentOptions: DeploymentOptions.ForceApplicationShutdown
                );
                
                // 진행률 핸들러
                installOperation.Progress = (asyncInfo, progressInfo) =>
                {
                    ProgressChanged?.Invoke(this, progressInfo);
                };

                // 설치 완료 대기
                var deploymentResult = await installOperation.AsTask(installToken);

                // 3. 결과 확인
                if (!deploymentResult.IsRegistered)
                {
                    Logger.E($"[AppUpdateService] Installation failed. ErrorText: {deploymentResult.ErrorText}, ExtendedErrorCode: 0x{deploymentResult.ExtendedErrorCode:X}");
                    return false;
                }

                installSucceeded = true;
                Logger.I("[AppUpdateService] Update installed successfully. App will shut down.");
                return true;
            }
            catch (OperationCanceledException)
            {
                Logger.I("[AppUpdateService] Update was cancelled.");
                // Rethrowing lets the caller tell a cancel apart from a failure; the finally block
                // still removes a partial download.
                throw; // OperationCanceledException을 다시 던져서 호출자가 처리하도록
            }
            catch (Exception e)
            {
                Logger.E($"[AppUpdateService] Error applying update: {e.Message}");
                Logger.E($"[AppUpdateService] Stack trace: {e.StackTrace}");
                return false;
            }
            finally
            {
                // 설치 실패 시에만 정리 (성공 시에는 Windows가 처리)
                if (!installSucceeded && localPackagePath != null)
                {
                    try
                    {
                        if (File.Exists(localPackagePath))
                        {
                            File.Delete(localPackagePath);
                            Logger.I($"[AppUpdateService] Cleaned up temp file: {localPackagePath}");
                        }
                    }
                    catch (Exception cleanupEx)
                    {
                        Logger.W($"[AppUpdateService] Failed to clean up temp file: {cleanupEx.Message}");
                    }
                }
            }
        }
    }
}
