namespace TabTale.CityBuilders
{
    // Something that can ask for a thought bubble: a building or a resident (ThoughtBubbleLoop).
    public interface IThoughtBubblesRequest
    {
        void AddThoughtBubble();
        TileView GetLocation();
        ThoughtBubbleRequesterType GetRequesterType();
    }
}
