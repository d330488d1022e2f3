// Stand-in for M8 Animator's cutscene player (M8.Animator.Animate): records the take it plays.
using UnityEngine;

namespace M8.Animator
{
    public class Animate : MonoBehaviour
    {
        public string LastPlayedTake;

        public void Play(string take) => LastPlayedTake = take;
    }
}
