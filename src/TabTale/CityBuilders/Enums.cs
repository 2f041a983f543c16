namespace TabTale
{
    public enum SoundLayer
    {
        Main,
        Music
    }

    public enum GameElementType
    {
        Item
    }
}

namespace TabTale.CityBuilders
{
    // Names are the config strings Recipe parses. Values stay single digits: RecipeManager builds
    // recipe keys by concatenating them.
    public enum GroundElementType
    {
        Empty = 0,
        None = Empty,
        Nothing = Empty,
        Grass = 1,
        Destroy = 2,
        ChocolateCube = 3,
        Candy = 4,
        PinkJuice = 5,
        SourStrip = 6,
        SodaBubbles = 7,
        ChocolateCoin = 8,
        SugarDust = 9
    }

    // Names are also the prefab names under Prefabs/AirObjects/ and the material config keys.
    public enum AirElementType
    {
        Empty = 0,
        None = Empty,
        BirdGreen,
        BirdRed,
        CloudSpiral,
        CloudHeart,
        Rainbow,
        AirBalloonYellow,
        AirBalloonPink,
        ZeppelinGreen,
        ZeppelinPink,
        AirplaneOrange,
        AirplaneWhite,
        AirplanePink
    }

    // A reward building is (RewardItemType)<its reward recipe number> (Recipe, RecipeManager); reward
    // recipes take ids from 100 up (RecipeGroup.Reward). The card rewards below sit under 100, and
    // their names match the GroundElementType and AirElementType names they convert to.
    public enum RewardItemType
    {
        Empty = 0,
        None = Empty,
        Nothing = Empty,
        NoReward = Empty,
        Happiness,
        Destroy,
        ChocolateCube,
        Candy,
        PinkJuice,
        SourStrip,
        SodaBubbles,
        ChocolateCoin,
        SugarDust,
        BirdGreen,
        BirdRed,
        CloudSpiral,
        CloudHeart,
        Rainbow,
        AirBalloonYellow,
        AirBalloonPink,
        ZeppelinGreen,
        ZeppelinPink,
        AirplaneOrange,
        AirplaneWhite,
        AirplanePink
    }

    public enum ElementType
    {
        TOOL_ELEMENT_TYPE,
        DECORATION_ELEMENT_TYPE
    }

    public enum GroundDirection
    {
        LEFT,
        RIGHT,
        UP,
        DOWN
    }

    public enum VehicleType
    {
        CAR,
        BOAT,
        TRAIN
    }

    // Parsed from the recipe config "tileAnimation" string.
    public enum TileAnimation
    {
        None,
        NoneWithDelay,
        Lower,
        Fade,
        Scale,
        ScaleNoDelay,
        Pop
    }

    public enum BuildingAnimation
    {
        Shake,
        ScaleIn,
        ScaleInNoDelay,
        FadeIn,
        Pop,
        Squeeze
    }

    public enum BuildingConnection
    {
        None,
        Top,
        Right,
        Bottom,
        Left
    }

    // Parsed from the recipe config "constructionEffect" string.
    public enum BuildingConstructionEffect
    {
        None,
        Dust,
        Wet,
        Road
    }

    public enum DayNightState
    {
        Day,
        Night
    }

    public enum ThoughtBubbleRequesterType
    {
        Building,
        Resident
    }
}
