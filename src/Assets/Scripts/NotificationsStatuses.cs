/// <summary>
/// Integer status codes: Unauthorized and DontShowAgain are both 0, and the two subclasses add
/// nothing.
/// </summary>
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
