/*
 * Plain data holders for server data: Session carries the cookie container from a login, Tour
 * holds a tour's descriptive fields with its dates kept as raw strings, and TourContent lists a
 * tour's files with their total size.
 */
using System.Linq;
using System.Net;

namespace App.Gateways.Server.Entities {
    public class Session {
        public Session(CookieContainer cookie) {
            CookieContainer = cookie;
        }

        public CookieContainer CookieContainer { get; }

        /// <summary>
        /// Only checks for null; the cookies themselves are not inspected.
        /// </summary>
        public static bool IsValid(Session session) {
            return session != null;
        }
    }

    public class Tour {
        public long   Id       { get; set; }
        public string Title    { get; set; }
        public string Preview  { get; set; }
        public string Screen   { get; set; }
        public string Created  { get; set; }
        public string Updated  { get; set; }
        public string Type     { get; set; }
        public long   EstateId { get; set; }

        public override string ToString() {
            return $"Tour : {Id} | {Title} | {EstateId}";
        }
    }

    public class TourContent {
        public int Id;
        public int Resolution;
        public long TotalSize;
        public System.Collections.Generic.IEnumerable<ContentItem> Files;

        public override string ToString() {
            // Files must be set before this runs, since Count() enumerates it.
            return $"TourContent : Id : {Id} | Res : {Resolution} | Size : {TotalSize} | FilesCount : {Files.Count()}";
        }
    }
}
