/*
 * Sets up data-side tests with three parts: per-process user folders, a copy of tests/data served
 * on a free loopback port, and a TestApp wiring configuration, database, caches, Api and download
 * use cases against that service. TestApp writes the config file before Configuration.Load and
 * opens the database before building the caches that share it. Download enqueues a tour and runs
 * frames until the queue is done with it, whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using App.Di;
using App.Gateways.Cache;
using App.Gateways.Database;
using App.Gateways.Server;
using Domain.Entities;
using Domain.UseCases;
using Domain.UseCases.Api;
using Newtonsoft.Json;
using Server;
using UnityEngine;

namespace Tours.Tests
{
    internal static class Isolation
    {
        /// <summary>
        /// The program's settings, PlayerPrefs and caches go under a folder of this test run.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnUserFolders()
        {
            // The process id keeps concurrent test processes apart, while all tests in one process
            // share this folder.
            var home = Path.Combine(Path.GetTempPath(), "tours-tests-" + Environment.ProcessId);
            // A module initializer runs when the assembly loads, before any test, so every later
            // read of these variables sees the test folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
        }
    }

    /// <summary>
    /// The content service stand-in on a free port of 127.0.0.1, serving a copy of tests/data
    /// that a test may change.
    /// </summary>
    public sealed class TestService : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each service its own copy, so Change in one test leaves
        /// other tests' data alone.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "tours-service-" + Guid.NewGuid().ToString("N"));
        private readonly ContentService service;

        public TestService()
        {
            Copy(TestData.Root, Folder);
            // Port 0 lets the OS choose a free port; the probe is stopped so ContentService can
            // bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            service = new ContentService(Folder, port);
            service.Start();
        }

        public string AppDomain => service.AppDomain;
        public string ApiDomain => service.ApiDomain;

        /// <summary>
        /// Parses the file, lets the callback edit the tree in place, and writes it back; edits
        /// made before a scene or app starts are what it reads at start.
        /// </summary>
        public void Change(string file, Action<JsonNode> change)
        {
            var path = Path.Combine(Folder, file);
            var json = JsonNode.Parse(File.ReadAllText(path));
            change(json);
            File.WriteAllText(path, json.ToJsonString());
        }

        /// <summary>
        /// Stop ends serving but keeps the copied folder, while Dispose also deletes it.
        /// </summary>
        public void Stop() => service.Dispose();

        public void Dispose()
        {
            service.Dispose();
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Copies files first, then recurses into subfolders; CreateDirectory runs before any
        /// File.Copy into the target, and File.Copy without overwrite throws if a file already
        /// exists there.
        /// </summary>
        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    /// <summary>
    /// The data side composed as InnerDependencyInstaller and DomainDependencyInstaller compose it,
    /// against the service stand-in, with settings, PlayerPrefs and cache of its own.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public readonly TestService Service = new TestService();
        /// <summary>
        /// Ends in a slash and is written as FilesDomain in the settings below.
        /// </summary>
        public readonly string CachePath = Path.Combine(Path.GetTempPath(), "tours-cache-" + Guid.NewGuid().ToString("N")) + "/";
        public readonly Database Database = new Database();
        public readonly Api Api;
        public readonly TextureCache TextureCache;
        public readonly StringCache StringCache;
        public readonly BinaryCache BinaryCache;
        public readonly TourMetaCache MetaCache;
        public readonly GetTourMeta GetTourMeta;
        public readonly CacheTourFiles CacheTourFiles;
        public readonly QueueCacheTourFiles Queue;

        public TestApp()
        {
            // Clearing PlayerPrefs keeps values left by an earlier test in this process out of
            // this one.
            PlayerPrefs.DeleteAll();
            var settings = new Dictionary<string, object>
            {
                ["AppDomain"] = Service.AppDomain, ["ApiDomain"] = Service.ApiDomain, ["FilesDomain"] = CachePath, ["Lang"] = "en",
            };
            // The settings file is written to AppPath.ConfigPath before Configuration.Load runs,
            // so the load sees this test's domains and cache path.
            Directory.CreateDirectory(Path.GetDirectoryName(AppPath.ConfigPath));
            File.WriteAllText(AppPath.ConfigPath, JsonConvert.SerializeObject(settings));
            var json = new ProjectDependencyMonoInstaller.JsonConverter<Dictionary<Cfg, object>>();
            Configuration.Load(json, json);

            // Cache storage is created before Database.Open, and every cache below is built on
            // that one opened database.
            CreateCacheStorage.Execute(AppPath.Cache);
            Database.Open(new Uri(AppPath.Cache, UriKind.Absolute));
            TextureCache = new TextureCache(Database);
            StringCache = new StringCache(Database);
            BinaryCache = new BinaryCache(Database);
            MetaCache = new TourMetaCache(Database);
            Api = NewApi();
            GetTourMeta = new GetTourMeta(Api, MetaCache);
            // The response is parsed as a list of objects and the files array of the first is
            // taken; an empty list throws when indexed.
            var getTourFiles = new GetTourFiles(Api, StringCache, raw =>
                JsonConvert.DeserializeObject<List<Dictionary<string, TourFile[]>>>(raw)[0]["files"]);
            // Database fills two of the constructor's parameters, and GetTourMeta is shared with
            // the metadata path built above.
            CacheTourFiles = new CacheTourFiles(getTourFiles, BinaryCache, Database, Database, GetTourMeta, new AddTourMetaToCache(MetaCache));
            Queue = new QueueCacheTourFiles(CacheTourFiles);
        }

        /// <summary>
        /// Builds another client with the same arguments as the Api field, including the running
        /// Application.version, so it reflects any version a test set.
        /// </summary>
        public Api NewApi() => new Api(Service.AppDomain, Service.ApiDomain, "windowsplayer", Application.version, "2.0", "en",
            new ProjectDependencyMonoInstaller.JsonConverter<UsersDotAuthorizeResponse>());

        public CachingReport Download(int tourId)
        {
            // The token is sent only when Api holds authorization, otherwise null.
            var report = Queue.Enqueue(new CacheTourFilesParams { TourId = tourId, AuthToken = Api.HasAuth ? Api.Token : null });
            // Waits until the status is neither Pending nor Progress and the queue no longer holds
            // the tour, so success and failure both return the report.
            Frames.Until(() => report.Status.Value != CachingReport.CachingReportStatus.Pending &&
                report.Status.Value != CachingReport.CachingReportStatus.Progress && Queue.Get(tourId) == null, "the download of tour " + tourId);
            return report;
        }

        public void Dispose()
        {
            // The database is closed before the service and the cache folder are removed.
            Database.Dispose();
            Service.Dispose();
            Directory.Delete(CachePath, true);
        }
    }
}
