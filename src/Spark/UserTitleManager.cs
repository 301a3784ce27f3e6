/*
 * Lists the PDF titles of one user and lets an admin view, validate, edit, delete or download each
 * of them. OpenPanel stores the user and starts a fetch whose result replaces all PDFBoxController
 * rows. Each row reports button presses through a single OnUseAction event, which
 * HandlePDFBoxActionButton dispatches by PDFBoxAction. Initialize must run before the panel is
 * used, because it sets the lambda request manager and error popup and wires the search field,
 * buttons and confirmation popup. Deletion takes two steps: the Delete action stores the PDF in
 * _currentPdf and opens the confirmation popup, and confirming runs HandleDeletePDF for that
 * stored PDF.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Spark
{
public class UserTitleManager : MonoBehaviour
{
    [SerializeField] private TMP_Text _usernameText;
    
    
    [SerializeField] private TMP_InputField _searchInputField;
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private CanvasGroup _waitingPanel;
    [SerializeField] private Transform _usersContent;
    [SerializeField] private Button _newTittleButton;
    [SerializeField] private Button _refreshButton;
    [SerializeField] private Button _backButton;
    [SerializeField] private PDFDataManager _pdfDataManager;
    [SerializeField] private ConfirmationPopup _confirmationPopup;
    [SerializeField] private ErrorWarningPopup _errorWarningPopup;
    [SerializeField] private AWS.Core.LambdaRequestManager _lambdaRequest;

    [SerializeField] private UserTittleView _userTittleView;
    
    [SerializeField] private PDFGeneratorSystem _pdfGeneratorSystem;
    [SerializeField] private PDFBoxController _pdfBoxPrefab;


    /// <summary>
    /// Mirrors the instantiated rows. Searching, deleting and validating find rows here by
    /// CprNumber.
    /// </summary>
    private List<PDFBoxController> _pdfBoxList = new List<PDFBoxController>();

    /// <summary>
    /// Set by OpenPanel. Every request that names a user uses its email.
    /// </summary>
    private AWS.Core.UserInfo _currentUser;
    /// <summary>
    /// Set only when a row's Delete action opens the confirmation popup, and read when the popup is
    /// confirmed.
    /// </summary>
    private AWS.Core.PDFInfo _currentPdf;

    //open admin user tittle manager
    public void OpenPanel(AWS.Core.UserInfo userInfo)
    {
        _currentUser = userInfo;
        EnableCanvasGroup(_canvasGroup, true);
        EnableCanvasGroup(_waitingPanel, false);
        
        // The call is not awaited; the panel shows at once, and the waiting panel covers it until
        // the fetch ends.
        RefresUserPDFListAsync();
    }

    // change canvas group state
    public void EnableCanvasGroup(CanvasGroup canvasGroup,bool state)
    {
        canvasGroup.alpha =  state? 1:0;
        canvasGroup.interactable =state;
        canvasGroup.blocksRaycasts = state;
    }

    // initialize some variables, set up listeners
    public void Initialize(AWS.Core.LambdaRequestManager lambdaRequest, ErrorWarningPopup errorWarningPopup)
    {
        // These replace the serialized values, so the instances passed in are the ones every
        // request and warning uses.
        _lambdaRequest = lambdaRequest;
        _errorWarningPopup = errorWarningPopup;
        
        _confirmationPopup.Initialize();
        // Confirmation always deletes _currentPdf, so it must be set before the popup opens.
        _confirmationPopup.OnConfirmButton += HandleDeletePDF;
        _searchInputField.onValueChanged.AddListener(HandleSearchPDF);
        _newTittleButton.onClick.AddListener(HandleNewTittleButton);
        _refreshButton.onClick.AddListener(HandleRefreshButton);
        _backButton.onClick.AddListener(HandleBackButton);
    }

    //download list PDF list returned by full list lambda function
    private async  void RefresUserPDFListAsync()
    {
        EnableCanvasGroup(_waitingPanel, true);

        // The request is scoped to the stored user's email, so OpenPanel must have run first.
        var request = new AWS.Core.RefreshUserPDFPoolRequest{AccessToken = _lambdaRequest.AccessToken,UserEmail = _currentUser.Email};
        var result = await _lambdaRequest.RefreshUserPDFListAsync(request);

        // On failure the existing rows stay as they are.
        if (result.ErrorType != AWS.Core.FormErrorType.None)
        {
            _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
            EnableCanvasGroup(_waitingPanel, false);
            return;
        }

        // clear previous widgets 
        ClearPDFBoxList();
        
        // Rows alternate starting untinted; four PDFs give false, true, false, true.
        var tintedRow = false;
        // create new widget for each box received
        foreach (var info in result.PdfList)
        {
            var widget = Instantiate(_pdfBoxPrefab, _usersContent);
            // The admin list passes true as the second argument, where the client view passes
            // false.
            widget.Initialize(info,true, tintedRow);
            widget.OnUseAction += HandlePDFBoxActionButton;
            _pdfBoxList.Add(widget);
            
            tintedRow = !tintedRow;
        }

        EnableCanvasGroup(_waitingPanel, false);
    }
    
    
    private  void ClearPDFBoxList()
    {
        // Each row is unsubscribed before Destroy, so no handler stays attached to a destroyed
        // row.
        foreach (var widget in _pdfBoxList)
        {
            widget.OnUseAction -= HandlePDFBoxActionButton;
            Destroy(widget.gameObject);
        }

        _pdfBoxList.Clear();
    }
    
    //open confirmation box to delete result 
    private void HandleTryDeletePDF(AWS.Core.PDFInfo info)
    {
        _currentPdf = info;
        _confirmationPopup.OpenPanel();
    }
    
    //open pdf data manager to add a new tittle for the current user
    private void HandleNewTittleButton()
    {
        // The data manager receives the stored user, so a new title is added for that user.
        _pdfDataManager.OpenPanel(_currentUser);
    }

    private void HandleRefreshButton()
    {
        RefresUserPDFListAsync();
    }

    //download the pdf file to the download path
    private async void HandleDownloadPDF(AWS.Core.PDFInfo info)
    {
        EnableCanvasGroup(_waitingPanel, true);

        // The file is looked up by the PDF's CprNumber and written under the path the generator
        // system returns. This request carries no access token.
        var path = _pdfGeneratorSystem.GetDownloadPath();
        var request = new AWS.Core.TryDownloadPDFRequest {Path = path, FileKeyName = info.CprNumber};
        var result = await _lambdaRequest.TryDownloadPDFFileAsync(request);

        if (result.ErrorType != AWS.Core.FormErrorType.None)
        {
            _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
            EnableCanvasGroup(_waitingPanel, false);
            return;
        }

            if (result.Success)
            {
                _errorWarningPopup.DisplayWarningMessage(AWS.Core.FormErrorType.DownloadComplete);
                EnableCanvasGroup(_waitingPanel, false);
            }
    }

    // lambda function to delete pdf 
    private async void HandleDeletePDF()
    {
        EnableCanvasGroup(_waitingPanel, true);
        
        // The PDF comes from _currentPdf, which HandleTryDeletePDF set before the popup opened.
        var request = new AWS.Core.TryDeletePDFDocumentRequest{AccessToken = _lambdaRequest.AccessToken,UserEmail =_currentUser.Email,PDFDocumentID = _currentPdf.CprNumber};
        var result = await _lambdaRequest.TryDeletePDFDocumentAsync(request);

        if (result.ErrorType != AWS.Core.FormErrorType.None)
        {
            _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
            EnableCanvasGroup(_waitingPanel, false);
            return;
        }
        // On success only the matching row, found by CprNumber, is unsubscribed, removed and
        // destroyed; the list is not fetched again.
        if (result.Success)
        {
            var widget = _pdfBoxList.Find(x => x.PdfInfo.CprNumber == _currentPdf.CprNumber);
            widget.OnUseAction -= HandlePDFBoxActionButton;
            _pdfBoxList.Remove(widget);
            Destroy(widget.gameObject);
            _errorWarningPopup.DisplayWarningMessage(AWS.Core.FormErrorType.PDFDeleted);
        }
        EnableCanvasGroup(_waitingPanel, false);
    }
    
    //call lambda function to validate the pdf document and mark its widget as validated
    private async  void HandleValidatePDF(AWS.Core.PDFInfo info)
    {
        EnableCanvasGroup(_waitingPanel, true);
        
        var request = new AWS.Core.ValidatePDFDocumentRequest{AccessToken = _lambdaRequest.AccessToken,UserEmail = _currentUser.Email,PDFDocumentID = info.CprNumber};
        var result = await _lambdaRequest.ValidatePDFDocumentAsync(request);

        if (result.ErrorType != AWS.Core.FormErrorType.None)
        {
            _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
            EnableCanvasGroup(_waitingPanel, false);
            return;
        }

        // On success the row is marked in place through ValidateCPR instead of fetching the list
        // again.
        if (result.Success)
        {
            var widget = _pdfBoxList.Find(x => x.PdfInfo.CprNumber == info.CprNumber);
            widget.ValidateCPR();
        }
        EnableCanvasGroup(_waitingPanel, false);
    }

    private void HandleBackButton()
    {
        EnableCanvasGroup(_canvasGroup, false);
    }
    //search for pdf by searching for CPR number
    private void HandleSearchPDF(string arg0)
    {
        if (_pdfBoxList.Count == 0)
        {
            return;
        }
        // Empty text shows every row again.
        if (string.IsNullOrEmpty(arg0))
        {
            foreach (var pdfBox in _pdfBoxList)
            {
                pdfBox.gameObject.SetActive(true);
            }
            return;
        }
        
        // Non-empty text hides all rows, then shows those whose CprNumber contains it as a
        // substring; typing 12 shows both 1234 and 5512.
        if (arg0.Length > 0)
        {
            foreach (var pdfBox in _pdfBoxList)
            {
                pdfBox.gameObject.SetActive(false);
            }
        }
        
        foreach (var pdfBox in _pdfBoxList)
        {
            if (pdfBox.PdfInfo.CprNumber.Contains(arg0))
            {
                pdfBox.gameObject.SetActive(true);
            }
        }
    }
    
    // what to do if one of the button on the pdfbox widgets is pressed
    private  void HandlePDFBoxActionButton(AWS.Core.PDFInfo info, PDFBoxAction action)
    {
        // Delete only opens the confirmation popup. Check and Download start their requests at
        // once without awaiting them, and View and Edit open other panels with the stored user.
        switch (action)
        {
            case PDFBoxAction.View:
                _userTittleView.OpenPanel(info, _currentUser);
                break;
            case PDFBoxAction.Check:
                HandleValidatePDF(info);
                break;
            case PDFBoxAction.Edit:
                _pdfDataManager.EditPanel(info,_currentUser);
                break;
            case PDFBoxAction.Delete:
                HandleTryDeletePDF(info);
                break;
            case PDFBoxAction.Download:
                HandleDownloadPDF(info);
                break;
        }
    }
}
}
