/*
 * Lazily creates one dialog from a prefab under this transform and keeps its active state matching
 * Visible, which can be set before the dialog exists. RemoveDialog destroys the instance, so the
 * next create call builds a fresh one.
 */
using UnityEngine;

namespace Zenlarel.English
{

    public class DialogController : MonoBehaviour
    {
        public GameObject dialog;
        private GameObject dialogInst;
        private bool m_IsVisible = true;

        public bool Visible
        {
            get
            {
                return m_IsVisible;
            }
            set
            {
                m_IsVisible = value;
                // Before creation the flag is only stored and applied at instantiation.
                if (dialogInst != null)
                {
                    dialogInst.SetActive(m_IsVisible);
                }
            }
        }

        public DialogElement CreateDialogIfNotExists()
        {
            if (dialogInst == null)
            {
                dialogInst = Instantiate(dialog);
                dialogInst.transform.SetParent(transform, false);
                dialogInst.SetActive(m_IsVisible);
            }

            // Returns null if the prefab carries no DialogElement.
            return dialogInst.GetComponent<DialogElement>();
        }

        public void RemoveDialog()
        {
            if (dialogInst != null)
            {
                Destroy(dialogInst.gameObject);
                // Clearing the reference lets the next create call instantiate again.
                dialogInst = null;
            }
        }
    }

}
