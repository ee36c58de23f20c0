/*
 * Sends each image its camera renders, in edit mode as well, through PostProsessingMaterial's
 * shader into the destination texture.
 */
using UnityEngine;

namespace Reptile
{
    [ExecuteInEditMode]
    public class PostProssesing : MonoBehaviour
    {
        public Material PostProsessingMaterial;


        void OnRenderImage(RenderTexture source,RenderTexture destination) //对摄像机的渲染图像使用shader进行处理 
        {
            Graphics.Blit(source, destination, PostProsessingMaterial);//Graphics.Blit把一张RenderTexture传给Shader进行处理，处理之后的结果传给另一张RenderTexture 
        }
    }
}
