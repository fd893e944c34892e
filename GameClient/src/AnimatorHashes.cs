/*
 * Turns Animator state and parameter names into integer IDs once, when the class initializes, so
 * callers pass ints to Animator methods instead of hashing strings on each call. Each string must
 * match the name in the animator controller exactly, or the hash finds nothing.
 */
using UnityEngine;

namespace GameClient
{
    public static class AnimatorHashes
    {
        public static readonly int Empty = Animator.StringToHash("Empty");
        public static readonly int Show = Animator.StringToHash("Show");
        public static readonly int Hide = Animator.StringToHash("Hide");
        public static readonly int Idle = Animator.StringToHash("Idle");
        /// <summary>
        /// The field name differs from the hashed name, which is "IdleAim", not "IdleInAim".
        /// </summary>
        public static readonly int IdleInAim = Animator.StringToHash("IdleAim");
        public static readonly int Walk = Animator.StringToHash("Walk");
        public static readonly int WalkInAim = Animator.StringToHash("WalkAim");
        public static readonly int Run = Animator.StringToHash("Run");
        public static readonly int Reload = Animator.StringToHash("Reload");
        public static readonly int ReloadFull = Animator.StringToHash("ReloadFull");
        public static readonly int ReloadFirst = Animator.StringToHash("ReloadFirst");
        public static readonly int ReloadEnd = Animator.StringToHash("ReloadEnd");
        public static readonly int Jump = Animator.StringToHash("Jump");
        public static readonly int Fall = Animator.StringToHash("Fall");
        public static readonly int Stun = Animator.StringToHash("Stun");
        public static readonly int Shot = Animator.StringToHash("Shot");
        public static readonly int Qte = Animator.StringToHash("Qte");
        /// <summary>
        /// This hashes "ShotAim"; the field name adds "In".
        /// </summary>
        public static readonly int ShotInAim = Animator.StringToHash("ShotAim");
        public static readonly int EmptyReload = Animator.StringToHash("EmptyReload");
        public static readonly int EmptyShot = Animator.StringToHash("EmptyShot");
        
        /// <summary>
        /// These names contain spaces, and the hashed string must keep them exactly as written.
        /// </summary>
        public static readonly int KnifeHit = Animator.StringToHash("Knife Hit");
        public static readonly int GrenadeThrow = Animator.StringToHash("Grenade Throw");
        public static readonly int GrenadePrepare = Animator.StringToHash("Grenade Prepare");

        /// <summary>
        /// These share the "QTE" prefix in upper case, unlike "Qte" above, and the hashes differ
        /// because the strings differ.
        /// </summary>
        public static readonly int QteIdle = Animator.StringToHash("QTE Idle");
        public static readonly int QteKnifeHit = Animator.StringToHash("QTE Knife Hit");
    }
}
