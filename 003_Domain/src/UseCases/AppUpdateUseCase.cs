/*
 * Decides whether to offer an app update by comparing the repository's UpdateInfo version with the
 * running app version, and remembers a user-skipped version in PlayerPrefs so it is not offered
 * again unless the update is critical.
 */
using System;
using Core.Utils;
using Domain.Contracts;
using Domain.Entities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Semver;

namespace Domain.UseCases {
    public class AppUpdateUseCase {
        private const  string             SkipUpdateKey = "skip_version";
        private        UpdateInfo         currentUpdateInfo;
        private readonly IUpdateInfoRepository updateInfoRepository;

        public AppUpdateUseCase(IUpdateInfoRepository updateInfoRepository) {
            this.updateInfoRepository = updateInfoRepository;
        }

        /// <summary>
        /// Parsed anew from Application.version on each access.
        /// </summary>
        private SemVersion Version => SemVersion.Parse(Application.version, SemVersionStyles.Any);

        public async UniRx.Async.UniTask<bool> CheckForUpdate() {
            var updateInfo = await updateInfoRepository.Get();

            if (SemVersion.ComparePrecedence(updateInfo.Version, Version) <= 0) {
                return false;
            }

            if (updateInfo.IsCritical) {
                return true;
            }

            // Example: app 1.2.0, server 1.3.0 not critical, stored skip_version 1.3.0 gives
            // false; a later 1.4.0 no longer matches and is offered.
            if (PlayerPrefs.GetString(SkipUpdateKey) == updateInfo.Version.ToString()) {
                return false;
            }

            return true;
        }

        public UniRx.Async.UniTask<UpdateInfo> GetUpdateInfo() {
            return updateInfoRepository.Get();
        }

        /// <summary>
        /// Fetches the info again rather than reusing an earlier result; as async void, its
        /// failures cannot be awaited by the caller.
        /// </summary>
        public async void SkipCurrentUpdate() {
            UpdateInfo info = await GetUpdateInfo();
            PlayerPrefs.SetString(SkipUpdateKey, info.Version.ToString());
        }
    }
}
