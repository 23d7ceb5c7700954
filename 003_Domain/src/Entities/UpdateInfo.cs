/*
 * Update description: semantic version, download link, message and critical flag.
 */
using Semver;

namespace Domain.Entities
{
    public struct UpdateInfo
    {
        public SemVersion Version;
        public string     DownloadLink;
        public string     Message;
        public bool       IsCritical;
    }
}
