/*
 * Turns the tour metadata JSON into a TourMetaData object. Execute deserializes a JSON array with
 * Json.NET into JsonTourMetaData, whose fields mirror the JSON keys, and Extract converts the
 * first element. Extract resolves the base, model and material URLs against the domain URI, picks
 * localized strings through StringI18n, builds tour points from enabled skyboxes with two-way
 * passway lists, and maps floors and audio. TourMetaData, TourPoint, Floor and TourAudio hold the
 * result, and VelvovexVector3 and VelvovexQuaternion turn raw number lists into Unity values
 * through ToUnitySpaceConverter.
 */
namespace Core.Utils.TourMetaDataDeserializing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Utils.ModelImport;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using UnityEngine.Scripting;
    using JsonSkybox = JsonTourMetaData.Skybox;

    /// <summary>
    /// Localized text: Values maps locale codes to text, and Value is the fallback.
    /// </summary>
    public struct StringI18n
    {
        public string Value { get; set; }

        public Dictionary<string, string> Values { get; set; }

        /// <summary>
        /// Matches the key exactly: with Values {"en": "Hall"}, locale "en" gives "Hall", while
        /// "de" or a null Values gives Value. A null locale throws from ContainsKey when Values is
        /// set.
        /// </summary>
        public string GetForLocaleOrDefault(string locale)
        {
            if (Values != null && Values.ContainsKey(locale))
            {
                return Values[locale];
            }

            return Value;
        }
    }

    /// <summary>
    /// Preserve keeps Unity code stripping from removing this type, which Json.NET creates through
    /// reflection.
    /// </summary>
    [Preserve]
    public class JsonTourMetaData
    {
        /// <summary>
        /// Json.NET fills these fields by name from the JSON keys. Extract drops the first
        /// character of baseurl and tour_baseurl before resolving them.
        /// </summary>
        public string baseurl;
        public bool binocular;
        public DateTime created;
        public Dictionary<string, FloorJson> floors;
        public int id;
        public string model;
        public string mtl;
        /// <summary>
        /// Each inner array is read as a pair of connected point ids; MergePassways uses only its
        /// first two entries.
        /// </summary>
        public int[][] passways;
        public string preview;
        public List<int> resolutions;
        public string screen;
        public Dictionary<string, Skybox> skyboxes;
        public StartPoint start;
        public string status;
        public StringI18n title;
        public string tour_baseurl;
        public string type;
        public DateTime updated;
        public Dictionary<string, AudioDataJson> audio;

        /// <summary>
        /// Fewer than three numbers give Vector3.zero, and numbers past the third are ignored.
        /// </summary>
        public class VelvovexVector3 : List<double>
        {
            public UnityEngine.Vector3 Get()
            {
                if (Count >= 3)
                {
                    return ToUnitySpaceConverter.Vector3((float)this[0], (float)this[1], (float)this[2]);
                }

                return UnityEngine.Vector3.zero;
            }
        }

        /// <summary>
        /// GetSkyboxRotation and GetStartRotation convert the same numbers with different
        /// conversions: points use the first, the start rotation uses the second.
        /// </summary>
        public class VelvovexQuaternion : List<double>
        {
            public UnityEngine.Quaternion GetSkyboxRotation()
            {
                return ToUnitySpaceConverter.SkyboxRotation(this);
            }

            public UnityEngine.Quaternion GetStartRotation()
            {
                return ToUnitySpaceConverter.StartRotation(this);
            }
        }

        public struct Skybox
        {
            public int floor;

            public VelvovexVector3 pos;

            public VelvovexQuaternion q;

            public double? markerY;

            public int revision;

            /// <summary>
            /// Disabled skyboxes are left out of TourMetaData.Points.
            /// </summary>
            public bool disabled;

            public StringI18n? title;

            public Dictionary<string, AudioDataJson> audio;
        }

        public struct AudioDataJson
        {
            public string url;
            public float? volume;
            public bool? loop;
            public float? pause;

            /// <summary>
            /// url is not checked, so an entry that has only a url counts as empty options.
            /// </summary>
            public bool IsEmptyAsOption => volume == null && loop == null && pause == null;
        }

        public struct StartPoint
        {
            public int skybox;
            public VelvovexQuaternion q;
        }

        public struct FloorJson
        {
            public StringI18n? title;
            public string small;
            public string big;
        }

        /// <summary>
        /// Extract reads model and mtl through these properties; an empty mtl marks a tour without
        /// a dollhouse.
        /// </summary>
        public string Model => model;

        public string Mtl => mtl;
    }

    public struct TourAudioOptions
    {
        public bool? loop;

        public float? pause;

        public float? volume;

        public TourAudioOptions(bool? loop, float? pause, float? volume)
        {
            this.loop = loop;
            this.pause = pause;
            this.volume = volume;
        }

        public override string ToString()
        {
            return $"Volume : {volume}, Loop : {loop}, Pause : {pause}";
        }
    }

    public struct TourAudio
    {
        /// <summary>
        /// Set only by the constructor, whereas options is a public field that can be changed in
        /// place.
        /// </summary>
        readonly Uri url;

        public Uri Url => url;

        public TourAudioOptions options;

        public TourAudio(Uri url, TourAudioOptions options)
        {
            this.options = options;
            this.url = url;
        }
    }

    /// <summary>
    /// Resolved tour data built by TourMetaDataDeserializer.Extract. Points and Floor are keyed by
    /// ids parsed from the JSON keys.
    /// </summary>
    public class TourMetaData
    {
        public TourMetaData(int id, string title, Uri footageBaseUrl, Uri tourBaseUrl, Uri modelFileUrl, Uri mtlFileUrl, Dictionary<int, TourPoint> points, bool hasBinocular, List<int> resolutions, int startTourPointId, UnityEngine.Quaternion startTourPointRotation, Dictionary<int, Floor> floor, Dictionary<string, TourAudio> audio, bool hasDollhouse, DateTime created, DateTime updated)
        {
            Id = id;
            Title = title;
            FootageBaseUrl = footageBaseUrl;
            TourBaseUrl = tourBaseUrl;
            // Extract already passes absolute URIs, which this Uri constructor returns unchanged,
            // so resolving them again against the footage base does not alter them.
            ModelFileUrl = new Uri(footageBaseUrl, modelFileUrl);
            Mtl = new Uri(footageBaseUrl, mtlFileUrl);
            Points = points;
            HasBinocular = hasBinocular;
            Resolutions = resolutions;
            StartTourPointId = startTourPointId;
            StartTourPointRotation = startTourPointRotation;
            HasDollhouse = hasDollhouse;
            Floor = floor;
            Audio = audio;
            Created = created;
            Updated = updated;
        }

        public int Id { get; }

        public string Title { get; }

        /// <summary>
        /// Public field keyed by skybox id that holds enabled skyboxes only; the cubemap path
        /// methods throw KeyNotFoundException for any other id.
        /// </summary>
        public Dictionary<int, TourPoint> Points;

        public Dictionary<string, TourAudio> Audio;

        public bool HasBinocular { get; }

        public bool HasDollhouse { get; }

        public List<int> Resolutions { get; }

        Uri FootageBaseUrl { get; }

        Uri TourBaseUrl { get; }

        public DateTime Created { get; }

        public DateTime Updated { get; }

        /// <summary>
        /// Yields six face URLs, 0 to 5, relative to the footage base, with the point's texture
        /// revision as the query: resolution 1024, point 7 and revision 3 give 1024/7-0.jpg?3
        /// through 1024/7-5.jpg?3. The lookup runs lazily, so a missing point fails at the first
        /// MoveNext rather than at the call. A base without a trailing '/' has its last path
        /// segment replaced.
        /// </summary>
        public IEnumerable<Uri> GetCenterCubemapTexturesPaths(int tourPoint, int resolution)
        {
            var revision = Points[tourPoint].TexturesRevision;
            for (var i = 0; i < 6; i++)
            {
                yield return new Uri(FootageBaseUrl, $"{resolution}/{tourPoint}-{i}.jpg?{revision}");
            }
        }

        /// <summary>
        /// The same six faces from the left/ subfolder, for example 1024/left/7-0.jpg?3.
        /// </summary>
        public IEnumerable<Uri> GetLeftCubemapTexturesPaths(int tourPoint, int resolution)
        {
            var revision = Points[tourPoint].TexturesRevision;
            for (var i = 0; i < 6; i++)
            {
                yield return new Uri(FootageBaseUrl, $"{resolution}/left/{tourPoint}-{i}.jpg?{revision}");
            }
        }

        /// <summary>
        /// The same six faces from the right/ subfolder, for example 1024/right/7-0.jpg?3.
        /// </summary>
        public IEnumerable<Uri> GetRightCubemapTexturesPaths(int tourPoint, int resolution)
        {
            var revision = Points[tourPoint].TexturesRevision;
            for (var i = 0; i < 6; i++)
            {
                yield return new Uri(FootageBaseUrl, $"{resolution}/right/{tourPoint}-{i}.jpg?{revision}");
            }
        }

        public int StartTourPointId { get; }

        public UnityEngine.Quaternion StartTourPointRotation { get; }

        public Uri ModelFileUrl { get; }

        public Uri Mtl { get; }

        public Dictionary<int, Floor> Floor { get; }

        /// <summary>
        /// Ids of the points linked to a tour point, as produced by MergePassways.
        /// </summary>
        public struct Passways
        {
            public Passways(int[] value)
            {
                Value = value;
            }

            public int[] Value { get; }
        }

        /// <summary>
        /// Audio is null when the skybox has no audio or an empty audio map, and Title is empty
        /// when the skybox has no title.
        /// </summary>
        public struct TourPoint
        {
            public string Title;
            public UnityEngine.Vector3 Position;
            public UnityEngine.Quaternion Rotation;
            public Passways Passways;
            public int FloorId;
            public int TexturesRevision;
            public Dictionary<string, TourAudioOptions?> Audio;
        }
    }
    /// <summary>
    /// An image is null when the JSON floor has no big or small name; otherwise it is resolved
    /// against the footage base.
    /// </summary>
    public struct Floor
    {
        public Floor(string title, Uri bigImage, Uri smallImage)
        {
            Title = title;
            BigImage = bigImage;
            SmallImage = smallImage;
        }

        public string Title { get; }

        [CanBeNull]
        public Uri BigImage { get; }

        [CanBeNull]
        public Uri SmallImage { get; }
    }

    public static class TourMetaDataDeserializer
    {
        /// <summary>
        /// raw must be a JSON array of tour objects, and VelvovexStringConverter is passed to
        /// Json.NET for it. An empty array throws ApplicationException, and only the first element
        /// is used.
        /// </summary>
        public static TourMetaData Execute(string raw, string isoLangCode, Func<string, string> defaultFloorName, Uri domainUri)
        {
            var deserializedCollection = JsonConvert.DeserializeObject<JsonTourMetaData[]>(raw, new JsonConverter[] { new VelvovexStringConverter() });
            if (deserializedCollection.Length < 1)
            {
                throw new ApplicationException("Десериализован пустой массив метаданных");
            }

            return Extract(deserializedCollection[0], isoLangCode, defaultFloorName, domainUri);
        }

        static TourMetaData Extract(JsonTourMetaData json, string isoLangCode, Func<string, string> defaultFloorNameFunc, Uri domainUri)
        {
            // Dropping the first character changes how the value resolves. With a domain path
            // ending in a/, the value /x/ gives a/x/ instead of replacing the whole path with /x/,
            // and domainUri needs a trailing '/' to keep its last segment.
            var footageBaseUrl = new Uri(domainUri, json.baseurl.Substring(1));
            var tourBaseUrl = new Uri(domainUri, json.tour_baseurl.Substring(1));

            // The start rotation goes through GetStartRotation while points use GetSkyboxRotation.
            // hasDollhouse is true only when mtl is non-empty, and a missing audio map gives null
            // Audio.
            return new TourMetaData(
                id: json.id,
                title: json.title.GetForLocaleOrDefault(isoLangCode),
                hasBinocular: json.binocular,
                resolutions: json.resolutions,
                footageBaseUrl: footageBaseUrl,
                tourBaseUrl: tourBaseUrl,
                points: ExtractTourPoints(json, isoLangCode),
                modelFileUrl: new Uri(footageBaseUrl, json.Model),
                mtlFileUrl: new Uri(footageBaseUrl, json.Mtl),
                startTourPointId: json.start.skybox,
                startTourPointRotation: json.start.q.GetStartRotation(),
                floor: ExtractFloors(footageBaseUrl, json, isoLangCode, defaultFloorNameFunc),
                audio: json.audio == null ? null : AudioDeserializer.ToTourAudioDictionary(json.audio, tourBaseUrl),
                hasDollhouse: !string.IsNullOrEmpty(json.Mtl),
                created: json.created,
                updated: json.updated
            );
        }

        /// <summary>
        /// Keys are parsed with int.Parse, so a non-numeric key throws FormatException. Two keys
        /// that parse to the same number, such as "1" and "01", make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        static Dictionary<int, Floor> ExtractFloors(Uri baseUri, JsonTourMetaData json, string isoLangCode, Func<string, string> defaultFloorNameFunc)
        {
            // A floor without a title gets defaultFloorNameFunc applied to its id string;
            // otherwise it gets the localized title.
            string PickFloorName(StringI18n? maybeName, string floorId)
            {
                return maybeName == null
                    ? defaultFloorNameFunc(floorId)
                    : maybeName.Value.GetForLocaleOrDefault(isoLangCode);
            }

            KeyValuePair<int, Floor> ParseKvp(KeyValuePair<string, JsonTourMetaData.FloorJson> pair)
            {
                return new KeyValuePair<int, Floor>(int.Parse(pair.Key),
                    new Floor(PickFloorName(pair.Value.title, pair.Key),
                        string.IsNullOrEmpty(pair.Value.big) ? null : new Uri(baseUri, pair.Value.big),
                        string.IsNullOrEmpty(pair.Value.small) ? null : new Uri(baseUri, pair.Value.small)));
            }

            return json.floors.Select(ParseKvp).ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Disabled skyboxes are filtered out before conversion. Passway lists are copied as they
        /// are, so they can name disabled points that are absent from Points, and a point with no
        /// passways gets an empty array. Key parsing and duplicates behave as in ExtractFloors.
        /// </summary>
        static Dictionary<int, TourMetaData.TourPoint> ExtractTourPoints(JsonTourMetaData json, string isoLangCode)
        {
            var passways = MergePassways(json.passways);
            KeyValuePair<int, TourMetaData.TourPoint> ToKvp(KeyValuePair<string, JsonTourMetaData.Skybox> pair)
            {
                var pointId = int.Parse(pair.Key);
                var point = new TourMetaData.TourPoint()
                {
                    Title = pair.Value.title == null ? string.Empty : pair.Value.title.Value.GetForLocaleOrDefault(isoLangCode),
                    Position = pair.Value.pos.Get(),
                    Rotation = pair.Value.q.GetSkyboxRotation(),
                    Passways = new TourMetaData.Passways(passways.ContainsKey(pointId) ? passways[pointId].ToArray() : new int[0]),
                    FloorId = pair.Value.floor,
                    Audio = ParseAudioToOptions(pair),
                    TexturesRevision = pair.Value.revision
                };
                return new KeyValuePair<int, TourMetaData.TourPoint>(pointId, point);
            }

            return json.skyboxes.Where(pair => !pair.Value.disabled).Select(ToKvp)
                .ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// Adds each pair in both directions: [[1,2],[2,3]] gives {1:[2], 2:[1,3], 3:[2]}. A
        /// repeated pair repeats its entries, an inner array shorter than two throws
        /// IndexOutOfRangeException, and extra entries are ignored.
        /// </summary>
        static Dictionary<int, List<int>> MergePassways(int[][] pass)
        {
            var passways = new Dictionary<int, List<int>>();
            foreach (var paths in pass)
            {
                var one = paths[0];
                var two = paths[1];

                if (!passways.ContainsKey(one))
                {
                    passways.Add(one, new List<int>());
                }

                passways[one].Add(two);

                if (!passways.ContainsKey(two))
                {
                    passways.Add(two, new List<int>());
                }

                passways[two].Add(one);
            }

            return passways;
        }

        /// <summary>
        /// Null and empty skybox audio both give null; otherwise AudioDeserializer builds the
        /// options for each name.
        /// </summary>
        static Dictionary<string, TourAudioOptions?> ParseAudioToOptions(KeyValuePair<string, JsonSkybox> x)
        {
            if (x.Value.audio == null)
            {
                return null;
            }
            
            return x.Value.audio.Count == 0 ? null : AudioDeserializer.ToNullableTourAudioOptionsDictionary(x.Value.audio);
        }
    }
}
