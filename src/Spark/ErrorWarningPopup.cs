/*
 * Modal warning. DisplayWarningMessage looks up the text for a FormErrorType in the message asset
 * and shows the popup, and the close button hides it. Initialize attaches the close listener and
 * must run before the popup can be dismissed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AWS.Core;

namespace Spark
{
    public class ErrorWarningPopup : MonoBehaviour
    {
        [SerializeField] private TMP_Text _warningText;
        [SerializeField] private Button _closeButton;
        [SerializeField] private FormErrorMessageData _formErrorMessageData;
        [SerializeField] private CanvasGroup _canvasGroup;
        
        public void Initialize()
        {
            _closeButton.onClick.AddListener(HandlClosebutton);
        }

        public void DisplayWarningMessage(FormErrorType type)
        {
            // The same text field is overwritten, so a second warning replaces the first.
            _warningText.text = _formErrorMessageData.GetMessage(type);
            EnableCanvasGroup(true);
        }

        private void EnableCanvasGroup(bool state)
        {
            _canvasGroup.alpha = state ? 1 : 0;
            _canvasGroup.interactable = state;
            _canvasGroup.blocksRaycasts = state;
        }

        private void HandlClosebutton()
        {
            EnableCanvasGroup(false);
        }
    }
}
