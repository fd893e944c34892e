using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace ES
{
	/// <summary>
	/// Blends table sets for display between two states. Interpolate&lt;T&gt; runs ILGenerated's
	/// DoInterpolate for T (sets without one are left as they are); interpolators holds, per field
	/// type, the IL that blends two values of it.
	/// </summary>
	public class Interpolator
	{
		protected static Dictionary<Type, Action<ILGenerator>> interpolators = new Dictionary<Type, Action<ILGenerator>>();

		public static float Interpolate(float a, float b, float f)
		{
			return a + (b - a) * f;
		}

		public static void InitInterpolatorCodes()
		{
			interpolators.Clear();
			interpolators[typeof(float)] = delegate(ILGenerator g) { GenerateInterpolateCode<Interpolator, float>(g); };
		}

		/// <summary>Emits a call of TInterp.Interpolate(TValue, TValue, float) on the three values on the stack.</summary>
		public static void GenerateInterpolateCode<TInterp, TValue>(ILGenerator g)
		{
			g.Emit(OpCodes.Call, typeof(TInterp).GetMethod("Interpolate", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(TValue), typeof(TValue), typeof(float) }, null));
		}

		public static void Interpolate<T>(T a, T b, float t) where T : TableSet<T>, new()
		{
			var f = Dispatch<T>.doInterpolate;
			if (f != null) f(a, b, t);
		}

		static class Dispatch<T> where T : TableSet<T>, new()
		{
			public static readonly Action<TableSet<T>, TableSet<T>, float> doInterpolate =
				Generated.Find<Action<TableSet<T>, TableSet<T>, float>>("DoInterpolate", typeof(TableSet<T>), typeof(TableSet<T>), typeof(float));
		}

		internal delegate void RowBlend<C>(ref C a, ref C b, float f);

		/// <summary>Blends every field whose type has an interpolator; other fields keep a's value.</summary>
		internal static RowBlend<C> MakeRowBlend<C>()
		{
			var byRef = typeof(C).MakeByRefType();
			var dm = new DynamicMethod("Interpolate" + typeof(C).Name, null, new[] { byRef, byRef, typeof(float) }, typeof(Interpolator).Module, true);
			var g = dm.GetILGenerator();
			foreach (var fi in typeof(C).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(x => interpolators.ContainsKey(x.FieldType)))
			{
				g.Emit(OpCodes.Ldarg_0);
				g.Emit(OpCodes.Ldarg_0);
				g.Emit(OpCodes.Ldfld, fi);
				g.Emit(OpCodes.Ldarg_1);
				g.Emit(OpCodes.Ldfld, fi);
				g.Emit(OpCodes.Ldarg_2);
				interpolators[fi.FieldType](g);
				g.Emit(OpCodes.Stfld, fi);
			}
			g.Emit(OpCodes.Ret);
			return (RowBlend<C>)dm.CreateDelegate(typeof(RowBlend<C>));
		}
	}

	public static class TableInterpolator
	{
		static class Blend<C> where C : IComponent, new()
		{
			public static readonly Interpolator.RowBlend<C> row = Interpolator.MakeRowBlend<C>();
		}

		/// <summary>Moves each row of a toward the row of b with the same id, by fraction; other rows stay.</summary>
		public static void Interpolate<C>(Table<C> a, Table<C> b, float fraction) where C : IComponent, new()
		{
			var blend = Blend<C>.row;
			for (int i = 0; i < a.count; i++)
			{
				int j = b.IndexOf(a.ids[i]);
				if (j >= 0) blend(ref a.data[i], ref b.data[j], fraction);
			}
		}
	}
}
