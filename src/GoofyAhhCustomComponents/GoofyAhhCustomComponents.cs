/*
 * Two Il2Cpp-injected components that lock an object's state. Activator turns its object back on
 * whenever it is disabled, and TransformDefiner pins its local transform.
 */
using UnityEngine;

namespace CurrencyChanger2.GoofyAhhCustomComponents
{
    public class Activator : MonoBehaviour
    {
        /// <summary>
        /// Il2CppInterop creates the managed wrapper through this pointer constructor.
        /// </summary>
        public Activator(System.IntPtr ptr) : base(ptr) { }
        public void OnDisable()
        {
            gameObject.SetActive(true);
        }
    }

    public class TransformDefiner : MonoBehaviour
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale;
        public TransformDefiner(System.IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Runs after every Update, so changes made earlier in the frame are overwritten with the
        /// stored values.
        /// </summary>
        public void LateUpdate()
        {
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            transform.localScale = localScale;
        }

        /// <summary>
        /// Records the object's current local pose as the one to hold from then on.
        /// </summary>
        public static void AddToGameObject(GameObject go)
        {
            TransformDefiner definer = go.AddComponent<TransformDefiner>();
            definer.localPosition = go.transform.localPosition;
            definer.localRotation = go.transform.localRotation;
            definer.localScale = go.transform.localScale;
        }
    }
}
