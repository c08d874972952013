/// <summary>
/// Groups AppLovin event-name string constants under MaxEvents.AppLovin, covering login,
/// registration, tutorial, level, achievement, virtual-currency spend, in-app purchase, invitation
/// and share events.
/// </summary>
public static class MaxEvents
{
    public class AppLovin
    {
        public const string UserLoggedIn = "login";
        public const string UserCreatedAccount = "registration";
        public const string UserCompletedTutorial = "tutorial";
        
        public const string UserCompletedLevel = "level";
        public const string UserCompletedAchievement = "achievement";
        
        public const string UserSpentVirtualCurrency = "vcpurchase";
        public const string UserCompletedInAppPurchase = "iap";
        
        public const string UserSentInvitation = "invite";
        public const string UserSharedLink = "share";
    }
}
