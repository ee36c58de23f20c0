using UnityEngine;

namespace Reptile
{
    public class SkyboxRotate : MonoBehaviour
    {
        void Awake()
        {

        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // Rotation tracks elapsed seconds, so the skybox turns one unit per second. The change
            // goes to the shared skybox material.
            RenderSettings.skybox.SetFloat("_Rotation", Time.time);
        }
    }

}
