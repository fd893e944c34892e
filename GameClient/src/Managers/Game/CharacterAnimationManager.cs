/*
 * Keeps a list of registered character animation controllers and calls UpdateCharacter on half of
 * them each frame, alternating halves, so each controller is updated every second frame.
 */
using System.Collections.Generic;
using GameClient.Inventory.Controllers;

namespace GameClient.Managers.Game
{
    public class CharacterAnimationManager : Manager
    {
        public CharacterAnimationManager(GameMatch gameMatch)
            : base(gameMatch)
        {
            name = "CharacterAnimationManager";
        }

        public void RegisterCharacter(CharacterAnimationController controller)
        {
            controllers.Add(controller);
        }

        public void UnregisterCharacter(CharacterAnimationController controller)
        {
            controllers.Remove(controller);
        }

        private List<CharacterAnimationController> controllers = new List<CharacterAnimationController>(16);

        private int index;

        public override void FrameUpdate()
        {
            if (controllers.Count == 0)
            {
                return;
            }

            // Half of the characters are updated each frame, alternating between frames
            for (int i = index; i < controllers.Count; i += 2)
            {
                controllers[i].UpdateCharacter();
            }

            // Flips the start index between 0 and 1, so with five controllers one frame updates 0,
            // 2 and 4 and the next updates 1 and 3.
            index = index == 0 ? 1 : 0;
        }
    }
       

}
