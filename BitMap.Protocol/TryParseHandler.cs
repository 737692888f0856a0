/*
 * Has the shape of static TryParse methods such as int.TryParse, so they can be passed
 * generically.
 */
namespace BitMap.Protocol
{
    internal delegate bool TryParseHandler<T>(string parseString, out T result);
}
