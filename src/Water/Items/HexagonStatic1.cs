/*
 * Item type that adds nothing to its Item base.
 */
namespace Water.Items
{
    public class HexagonStatic1 : Item
    {
    }
}
