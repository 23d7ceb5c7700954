/*
 * Enums for configuration keys (Cfg), hint display modes and the R key set. Members take implicit
 * values by position except where pinned, so inserting or reordering members changes the numbers
 * of every member after them.
 */
namespace Domain.Entities
{
    /// <summary>
    /// Ten members, numbered 0 to 9 in declaration order, so AppDomain is 0 and UmpEnabled is 9.
    /// </summary>
    public enum Cfg
    {
        AppDomain,
        ApiDomain,
        FilesDomain,
        Fps,
        Lang,

        UseAzimuth,
        HintMode,

        TeleportDistance,
        Teleport,

        UmpEnabled,
    }

    /// <summary>
    /// Once is 0, OncePerLaunch is 1 and Every is 2; an unassigned HintMode field reads as Once.
    /// </summary>
    public enum HintMode
    {
        Once,
        OncePerLaunch,
        Every,
    }

    public enum R
    {
        LobbyTabMyTours,
        LobbyTabExamples,

        LobbyBack,
        LobbyFooterLogout,
        LobbyAuthRequired,

        AuthSignIn,
        AuthEmail,
        AuthPassword,
        AuthForgot,
        AuthRemember,
        AuthSubmit,

        LaunchByIdModalTitle,
        LaunchByIdModalInputFieldText,
        LaunchByIdModalSubmit,

        /// <summary>
        /// Pinned to 15 while LaunchByIdModalSubmit is 13, so no member takes 14; the members after
        /// it count up from here, so SettingFrameApplyChanges is 16 and SettingsTitle is 17.
        /// </summary>
        SettingFrameEnableAzimuth = 15,
        SettingFrameApplyChanges,
        SettingsTitle,
        SettingsReopenToApply,
        SettingFrameLoggedInAs_f,
        SettingFrameNotLogged,
        SettingFrameLogin,
        SettingFrameLogout,

        UpdateFrameTitle,
        UpdateFrameDownloadButton,
        UpdateFrameSkipButton,

        VrLockMessage,

        CtxDownload,
        CtxStop,
        CtxUpdate,
        CtxDownloaded,
        CtxLaunchOnline,
        CtxDeleteFromDisk,

        NoInternetConnectionMessage,

        TourCannotBeLaunched_f,

        MetadataError,
        LauncherError,
        TourPatchingIsCanceled,

        TourCannotBePatched,
        PatchCannotBeCreated,

        Tooltip_RegularDollhouse,
        Tooltip_Fullscreen,
        Tooltip_LaunchTourById,
        Tooltip_Quit,
        Tooltip_Settings,
        Tooltip_VRTV_Mode,

        Hint_Click,
        Hint_Map,
        Hint_TurningWalking,
        Hint_Walking,

        UnknownExceptionMessage_f,

        Tooltip_Sound,

        TourDontExists,

        Floor_f,


        TourDownloadedSuccesfully_f,
        TourDownloadingFaulted_f2,
        TourDownloadingPaused_f,
        TourDeletedSuccessfully_f,
        InvalidTourId,

        DiscardChanges,
        TeleportationDistance,
        TeleportationDistanceMeter,

        HintFire,
        AllHintFire,
    }
}
