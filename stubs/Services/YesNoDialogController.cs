// Stand-in for the Android dialog plug-in's native yes/no dialog: Show writes the question, and
// the host's typed answer closes it; yes invokes what the scene wired to it.
using UnityEngine;
using UnityEngine.Events;

namespace FantomLib
{
    public class YesNoDialogController : MonoBehaviour
    {
        public string message = "Quit the game?";
        public UnityEvent OnYes = new UnityEvent();

        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            Debug.Log("Dialog: " + message + " (yes/no)");
        }

        /// <summary>
        /// The player's answer to the open dialog.
        /// </summary>
        public void Answer(bool yes)
        {
            IsShowing = false;
            if (yes)
                OnYes.Invoke();
        }
    }
}
