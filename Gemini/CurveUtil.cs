/*
 * Builds and evaluates parametric curves over a parameter s that usually runs from 0 to 1: lines,
 * Hermite cubics, cubic Béziers, easings and Catmull-Rom splines, overloaded for float, Vector2,
 * Vector3 and Color. Evaluators take s directly. Make* factories capture their inputs in a
 * Curve<T> delegate that can be sampled later, combined per component, or differentiated with
 * CalcVelocity. MakeEasing maps an Easing value to one of the float functions. Everything is
 * static and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini {
/// <summary>
/// Animation Curve
/// </summary>
public static class CurveUtil {
  /// <summary>
  /// Lambdas and method groups that take one float convert to this delegate, which is how the
  /// factories and MakeEasing build their results.
  /// </summary>
  public delegate T Curve<T>(float s);

  public interface ICurve<T> {
    T GetValue(float s);
  }

  public static Curve<T> ToCurve<T>(this ICurve<T> curve)
    => s => curve.GetValue(s);

  /// <summary>
  /// Every component curve is sampled at the same s, so curves of different shapes can drive each
  /// axis.
  /// </summary>
  public static Curve<Vector2> MakeCurveVec2(Curve<float> curveX, Curve<float> curveY)
    => (float s) => new Vector2(curveX(s), curveY(s));
  public static Curve<Vector3> MakeCurveVec3(Curve<float> curveX, Curve<float> curveY, Curve<float> curveZ)
    => (float s) => new Vector3(curveX(s), curveY(s), curveZ(s));
  public static Curve<Color> MakeCurveColor(Curve<float> curveR, Curve<float> curveG, Curve<float> curveB, Curve<float> curveA)
    => (float s) => new Color(curveR(s), curveG(s), curveB(s), curveA(s));


  // calclation velocity curve
  public static float CalcVelocity(this Curve<float> curve, float s, float epsilon = 0.00001f) => (curve(s + epsilon) - curve(s - epsilon)) / (2f * epsilon);
  /// <summary>
  /// Central difference: the curve is sampled at s ± epsilon and the gap is divided by 2·epsilon. A
  /// line from 0 to 4 gives (4(s+ε) − 4(s−ε)) / 2ε = 4 at any s.
  /// </summary>
  public static Vector2 CalcVelocity(this Curve<Vector2> curve, float s, float epsilon = 0.00001f) => (curve(s + epsilon) - curve(s - epsilon)) / (2f * epsilon);
  public static Vector3 CalcVelocity(this Curve<Vector3> curve, float s, float epsilon = 0.00001f) => (curve(s + epsilon) - curve(s - epsilon)) / (2f * epsilon);

  //==============================
  // Curves
  //==============================

  // Line
  public static float Line(float from, float to, float s) => from + (to - from) * s;
  public static Vector2 Line(Vector2 from, Vector2 to, float s) => Vector2.LerpUnclamped(from, to, s);
  public static Vector3 Line(Vector3 from, Vector3 to, float s) => Vector3.LerpUnclamped(from, to, s);
  public static Color Line(Color from, Color to, float s) => Color.LerpUnclamped(from, to, s);
  public static Curve<float> MakeLine(float from, float to) => (float s) => Line(from, to, s);
  public static Curve<Vector2> MakeLine(Vector2 from, Vector2 to) => (float s) => Line(from, to, s);
  public static Curve<Vector3> MakeLine(Vector3 from, Vector3 to) => (float s) => Line(from, to, s);
  public static Curve<Color> MakeLine(Color from, Color to) => (float s) => Line(from, to, s);

  // Cubic
  public static float Cubic(float p0, float p1, float v0, float v1, float s)
    => ((((2 * (p0 - p1) + v0 + v1) * s) - (3 * (p0 - p1) + 2 * v0 + v1)) * s + v0) * s + p0;
  /// <summary>
  /// Hermite cubic between p0 and p1 with end tangents v0 and v1, evaluated by Horner's rule. s = 0
  /// gives p0. s = 1 gives p1, because the three leading coefficients sum to p1 − p0.
  /// </summary>
  public static Vector2 Cubic(Vector2 p0, Vector2 p1, Vector2 v0, Vector2 v1, float s)
    => ((((2 * (p0 - p1) + v0 + v1) * s) - (3 * (p0 - p1) + 2 * v0 + v1)) * s + v0) * s + p0;
  public static Vector3 Cubic(Vector3 p0, Vector3 p1, Vector3 v0, Vector3 v1, float s)
    => ((((2 * (p0 - p1) + v0 + v1) * s) - (3 * (p0 - p1) + 2 * v0 + v1)) * s + v0) * s + p0;
  public static Color Cubic(Color p0, Color p1, Color v0, Color v1, float s)
    => ((((2 * (p0 - p1) + v0 + v1) * s) - (3 * (p0 - p1) + 2 * v0 + v1)) * s + v0) * s + p0;
  public static Curve<float> MakeCubic(float p0, float p1, float v0, float v1) => (float s) => Cubic(p0, p1, v0, v1, s);
  public static Curve<Vector2> MakeCubic(Vector2 p0, Vector2 p1, Vector2 v0, Vector2 v1) => (float s) => Cubic(p0, p1, v0, v1, s);
  public static Curve<Vector3> MakeCubic(Vector3 p0, Vector3 p1, Vector3 v0, Vector3 v1) => (float s) => Cubic(p0, p1, v0, v1, s);
  public static Curve<Color> MakeCubic(Color p0, Color p1, Color v0, Color v1) => (float s) => Cubic(p0, p1, v0, v1, s);

  // Bezier
  public static float Bezier(float p0, float p1, float ctrl0, float ctrl1, float s) {
    // This is the Bernstein form m³p0 + 3m²s·ctrl0 + 3ms²·ctrl1 + s³p1, where m = 1 − s. The curve
    // passes through p0 and p1 but only bends toward the control points. At s = 0.5 each control
    // point weighs 3/8 and each end point 1/8.
    var m = 1.0f - s;
    return m * m * (m * p0 + 3 * s * ctrl0) + s * s * (s * p1 + 3 * m * ctrl1);
  }
  public static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 ctrl0, Vector2 ctrl1, float s) {
    var m = 1.0f - s;
    return m * m * (m * p0 + 3 * s * ctrl0) + s * s * (s * p1 + 3 * m * ctrl1);
  }
  public static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 ctrl0, Vector3 ctrl1, float s) {
    var m = 1.0f - s;
    return m * m * (m * p0 + 3 * s * ctrl0) + s * s * (s * p1 + 3 * m * ctrl1);
  }
  public static Color Bezier(Color p0, Color p1, Color ctrl0, Color ctrl1, float s) {
    var m = 1.0f - s;
    return m * m * (m * p0 + 3 * s * ctrl0) + s * s * (s * p1 + 3 * m * ctrl1);
  }
  public static Curve<float> MakeBezier(float p0, float p1, float ctrl0, float ctrl1) => (float s) => Bezier(p0, p1, ctrl0, ctrl1, s);
  public static Curve<Vector2> MakeBezier(Vector2 p0, Vector2 p1, Vector2 ctrl0, Vector2 ctrl1) => (float s) => Bezier(p0, p1, ctrl0, ctrl1, s);
  public static Curve<Vector3> MakeBezier(Vector3 p0, Vector3 p1, Vector3 ctrl0, Vector3 ctrl1) => (float s) => Bezier(p0, p1, ctrl0, ctrl1, s);
  public static Curve<Color> MakeBezier(Color p0, Color p1, Color ctrl0, Color ctrl1) => (float s) => Bezier(p0, p1, ctrl0, ctrl1, s);

  // ExpDecay
  public static float ExpDecay(float s, float rate = 1) => 1 - Mathf.Exp(-s * rate);
  /// <summary>
  /// Solves x = 1 − e^(−s·rate) for s. With rate 1, ExpDecay(1) ≈ 0.632, and InvExpDecay(0.632) ≈
  /// 1. x = 1 gives Log(0), so the result is positive infinity.
  /// </summary>
  public static float InvExpDecay(float x, float rate = 1) => Mathf.Log(1 - x) / -rate;

  public enum Easing {
    None, // s
    SmoothStep, // 3 * s ^ 2 - 2 * s ^ 3
    SmoothStepC2, // 6 * s ^5 - 15 * s ^ 4 + 10 * s ^ 3
    SinStep, // 0.5 * (Mathf.Sin((2 * s - 1) * (Mathf.PI / 2)) + 1)

    CubicEaseIn, // s ^ 3
    CubicEaseOut, // (s - 1) ^ 3 + 1
    CubicEaseInOut, // s < 0.5f ? 4 *s ^ 3 : 4 * (s - 1) ^ 3 + 1

    QuartEaseIn, // s ^ 4
    QuartEaseOut, // 1 - (s - 1) ^ 4
    QuartEaseInOut, // s < 0.5f ? 8 * s ^ 4 : -8 * (s - 1) ^ 4 + 1

    QuintEaseIn, // s ^ 5
    QuintEaseOut, // (s - 1) ^ 5 + 1
    QuintEaseInOut, // s < 0.5f ? 16 * s ^ 5 : 16 * (s - 1) ^ 5 + 1

    SinEaseIn, // 1 - cos(s * PI/2)
    SinEaseOut, // sin(s * PI/2)
    SinEaseInOut, // 0.5 * (sin(PI * s - PI/2) + 1)

    ExpEaseIn, // (s == 0) ? 0 : 2^(10 * (s - 1))
    ExpEaseOut, // (s == 1) ? 1 : 1 - 2^(-10 * s)
    ExpEaseInOut, // (s == 0) ? 0 : ((s == 1) ? 1 : s < .5 ? .5 * 2^(20 * s - 10) : -.5 * 2^(-20 * s + 10) + 1)

    ElasticEaseIn, // 1 - ease_out(1 - t, decay)
    ElasticEaseOut, // 2^(-10t) sin((t-d/4) * 2PI / d) + 1
    ElasticEaseInOut, // t < .5 ? .5 * ease_in(2t, decay) : .5 * ease_out(2t - 1.f, decay) + .5

    BackEaseIn, // t(t2 - tamp * sin(t * PI)
    BackEaseOut, // 1 - ease_in(1-t)
    BackEaseInOut, // t < .5 ? .5 * ease_in(2t) : .5 * ease_out(2t-1) + .5
  }

  /// <summary>
  /// Values without a case, None included, fall to default and return the identity. Elastic and
  /// Back go through lambdas because their optional second parameter keeps the method group from
  /// converting to Curve&lt;float&gt;. The lambdas apply the default decay or amplitude.
  /// </summary>
  public static Curve<float> MakeEasing(Easing easing) {
    switch (easing) {
      case Easing.SmoothStep: return SmoothStep;
      case Easing.SmoothStepC2: return SmoothStepC2;
      case Easing.SinStep: return SinStep;

      case Easing.CubicEaseIn: return CubicEaseIn;
      case Easing.CubicEaseOut: return CubicEaseOut;
      case Easing.CubicEaseInOut: return CubicEaseInOut;

      case Easing.QuartEaseIn: return QuartEaseIn;
      case Easing.QuartEaseOut: return QuartEaseOut;
      case Easing.QuartEaseInOut: return QuartEaseInOut;

      case Easing.QuintEaseIn: return QuintEaseIn;
      case Easing.QuintEaseOut: return QuintEaseOut;
      case Easing.QuintEaseInOut: return QuintEaseInOut;

      case Easing.SinEaseIn: return SinEaseIn;
      case Easing.SinEaseOut: return SinEaseOut;
      case Easing.SinEaseInOut: return SinEaseInOut;

      case Easing.ElasticEaseIn: return t => ElasticEaseIn(t);
      case Easing.ElasticEaseOut: return t => ElasticEaseOut(t);
      case Easing.ElasticEaseInOut: return t => ElasticEaseInOut(t);

      case Easing.BackEaseIn: return t => BackEaseIn(t);
      case Easing.BackEaseOut: return t => BackEaseOut(t);
      case Easing.BackEaseInOut: return t => BackEaseInOut(t);

      default: return (float s) => s;
    }
  }

  /// <summary>
  /// The step functions clamp s to 0..1. The ease functions below do not, so inputs outside that
  /// range extrapolate. SmoothStep(0.25) = 0.0625 · 2.5 = 0.15625.
  /// </summary>
  public static float SmoothStep(float s) => s < 0 ? 0 : s > 1 ? 1 : s * s * (3.0f - 2.0f * s);
  public static float SmoothStepC2(float s) => s < 0 ? 0 : s > 1 ? 1 : s * s * s * (6.0f * s * s - 15.0f * s + 10.0f);
  public static float SinStep(float s) => s < 0 ? 0 : s > 1 ? 1 : 0.5f * (Mathf.Sin((s - 0.5f) * Mathf.PI) + 1); // -π/2 ~ π/2

  public static float CubicEaseIn(float s) => s * s * s;
  /// <summary>
  /// Pre-decrementing turns s into s − 1, so s = 0.5 gives 1 + (−0.5)³ = 0.875.
  /// </summary>
  public static float CubicEaseOut(float s) { --s; return 1 + s * s * s; }
  public static float CubicEaseInOut(float s) {
    // Both branches give 0.5 at s = 0.5, so the halves meet.
    if (s < 0.5f) return 4 * s * s * s;
    --s; return 1 + 4 * s * s * s;
  }


  public static float QuartEaseIn(float s) => s * s * s * s;
  /// <summary>
  /// An even power drops the sign of s − 1, so this subtracts where the odd-power Cubic and Quint
  /// versions add.
  /// </summary>
  public static float QuartEaseOut(float s) { --s; return 1 - s * s * s * s; }
  public static float QuartEaseInOut(float s) {
    if (s < 0.5f) return 8 * s * s * s * s;
    --s; return 1 - 8 * s * s * s * s;
  }

  public static float QuintEaseIn(float s) => s * s * s * s * s;
  public static float QuintEaseOut(float s) { --s; return 1 + s * s * s * s * s; }
  public static float QuintEaseInOut(float s) {
    if (s < 0.5f) return 16 * s * s * s * s * s;
    --s; return 1 + 16 * s * s * s * s * s;
  }

  // 次数
  public static float NthEaseIn(float s, int n) => Mathf.Pow(s, n);
  /// <summary>
  /// The sign factor yields 1 − (1 − s)ⁿ for both parities. With s = 0.5, n = 2 gives 1 − 0.25 =
  /// 0.75, and n = 3 gives 1 + (−0.125) = 0.875.
  /// </summary>
  public static float NthEaseOut(float s, int n) => 1 + (n % 2 == 0 ? -1 : 1) * Mathf.Pow(s - 1, n);
  /// <summary>
  /// The 2^(n−1) factor makes each half reach 0.5 at s = 0.5; with n = 3 that is 4 · 0.125.
  /// </summary>
  public static float NthEaseInOut(float s, int n) => s < 0.5f ? Mathf.Pow(2f, n-1) * Mathf.Pow(s, n) : 1 + (n % 2 == 0 ? -1 : 1) * Mathf.Pow(2f, n-1) * Mathf.Pow(s - 1, n);

  public static float SinEaseIn(float s) => 1 - Mathf.Cos(s * (Mathf.PI * 0.5f));
  public static float SinEaseOut(float s) => Mathf.Sin(s * (Mathf.PI * 0.5f));
  public static float SinEaseInOut(float s) => 0.5f * (Mathf.Sin((s - 0.5f) * Mathf.PI) + 1); // -π/2 ~ π/2

  /// <summary>
  /// With rate 10 the formula gives 2⁻¹⁰ at s = 0, so s ≤ 0 is forced to exactly 0. ExpEaseOut
  /// likewise forces s ≥ 1 to 1.
  /// </summary>
  public static float ExpEaseIn(float s, float rate = 10) => s <= 0 ? 0 : Mathf.Pow(2, rate * (s - 1));
  public static float ExpEaseOut(float s, float rate = 10) => s >= 1 ? 1 : -Mathf.Pow(2, -rate * s) + 1;
  /// <summary>
  /// Each half runs the in or out curve on a doubled parameter and scales it by 0.5. At s = 0.5
  /// that gives 0.5 · ExpEaseIn(1) = 0.5.
  /// </summary>
  public static float ExpEaseInOut(float s, float rate = 10)
    => s <= 0 ? 0 :
       s <= 0.5f ? 0.5f * ExpEaseIn(2 * s, rate) :
       s < 1 ? 0.5f * ExpEaseOut(2 * (s - 0.5f), rate) + 0.5f : 1;

  /// <summary>
  /// Decay is the oscillation period in t, since the sine argument advances 2π every decay units.
  /// </summary>
  const float kElasticDefaultDecay = 0.4f;
  public static float ElasticEaseIn(float t, float decay = kElasticDefaultDecay) => 1 - ElasticEaseOut(1 - t, decay);
  /// <summary>
  /// Subtracting decay/4 puts the sine at −1 when t = 0, so the result starts at 0. The 2^(−10t)
  /// envelope shrinks the swings around 1.
  /// </summary>
  public static float ElasticEaseOut(float t, float decay = kElasticDefaultDecay) => Mathf.Pow(2, -10 * t) * Mathf.Sin((t - decay * 0.25f) * 2f * Mathf.PI / decay) + 1;
  public static float ElasticEaseInOut(float t, float decay = kElasticDefaultDecay) => t < 0.5f ? 0.5f * ElasticEaseIn(2 * t, decay) : 0.5f * ElasticEaseOut(2 * (t -0.5f), decay) + 0.5f;

  const float kBackDefaultAmp = 1.5f;
  /// <summary>
  /// At t = 1 the sine is zero and the result is 1. In between, the curve dips below 0: t = 0.5
  /// with amplitude 1.5 gives 0.5 · (0.25 − 0.75) = −0.25.
  /// </summary>
  public static float BackEaseIn(float t, float amplitude = kBackDefaultAmp) => t * (t * t - t * amplitude * Mathf.Sin(t * Mathf.PI));
  public static float BackEaseOut(float t, float amplitude = kBackDefaultAmp) => 1 - BackEaseIn(1 - t, amplitude);
  public static float BackEaseInOut(float t, float amplitude = kBackDefaultAmp) => t < 0.5f ? 0.5f * BackEaseIn(2 * t, amplitude) : 0.5f * BackEaseOut(2 * (t -0.5f), amplitude) + 0.5f;

  public static float BounceEaseIn(float s) => 1.0f - BounceEaseOut(1.0f - s);
  /// <summary>
  /// Four parabolas with coefficient 7.5625 = 2.75², split at 1/2.75, 2/2.75 and 2.5/2.75. The
  /// first reaches 1 at s = 1/2.75. Each later parabola is centred in its segment with a floor of
  /// 0.75, 0.9375 or 0.984375. The last returns to exactly 1 at s = 1.
  /// </summary>
  public static float BounceEaseOut(float s) {
      if (s < 1 / 2.75f)
        return 7.5625f * s * s;
      else if (s < 2 / 2.75f) {
        s -= 1.5f / 2.75f;
        return 7.5625f * s * s + 0.75f;
      }
      else if (s < 2.5 / 2.75) {
        s -= 2.25f / 2.75f;
        return 7.5625f * s * s + 0.9375f;
      }
      s -= 2.625f / 2.75f;
      return 7.5625f * s * s + 0.984375f;
  }
  public static float BounceEaseInOut(float s) => s < 0.5f ? 0.5f * BounceEaseIn(s * 2) : 0.5f * BounceEaseOut(s * 2 - 1) + 0.5f;

  public static float GammaCorrect(float s, float gamma) => Mathf.Pow(s, 1f / gamma);
  /// <summary>
  /// The exponent log(bias)/log(0.5) makes Bias(0.5, b) = b. For example, bias 0.25 gives exponent
  /// 2, and 0.5² = 0.25.
  /// </summary>
  public static float Bias(float s, float bias) => Mathf.Pow(s, Mathf.Log(bias) / Mathf.Log(0.5f));

  /// <summary>
  /// Applies Bias to each half, doubled into 0..1, with the upper half mirrored, so s = 0.5 maps to
  /// 0.5.
  /// </summary>
  public static float Gain(float s, float gain)
    => s < 0.5f ? Bias(s * 2.0f, 1 - gain) * 0.5f
                : 1 - Bias((1 - s) * 2.0f, 1 - gain) * 0.5f;

  //==============================
  // Spline
  //==============================
  public static T CatmullRom<T>(Func<int, T> elementAt, int count, float s, Func<T, T, T, T, float, T> curve) {
    // An empty set yields default(T), and a single point is returned as is, since a segment needs
    // two points.
    if (count <= 0) return default(T);
    if (count == 1) return elementAt(0);

    if (s <= 0.0f) return elementAt(0);
    if (s >= 1.0f) return elementAt(count - 1);

    // Spreads s over the count − 1 segments. With 4 points and s = 0.5, s becomes 1.5, so index is
    // 1 and the local s is 0.5.
    s = s * (count - 1);
    var index = Mathf.FloorToInt(s);
    s -= index;

    // Clamping makes the first and last segments reuse their end point as the missing outer
    // neighbour. In the example, start = 0, end = 2 and endEnd = 3.
    var start  = Mathf.Clamp(index - 1, 0, count - 1);
    var end    = Mathf.Clamp(index + 1, 0, count - 1);
    var endEnd = Mathf.Clamp(index + 2, 0, count - 1);

    return curve(elementAt(start), elementAt(index), elementAt(end), elementAt(endEnd), s);
  }

  /// <summary>
  /// Each tangent is half the difference of a point's two neighbours. These tangents feed the
  /// Hermite Cubic from p1 to p2.
  /// </summary>
  public static float CatmullRom(Func<int, float> elementAt, int count, float s) =>
    CatmullRom<float>(elementAt, count, s, (p0, p1, p2, p3, t) => Cubic(p1, p2, (p2 - p0) * 0.5f, (p3 - p1) * 0.5f, t));
  /// <summary>
  /// The sequence is walked by Count() and again by each ElementAt call, up to four per sample.
  /// ElementAt on a sequence without an indexer starts from the beginning each time.
  /// </summary>
  public static float CatmullRom(IEnumerable<float> points, float s) =>
    CatmullRom(i => points.ElementAt(i), points.Count(), s);

  public static Vector2 CatmullRom(Func<int, Vector2> elementAt, int count, float s) =>
    CatmullRom<Vector2>(elementAt, count, s, (p0, p1, p2, p3, t) => Cubic(p1, p2, 0.5f * (p2 - p0), 0.5f * (p3 - p1), t));
  public static Vector2 CatmullRom(IEnumerable<Vector2> points, float s) =>
    CatmullRom(i => points.ElementAt(i), points.Count(), s);

  public static Vector3 CatmullRom(Func<int, Vector3> elementAt, int count, float s) =>
    CatmullRom<Vector3>(elementAt, count, s, (p0, p1, p2, p3, t) => Cubic(p1, p2, 0.5f * (p2 - p0), 0.5f * (p3 - p1), t));
  public static Vector3 CatmullRom(IEnumerable<Vector3> points, float s) =>
    CatmullRom(i => points.ElementAt(i), points.Count(), s);

  public static Color CatmullRom(Func<int, Color> elementAt, int count, float s) =>
    CatmullRom<Color>(elementAt, count, s, (p0, p1, p2, p3, t) => Cubic(p1, p2, 0.5f * (p2 - p0), 0.5f * (p3 - p1), t));
  public static Color CatmullRom(IEnumerable<Color> points, float s) =>
    CatmullRom(i => points.ElementAt(i), points.Count(), s);
}
}
