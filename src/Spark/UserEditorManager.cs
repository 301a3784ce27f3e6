/*
 * Shows one user's number, name, email, phone and verified state, and lets an admin change the
 * name, phone, email or password through a list of ChangeUserParameterPopup instances. Initialize
 * must run first: it stores the lambda request manager and error popup and wires the buttons and
 * popups. OpenPanel then caches the UserInfo that every later handler reads. An edit button picks
 * the popup whose Type matches and prefills it from the cached info. The popup's OnChangeParameter
 * event sends a change request and, on success, writes the new value back to both the label and
 * the cached info.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Spark
{
public class UserEditorManager : MonoBehaviour
{

    [SerializeField] private TMP_Text _numberText;
    [SerializeField] private TMP_Text _nameText;
    [SerializeField] private TMP_Text _emailText;
    [SerializeField] private TMP_Text _phoneText;
    [SerializeField] private Button _backButton;
    [SerializeField] private Button _pdfManagerButton;
    [SerializeField] private Button _changePasswordButton;
    [SerializeField] private Button _tittleManagerButton;
    [SerializeField] private Button _editNamebutton;
    [SerializeField] private Button _editPhoneButton;
    [SerializeField] private Button _editEmailButton;
    [SerializeField] private GameObject _verfiedGameObject;
    [SerializeField] private GameObject _unverfiedGameObject;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private CanvasGroup _waitingPanel;
    [SerializeField] private CanvasGroup _waitingCanvasGroup;
    [SerializeField] private UserTitleManager _userTittleManager;
    [SerializeField] private List<ChangeUserParameterPopup> _changeUserParameterPopupsList;
    /// <summary>
    /// Set by OpenPanel and read by every edit handler and by the title manager button. It is
    /// updated in place after a successful change, so later requests and prefilled popups see the
    /// new value.
    /// </summary>
    private   AWS.Core.UserInfo _currentUserInfo;
    private AWS.Core.LambdaRequestManager _lambdaRequest;
    private  ErrorWarningPopup _errorWarningPopup;
    
  
    
    //initialize variables, add button handlers and set up listeners 
    public void Initialize(AWS.Core.LambdaRequestManager lambdaRequest, ErrorWarningPopup errorWarningPopup)
    {
        // These replace whatever the fields held, so every request and warning goes through the
        // instances passed in here.
        _lambdaRequest = lambdaRequest;
        _errorWarningPopup = errorWarningPopup;
        _backButton.onClick.AddListener(HandleBackButton);
        _pdfManagerButton.onClick.AddListener(HandlePDFManagerButton);
        _changePasswordButton.onClick.AddListener(HandleChangeUserPasswordButton);
        _tittleManagerButton.onClick.AddListener(HandleTittleManagerButton);
        _editEmailButton.onClick.AddListener(HandleEditEmailbutton);
        _editNamebutton.onClick.AddListener(HandleEditNamebutton);
        _editPhoneButton.onClick.AddListener(HandleEditPhonebutton);
        // Each popup is initialized and subscribed once per call, so calling Initialize a second
        // time would add another listener and send each change twice.
        foreach (var changeUserParameterPopup in _changeUserParameterPopupsList)
        {
            changeUserParameterPopup.Initialize();
            changeUserParameterPopup.OnChangeParameter += HandleChangeUseParameter;
        }
    }

    public void OpenPanel(AWS.Core.UserInfo info)
    {
        _currentUserInfo= info;

        _numberText.text = info.UserNumber.ToString();
        _nameText.text = info.Name;
        _emailText.text = info.Email;
        _phoneText.text = info.Phone;
        
        // Exactly one of the two badges is active at a time.
        _verfiedGameObject.SetActive(info.IsVerified);
        _unverfiedGameObject.SetActive(!info.IsVerified);
        
        EnableCanvasGroup(_canvasGroup,true);
    }

    //close user editor panel
    private void HandleBackButton()
    {
        EnableCanvasGroup(_canvasGroup,false);
    }
    
    private void HandlePDFManagerButton()
    {
        
    }

    //open change user password popup
    private void HandleChangeUserPasswordButton()
    {
        OpenEditPopup(ChangeUserParameterType.Password);
    }

    //handle any user parameter change from edit popups
    private async void HandleChangeUseParameter(ChangeUserParameterType type, string arg0)
    {
        // The waiting panel stays up across the await and is hidden on both the error path and the
        // success path.
        EnableCanvasGroup(_waitingPanel,true);
        
        
       // UserEmail is the cached email from before the change. For an email change, the request
       // therefore names the old address, and the cache moves to the new one only after success.
       var request = new AWS.Core.ChangeUserParametersRequest
       {
           AccessToken = _lambdaRequest.AccessToken,
           UserEmail = _currentUserInfo.Email,
           ParameterValue =arg0,
           ParameterType = type
       };
       var result = await _lambdaRequest.ChangeUserParametersAsync(request);

       // On error nothing local changes: the labels and the cached info keep their old values.
       if (result.ErrorType != AWS.Core.FormErrorType.None)
       {
           _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
           EnableCanvasGroup(_waitingPanel,false);
           return;
       }

       switch (type)
       {
           case ChangeUserParameterType.Email:
               _emailText.text = arg0;
               _currentUserInfo.Email = arg0;
               break;
           case ChangeUserParameterType.Phone:
               _phoneText.text = arg0;
               _currentUserInfo.Phone = arg0;
               break;
           case ChangeUserParameterType.Name:
               _nameText.text = arg0;
               _currentUserInfo.Name = arg0;
               break;
           // A password has no label or cached field, so success needs no local update.
           case ChangeUserParameterType.Password:
               break;
       }

       EnableCanvasGroup(_waitingPanel,false);
       
    }


    private void HandleEditPhonebutton()
    {
        OpenEditPopup(ChangeUserParameterType.Phone);
    }

    private void HandleEditEmailbutton()
    {
        OpenEditPopup(ChangeUserParameterType.Email);
    }

    private void HandleEditNamebutton()
    {
        OpenEditPopup(ChangeUserParameterType.Name);
    }

    // open popup by giving the corresponding popup type
    private void OpenEditPopup(ChangeUserParameterType type)
    {
        // Find returns null when no popup in the list has this type, and then nothing opens.
        var popup = _changeUserParameterPopupsList.Find(x => x.Type == type);
        var text = "";

        // Password has no case here, so its popup opens with empty text instead of a current
        // value.
        switch (type)
        {
            case ChangeUserParameterType.Email:
                text = _currentUserInfo.Email;
                break;
            case ChangeUserParameterType.Phone:
                text = _currentUserInfo.Phone;
                break;
            case ChangeUserParameterType.Name:
                text = _currentUserInfo.Name;
                break;
        }

        if (popup != null)
        {
            popup.OpenPanel(text);
        }
    }

    //open user tittle manager panel
    private void HandleTittleManagerButton()
    {
        _userTittleManager.OpenPanel(_currentUserInfo);
    }
    
    //change canvas group state
    public void EnableCanvasGroup(CanvasGroup canvasGroup,bool state)
    {
        // Hiding sets alpha to 0 while the object stays active. Turning off interactable and
        // blocksRaycasts keeps the hidden panel from taking clicks meant for what lies beneath.
        canvasGroup.alpha =  state? 1:0;
        canvasGroup.interactable =state;
        canvasGroup.blocksRaycasts = state;
    }
}
}
