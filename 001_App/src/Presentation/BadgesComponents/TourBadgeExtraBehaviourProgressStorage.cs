/*
 * Saves a tour's download progress integer in PlayerPrefs, keyed by the tour id as text; tour 42,
 * for example, is stored under key "42". Get falls back to 0, and Set writes to disk immediately.
 */
using UnityEngine;

namespace App.Presentation.BadgesComponents
{
    public static class TourBadgeExtraBehaviourProgressStorage
    {
        public static void Set(int tourid, int value)
        {
            PlayerPrefs.SetInt(tourid.ToString(), value);
            PlayerPrefs.Save();
        }

        public static int Get(int tourid, int defaultvalue = 0)
        {
            return PlayerPrefs.GetInt(tourid.ToString(), defaultvalue);
        }

        public static void Del(int tourid)
        {
            PlayerPrefs.DeleteKey(tourid.ToString());
        }
    }
}
