/*
 * Contract returning safe-area margins as a tuple of four float values.
 */
using System;
namespace BrameBex.OBDELIA_Interfaces
{
    public interface ISafeMargins
    {
        Tuple<float, float, float, float> GetSafeAreaMargins();
    }
}
