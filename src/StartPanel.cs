public class StartPanel : BasePanel
{
    // Set once the player has logged in to the leaderboard.
    public static bool isGameCenterLogin = false;
}
