// The project's content as the editor would hold it: registers every scene builder and resource.
namespace Example
{
    public static class Game
    {
        public const string FirstScene = "MatchScene";
        private static bool _registered;

        public static void Register()
        {
            if (_registered)
                return;
            _registered = true;
            Assets.Create();
            BattleScenes.Register();
            MenuScene.Register();
        }
    }
}
