// Stand-in for Unity.Mathematics: math.round, handed on to MathF.Round.
using System;

#pragma warning disable CS8981 // Unity.Mathematics names its types in lower case

namespace Unity.Mathematics
{
    public static class math
    {
        public static float round(float x)
        {
            return MathF.Round(x);
        }
    }
}
