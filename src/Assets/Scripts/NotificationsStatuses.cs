// The game's values for PrideRixSave.NotificationsStatus and RateStatus: one set (0 deny, 1 allow: the save's default, 2 unavailable) under each name its users give it.
public class NotificationsStatuses
{
	public const int Unauthorized = 0;
	public const int DontShowAgain = 0;
	public const int On = 1;
	public const int Unavailable = 2;
}

public class NotificationsStatus : NotificationsStatuses
{
}

public class RateStatuses : NotificationsStatuses
{
}
