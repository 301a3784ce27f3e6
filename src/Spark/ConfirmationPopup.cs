/*
 * Yes-or-no popup. OpenPanel shows it, confirm raises OnConfirmButton and then hides it, and
 * cancel only hides it. Initialize must run once before use to attach both button listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spark
{
    public class ConfirmationPopup : MonoBehaviour
    {
        public event Action OnConfirmButton;

        [SerializeField] private Button _confirmButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private CanvasGroup _canvasGroup;

        public void Initialize()
        {
            _confirmButton.onClick.AddListener(HandleConfirmButton);
            _cancelButton.onClick.AddListener(HandleCancelButton);
        }

        public void OpenPanel()
        {
            EnableCanvasGroup(true);
        }

        private void HandleConfirmButton()
        {
            OnConfirmButton?.Invoke();
            EnableCanvasGroup(false);
        }

        private void HandleCancelButton()
        {
            EnableCanvasGroup(false);
        }

        private void EnableCanvasGroup(bool state)
        {
            // Alpha 0 hides the group while its object stays active, and turning off interactable
            // and blocksRaycasts stops it from taking clicks.
            _canvasGroup.alpha = state ? 1 : 0;
            _canvasGroup.interactable = state;
            _canvasGroup.blocksRaycasts = state;
        }
    }
}
