/*
 * Turns the JSON audio records of tour metadata into TourAudio values. Each URL is resolved
 * against a base Uri, and loop, pause and volume become TourAudioOptions. The dictionary forms
 * keep the same keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core.Utils.TourMetaDataDeserializing {
    public static class AudioDeserializer {
        public static TourAudio ToTourAudio(this JsonTourMetaData.AudioDataJson json, System.Uri baseUri) {
            // A relative url is resolved against baseUri, while an absolute one replaces it.
            return new TourAudio(new System.Uri(baseUri, json.url), json.ToTourAudioOptions());
        }

        public static TourAudioOptions ToTourAudioOptions(this JsonTourMetaData.AudioDataJson json) {
            return new TourAudioOptions(json.loop, json.pause, json.volume);
        }

        public static Dictionary<string, TourAudio> ToTourAudioDictionary(this  Dictionary<string,
                JsonTourMetaData.AudioDataJson> rawDict, System.Uri baseUri) {
            return rawDict.ToDictionary(pair => pair.Key, pair => pair.Value.ToTourAudio(baseUri));
        }
        
        public static Dictionary<string, TourAudioOptions?> ToNullableTourAudioOptionsDictionary(this  Dictionary<string,
                JsonTourMetaData.AudioDataJson> rawDict) {
            // Entries flagged IsEmptyAsOption map to null instead of to options.
            return rawDict.ToDictionary(pair => pair.Key, pair => pair.Value.IsEmptyAsOption ? (TourAudioOptions?) null : pair.Value.ToTourAudioOptions());
        }
    }
}
