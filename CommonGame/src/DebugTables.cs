/*
 * Holds debug tables for an entity ID range, shot rays and hit boxes, plus a helper whose calls
 * compile only under AUTOSERVER.
 */
using System;
using System.Diagnostics;

namespace Common.Game {
public class DebugTables : ES.TableSet<DebugTables> {
	[ES.Range(1UL, 18446744073709551615UL)]
	public ES.EIDRange entity;

	public ES.Table<ShotRay> shot;
	public ES.Table<HitBox> hitbox;

	[Conditional("AUTOSERVER")]
	public static void DebugViewCall(Action func) {
	    func();
	}
}
}
