/*
 * Writes text into the first inactive popup slot and activates it. The text and GameObject lists
 * are matched by index, and the text is dropped when every slot is already active.
 */
namespace EnhancedPrefabLoader.Core.Extensions;

internal static class NotEnoughResourceTextPopupExtensions
{
    internal static void ShowRawText(this NotEnoughResourceTextPopup popup, string text)
    {
        for (var i = 0; i < popup.m_ShowTextGameObjectList.Count; i++)
            if (!popup.m_ShowTextGameObjectList[i].activeSelf)
            {
                popup.m_ShowTextList[i].text = text;
                popup.m_ShowTextGameObjectList[i].SetActive(true);

                break;
            }
    }
}
