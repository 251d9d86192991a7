/*
 * Provides float constants for common multiples of e, logarithms, pi and square roots, plus
 * helpers that clamp inverse-trig inputs, take a modulo with a non-negative result for a positive
 * divisor, and wrap angles into one turn. NormalizeRadian and Radian build on Mod and the pi
 * constants to keep angles within about plus or minus pi.
 */
namespace Gemini
{
    using UnityEngine;

    public static class MathUtil
    {
        //
        // 定数
        //
        public const float kE           = 2.7182817f;
        public const float kLbE         = 1.442695f; // 2を底にくしたときのe
        public const float kLgE         = 0.4342945f;
        public const float kLn2         = 0.6931472f;
        public const float kLn10        = 2.3025851f;
        public const float kLn0p5       = -0.6931472f;

        public const float kPi          = 3.1415927f; // 円周率
        public const float k2Pi         = 6.2831855f; // 円周率(2倍)
        public const float kPiOver2     = 1.5707964f; // 円周率を1/2
        public const float kPiOver3     = 1.0471976f; // 円周率を1/3
        public const float kPiOver4     = 0.7853982f; // 円周率を1/4
        public const float kPiOver6     = 0.5235988f; // 円周率を1/6
        public const float kPiOver180   = 0.017453292f;
        public const float k1OverPi     = 0.31830987f;
        public const float k2OverPi     = 0.63661975f;
        public const float k1Over2Pi    = 0.15915494f;
        public const float k180OverPi   = 57.29578f;

        public const float kSqrt2       = 1.4142135f;
        public const float kSqrt3       = 1.7320508f;
        public const float kSqrt3Over2  = 0.8660254f;
        public const float kSqrtPi      = 1.7724539f;
        public const float k1OverSqrt2  = 0.70710677f;
        public const float k1OverSqrt3  = 0.57735026f;
        public const float k2OverSqrtPi = 1.1283792f;

        #region 数学

        /// <summary>
        /// Out-of-range inputs, such as a dot product of unit vectors that rounds just past 1,
        /// return the limit angle instead of the NaN that Mathf.Acos would give.
        /// </summary>
        public static float AcosClamped(float x) {
            if(x <= -1f) return kPi;
            if(x >= 1f ) return 0f;
            return Mathf.Acos(x);
        }

        public static float AsinClamped(float x) {
            if(x <= -1f) return -kPiOver2;
            if(x >= 1f ) return  kPiOver2;
            return Mathf.Asin(x);
        }

        /// <summary>
        /// C# % keeps the sign of x, so a negative remainder is shifted up by div; e.g. Mod(-1, 5)
        /// is 4. The float overload works the same way.
        /// </summary>
        public static int Mod(int x, int div) {
            x = x % div;
            return x < 0 ? x + div : x;
        }

        public static float Mod(float x, float div) {
            x = x % div;
            return x < 0 ? x + div : x;
        }

        /// <summary>
        /// Maps into the range above −pi up to pi: e.g. 4 wraps to 4 − 2pi, about −2.28, while
        /// exactly pi stays pi.
        /// </summary>
        public static float NormalizeRadian(float radian) {
            radian = Mod(radian,k2Pi);
            return radian <= kPi ? radian : radian - k2Pi;
        }

        /// <summary>
        /// Difference of the two Vector2Extensions.Radian values, wrapped by one turn when it
        /// passes plus or minus pi; e.g. 3pi/2 becomes −pi/2.
        /// </summary>
        public static float Radian(Vector2 from,Vector2 to) {
            float rad = Vector2Extensions.Radian(to) - Vector2Extensions.Radian(from);
            if ( rad > kPi )
                return rad - k2Pi;
            if ( rad < -kPi )
                return rad + k2Pi;
            return rad;
        }

        #endregion
    }
}
