/*
 * Quality levels and tonemapping modes; Mobile and Disabled are the zero defaults.
 */
namespace PostEffects
{
	public enum Quality
	{
		Mobile,
		Standard
	}

	public enum Tonemapping
	{
		Disabled,
		Photographic,
		FilmicHable,
		FilmicACES
	}
}
