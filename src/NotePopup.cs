/*
 * Shows a short text-only note through the UI manager's notification named "NotePopup" and writes
 * the given body into its label.
 */
using DoozyUI;
using UnityEngine;

namespace CalleRio
{
    public class NotePopup : MonoBehaviour
    {
        public GameObject bodyLabel;

        public static void ShowNote(string aBody)
        {
            var popup = UIManager.ShowNotification("NotePopup", 2);
            popup.gameObject.GetComponent<NotePopup>().Set(aBody);
        }

        public void Set(string body)
        {
            bodyLabel.SetTMPComponentText(body);
        }
    }
}
