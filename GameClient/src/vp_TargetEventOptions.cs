/// <summary>
/// Values are powers of two, so options can be OR-combined into one value.
/// </summary>
public enum vp_TargetEventOptions
{
	DontRequireReceiver = 1,
	RequireReceiver = 2,
	IncludeInactive = 4
}
