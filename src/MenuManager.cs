/*
 * Shows one menu at a time: OpenMenu activates the menu object whose name matches and hides every
 * other one.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public Menu[] menus;

    public void OpenMenu(string menuName)
    {
        bool menuFound = false;

        foreach (Menu menu in menus)
        {
            if (menu.menuName == menuName)
            {
                menu.menuObject.SetActive(true);
                menuFound = true;
            }
            else
            {
                menu.menuObject.SetActive(false);
            }
        }

        if (!menuFound)
        {
            Debug.Log("MenuManager: Cannot find menu \"" + menuName + "\"");
        }
    }

    /// <summary>
    /// Inspector entry pairing the name passed to OpenMenu with the menu object it shows.
    /// </summary>
    [System.Serializable]
    public struct Menu
    {
        public string menuName;
        public GameObject menuObject;
    }
}
