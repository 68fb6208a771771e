/*
 * Gives a fixed, repeatable pseudo-random sequence of 32-bit values from four static state words,
 * using xorshift with constant seeds.
 */
namespace DynamicConnectivity.Lib
{

public static class XorShift
{
    static uint x = 123456789;
    static uint y = 362436069;
    static uint z = 521288629;
    static uint w = 88675123;

    public static uint Get()
    {
        uint t = x ^ (x << 11);
        x = y; y = z; z = w;
        return w = (w ^ (w >> 19)) ^ (t ^ (t >> 8));
    }
}

} // namespace DynamicConnectivity.Lib
