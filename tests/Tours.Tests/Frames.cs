/*
 * Provides blocking waits that drive the engine loop on the test thread, plus the location of the
 * test data. Await starts a UniTask, turns it into a Task and steps frames until it completes.
 * Until steps frames until a condition holds, failing after Timeout seconds with a message built
 * from its label. Test parallelization is switched off for the whole assembly, so tests never run
 * side by side.
 */
using System;
using System.IO;
using UniRx.Async;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tours.Tests
{
    /// <summary>
    /// Runs the engine's frames on the test's thread until what the test waits for is done.
    /// </summary>
    public static class Frames
    {
        public const float Timeout = 20f;

        public static T Await<T>(Func<UniTask<T>> start)
        {
            EngineLoop.Install();
            var task = start().AsTask();
            Until(() => task.IsCompleted, "the task");
            // GetResult rethrows the task's own exception rather than an AggregateException, which
            // lets Assert.Throws match the exception type.
            return task.GetAwaiter().GetResult();
        }

        public static void Await(Func<UniTask> start) => Await(async () =>
        {
            await start();
            return true;
        });

        public static void Until(Func<bool> condition, string what)
        {
            EngineLoop.Install();
            Assert.True(EngineLoop.RunUntil(condition, Timeout), "timed out waiting for " + what);
        }
    }

    public static class TestData
    {
        public static readonly string Root = Find();

        public static string FilesRoot => Path.Combine(Root, "files");

        /// <summary>
        /// The trailing slash makes relative URIs resolve inside the files folder.
        /// </summary>
        public static Uri FilesUri => new Uri(FilesRoot + "/");

        public static string Meta(int tourId) => File.ReadAllText(Path.Combine(Root, "meta", $"{tourId}.json"));

        private static string Find()
        {
            // Walks up from the output directory to the first ancestor that holds tests/data, and
            // throws if none does.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "tests", "data");
                if (Directory.Exists(candidate)) return candidate;
            }
            throw new DirectoryNotFoundException("tests/data");
        }
    }
}
