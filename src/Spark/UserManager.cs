/*
 * Runs the admin list of users: it fetches every user through the lambda request manager, builds
 * one UserBoxController row per user under _usersContent, and filters, edits or deletes those
 * rows. Start hands the same lambda request manager and error popup to the sign-up manager and the
 * sub-panels. Rows raise edit and delete events. Edit opens the user editor directly. Delete first
 * stores the user in _currentUser and opens the confirmation popup, whose confirm event then sends
 * the delete request for that stored user. _userBoxList mirrors the instantiated rows and is what
 * search and delete walk.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Spark
{
public class UserManager : MonoBehaviour
{
    [SerializeField] private TMP_InputField _searchInputField;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private CanvasGroup _waitingPanel;
    [SerializeField] private Transform _usersContent;
    [SerializeField] private Button _signupeUserButton;
    [SerializeField] private Button _refreshButton;
    [SerializeField] private SignUpManager _signupManager;
    [SerializeField] private ConfirmationPopup _confirmationPopup;
    [SerializeField] private ErrorWarningPopup _errorWarningPopup;
    [SerializeField] private AWS.Core.LambdaRequestManager _lambdaRequest;
    [SerializeField] private UserEditorManager _userEditorManager;
    [SerializeField] private UserTitleManager _userTitleManager;
    [SerializeField] private PDFDataManager _pdfDataManager;
    [SerializeField] private UserTittleView _userTittleView;
    
    [SerializeField] private UserBoxController _userBoxControllerPrefab;

    /// <summary>
    /// Holds every row currently instantiated. It is kept in step with the scene by
    /// ClearUserBoxList, the refresh loop and the delete path.
    /// </summary>
    private List<UserBoxController> _userBoxList = new List<UserBoxController>();

    /// <summary>
    /// Set by HandleTryDeleteUser before the confirmation popup opens, and read by HandleDeleteUser
    /// once it is confirmed.
    /// </summary>
    private AWS.Core.UserInfo _currentUser;

    //open admin user manager
    public void OpenPanel()
    {
        EnableCanvasGroup(_canvasGroup, true);
        EnableCanvasGroup(_waitingPanel, false);
        
        // The call is not awaited, so OpenPanel returns while the list loads behind the waiting
        // panel.
        RefresUserListAsync();
    }

    // start called, add listener to button among other things 
    protected void Start()
    {
        // The sub-managers receive their dependencies here, so they are ready before any button in
        // this panel can open them.
        _signupManager.Initialize(_lambdaRequest, _errorWarningPopup);
        _signupManager.OnSignupUserSuccess += HandleOnSignupSuccess;
        _confirmationPopup.Initialize();
        // Confirming the popup deletes whichever user was stored last by a row's delete button.
        _confirmationPopup.OnConfirmButton += HandleDeleteUser;
        
        _userTittleView.Initialize(_lambdaRequest,_errorWarningPopup);
        _userEditorManager.Initialize(_lambdaRequest,_errorWarningPopup);
        _pdfDataManager.Initialize(_lambdaRequest,_errorWarningPopup);
        _userTitleManager.Initialize(_lambdaRequest,_errorWarningPopup);
        
        
        //add listeners to buttons
        _searchInputField.onValueChanged.AddListener(HandleSearchUser);
        _signupeUserButton.onClick.AddListener(HandleOpenSignupManager);
        _refreshButton.onClick.AddListener(HandleRefreshButton);
        
        

        
    }

    // call lambda function to download full list of users
    private async void RefresUserListAsync()
    {
        EnableCanvasGroup(_waitingPanel, true);

        
        
        var request = new AWS.Core.RefreshUserPoolRequest{AccessToken = _lambdaRequest.AccessToken};
        var result = await _lambdaRequest.RefreshUserListAsync(request);

        // On failure the old rows are left in place, so a failed refresh still shows the previous
        // list.
        if (result.ErrorType != AWS.Core.FormErrorType.None)
        {
            _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
            EnableCanvasGroup(_waitingPanel, false);
            return;
        }

        // clear previous widgets
        ClearUserBoxList();

        // Rows alternate starting untinted; three users give false, true, false.
        var tintedRow = false;
        //create widget foer each item returned
        foreach (var info in result.UserList)
        {
            var widget = Instantiate(_userBoxControllerPrefab, _usersContent);
            widget.Initialize(info, tintedRow);
            //set event listeners
            widget.OnEditButtonClick += HandleEditUser;
            // Both events are removed again in ClearUserBoxList and in the delete path before a
            // row is destroyed.
            widget.OnDeleteButtonClick += HandleTryDeleteUser;
            _userBoxList.Add(widget);
            
            tintedRow = !tintedRow;
        }

        EnableCanvasGroup(_waitingPanel, false);
    }

    // change canvas group state
    public void EnableCanvasGroup(CanvasGroup canvasGroup,bool state)
    {
        canvasGroup.alpha =  state? 1:0;
        canvasGroup.interactable =state;
        canvasGroup.blocksRaycasts = state;
    }

    private void ClearUserBoxList()
    {
        // Each row is unsubscribed before it is destroyed, and the list is then emptied so that it
        // matches the scene.
        foreach (var widget in _userBoxList)
        {
            //remove listeners
            widget.OnEditButtonClick -= HandleEditUser;
            widget.OnDeleteButtonClick -= HandleTryDeleteUser;
            Destroy(widget.gameObject);
        }

        _userBoxList.Clear();
    }

    private void HandleOnSignupSuccess()
    {
        _signupManager.ClosePanel();
        // The list is fetched again so the new user gets a row.
        RefresUserListAsync();
    }

    private void HandleRefreshButton()
    {
        RefresUserListAsync();
    }

    //open user signup manager
    private void HandleOpenSignupManager()
    {
        _signupManager.OpenPanel();
    }

    //open user editor manager
    private void HandleEditUser(AWS.Core.UserInfo info)
    {
        _userEditorManager.OpenPanel(info);
    }

    private void HandleTryDeleteUser(AWS.Core.UserInfo info)
    {
        _currentUser = info;
        _confirmationPopup.OpenPanel();
    }

    //delete the selected user once the confirmation popup is confirmed
    private async void HandleDeleteUser()
    {
        EnableCanvasGroup(_waitingPanel, true);
        
        // The request uses the user stored when the row's delete button was pressed, not anything
        // from the popup itself.
        var request = new AWS.Core.TryDeleteUserRequest{AccessToken = _lambdaRequest.AccessToken,UserEmail = _currentUser.Email};
        var result = await _lambdaRequest.TryDeleteUserAsync(request);

        if (result.ErrorType != AWS.Core.FormErrorType.None)
        {
            _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
            EnableCanvasGroup(_waitingPanel, false);
            return;
        }
        //delete user from list if successful
        if (result.Success)
        {
            var widget = _userBoxList.Find(x => x.UserInfo.Email == _currentUser.Email);
            widget.OnEditButtonClick -= HandleEditUser;
            widget.OnDeleteButtonClick -= HandleTryDeleteUser;
            _userBoxList.Remove(widget);
            Destroy(widget.gameObject);
            _errorWarningPopup.DisplayWarningMessage(AWS.Core.FormErrorType.UserDeleted);
        }
        EnableCanvasGroup(_waitingPanel, false);
    }
    // search user by name and email
    private void HandleSearchUser(string arg0)
    {
        if (_userBoxList.Count == 0)
        {
            return;
        }
        // Clearing the search text shows every row again.
        if (string.IsNullOrEmpty(arg0))
        {
            foreach (var userController in _userBoxList)
            {
                userController.gameObject.SetActive(true);
            }
            return;
        }
        
        // Non-empty text hides every row, then shows each row whose email or name contains the
        // text. string.Contains is case-sensitive, so typing ann shows a name such as Joanne but
        // not Ann.
        if (arg0.Length > 0)
        {
            foreach (var userController in _userBoxList)
            {
                userController.gameObject.SetActive(false);
            }
        }
        foreach (var userController in _userBoxList)
        {
            if (userController.UserInfo.Email.Contains(arg0))
            {
                userController.gameObject.SetActive(true);
            }
            if (userController.UserInfo.Name.Contains(arg0))
            {
                userController.gameObject.SetActive(true);
            }
        }
    }
}
}
