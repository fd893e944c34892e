/*
 * Adds interpolation for vector and quaternion types to the Interpolator base. Vectors blend
 * component by component through the float overload, and quaternions use spherical interpolation.
 * Init registers IL generators for these four types so that generated code can call the matching
 * Interpolate overload.
 */
using System.Reflection.Emit;
using BEPUutilities;
using ES;

namespace Common.Game
{
    public class InterpolatorGame : Interpolator
    {
        public static Vector2 Interpolate(Vector2 a, Vector2 b, float factor)
        {
            return new Vector2(Interpolate(a.X, b.X, factor), Interpolate(a.Y, b.Y, factor));
        }

        public static Vector3 Interpolate(Vector3 a, Vector3 b, float factor)
        {
            return new Vector3(Interpolate(a.X, b.X, factor), Interpolate(a.Y, b.Y, factor), Interpolate(a.Z, b.Z, factor));
        }

        public static Vector4 Interpolate(Vector4 a, Vector4 b, float factor)
        {
            return new Vector4(Interpolate(a.X, b.X, factor), Interpolate(a.Y, b.Y, factor), Interpolate(a.Z, b.Z, factor), Interpolate(a.W, b.W, factor));
        }

        public static Quaternion Interpolate(Quaternion a, Quaternion b, float factor)
        {
            return Quaternion.Slerp(a, b, factor);
        }

        /// <summary>
        /// InitInterpolatorCodes runs first, and the four entries are set after it, so they are in
        /// place once Init returns.
        /// </summary>
        public static void Init()
        {
            InitInterpolatorCodes();
            interpolators[typeof(Vector2)] = delegate(ILGenerator generator){ GenerateInterpolateCode<InterpolatorGame, Vector2>(generator); };
            interpolators[typeof(Vector3)] = delegate(ILGenerator generator){ GenerateInterpolateCode<InterpolatorGame, Vector3>(generator); };
            interpolators[typeof(Vector4)] = delegate(ILGenerator generator){ GenerateInterpolateCode<InterpolatorGame, Vector4>(generator); };
            interpolators[typeof(Quaternion)] = delegate(ILGenerator generator){ GenerateInterpolateCode<InterpolatorGame, Quaternion>(generator); };
        }

    }
}
