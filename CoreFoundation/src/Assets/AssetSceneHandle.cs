/*
 * Yield handle for a scene operation that carries only the scene name given when it was built.
 */
namespace CoreFoundation.Assets {

    public class AssetSceneHandle : YieldHandle {
        string name = string.Empty;

        public virtual string Name {
            get { return name; }
        }

        internal AssetSceneHandle(string name) {
            this.name = name;
        }
    }
}
