// Stand-in for the game's Assembly-CSharp (the game can't be had here): the UI screen and panel bases
// the plugin's screens and panels build on.
using UnityEngine;

public class UIScreenBase : MonoBehaviour
{
    public bool m_CloseIfScreenOpened;
    public GameObject m_ScreenGroup;
    public RectTransform m_AnimGrp;

    public virtual void Awake() { }

    public virtual void CloseScreen()
    {
        if (m_ScreenGroup) m_ScreenGroup.SetActive(false);
    }
}

public class UIElementPanel : MonoBehaviour
{
    public void SetActive(bool isActive) => gameObject.SetActive(isActive);
}
