using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Gateways.Database;
using Domain.Entities;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Tours.Tests
{
    /// <summary>
    /// The program's scene as the start builds it, with settings, PlayerPrefs and cache of its own,
    /// against the service stand-in, driven by typed commands.
    /// </summary>
    public sealed class TestScene : IDisposable
    {
        public readonly TestService Service = new TestService();
        public readonly string CachePath = Path.Combine(Path.GetTempPath(), "tours-cache-" + Guid.NewGuid().ToString("N")) + "/";
        public readonly GameObject Root;

        /// <param name="restart">Keeps the settings and PlayerPrefs the last scene left, but for
        /// the service's address and the cache.</param>
        /// <param name="headset">The model of a headset to connect, as the start's --headset.</param>
        public TestScene(Dictionary<string, object> settings = null, Action<TestService> data = null, bool restart = false, string headset = null)
        {
            if (headset != null) Valve.VR.Headset.Connect(headset);
            data?.Invoke(Service);
            var config = restart
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(AppPath.ConfigPath))
                : new Dictionary<string, object> { ["Lang"] = "en" };
            if (!restart) PlayerPrefs.DeleteAll();
            config["AppDomain"] = Service.AppDomain;
            config["ApiDomain"] = Service.ApiDomain;
            config["FilesDomain"] = CachePath;
            foreach (var pair in settings ?? new Dictionary<string, object>()) config[pair.Key] = pair.Value;
            Directory.CreateDirectory(Path.GetDirectoryName(AppPath.ConfigPath));
            File.WriteAllText(AppPath.ConfigPath, JsonConvert.SerializeObject(config));
            EngineLoop.Install();
            Root = Player.Scene.Start();
            Frames.Until(() => Shows("Demo house"), "the lobby");
        }

        public DiContainer Container => Root.GetComponent<SceneContext>().Container;

        public T Get<T>() => Container.Resolve<T>();

        public T Find<T>(string name) where T : Component => TypedCommands.Find(name, typeof(T)).GetComponent<T>();

        public bool Shows(string text) => TypedCommands.Show().Contains(text);

        /// <summary>
        /// Gives a typed command and runs the frames it takes.
        /// </summary>
        public void Do(string command)
        {
            TypedCommands.Execute(command);
            Frames.Until(() => !TypedCommands.Busy, command);
            EngineLoop.Frame();
        }

        public void Dispose()
        {
            var database = Get<Database>();
            // As the scene's end would, the tour goes with what it made outside the scene.
            Get<Domain.Contracts.ITourLauncherService>().Stop();
            // The scene ends: every object at its top goes, those the program moved there too.
            foreach (var top in Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.transform.parent == null)) UnityEngine.Object.Destroy(top);
            Frames.Until(() => Root == null, "the scene to go");
            database.Dispose();
            if (Valve.VR.Headset.IsConnected) Valve.VR.Headset.Disconnect();
            Service.Dispose();
            Directory.Delete(CachePath, true);
        }
    }
}
