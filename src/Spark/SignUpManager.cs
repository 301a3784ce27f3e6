/*
 * Runs the sign-up panel. Initialize must be called first, because it stores the request manager
 * and the error popup and wires both buttons. A sign-up click validates every field, shows the
 * waiting panel, collects the texts by field type into a SignupUserRequest and awaits the reply.
 * An error type is shown in the popup, while a successful reply raises OnSignupUserSuccess and
 * clears the fields.
 */
using AWS.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spark
{
	public class SignUpManager : MonoBehaviour
	{
		public event Action OnSignupUserSuccess;

		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private CanvasGroup _waitingPanel;

		[Header("Buttons")]
		[SerializeField] private Button _signupButton;
		[SerializeField] private Button _cancelButton;

		[SerializeField] private List<InputFieldController> _nameInputFieldController;

		private LambdaRequestManager _lambdaRequest;
		private ErrorWarningPopup _errorWarningPopup;

		public void Initialize(LambdaRequestManager lambdaRequest, ErrorWarningPopup errorWarningPopup)
		{
			_lambdaRequest = lambdaRequest;
			_errorWarningPopup = errorWarningPopup;

			foreach (var item in _nameInputFieldController)
			{ 
				item.Initialize();
			}

			_signupButton.onClick.AddListener(HandleSignupbutton);
			_cancelButton.onClick.AddListener(HandleCancelButton);
		}

		public void OpenPanel()
		{
			EnableCanvasGroup(_canvasGroup, true);
		}

		public void ClosePanel()
		{
			EnableCanvasGroup(_canvasGroup, false);
		}

		private async void HandleSignupbutton()
		{
			if (CheckInputs())
			{
				EnableCanvasGroup(_waitingPanel, true);
				string name = "";
				string email = "";
				string phone = "";
				string password = "";

				// Each variable is filled by field type; when two fields share a type, the later
				// one in the list wins.
				foreach (var item in _nameInputFieldController)
				{
					if (item.Type == InputFieldType.Name)
					{
						name = item.InputField.text;
					}
					else if (item.Type == InputFieldType.Email)
					{
						email = item.InputField.text;
					}
					else if (item.Type == InputFieldType.Phone)
					{
						phone = item.InputField.text;
					}
					else if (item.Type == InputFieldType.Password)
					{
						password = item.InputField.text;
					}
				}

				SignupUserRequest request = new SignupUserRequest()
				{
					AccessToken = _lambdaRequest.AccessToken,
					Name = name,
					Email = email,
					Phone = phone,
					Password = password
				};

				var response = await _lambdaRequest.SignupUserAsync(request);

				if (response.ErrorType != FormErrorType.None)
				{
					_errorWarningPopup.DisplayWarningMessage(response.ErrorType);
					EnableCanvasGroup(_waitingPanel, false);
					return;
				}

				// Only the error branch above hides the waiting panel.
				if (response.Success)
				{
					OnSignupUserSuccess.Invoke();
					ClearAllFields();
				}
			}
		}

		/// <summary>
		/// Changing all three values together keeps a hidden group from catching clicks.
		/// </summary>
		private void EnableCanvasGroup(CanvasGroup canvasGroup, bool state)
		{
			canvasGroup.alpha = state ? 1 : 0;
			canvasGroup.interactable = state;
			canvasGroup.blocksRaycasts = state;
		}

		/// <summary>
		/// Checks every field without stopping early, so each one shows its own error. An empty
		/// password gets both errors, with the length error set last. Passwords need at least 8
		/// characters.
		/// </summary>
		private bool CheckInputs()
		{
			bool anyError = false;

			foreach (var item in _nameInputFieldController)
			{
				if (IsNullInput(item))
				{
					item.SetError(InputFieldErrorType.NullOrEmpty);
					anyError = true;
				}

				if (item.Type == InputFieldType.Password)
				{
					if (!IsValidPassword(item))
					{
						item.SetError(InputFieldErrorType.PasswordMinChar);
						anyError = true;
					}
				}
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

		private void HandleCancelButton()
		{
			ClearAllFields();
			EnableCanvasGroup(_canvasGroup, false);
		}

		private void ClearAllFields()
		{
			foreach (var item in _nameInputFieldController)
			{
				item.ClearFields();
			}
		}
	}
}
