/*
 * Marks a directory as cache storage by writing the app version into VERSION.txt; Exists treats a
 * directory without that file as absent.
 */
using System.IO;
using UnityEngine;

namespace Domain.UseCases {
    public class CreateCacheStorage {
        private const string VersionFileName = "VERSION.txt";

        public static bool Exists(string dir) {
            if (!Directory.Exists(dir))
                return false;

            if (!File.Exists(Path.Combine(dir, VersionFileName)))
                return false;

            return true;
        }

        /// <summary>
        /// CreateDirectory does nothing if the directory exists; the version file is overwritten.
        /// </summary>
        public static void Execute(string dir) {
            Directory.CreateDirectory(dir);
            File.WriteAllText(
                Path.Combine(dir, VersionFileName)
                , Application.version
            );
        }
    }
}
