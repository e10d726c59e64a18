/// <summary>
/// The status codes the game's backend answers with (the "status" field of a response).
/// </summary>
public enum ServerResponseStatus
{
    // General
    Failure = 0,
    ErrorOccurred = 1,
    WrongMethod = 2,
    BalancingValues = 3,

    // User
    UserRegistered = 100,
    UserRegisterFailed = 101,
    UserRegisterGuestFailed = 102,
    UserExistEmail = 103,
    UserExistUsername = 104,
    UserExistPlatform = 105,
    UserLoggedIn = 106,
    UserLoginFailed = 107,
    UserNotFound = 108,
    UserPushActivated = 109,
    UserPushNotActivated = 110,
    UserPushDeactivated = 111,
    UserPushNotDeactivated = 112,
    UserProfileUpdated = 113,
    UserProfileNotUpdated = 114,
    UserUpdateSuccessful = 115,
    UserUpdateFailed = 116,
    UserChanged = 117,

    // Device
    DeviceRegistered = 200,
    DeviceRegisterFailed = 201,
    DeviceUpdated = 202,
    DeviceUpdateFailed = 203,
    DeviceUnregistered = 204,
    DeviceUnregisterFailed = 205,

    // Push
    PushSent = 300,
    PushFailed = 301,
    PushFacebookSent = 302,
    PushFacebookFailed = 303
}
