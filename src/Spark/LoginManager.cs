/*
 * Runs the login screen. It validates the fields, sends the email and password through
 * LambdaRequestManager, then asks whether the user is an admin and opens either the admin user
 * panel or the client view. Start wires the popup, request manager and client view before it
 * attaches the login button listener. A waiting panel covers the screen during the requests and is
 * hidden again when either call returns an error, which the warning popup then shows.
 */
using UnityEngine;
using UnityEngine.UI;
using AWS.Core;
using System.Collections.Generic;

namespace Spark
{
	public class LoginManager : MonoBehaviour
	{
		[SerializeField] private Button _loginButton;
		[SerializeField] private CanvasGroup _waitingPanel;
		[SerializeField] private AwsBuildConfig _awsBuildConfigData;
		[SerializeField] private LambdaRequestManager _lambdaRequest;
		[SerializeField] private ErrorWarningPopup _errorWarningPopup;
		[SerializeField] private UserManager _userManager;
		[SerializeField] private UserTittleClientView _userTittleClientView;
		[SerializeField] private UserTittleView _userTittleView;
		[SerializeField] private List<InputFieldController> _nameInputFieldController;

		protected void Start()
		{
			_errorWarningPopup.Initialize();
			_lambdaRequest.Initialize(_awsBuildConfigData);
			_userTittleClientView.Initialize(_lambdaRequest, _errorWarningPopup);

			_loginButton.onClick.AddListener(HandleLoginButtonAsync);

			foreach (InputFieldController i in _nameInputFieldController)
			{
				i.Initialize();
			}
		}

		private void EnableCanvasGroup(CanvasGroup canvasGroup, bool state)
		{
			canvasGroup.alpha = state ? 1 : 0;
			canvasGroup.interactable = state;
			canvasGroup.blocksRaycasts = state;
		}

		private async void HandleLoginButtonAsync()
		{
			if (CheckInputs())
			{
				EnableCanvasGroup(_waitingPanel, true);

				string email = "";
				string password = "";

				// Fields are matched by their Type, not by their order. If two fields share a
				// type, the later one's text is used.
				foreach (InputFieldController i in _nameInputFieldController)
				{
					if(i.Type == InputFieldType.Email)
					{
						email = i.InputField.text;
					}
					else if (i.Type == InputFieldType.Password)
					{
						password = i.InputField.text;
					}
				}

				var response = await _lambdaRequest.LoginAsync(email, password);

				if (response.ErrorType != FormErrorType.None)
				{
					_errorWarningPopup.DisplayWarningMessage(response.ErrorType);
					EnableCanvasGroup(_waitingPanel, false);
					return;
				}
                else if (response.Success)
                {
					// This runs without being awaited, so its errors and results are handled
					// inside TryLoginWithAdmin.
					TryLoginWithAdmin();
				}
			}
		}

		private async void TryLoginWithAdmin()
        {
			// Reads AccessToken from the request manager, so this runs only after LoginAsync has
			// reported success.
			var request = new UserIsAdminRequest { AccessToken = _lambdaRequest.AccessToken };
			var response = await _lambdaRequest.UserIsAdminAsync(request);

			if (response.ErrorType != FormErrorType.None)
			{
				_errorWarningPopup.DisplayWarningMessage(response.ErrorType);
				EnableCanvasGroup(_waitingPanel, false);
				return;
			}
			
			// Success here means the user is an admin. Otherwise the returned UserInfo opens the
			// client view.
			if (response.Success)
			{
				_userManager.OpenPanel();
				_userTittleView.StartAdmin();
			}
            else
            {
				_userTittleClientView.OpenPanel(response.UserInfo);
			}
		}

		private bool CheckInputs()
		{
			bool anyError = false;

			foreach (InputFieldController i in _nameInputFieldController)
			{
                if (IsNullInput(i))
                {
					i.SetError(InputFieldErrorType.NullOrEmpty);
					anyError = true;
				}
                // Every field is checked, so all errors appear at once. An empty password fails
                // both checks, and the second SetError overwrites the first, so the min-length
                // message is the one shown.
                if (i.Type == InputFieldType.Password && !IsValidPassword(i))
                {
                    i.SetError(InputFieldErrorType.PasswordMinChar);
					anyError = true;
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
    }
}
