/*
 * One-method contract, InitSceneObject, for scene objects that need an init call.
 */
namespace Reptile {
    public interface IInitializableSceneObject {
        void InitSceneObject();
    }
}
