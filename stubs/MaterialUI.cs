// A small replacement for MaterialUI's ScreenManager, not the package: Set shows the child screen
// of that name and hides the others.
using UnityEngine;

namespace MaterialUI
{
    public class ScreenManager : MonoBehaviour
    {
        public void Set(string screenName)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                var screen = transform.GetChild(i);
                screen.gameObject.SetActive(screen.name == screenName);
            }
        }
    }
}
