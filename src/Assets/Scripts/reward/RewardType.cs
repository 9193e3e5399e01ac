/*
 * Lists reward kinds by name.
 */
namespace reward
{
    /// <summary>
    /// Members take implicit values, so gold is 0, diamond is 1 and item15 is 16.
    /// </summary>
    public enum RewardType
    {
        gold,
        diamond,
        item1,
        item2,
        item3,
        item4,
        item5,
        item6,
        item7,
        item8,
        item9,
        item10,
        item11,
        item12,
        item13,
        item14,
        item15
    }
}
