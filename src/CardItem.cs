/// <summary>
/// Base of the entries of a card level ({"type", "amount", "level"}); each kind of card reads the
/// fields it needs.
/// </summary>
public abstract class CardItem
{
}
