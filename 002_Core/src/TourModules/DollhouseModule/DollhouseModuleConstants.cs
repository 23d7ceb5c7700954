/*
 * Dollhouse transitions reuse the tour-wide transition duration.
 */
using UnityEngine;
namespace Core.TourModules.DollhouseModule
{
    public static class DollhouseModuleConstants
    {
        public const float TransactionDuration = TourObjectConstants.TransactionDuration;
    }
}
