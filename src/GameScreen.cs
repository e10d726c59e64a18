/// <summary>
/// The menu and game screens that MainUIController switches between.
/// </summary>
public enum GameScreen
{
    Loading,
    MainScreen,
    Lobby,
    Hero,
    Forge,
    Shop,
    ShopMenu,
    Tavern,
    Options,
    Battle,
    Waiting,
    Empty,
    BASE,
    Start
}
