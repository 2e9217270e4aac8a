/*
 * One entry of the maker's debug console (MoonBug): pressing it runs the function or flips the
 * toggle it stands for; the Close entry, with no function, closes the console.
 */
using UnityEngine;

public class MoonBugEntry : MonoBehaviour
{
    public int m_Id;
    public bool m_Toggle;

    void OnClick()
    {
        MoonBug.Choose(m_Id, m_Toggle);
    }
}
