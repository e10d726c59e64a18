/// <summary>
/// The feedback pop-ups that UIFeedbackController shows over the current screen.
/// </summary>
public enum FeedbackScreen
{
    None,
    CreateOwnRoom,
    PlayerName,
    IABPackageInfo,
    ExitGame,
    NotEnoughCurrency,
    NoInternetConnection,
    BuffOverview,
    SwitchHost,
    FacebookConnect,
    FacebookInvite,
    ShopBought,
    ShopError,
    ShopRestore,
    OverrideWithCloudSave
}
