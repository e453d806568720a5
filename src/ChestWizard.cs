/// <summary>
/// Declares a six-counter struct, a chest setup record with a rarity guarantee, and a two-value
/// Gold/Rum enum.
/// </summary>
internal struct CountSet
{
    internal int FirstCount;
    internal int SecondCount;
    internal int ThirdCount;
    internal int FourthCount;
    internal int FifthCount;
    internal int SixthCount;
}

public class ChestDetails
{
    public int totalCards;
    public int slots;
    public int rarityGuaranteeAmount;
    public eCardRarity rarityGuaranteeType;
}

public enum CollectibleType
{
    Gold,
    Rum
}
