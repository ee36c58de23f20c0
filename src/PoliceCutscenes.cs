/*
 * Plays a police cutscene chosen by a star count. It hands the matching PlayableDirector to the
 * shared SequenceHandler, using the same fixed arguments for every count. The handler is looked up
 * on the first call and cached.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Reptile
{
    public class PoliceCutscenes : MonoBehaviour
    {
        [SerializeField] private PlayableDirector cutsceneFor0Stars;
        [SerializeField] private PlayableDirector cutsceneFor1Stars;
        [SerializeField] private PlayableDirector cutsceneFor2Stars;
        [SerializeField] private PlayableDirector cutsceneFor3Stars;
        [SerializeField] private PlayableDirector cutsceneFor4Stars;
        [SerializeField] private PlayableDirector cutsceneFor5Stars;
        [SerializeField] private PlayableDirector cutsceneFor6Stars;
        private SequenceHandler sequenceHandlerInstance;

        public void PlaySequenceForStars(int stars)
        {
            // The handler is fetched on first use rather than at Awake, so the singleton only has
            // to exist by the time of the first call.
            if(sequenceHandlerInstance == null)
            {
                sequenceHandlerInstance = SequenceHandler.instance;
            }

            // Only values 2 through 6 start a cutscene; any other value does nothing.
            switch (stars)
            {
                case 2:
                    // Each case passes the same literal arguments; only the director differs.
                    sequenceHandlerInstance.StartEnteringSequence(cutsceneFor2Stars, null, true, false, false, true, true, null, true, false, null, false);
                    break;
                case 3:
                    sequenceHandlerInstance.StartEnteringSequence(cutsceneFor3Stars, null, true, false, false, true, true, null, true, false, null, false);
                    break;
                case 4:
                    sequenceHandlerInstance.StartEnteringSequence(cutsceneFor4Stars, null, true, false, false, true, true, null, true, false, null, false);
                    break;
                case 5:
                    sequenceHandlerInstance.StartEnteringSequence(cutsceneFor5Stars, null, true, false, false, true, true, null, true, false, null, false);
                    break;
                case 6:
                    sequenceHandlerInstance.StartEnteringSequence(cutsceneFor6Stars, null, true, false, false, true, true, null, true, false, null, false);
                    break;
            }
        }
    }
}
