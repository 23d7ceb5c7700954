/*
 * Drives the lobby UI through TestScene commands such as click, type, select, key, rclick and
 * wait, and names objects by path or by shown text. Results are waited for with Frames.Until. The
 * tests cover the sign-in frame's errors, opening a tour by id or link, applying and discarding
 * settings, the account button, grid paging, and an estate's tours. They also cover a tour badge's
 * download, stop, update and delete cycle, and the buttons bar in the lobby and during play. Some
 * tests change the service data through TestScene's data callback before the scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using App.Presentation;
using App.Presentation.BadgesComponents;
using App.Presentation.PageView;
using Core;
using Core.TourModules.AudioModule;
using Core.TourModules.DollhouseModule;
using Domain.Entities;
using Newtonsoft.Json.Linq;
using TMPro;
using UniRx;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ExtraStatus = App.Presentation.BadgesComponents.TourBadgeExtraBehaviour.ExtraStatus;

namespace Tours.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// Reads the text of the TextMeshPro found at the given path.
        /// </summary>
        private static string Text(TestScene scene, string name) => scene.Find<TextMeshProUGUI>(name).text;

        /// <summary>
        /// Fills in and submits the auth frame; the default password is the correct one.
        /// </summary>
        private static void SignIn(TestScene scene, string password = "secret")
        {
            scene.Do("type AuthFrame/Email anna@example.com");
            scene.Do("type AuthFrame/Password " + password);
            scene.Do("click AuthFrame/Submit");
        }

        [Fact]
        public void AuthFrameShowsErrorsAndSignsIn()
        {
            using var scene = new TestScene();
            // The left monitor tab opens the auth frame.
            scene.Do("click Monitor/Tabs/TabLeft(Clone)");
            var frame = scene.Find<AuthFrame>("AuthFrame");
            var successes = 0;
            // Counts Success events, so the check below shows that sign-in succeeded exactly once.
            frame.Success.Subscribe(_ => successes++);

            // Submitting empty fields shows the required-fields error.
            scene.Do("click AuthFrame/Submit");
            Frames.Until(() => Text(scene, "AuthFrame/Error") == "Email and password are required", "the empty fields' error");
            SignIn(scene, "wrong");
            Frames.Until(() => Text(scene, "AuthFrame/Error") == "Wrong email or password", "the wrong password's error");
            SignIn(scene);
            // Success is confirmed by the signed-in user's own estate appearing.
            Frames.Until(() => successes == 1 && scene.Shows("Anna's flat"), "the user's estates");
            // After sign-in the submit button is no longer shown.
            Assert.False(scene.Shows("AuthFrame/Submit"));
        }

        [Fact]
        public void LaunchByIdTakesAnIdOrALinkAndRefusesTheRest()
        {
            using var scene = new TestScene();
            scene.Do("click ButtonsBar/Open a tour by its number");
            var ids = new List<int>();
            scene.Find<LaunchByIdFrame>("LaunchByIdFrame").LaunchIntent.Subscribe(ids.Add);

            // "tour" is neither a number nor a link, so an error shows and no launch intent is
            // emitted.
            scene.Do("type LaunchByIdFrame/TourId tour");
            scene.Do("click LaunchByIdFrame/Submit");
            Assert.Equal("Enter a tour number or a link to a tour", Text(scene, "LaunchByIdFrame/Error"));
            Assert.Empty(ids);

            // A link whose path ends in /tour/1 emits the id 1, and the tour then opens.
            scene.Do("type LaunchByIdFrame/TourId https://tours.example/tour/1");
            scene.Do("click LaunchByIdFrame/Submit");
            Assert.Equal(new[] { 1 }, ids);
            Frames.Until(() => scene.Get<UltimateUiController>().StateIs(UltimateUiController.State.Play), "the tour");
        }

        [Fact]
        public void SettingsApplyDiscardAndAccount()
        {
            using var scene = new TestScene();
            scene.Do("click ButtonsBar/Settings");
            Assert.Equal("Not signed in", Text(scene, "Account/Title"));
            // Apply stays hidden until a setting changes.
            Assert.False(scene.Shows("Changes/Apply"));

            // Language option index 1 is saved as "ru" below.
            scene.Do("select SettingsFrame/Language 1");
            scene.Do("click SettingsFrame/UseAzimuth");
            // Both toggles are saved as false after one click each.
            scene.Do("click SettingsFrame/Teleport");
            scene.Do("type SettingsFrame/TeleportDistance 5");
            scene.Do("click Changes/Apply");
            // The config file is read directly to check what Apply wrote.
            var saved = JObject.Parse(File.ReadAllText(AppPath.ConfigPath));
            Assert.Equal(("ru", false, false, 5f), ((string)saved["Lang"], (bool)saved["UseAzimuth"], (bool)saved["Teleport"], (float)saved["TeleportDistance"]));
            Frames.Until(() => scene.Shows("Settings saved"), "the saved settings' toast");

            scene.Do("click ButtonsBar/Settings");
            var azimuth = scene.Find<Toggle>("SettingsFrame/UseAzimuth");
            // The reopened frame shows the saved value.
            Assert.False(azimuth.isOn);
            // A change shows Discard, and Discard restores the saved value and hides itself again.
            scene.Do("click SettingsFrame/UseAzimuth");
            Assert.True(scene.Shows("Changes/Discard"));
            scene.Do("click Changes/Discard");
            Assert.False(azimuth.isOn);
            Assert.False(scene.Shows("Changes/Discard"));
            // A non-number is rejected: the field keeps 5 and no change counts as pending.
            scene.Do("type SettingsFrame/TeleportDistance far");
            Assert.Equal("5", scene.Find<TMP_InputField>("SettingsFrame/TeleportDistance").text);
            Assert.False(scene.Shows("Changes/Discard"));

            // While signed out, the account button leads to sign-in.
            scene.Do("click Account/Button");
            SignIn(scene);
            Frames.Until(() => scene.Shows("Anna's flat"), "the user's estates");
            scene.Do("click ButtonsBar/Settings");
            Assert.Equal("Signed in as anna@example.com", Text(scene, "Account/Title"));
            // While signed in, the account button signs out; the demo estates return and the
            // account title is no longer shown.
            scene.Do("click Account/Button");
            Frames.Until(() => !scene.Shows("Anna's flat") && scene.Shows("Demo house") && !scene.Shows("Account/Title"), "the demo estates");

            // Settings opened twice while signed in: the account button signs out once.
            scene.Do("click Monitor/Tabs/TabLeft(Clone)");
            SignIn(scene);
            Frames.Until(() => scene.Shows("Anna's flat"), "the user's estates");
            var logouts = 0;
            // Counts logout events so the check at the end can require exactly one.
            scene.Get<ObserveLogoutHack>().logout.Subscribe(_ => logouts++);
            scene.Do("click ButtonsBar/Settings");
            scene.Do("click SettingsModal/Close");
            scene.Do("click ButtonsBar/Settings");
            scene.Do("click Account/Button");
            Frames.Until(() => !scene.Shows("Anna's flat") && scene.Shows("Demo house"), "the demo estates");
            Assert.Equal(1, logouts);
        }

        [Fact]
        public void GridPagesEstatesAndShowsAnEstatesTours()
        {
            // Before the scene loads, demo estates 11 to 17 are added, and the second tour in the
            // list is moved to estate 11.
            using var scene = new TestScene(data: service => service.Change("service.json", s =>
            {
                for (var id = 11; id <= 17; id++)
                {
                    s["estates"].AsArray().Add(new JsonObject
                    {
                        ["id"] = id, ["title"] = $"Estate {id}", ["demo"] = true, ["preview"] = "/tours/1/preview.jpg", ["created"] = "2026-01-05T09:00:00+00:00",
                    });
                }
                s["tours"][1]["estate"] = 11;
            }));
            // Eight estates in all: the demo estate plus 11 to 17.
            Frames.Until(() => scene.Shows("Estate 17"), "eight estates");
            // The cached list shows first, then the list from the service: a second again.
            scene.Do("wait 1");
            var pages = scene.Find<PageView>("Grid/Pages");
            // Two pages, with the first page current.
            Assert.Equal((2, 0), (pages.PagesCount, pages.CurrentPageIndex));

            // On the last page the Forward button is hidden.
            scene.Do("click Pages/Forward");
            Assert.Equal(1, pages.CurrentPageIndex);
            Assert.False(scene.Shows("Pages/Forward"));
            // The left arrow key goes back one page, and pin 1 jumps forward again.
            scene.Do("key LeftArrow");
            Assert.Equal(0, pages.CurrentPageIndex);
            scene.Do("click PaginatorPin 1");
            Assert.Equal(1, pages.CurrentPageIndex);

            // An estate without tours leaves no page dots.
            scene.Do("click Estate 17");
            Frames.Until(() => scene.Shows("Header/Title: Estate 17"), "the empty estate");
            scene.Do("wait 1");
            // No pin under the paginator is active.
            Assert.DoesNotContain(scene.Find<Paginator>("Pages/Paginator").transform.Cast<Transform>(), pin => pin.gameObject.activeSelf);
            scene.Do("click Header/Back");
            Frames.Until(() => scene.Shows("Estate 17") && !scene.Shows("Header/Title"), "the estates again");

            // The first estate badge is the demo estate.
            scene.Do("click EstateBadge(Clone)");
            Frames.Until(() => scene.Shows("Header/Title: Demo house") && scene.Shows("Two-storey house"), "the estate's tours");
            var preview = scene.Find<Image>("TourBadge(Clone)/Preview").overrideSprite;
            // The preview texture's name ends in its url, which shows that tour 1's preview was
            // loaded.
            Assert.EndsWith("tours/1/preview.jpg", preview.texture.name);
            Assert.Equal(1, pages.PagesCount);

            scene.Do("click Header/Back");
            Frames.Until(() => scene.Shows("Estate 17") && !scene.Shows("Header/Title"), "the estates again");

            // A second estate asked for while the first one's previews still load: only its tours show.
            var refresher = UnityEngine.Object.FindObjectOfType<DataRefresher>();
            var firstPreview = new TaskCompletionSource<Texture2D>();
            // Previews under /tours/1/ wait on firstPreview, and every other preview resolves to
            // null at once.
            Player.Scene.Set(refresher, "previewSource", new PreviewSource((uri, _) =>
                uri.AbsolutePath.StartsWith("/tours/1/") ? firstPreview.Task : UniTask.FromResult<Texture2D>(null)));
            refresher.gridMode = DataRefresher.GridMode.Tours;
            refresher.EstateId = 10;
            // Estate 10's refresh is started but not awaited.
            var first = refresher.Refresh().AsTask();
            scene.Do("wait 1");
            refresher.EstateId = 11;
            // Estate 11's refresh is awaited to the end while estate 10's is still pending.
            Frames.Await(refresher.Refresh);
            // Estate 10's preview is released only after estate 11's tours are shown.
            firstPreview.SetResult(null);
            var stale = false;
            // The stale flag latches if estate 10's tour shows on any frame before the first
            // refresh completes.
            Frames.Until(() => (stale |= scene.Shows("Two-storey house")) || first.IsCompleted, "the first estate's refresh");
            Assert.False(stale);
            Assert.True(scene.Shows("Flat"));
            // A badge already gone, or a page view enabled before its data source, is let be.
            TourBadgesBinder.Bind(null, new TourBadgesBinder.TourBadgeBindPayload { Title = "Flat" });
            var unbound = new GameObject("Unbound", typeof(RectTransform));
            unbound.SetActive(false);
            var scroll = unbound.AddComponent<ScrollRect>();
            scroll.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
            // The inactive PageView has its private scrollRect set but no data source, so enabling
            // it tests that case.
            Player.Scene.Set(unbound.AddComponent<PageView>(), "scrollRect", scroll);
            var exceptions = new List<string>();
            // OnEnable runs inside SetActive, so any exception it logs lands in this list.
            Application.LogCallback log = (message, _, type) => { if (type == LogType.Exception) exceptions.Add(message); };
            Application.logMessageReceived += log;
            unbound.SetActive(true);
            Application.logMessageReceived -= log;
            Assert.Empty(exceptions);
        }

        [Fact]
        public void TourBadgeDownloadsStopsUpdatesAndDeletes()
        {
            // The demo estate holds a second tour, whose badge and cache stay as they were.
            using var scene = new TestScene(data: service => service.Change("service.json", s => s["tours"][1]["estate"] = 10));
            // Opens the demo estate, which now holds both tours.
            scene.Do("click EstateBadge(Clone)");
            Frames.Until(() => scene.Shows("Two-storey house") && scene.Shows("Flat"), "the estate's tours");
            // The revalidated list binds the pooled badges again, in the other order.
            scene.Do("wait 1");
            // The first badge clone is the one whose progress button the commands below click.
            var badge = scene.Find<TourBadgeExtraBehaviour>("TourBadge(Clone)");
            // Checks that tour 2 is not queued, has no cache record, and its badge is still
            // available for download.
            void OtherUnchanged()
            {
                Assert.Null(scene.Get<Domain.UseCases.QueueCacheTourFiles>().Get(2));
                Assert.Null(scene.Get<Domain.Contracts.Cache.ITourCacheRecord>().Get(2));
                var other = UnityEngine.Object.FindObjectsOfType<TourBadgeExtraBehaviour>().Single(b => b.tourId == 2);
                Assert.Equal(ExtraStatus.AvailableForDownload, other.ExtraStat.Value);
            }
            // Counts the progress buttons listed by TypedCommands.Show().
            int ProgressButtons() => TypedCommands.Show().Split('\n').Count(line => line.TrimEnd().EndsWith("Progress/Button"));
            var fill = scene.Find<Image>("TourBadge(Clone)/Progress/Fill");
            const string button = "click TourBadge(Clone)/Progress/Button";

            // The menu, moved on to the other tour, keeps that tour's actions when this one downloads.
            scene.Do("rclick Two-storey house");
            scene.Do("rclick Flat");
            scene.Do(button);
            // The menu's caption still reads Download, so it kept the other tour's action.
            Assert.Equal("Download", scene.Root.transform.Find("World/TourMenu/Panel/Action/Caption").GetComponent<TextMeshProUGUI>().text);
            Frames.Until(() => fill.fillAmount > 0f, "some progress");
            OtherUnchanged();
            // A second click on the progress button stops the download, and a third click runs it
            // to the end.
            scene.Do(button);
            Frames.Until(() => scene.Shows("Download of Two-storey house stopped"), "the stop");
            Assert.Equal(ExtraStatus.AvailableForDownload, badge.ExtraStat.Value);
            scene.Do(button);
            Frames.Until(() => scene.Shows("Two-storey house is downloaded"), "the download");
            Assert.Equal(ExtraStatus.Offline, badge.ExtraStat.Value);
            // Once the tour is offline, only one progress button is listed.
            Assert.Equal(1, ProgressButtons());
            OtherUnchanged();

            // Setting tour 1's update time a day ahead makes the downloaded copy count as outdated
            // on the next load.
            scene.Service.Change("meta/1.json", m => m[0]["updated"] = DateTimeOffset.Now.AddDays(1).ToString("o"));
            scene.Do("click Header/Back");
            Frames.Until(() => scene.Shows("Demo house") && !scene.Shows("Two-storey house"), "the estates");
            scene.Do("click EstateBadge(Clone)");
            // In the update state a second progress button is listed.
            Frames.Until(() => badge.ExtraStat.Value == ExtraStatus.AvailableForUpdate && ProgressButtons() == 2, "the update state");

            // The right-click menu now offers Update and Delete.
            scene.Do("rclick TourBadge(Clone)");
            Assert.True(scene.Shows("Action/Caption: Update"));
            Assert.True(scene.Shows("Delete/Caption: Delete from disk"));
            scene.Do("click Delete from disk");
            Frames.Until(() => scene.Shows("Two-storey house is deleted from disk"), "the delete's toast");
            // Both the tour's record and its cached model are gone.
            Assert.Null(scene.Get<Domain.Contracts.Cache.ITourCacheRecord>().Get(1));
            Assert.False(scene.Get<Domain.Contracts.Cache.ICache<Uri, byte[]>>().Has(new Uri(new Uri(scene.Service.AppDomain), "tours/1/model.obj")));
            OtherUnchanged();
        }

        [Fact]
        public void ButtonsBarSchemesAndPlayButtons()
        {
            using var scene = new TestScene();
            // Lists the active bar children as name=label; the label lookup includes inactive
            // children.
            string[] Bar() => scene.Find<App.Presentation.ButtonsBarComponents.ButtonsBar>("ButtonsBar").transform.Cast<Transform>()
                .Where(t => t.gameObject.activeSelf).Select(t => $"{t.name}={t.GetComponentInChildren<TextMeshProUGUI>(true).text}").ToArray();
            Assert.Equal(new[] { "Settings=Settings", "Open a tour by its number=Open a tour by its number", "Full screen=Full screen", "Quit=Quit" }, Bar());

            // One more frame after start lets the bar switch to its play buttons.
            var tour = PlayTests.StartTour(scene);
            EngineLoop.Frame();
            // During play, Sound and Dollhouse replace Settings and the open-by-number button.
            Assert.Equal(new[] { "Sound=Sound", "Dollhouse=Dollhouse", "Full screen=Full screen", "Quit=Quit" }, Bar());

            scene.Do("click ButtonsBar/Dollhouse");
            Frames.Until(() => tour.GetModule<DollhouseModule>().IsInDollhouse, "the dollhouse");
            scene.Do("click ButtonsBar/Sound");
            // The Sound button mutes the audio module.
            Assert.True(tour.GetModule<AudioModule>().Mute);
        }
    }
}
