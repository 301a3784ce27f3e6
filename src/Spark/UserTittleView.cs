/*
 * Drives a panel that shows one record's fields and its attached files. OpenPanel fills the
 * dropdowns and inputs from a PDFInfo and rebuilds the file boxes, and every box button goes
 * through one handler to validate, delete or download. Initialize must run first, because it
 * stores the request manager and popup that each handler uses and fills the options that OpenPanel
 * indexes into. Each server call shows the waiting panel, and each of its return paths hides it
 * again, with a warning popup whenever the response carries an error type.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using iTextSharp.text.pdf;
using Cysharp.Threading.Tasks;
using AWS.Core;

namespace Spark
{
    public class UserTittleView : MonoBehaviour
    {
        [SerializeField]
        private Button _attachButton;
        [SerializeField] 
        private Button _viewAttachsButton;
        [SerializeField] 
        private Button _cancelButton;
        [SerializeField]
        private Button _backAttachButton;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private CanvasGroup _waitingPanel;
        [SerializeField]
        private CanvasGroup _attachCanvasGroup;
        [SerializeField]
        private TMP_Dropdown _assuranceDropDown;
        [SerializeField]
        private TMP_Dropdown _productUnitDropDown;
        [SerializeField]
        private TMP_Dropdown _productTypeDropDown;
        [SerializeField]
        private TMP_Dropdown _situationDropDown;
        [SerializeField]
        private TMP_Dropdown _productionDropDown;
        [SerializeField]
        private TMP_Dropdown _cuponDropDown;
        [SerializeField]
        private PDFGeneratorSystem _pdfGeneratorSystem;
        [SerializeField]
        private ConfirmationPopup _confirmationPopup;
        [SerializeField]
        private Transform _archiveContent;
        [SerializeField]
        private GameObject _statusObject;
        [SerializeField]
        private ArquiveBoxController _archivePrefab;
        /// <summary>
        /// OpenPanel matches each controller to a PDFInfo field by its Type, so a controller whose
        /// Type has no case there stays empty after ClearAllFields.
        /// </summary>
        [SerializeField]
        private List<InputFieldController> _nameInputFieldController;

        /// <summary>
        /// Mirrors the boxes currently under _archiveContent and is searched by KeyName. Every box
        /// here is subscribed to HandleArchiveBoxActionButton until it is removed.
        /// </summary>
        private List<ArquiveBoxController> _archiveBoxList = new List<ArquiveBoxController>();
        /// <summary>
        /// Passed to each box when it is created, so boxes built before StartAdmin keep the
        /// non-admin state until the list is rebuilt.
        /// </summary>
        private bool _isAdmin;
        private string _currentUploadPath;
        /// <summary>
        /// Flips after every box is created, so rows alternate. It is never reset on refresh, so
        /// the first row's color depends on how many boxes came before it.
        /// </summary>
        private bool _isSceondColor;
        /// <summary>
        /// Set by HandleTryDeleteArchive and read by HandleDeleteArchive once the confirmation
        /// popup fires, which links the two steps.
        /// </summary>
        private ArchiveInfo _currentArchive;
        private PDFInfo _currentPdfInfo;
        private UserInfo _currentUserInfo;
        private PdfReader _currentPdfReader; 
        private LambdaRequestManager _lambdaRequest;
        private ErrorWarningPopup _errorWarningPopup;

        /// <summary>
        /// AddOptions appends to a dropdown and listeners stack up, so a second call would
        /// duplicate every option and subscription.
        /// </summary>
        public void Initialize(LambdaRequestManager lambdaRequest, ErrorWarningPopup errorWarningPopup)
        {    
            _lambdaRequest = lambdaRequest;
            _errorWarningPopup = errorWarningPopup;

            foreach (InputFieldController input in _nameInputFieldController) 
            {
                input.Initialize();
            }
            _confirmationPopup.Initialize();
            // A confirmation deletes whichever archive was last stored in _currentArchive, not one
            // passed with the event.
            _confirmationPopup.OnConfirmButton += HandleDeleteArchive;

            _backAttachButton.onClick.AddListener(HandleBackAttachButton);
            _viewAttachsButton.onClick.AddListener(HandleOpenArchivePanel);
            _cancelButton.onClick.AddListener(HandleCancelButton);

            // OpenPanel selects these options by casting the enum values, so each list has to come
            // in the same order as its enum.
            List<string> names = new List<string>(DefinitionsStrings.GetAssuranceName());
            _assuranceDropDown.AddOptions(names);

            names = new List<string>(DefinitionsStrings.GetProductUnitName());
            _productUnitDropDown.AddOptions(names);

            names = new List<string>(DefinitionsStrings.GetProductTypetName());
            _productTypeDropDown.AddOptions(names);

            // Situation, production and cupon dropdowns list enum names in value order, so
            // OpenPanel's cast of the enum value to an index only lines up while the enum values
            // stay 0, 1, 2 and so on; the cupon option is found by its name.
            names = new List<string>(System.Enum.GetNames(typeof(SituationType)));
            _situationDropDown.AddOptions(names);

            names = new List<string>(System.Enum.GetNames(typeof(ProductionType)));
            _productionDropDown.AddOptions(names);

            names = new List<string>(System.Enum.GetNames(typeof(CuponType)));
            _cuponDropDown.AddOptions(names);
        }

        /// <summary>
        /// ClearAllFields runs before the switch so values from the previously shown record never
        /// stay in the inputs.
        /// </summary>
        public void OpenPanel(PDFInfo pdfInfo, UserInfo userInfo) 
        {
            _currentPdfInfo = pdfInfo;
            _currentUserInfo = userInfo;
            ClearAllFields();

            // Dropdown indexes come straight from the enum casts, the cupon's from its name, so a
            // value past the option count depends on how TMP_Dropdown handles an out-of-range index.
            _assuranceDropDown.value = (int)pdfInfo.AssuranceType;
            _productUnitDropDown.value = (int)pdfInfo.ProductUnitType;
            _productTypeDropDown.value = (int)pdfInfo.ProductType;

            _situationDropDown.value = (int)pdfInfo.SituationType;
            _productionDropDown.value = (int)pdfInfo.ProductionType;
            // IndexOf returns -1 when the value's name is not among the options, for example a
            // CuponType value with no enum name, whose ToString is a number.
            _cuponDropDown.value = System.Array.IndexOf(System.Enum.GetNames(typeof(CuponType)), pdfInfo.CuponType.ToString());

            _assuranceDropDown.Select();
            _productUnitDropDown.Select();
            _productTypeDropDown.Select();

            _situationDropDown.Select();
            _situationDropDown.Select();

            foreach (InputFieldController input in _nameInputFieldController) 
            {
                switch (input.Type)
                {
                    case InputFieldType.EmitterFarmLoc:
                        input.InputField.text = pdfInfo.Localization;
                        break;
                    case InputFieldType.Revenue:
                        input.InputField.text = pdfInfo.RevenueValue;
                        break;
                    case InputFieldType.CubicMeters:
                        input.InputField.text = pdfInfo.MeterCubic;
                        break;
                    case InputFieldType.AssuranceQuantity:
                        input.InputField.text = pdfInfo.AssuranceQuantity;
                        break;
                    case InputFieldType.EmitterBankAccount:
                        input.InputField.text = pdfInfo.EmitterBankAccount;
                        break;
                    case InputFieldType.EmitterBankAgencia:
                        input.InputField.text = pdfInfo.EmitterBankAgent;
                        break;
                    case InputFieldType.EmitterBankName:
                        input.InputField.text = pdfInfo.EmitterBankName;
                        break;
                    case InputFieldType.ClientBankAccount:
                        input.InputField.text = pdfInfo.ClientBankAccount;
                        break;
                    case InputFieldType.ClientBankAgencia:
                        input.InputField.text = pdfInfo.ClientBankAgent;
                        break;
                    case InputFieldType.ClientBankName:
                        input.InputField.text = pdfInfo.ClientBankName;
                        break;
                    case InputFieldType.Name:
                        input.InputField.text = pdfInfo.Name;
                        break;
                    case InputFieldType.Job:
                        input.InputField.text = pdfInfo.Job;
                        break;
                    case InputFieldType.Address:
                        input.InputField.text = pdfInfo.Address;
                        break;
                    case InputFieldType.Country:
                        input.InputField.text = pdfInfo.Country;
                        break;
                    case InputFieldType.EmissionDate:
                        input.InputField.text = pdfInfo.EmissionDate;
                        break;
                    case InputFieldType.GoalDate:
                        input.InputField.text = pdfInfo.GoalDate;
                        break;
                    case InputFieldType.CPRNumber:
                        input.InputField.text = pdfInfo.CprNumber;
                        break;
                    case InputFieldType.Quantity:
                        // Quantity is the only field that is not stored as text, so it is turned
                        // into a string here.
                        input.InputField.text = pdfInfo.Quantity.ToString();
                        break;
                    case InputFieldType.CPF:
                        input.InputField.text = pdfInfo.Cpf;
                        break;
                    case InputFieldType.Juros:
                        input.InputField.text = pdfInfo.Juros;
                        break;
                    case InputFieldType.NominalValue:
                        input.InputField.text = pdfInfo.NominalValue;
                        break;
                }
            }
            // RefreshArchiveList removes the previous record's boxes before it builds boxes for
            // this one.
            StartPanel();
            RefreshArchiveList(_currentPdfInfo);
        }

        /// <summary>
        /// This is the only place the attach button gets a listener, and each call adds another, so
        /// more calls mean more uploads per click.
        /// </summary>
        public void StartAdmin()
        {
            _isAdmin = true;
            _statusObject.SetActive(true);
            _attachButton.gameObject.SetActive(true);

            _attachButton.onClick.AddListener(HandleAttachPDFButton);
        }

        private void StartPanel()
        {
            // Clears any PDF loaded during an earlier upload, so a new record does not carry it
            // over.
            _currentPdfReader = null;
            EnableCanvasGroup(_canvasGroup, true);
        }

        /// <summary>
        /// Hides and blocks the group without deactivating its GameObject. With alpha 0 and
        /// raycasts off, the group stays in the scene but takes no clicks.
        /// </summary>
        private void EnableCanvasGroup(CanvasGroup canvasGroup, bool state)
        {
            canvasGroup.alpha = state ? 1 : 0;
            canvasGroup.interactable = state;
            canvasGroup.blocksRaycasts = state;
        }

        private void ClearAllFields()
        {
            foreach (InputFieldController input in _nameInputFieldController)
            {
                input.ClearFields();
            }
        }

        /// <summary>
        /// Only the main group is hidden here. The attach group keeps whatever state it had.
        /// </summary>
        private void HandleCancelButton()
        {
            ClearAllFields();
            EnableCanvasGroup(_canvasGroup, false);
        }

        private void HandleOpenArchivePanel()
        {
            EnableCanvasGroup(_attachCanvasGroup, true);
        }

        private void HandleBackAttachButton()
        {
            EnableCanvasGroup(_attachCanvasGroup, false);
        }

        /// <summary>
        /// A null Archives list leaves the panel with no boxes and does not throw.
        /// </summary>
        private void RefreshArchiveList(PDFInfo pdfInfo)
        {
            ClearArchiveBoxList();
            if (pdfInfo.Archives != null)
            {
                foreach (ArchiveInfo info in pdfInfo.Archives)
                {
                    CreateArchive(info);
                }
            }
        }

        private void CreateArchive(ArchiveInfo info)
        {
            // The box is parented to _archiveContent, so clearing the list has to destroy it
            // explicitly.
            var box = Instantiate(_archivePrefab, _archiveContent);
            box.Initialize(info, _isAdmin, _isSceondColor);
            // This subscription is undone in ClearArchiveBoxList and in HandleDeleteArchive before
            // the box is destroyed.
            box.OnUseAction += HandleArchiveBoxActionButton;
            _archiveBoxList.Add(box);

            _isSceondColor = !_isSceondColor;
        }

        private void ClearArchiveBoxList()
        {
            foreach (ArquiveBoxController box in _archiveBoxList) 
            {
                // Unsubscribing before Destroy keeps this view from being referenced by the
                // handler list of a box that is being torn down.
                box.OnUseAction -= HandleArchiveBoxActionButton;
                Destroy(box.gameObject);
            }
            _archiveBoxList.Clear();
        }

        /// <summary>
        /// Nothing is sent yet. The server call waits for the popup's confirm button.
        /// </summary>
        private void HandleTryDeleteArchive(ArchiveInfo info) 
        {
            _currentArchive = info;
            _confirmationPopup.OpenPanel();
        }

        /// <summary>
        /// Async void, so an exception after the await is not caught here.
        /// </summary>
        private async void HandleValidateArchive(ArchiveInfo info) 
        {
            EnableCanvasGroup(_waitingPanel, true);
            ValidateArchiveDocumentRequest request = new ValidateArchiveDocumentRequest()
            {
                AccessToken = _lambdaRequest.AccessToken,
                UserEmail = _currentUserInfo.Email,
                CPRDocumentID = _currentPdfInfo.CprNumber,
                KeyName = info.KeyName,
            };

            ValidateArchiveResponse response = await _lambdaRequest.ValidateArchiveDocumentAsync(request);

            // A response with no error type and Success false falls through to hiding the waiting
            // panel and leaves the box unchanged.
            if (response.ErrorType != FormErrorType.None)
            {
                _errorWarningPopup.DisplayWarningMessage(response.ErrorType);
                EnableCanvasGroup(_waitingPanel, false);
                return;
            }

            if (response.Success)
            {
                // Find returns the first box whose KeyName matches, so keys are expected to be
                // unique within the list.
                ArquiveBoxController controller = _archiveBoxList.Find(x => x.ArchiveInfo.KeyName == info.KeyName);
                controller.ValidateArchive();
                _errorWarningPopup.DisplayWarningMessage(FormErrorType.ArchiveValidate);
            }
            EnableCanvasGroup(_waitingPanel, false);
        }

        private void HandleAttachPDFButton()
        {
            TryLoadAndUploadArchive();
        }

        /// <summary>
        /// Edit and any value with no case return without doing anything.
        /// </summary>
        private void HandleArchiveBoxActionButton(ArchiveInfo info, PDFBoxAction action)
        {
            switch (action)
            {
                case PDFBoxAction.Check:
                    HandleValidateArchive(info);
                    return;
                case PDFBoxAction.Delete:
                    HandleTryDeleteArchive(info);
                    return;
                case PDFBoxAction.Download:
                    HandleDownloadPDF(info);
                    return;
                case PDFBoxAction.Edit:
                    return;
            }
        }

        /// <summary>
        /// Order matters: the server record is created, then the file is uploaded, and only then is
        /// the box added to the list, so a failure adds no box.
        /// </summary>
        private async void TryLoadAndUploadArchive() 
        {
            string fileName;
            (_currentUploadPath, fileName) = _pdfGeneratorSystem.GetUploadFilePath();
            if (!string.IsNullOrEmpty(_currentUploadPath))
            {
                _currentPdfReader = _pdfGeneratorSystem.LoadPDF(_currentUploadPath);
                EnableCanvasGroup(_waitingPanel, true);
                // The key is generated once and reused for both the record and the upload, so the
                // two refer to the same file.
                string keyName = GetKeyName(_currentPdfInfo.CprNumber, fileName);
                ArchiveInfo info = new ArchiveInfo()
                {
                    KeyName = keyName,
                    ArchiveName = fileName,
                };

                CreateArquiveDocumentRequest createRequest = new CreateArquiveDocumentRequest()
                {
                    AccessToken = _lambdaRequest.AccessToken,
                    ArchiveInfo = info,
                    CPRKey = _currentPdfInfo.CprNumber,
                    UserEmail = _currentUserInfo.Email,
                };

                // The record has to exist before the upload. Each step returns early on an error
                // type, so a failed step skips the rest.
                CreateArchiveDoumentResponse response = await _lambdaRequest.CreateArchiveDocumentAsync(createRequest);
                if (response.ErrorType != FormErrorType.None)
                {
                    _errorWarningPopup.DisplayWarningMessage(response.ErrorType);
                    EnableCanvasGroup(_waitingPanel, false);
                    return;
                }

                TryUploadPDFRequest uploadRequest = new TryUploadPDFRequest()
                {
                    Path = _currentUploadPath,
                    FileKeyName = keyName,
                };

                // The upload uses the local path chosen above and the same key the record was
                // created with.
                TryUploadPDFResponse uploadResponse = await _lambdaRequest.TryUploadArchiveAsync(uploadRequest);

                if (uploadResponse.ErrorType != FormErrorType.None)
                {
                    _errorWarningPopup.DisplayWarningMessage(uploadResponse.ErrorType);
                    EnableCanvasGroup(_waitingPanel, false);
                    return;
                }
                // The new box takes the current _isAdmin and color, just like boxes made by a
                // refresh.
                CreateArchive(info);
                EnableCanvasGroup(_waitingPanel, false);
            }
        }

        /// <summary>
        /// Reads _currentArchive when the popup confirms, so it acts on whichever box last
        /// requested deletion.
        /// </summary>
        private async void HandleDeleteArchive() 
        {
            EnableCanvasGroup(_waitingPanel, true);
            TryDeleteArchiveDocumentRequest request = new TryDeleteArchiveDocumentRequest
            {
                AccessToken = _lambdaRequest.AccessToken,
                UserEmail = _currentUserInfo.Email,
                CPRDocumentID = _currentPdfInfo.CprNumber,
                KeyName = _currentArchive.KeyName,
            };

            TryDeletePDFDocumentResponse response = await _lambdaRequest.TryDeleteArchiveDocumentAsync(request);
            if (response.ErrorType != FormErrorType.None)
            {
                _errorWarningPopup.DisplayWarningMessage(response.ErrorType);
                EnableCanvasGroup(_waitingPanel, false);
                return;
            }

            if (response.Success)
            {
                // The box is taken out of the list as well as destroyed, so later lookups and
                // ClearArchiveBoxList never reach a destroyed object.
                ArquiveBoxController controller = _archiveBoxList.Find(x => x.ArchiveInfo.KeyName == _currentArchive.KeyName);
                controller.OnUseAction -= HandleArchiveBoxActionButton;
                _archiveBoxList.Remove(controller);
                Destroy(controller.gameObject);
                _errorWarningPopup.DisplayWarningMessage(FormErrorType.PDFDeleted);
            }
            EnableCanvasGroup(_waitingPanel, false);
        }

        private async void HandleDownloadPDF(ArchiveInfo info)
        {
            // An empty path means no target was chosen. The else branch then hides a waiting panel
            // that was never shown.
            string filePath = _pdfGeneratorSystem.GetDownloadPath();
            if (!string.IsNullOrEmpty(filePath))
            {
                EnableCanvasGroup(_waitingPanel, true);
                TryDownloadPDFRequest request = new TryDownloadPDFRequest()
                {
                    Path = filePath,
                    FileKeyName = info.KeyName,
                };

                TryDownloadPDFResponse response = await _lambdaRequest.TryDownloadPDFFileAsync(request);

                if (response.ErrorType != FormErrorType.None)
                {
                    _errorWarningPopup.DisplayWarningMessage(response.ErrorType);
                    EnableCanvasGroup(_waitingPanel, false);
                    return;
                }

                // A download with no error type but Success false ends quietly, with no popup.
                if (response.Success)
                {
                    _errorWarningPopup.DisplayWarningMessage(FormErrorType.DownloadComplete);
                }

                EnableCanvasGroup(_waitingPanel, false);
            }
            else 
            {
                EnableCanvasGroup(_waitingPanel, false);
            }
        }

        /// <summary>
        /// The int overload of Random.Range excludes its maximum, so the suffix is 0 to 998. For
        /// example, CPR "123", file "a.pdf" and suffix 42 give "123-a.pdf-42".
        /// </summary>
        private string GetKeyName(string cprNumber, string fileName)
        {
            int numberSufix = Random.Range(0, 999);
            return cprNumber + "-" + fileName + "-" + numberSufix.ToString();
        }
    }
}
