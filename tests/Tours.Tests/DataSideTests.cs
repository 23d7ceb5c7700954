/*
 * Exercises the domain use cases against a local test service and the caches held by TestApp. The
 * tests cover sign-in and token storage, estate and tour lists with cache revalidation, preview
 * textures, offline downloads through the queue, cache deletion, deprecation checks and app update
 * prompts. Each test builds its own TestApp and disposes it at the end. Async use cases are
 * awaited through Frames, so engine frames keep running while they work. Service.Change and
 * Service.Stop alter or cut off the service mid-test, which shows which results come from the
 * cache and which from the network.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using App.Di;
using Domain.Entities;
using Domain.UseCases;
using Domain.UseCases.Api.Server;
using Domain.UseCases.Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Status = Domain.UseCases.CachingReport.CachingReportStatus;

namespace Tours.Tests
{
    public class DataSideTests
    {
        /// <summary>
        /// Signs in with the account's correct password; tests call it before any use case that
        /// needs a token.
        /// </summary>
        private static void SignIn(TestApp app) =>
            Frames.Await(() => new LoginUseCase(app.Api).ExecuteAsync(new LoginUseCase.LoginRequest("anna@example.com", "secret")));

        [Fact]
        public void SignInRemembersTheTokenUntilSignOut()
        {
            using var app = new TestApp();

            // A wrong password raises the service's error with its readable message, and no auth
            // is kept afterwards.
            var wrong = Assert.Throws<VelvovexErrorException>(() =>
                Frames.Await(() => new LoginUseCase(app.Api).ExecuteAsync(new LoginUseCase.LoginRequest("anna@example.com", "nope"))));
            Assert.Equal("Wrong email or password", wrong.Message);
            Assert.False(app.Api.HasAuth);

            SignIn(app);
            // A later error keeps its own errors to itself.
            Assert.Throws<VelvovexErrorException>(() => Frames.Await(() =>
                new GetToursList(app.Api, app.StringCache, new ProjectDependencyMonoInstaller.JsonConverter<TourBadge[]>()).ExecuteAsync(10)));
            // The first exception's message is re-read after a second error was thrown, and it is
            // unchanged.
            Assert.Equal("Wrong email or password", wrong.Message);
            Assert.Equal("token-anna", app.Api.Token);
            // The token is stored in PlayerPrefs under "token", which is why a fresh Api from
            // NewApi already has it.
            Assert.Equal("token-anna", PlayerPrefs.GetString("token"));
            Assert.Equal("token-anna", app.NewApi().Token);

            Frames.Await(() => new LogoutUseCase(app.Api).ExecuteAsync());
            Assert.False(app.Api.HasAuth);
            // Logout clears both the live Api and the stored token, since a newly created Api
            // starts without auth.
            Assert.False(app.NewApi().HasAuth);

            // With the service stopped, login fails as a NetworkException instead of a service
            // error.
            app.Service.Stop();
            Assert.Throws<NetworkException>(() =>
                Frames.Await(() => new LoginUseCase(app.Api).ExecuteAsync(new LoginUseCase.LoginRequest("anna@example.com", "secret"))));
        }

        [Fact]
        public void EstateAndTourListsComeFromTheServiceAndTheCache()
        {
            using var app = new TestApp();
            var estates = new ProjectDependencyMonoInstaller.JsonConverter<Estate[]>();
            var tours = new ProjectDependencyMonoInstaller.JsonConverter<TourBadge[]>();

            // The portfolio calls work before sign-in and return the demo estate and its tours.
            var demo = Frames.Await(() => new GetPortfolioEstatesList(app.Api, app.StringCache, estates).ExecuteAsync());
            Assert.Equal(new[] { "Demo house" }, demo.Select(e => e.Title));
            // ExecuteAsync takes an estate id; 10 is the demo estate, whose only tour is 1.
            var demoTours = Frames.Await(() => new GetPortfolioToursList(app.Api, app.StringCache, tours).ExecuteAsync(10));
            Assert.Equal(new[] { 1 }, demoTours.Select(t => t.Id));

            SignIn(app);
            var mine = new GetEstatesList(app.Api, app.StringCache, estates);
            Assert.Equal(new[] { 20 }, Frames.Await(() => mine.ExecuteAsync()).Select(e => e.Id));
            // Adds estate 30 on the service side; the list object below keeps returning its cached
            // answer until it is revalidated.
            app.Service.Change("service.json", s => s["estates"].AsArray().Add(new JsonObject
            {
                ["id"] = 30, ["title"] = "Anna's office", ["owner"] = 7, ["preview"] = "/tours/2/preview.jpg", ["created"] = "2026-04-01T09:00:00+00:00",
            }));
            // Still only 20, because ExecuteAsync answers from the string cache.
            Assert.Equal(new[] { 20 }, Frames.Await(() => mine.ExecuteAsync()).Select(e => e.Id));
            // Forced revalidation asks the service and gets 30 as well; the next plain call shows
            // that the cache was replaced.
            Assert.Equal(new[] { 20, 30 }, Frames.Await(() => mine.ExecuteForceRevalidateAsync()).Select(e => e.Id));
            Assert.Equal(new[] { 20, 30 }, Frames.Await(() => mine.ExecuteAsync()).Select(e => e.Id));

            var myTours = new GetToursList(app.Api, app.StringCache, tours);
            Assert.Equal(new[] { "Flat" }, Frames.Await(() => myTours.ExecuteAsync(20)).Select(t => t.Title));
            // Estate 10 is the demo estate, not one of the user's, so the authorised tour list
            // fails with EstateNotFound as its first code.
            var notMine = Assert.Throws<VelvovexErrorException>(() => Frames.Await(() => myTours.ExecuteAsync(10)));
            Assert.Equal(ErrorCode.EstateNotFound, notMine.FirstCode);
        }

        [Fact]
        public void PreviewIsDecodedAndThenServedFromTheTextureCache()
        {
            using var app = new TestApp();
            var preview = new GetPreviewImageUseCase(app.TextureCache);
            var uri = new Uri(new Uri(app.Service.AppDomain), "tours/1/preview.jpg");

            var texture = Frames.Await(() => preview.ExecuteAsync(uri));
            // 16 by 9 is the size of the preview image in the test data.
            Assert.Equal((16, 9), (texture.width, texture.height));
            Assert.True(app.TextureCache.Has(uri));

            // With the service stopped, the second call can only be answered from the texture
            // cache.
            app.Service.Stop();
            var cached = Frames.Await(() => preview.ExecuteAsync(uri));
            Assert.Equal((16, 9), (cached.width, cached.height));
        }

        [Fact]
        public void OfflineDownloadCachesEveryFileAndTheMetadata()
        {
            using var app = new TestApp();

            var report = app.Download(1);

            Assert.Equal(Status.Success, report.Status.Value);
            Assert.Equal(100, report.Progress.Value);
            // The service's file list for tour 1 is read here (9000 is passed as given), and the
            // urls are taken from the first entry.
            var files = JArray.Parse(Frames.Await(() => app.Api.ToursDotGetFilesAsync(1, 9000)))[0]["files"].Select(f => (string)f["url"]).ToList();
            Assert.Equal(63, files.Count);
            // Each url in the list must be present in the binary cache; the url is the failure
            // message.
            Assert.All(files, url => Assert.True(app.BinaryCache.Has(new Uri(url)), url));
            // Every file is linked to tour 1 in the database, with the url as the record id.
            Assert.Equal(files.OrderBy(u => u), app.Database.GetLinkedRecords(1).Select(r => r.Id).OrderBy(u => u));
            // FromCache reads the metadata without the network.
            Assert.Equal(1, Frames.Await(() => app.GetTourMeta.FromCache(1)).Id);
            Assert.True(app.Database.Get(1).Value.IsOffline);
            // files[0] is the model, and it is compared byte for byte with the source file.
            var model = Frames.Await(() => app.BinaryCache.Get(new Uri(files[0])));
            Assert.Equal(File.ReadAllBytes(Path.Combine(TestData.FilesRoot, "tours/1/model.obj")), model);

            // A file the service loses on the way fails the download, and the tour is not offline.
            SignIn(app);
            // Tour 2 is queued with the token from the sign-in above.
            var other = app.Queue.Enqueue(new CacheTourFilesParams { TourId = 2, AuthToken = app.Api.Token });
            // One of tour 2's files is deleted from the service folder as soon as progress passes
            // 0, so a later request for that file fails.
            other.Progress.Subscribe(p => { if (p > 0) File.Delete(Path.Combine(app.Service.Folder, "files", "tours", "2", "512", "5-5.jpg")); });
            // Queue.Get returns null once the job has left the queue, whatever its outcome.
            Frames.Until(() => app.Queue.Get(2) == null, "the download of tour 2");
            Assert.Equal(Status.Faulted, other.Status.Value);
            Assert.False(app.Database.Get(2).Value.IsOffline);
        }

        [Fact]
        public void CancelledDownloadEndsCanceled()
        {
            using var app = new TestApp();
            SignIn(app);
            var report = app.Queue.Enqueue(new CacheTourFilesParams { TourId = 2, AuthToken = app.Api.Token });
            // Cancelling at the first progress strictly between 0 and 100 leaves the download
            // part-done.
            report.Progress.Subscribe(p => { if (p > 0 && p < 100) report.Cancellation.Cancel(); });
            Frames.Until(() => app.Queue.Get(2) == null, "the download to stop");

            Assert.Equal(Status.Canceled, report.Status.Value);
            // Progress stays where the cancellation stopped it, never 0 or 100.
            Assert.InRange(report.Progress.Value, 1, 99);
            Assert.False(app.Database.Get(2).Value.IsOffline);
        }

        [Fact]
        public void DeleteKeepsFilesAnotherTourLinks()
        {
            using var app = new TestApp();
            SignIn(app);
            // After both downloads, the audio file under tour 1's folder is, per the test name,
            // also linked by tour 2.
            app.Download(1);
            app.Download(2);
            var audio = new Uri(new Uri(app.Service.AppDomain), "tours/1/audio/ambient.mp3");
            var model = new Uri(new Uri(app.Service.AppDomain), "tours/1/model.obj");
            // The model's cache record, found by its absolute URI, gives the file's path relative
            // to CachePath.
            var modelFile = Path.Combine(app.CachePath, app.Database.Get(model.AbsoluteUri).Value.Destination);

            // The same database object fills all three parameters.
            new DeleteTourCache(app.Database, app.Database, app.Database).Execute(1);

            Assert.False(app.BinaryCache.Has(model));
            Assert.False(File.Exists(modelFile));
            Assert.Null(app.Database.Get(1));
            // The audio survives the delete and still reads back byte for byte.
            Assert.True(app.BinaryCache.Has(audio));
            Assert.Equal(File.ReadAllBytes(Path.Combine(TestData.FilesRoot, "tours/1/audio/ambient.mp3")), Frames.Await(() => app.BinaryCache.Get(audio)));
        }

        [Fact]
        public void TourIsDeprecatedOnceTheServiceUpdatesItAfterTheDownload()
        {
            using var app = new TestApp();
            app.Download(1);
            var deprecated = new CheckIfTourDeprecated(app.Database, app.Api);
            // Rewrites tour 1's "updated" field in the round-trip ISO 8601 format.
            void UpdatedAt(DateTimeOffset time) => app.Service.Change("meta/1.json", m => m[0]["updated"] = time.ToString("o"));

            // Five minutes before now is earlier than the download just made, so the tour is not
            // deprecated; five minutes ahead makes it deprecated.
            UpdatedAt(DateTimeOffset.Now.AddMinutes(-5));
            Assert.False(Frames.Await(() => deprecated.Execute(1)));

            UpdatedAt(DateTimeOffset.Now.AddMinutes(5));
            Assert.True(Frames.Await(() => deprecated.Execute(1)));
        }

        [Fact]
        public void AppUpdateIsReportedForANewerVersionUntilSkipped()
        {
            using var app = new TestApp();
            // The container exists only to build UpdateInfoRepository with the app's Api injected.
            var container = new Zenject.DiContainer();
            container.Bind<Domain.UseCases.Api.Api>().FromInstance(app.Api);
            var repository = container.Instantiate<App.Gateways.UpdateInfoRepository>();
            var update = new AppUpdateUseCase(repository);
            // The local version is 1.0.0; the service's current_version is checked against it.
            Application.version = "1.0.0";
            void Serve(string version, bool critical) => app.Service.Change("service.json", s =>
            {
                s["version"]["current_version"] = version;
                s["version"]["critical"] = critical;
            });

            // With the service's initial data, no update is reported.
            Assert.False(Frames.Await(() => update.CheckForUpdate()));
            Serve("1.2.0", false);
            Assert.True(Frames.Await(() => update.CheckForUpdate()));

            update.SkipCurrentUpdate();
            // The skipped version may be saved a few frames later, so the test waits for the
            // stored value.
            Frames.Until(() => PlayerPrefs.GetString("skip_version") == "1.2.0", "the skip to be kept");
            // The skipped 1.2.0 is no longer offered.
            Assert.False(Frames.Await(() => update.CheckForUpdate()));
            Serve("1.2.0", true);
            // Once the same version is marked critical, it is reported despite the skip.
            Assert.True(Frames.Await(() => update.CheckForUpdate()));
        }
    }
}
