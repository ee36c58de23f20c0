/*
 * Switches a cuff between three looks: Hidden turns the visual off, Connected shows it with the
 * chain scaled to zero, and Free shows it with the chain at full scale. The state changes only
 * through SetState, which applies the look at once; the field starts as Hidden, but the visual is
 * untouched until the first call.
 */
using UnityEngine;

namespace Reptile
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class PlayerCuff : MonoBehaviour
    {
        public enum CuffState
        {
            Hidden,
            Connected,
            Free
        }

        [SerializeField] private GameObject visual;
        [SerializeField] private Transform chain;

        private CuffState state;

        public CuffState State
        {
            get { return state; }
        }

        public void SetState(CuffState newState)
        {
            state = newState;

            switch (state)
            {
                case CuffState.Hidden:
                    visual.SetActive(false);
                    break;
                case CuffState.Connected:
                    visual.SetActive(true);
                    chain.localScale = Vector3.zero;
                    break;
                case CuffState.Free:
                    visual.SetActive(true);
                    chain.localScale = Vector3.one;
                    break;
                default:
                    break;
            }
        }
    }
}
