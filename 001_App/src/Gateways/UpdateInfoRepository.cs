/*
 * Fetches app version information from the server API and turns it into an UpdateInfo. The raw
 * JSON is first checked for a server error payload, then deserialized strictly into RawUpdateInfo,
 * and its version string is parsed as a semantic version. Any failure is logged and rethrown
 * unchanged to the caller.
 */
using Domain.Contracts;
using Domain.Entities;
using Domain.UseCases.Api;
using Domain.UseCases.Api.Server;
using Newtonsoft.Json;
using Semver;
using UniRx.Async;
using UnityEngine;

namespace App.Gateways
{
    public class UpdateInfoRepository : IUpdateInfoRepository
    {
        private struct RawUpdateInfo
        {
            public string current_version;
            public string download_url;
            public string message;
            public bool critical;
        }

        /// <summary>
        /// MissingMemberHandling.Error makes deserialization throw when the JSON carries a property
        /// RawUpdateInfo lacks, so a response of an unexpected shape fails instead of being partly
        /// read.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings()
        {
            MissingMemberHandling = MissingMemberHandling.Error
        };

        [Zenject.Inject] 
        private Api api;

        public async UniTask<UpdateInfo> Get()
        {
            try
            {
                var json = await api.MiscDotAppVersion();

                VelvovexErrorDeserializer.ThrowIfVelvovexError(json);

                var info = JsonConvert.DeserializeObject<RawUpdateInfo>(json, Settings);

                return new UpdateInfo
                {
                    Message = info.message ?? string.Empty,
                    Version = SemVersion.Parse(info.current_version, SemVersionStyles.Any),
                    DownloadLink = info.download_url,
                    IsCritical = info.critical
                };
            }
            catch(System.Exception)
            {
                Debug.Log("Произошло что-то исключительное в UpdateInfoRepository.Get");
                throw;
            }
        }
    }
}
