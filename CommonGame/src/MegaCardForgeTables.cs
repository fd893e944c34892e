/*
 * A single table of mega card parameters.
 */
namespace Common.Game {
public class MegaCardForgeTables : ES.TableSet<MegaCardForgeTables> {
	public ES.Table<MegaCardParameter> megaCardParameter;
}
}
