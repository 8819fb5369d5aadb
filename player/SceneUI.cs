// Stands in for the UI half of the main scene (EZ GUI objects under "[]UI Camera"); written by helper "player-ui".
public static class SceneUI
{
    public static void Build()
    {
    }
}
