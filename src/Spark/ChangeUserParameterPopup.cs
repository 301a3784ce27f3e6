/*
 * Popup for changing one user setting, whose kind comes from the serialized _type. OpenPanel shows
 * the current value in the old field and clears the new one. The change button validates the new
 * field, raises OnChangeParameter with the type and the new text, then hides the popup. Back hides
 * it with no event. Initialize must run first to attach the button listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using AWS.Core;

namespace Spark
{
    public class ChangeUserParameterPopup : MonoBehaviour
    {
        public event Action<ChangeUserParameterType, string> OnChangeParameter;

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private InputFieldController _oldInputField;
        [SerializeField] private InputFieldController _newInputField;
        [SerializeField] private Button _backbutton;
        [SerializeField] private Button _changebutton;
        [SerializeField] private ChangeUserParameterType _type;

        public ChangeUserParameterType Type => _type;

        public void Initialize()
        {
            // Only the new field is initialized, so only it reformats its text on deselect and
            // clears its error while typing.
            _newInputField.Initialize();
            _changebutton.onClick.AddListener(HandleChangeButton);
            _backbutton.onClick.AddListener(HandleCancelButon);
        }

        public void OpenPanel(string oldValue)
        {
            _oldInputField.InputField.text = oldValue;
            _newInputField.InputField.text = "";

            EnableCanvasGroup(true);
        }

        private void HandleChangeButton()
        {
            if(CheckInputs())
            {
                // The popup closes only after valid input. On errors it stays open with the
                // messages shown.
                OnChangeParameter?.Invoke(_type, _newInputField.InputField.text);
                EnableCanvasGroup(false);
            }
        }

        private void HandleCancelButon()
        {
            EnableCanvasGroup(false);
        }

        private void EnableCanvasGroup(bool state)
        {
            _canvasGroup.alpha = state ? 1 : 0;
            _canvasGroup.interactable = state;
            _canvasGroup.blocksRaycasts = state;
        }

        private bool CheckInputs()
        {
            bool anyError = false;

            if (IsNullInput(_newInputField))
            {
                _newInputField.SetError(InputFieldErrorType.NullOrEmpty);
                anyError = true;
            }

            // An empty password fails both checks, and the later SetError replaces the error text,
            // so the min-length message is the one shown. For example, "abc" has length 3, which
            // is below 8.
            if (_newInputField.Type == InputFieldType.Password && !IsValidPassword(_newInputField))
            {
                _newInputField.SetError(InputFieldErrorType.PasswordMinChar);
                anyError = true;
            }

            return !anyError;
        }

        private bool IsNullInput(InputFieldController input)
        {
            return string.IsNullOrEmpty(input.InputField.text);
        }

        private bool IsValidPassword(InputFieldController input)
        {
            return input.InputField.text.Length >= 8;
        }
    }
}
