/*
 * Two-valued polarity setting; Positive has value zero, the enum's default.
 */
namespace BitMap.Protocol
{
    public enum EnumPolarity
    {
        Positive,
        Negetive
    }
}
