/*
 * Shows the client-side list of PDF titles, where a row can only be viewed or downloaded.
 * Initialize sets the lambda request manager and error popup and wires the search field and
 * refresh button. OpenPanel then stores the user, shows the panel and fetches the list. The fetch
 * carries only the access token, so the token decides which PDFs come back. Each fetch destroys
 * the previous rows and builds one PDFBoxController per result, and the rows' OnUseAction events
 * feed a dispatcher that handles View and Download only.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Spark
{
    public class UserTittleClientView : MonoBehaviour
    {
     
        
        [SerializeField] private TMP_Text _usernameText;
    
    
        [SerializeField] private TMP_InputField _searchInputField;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private CanvasGroup _waitingPanel;
        [SerializeField] private Transform _usersContent;
        [SerializeField] private Button _refreshButton;
        [SerializeField] private UserTittleView _userTittleView;
    
        [SerializeField] private PDFGeneratorSystem _pdfGeneratorSystem;
        [SerializeField] private PDFBoxController _pdfBoxPrefab;
        
        /// <summary>
        /// Set by OpenPanel. It does not scope the fetch; it is only passed on to the view panel.
        /// </summary>
        private AWS.Core.UserInfo _currentUser;
        private AWS.Core.PDFInfo _currentPdf;
        
        private AWS.Core.LambdaRequestManager _lambdaRequest;
        private ErrorWarningPopup _errorWarningPopup;
        
        /// <summary>
        /// Mirrors the instantiated rows; search and clearing walk this list.
        /// </summary>
        private  List<PDFBoxController> _pdfBoxList = new List<PDFBoxController>();


        public void Initialize(AWS.Core.LambdaRequestManager lambdaRequest, ErrorWarningPopup errorWarningPopup)
        {
            _lambdaRequest = lambdaRequest;
            _errorWarningPopup = errorWarningPopup;
            // Listeners are added on each call, so a second Initialize would run each handler
            // twice.
            _searchInputField.onValueChanged.AddListener(HandleSearchPDF);
            _refreshButton.onClick.AddListener(HandleRefreshButton);
        }
        
        //open client tittle view
        public void OpenPanel(AWS.Core.UserInfo userInfo)
        {
            _currentUser = userInfo;
            EnableCanvasGroup(_canvasGroup, true);
            EnableCanvasGroup(_waitingPanel, false);
        
            // The call is not awaited; the waiting panel covers the view until the fetch returns.
            RefresUserPDFListAsync();
        }
        
        // delete all generated pdf result from panel
        private  void ClearPDFBoxList()
        {
            // Each row is unsubscribed before it is destroyed, and the list is then emptied to
            // match the scene.
            foreach (var widget in _pdfBoxList)
            {
                widget.OnUseAction -= HandlePDFBoxActionButton;
                Destroy(widget.gameObject);
            }

            _pdfBoxList.Clear();
        }
        
        private void HandleRefreshButton()
        {
            RefresUserPDFListAsync();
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
        
            // Non-empty text hides all rows, then shows those whose CprNumber contains the text as
            // a substring; typing 34 shows both 1234 and 3456.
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
        
        //download the pdf file to the download path
        private async void HandleDownloadPDF(AWS.Core.PDFInfo info)
        {
            EnableCanvasGroup(_waitingPanel, true);

            // The file is looked up by CprNumber and written under the path the generator system
            // returns. Only the lambda request manager's download call is involved, with no access
            // token.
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
        
           // what to do if one of the button on the pdfbox widgets is pressed
        private  void HandlePDFBoxActionButton(AWS.Core.PDFInfo info, PDFBoxAction action)
        {
            // Any action other than View and Download is ignored here.
            switch (action)
            {
                case PDFBoxAction.View:
                    _userTittleView.OpenPanel(info, _currentUser);
                    break;
                case PDFBoxAction.Download:
                    HandleDownloadPDF(info);
                    break;
            }
        }
        
                //download list PDF list returned by full list lambda function
        private async  void RefresUserPDFListAsync()
        {
            EnableCanvasGroup(_waitingPanel, true);

            // Only the access token is sent, with no user email, unlike the admin title list.
            var request = new AWS.Core.RefreshClienPDFPoolRequest{AccessToken = _lambdaRequest.AccessToken,};
            var result = await _lambdaRequest.RefreshClientPDFListAsync(request);

            // On failure the previous rows are kept.
            if (result.ErrorType != AWS.Core.FormErrorType.None)
            {
                _errorWarningPopup.DisplayWarningMessage(result.ErrorType);
                EnableCanvasGroup(_waitingPanel, false);
                return;
            }

            // clear previous widgets 
            ClearPDFBoxList();
        
            // Rows alternate starting untinted; three PDFs give false, true, false.
            var tintedRow = false;
            // create new widget for each box received
            foreach (var info in result.PdfList)
            {
                var widget = Instantiate(_pdfBoxPrefab, _usersContent);
                // Passes false as the second argument, where the admin title manager passes true.
                widget.Initialize(info,false, tintedRow);
                widget.OnUseAction += HandlePDFBoxActionButton;
                _pdfBoxList.Add(widget);
            
                tintedRow = !tintedRow;
            }

            EnableCanvasGroup(_waitingPanel, false);
        }
        
          // change canvas group state
        private void EnableCanvasGroup(CanvasGroup canvasGroup,bool state)
        {
            // Alpha 0 hides the group without deactivating it. Disabling interactable and
            // blocksRaycasts stops the hidden group from taking input.
            canvasGroup.alpha =  state? 1:0;
            canvasGroup.interactable =state;
            canvasGroup.blocksRaycasts = state;
        }
    }
}
