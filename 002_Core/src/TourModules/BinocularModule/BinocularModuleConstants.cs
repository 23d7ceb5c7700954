/*
 * Splits a transition so that the alpha fade takes its last tenth.
 */
namespace Core.TourModules.BinocularModule
{
    public static class BinocularModuleConstants
    {
        const float AlphaTransactionDurationRelative = 0.1f;
        /// <summary>
        /// With a transition of 1.5, the fade lasts 0.15 and starts after a delay of 1.35.
        /// </summary>
        public const float AlphaTransactionDuration = TourObjectConstants.TransactionDuration * AlphaTransactionDurationRelative;
        public const float AlphaTransaction01Delay = TourObjectConstants.TransactionDuration - AlphaTransactionDuration;
    }
}
