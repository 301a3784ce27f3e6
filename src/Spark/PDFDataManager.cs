/*
 * Drives a Unity form for entering a CPR title. Initialize registers the button, dropdown and
 * juros/nominal value listeners and fills the dropdown options. OpenPanel (blank form) or
 * EditPanel (stored title) then fills the fields and shows the panel. Dropdown changes are parsed
 * into enum fields, and changes to juros, nominal value or coupon rewrite the revenue field as
 * pt-BR currency text. Save checks that no field is empty, builds a PDFInfo from the fields and
 * enum values, sends it through LambdaRequestManager and on success hands over to the user title
 * panel. The create button either renders the PDF locally or, once a file has been chosen with the
 * upload button, uploads that file keyed by the CPR number.
 */
using System.Collections.Generic;
using AWS.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using iTextSharp.text.pdf;
using System.Globalization;

namespace Spark
{
    /// <summary>
    /// Initialize has to run before either panel method or any button press, since it adds every
    /// listener and the dropdown options that EditPanel indexes into.
    /// </summary>
    public class PDFDataManager : MonoBehaviour
    {
        /// <summary>
        /// The whole form. StartPanel shows it, and cancel or a successful save hide it.
        /// </summary>
        [SerializeField] private CanvasGroup _canvasGroup;
        /// <summary>
        /// Shown while a lambda request is pending. Through EnableCanvasGroup it also takes clicks
        /// while visible.
        /// </summary>
        [SerializeField] private CanvasGroup _waitingPanel;
        [SerializeField] private Button _saveButton;
        [SerializeField] private Button _createButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _uploadButton;
        [SerializeField] private Button _cancelUploadButton;
        [SerializeField] private TMP_Text _uploadFileNameText;
        /// <summary>
        /// Label of the create button. It reads GeneratePDF in render mode and AttachPDF once a
        /// file is chosen.
        /// </summary>
        [SerializeField] private TMP_Text _generateButtonText;
        [SerializeField] private TMP_Dropdown _assuranceDropDown;
        [SerializeField] private TMP_Dropdown _productUnitDropDown;
        [SerializeField] private TMP_Dropdown _productTypeDropDown;
        [SerializeField] private TMP_Dropdown _situationDropDown;
        [SerializeField] private TMP_Dropdown _productionDropDown;
        [SerializeField] private TMP_Dropdown _cuponDropDown;
        /// <summary>
        /// Used for local rendering, for getting the upload path and file name, and for loading the
        /// chosen file.
        /// </summary>
        [SerializeField] private PDFGeneratorSystem _pdfeneratorSystem;
        [SerializeField] private UserTitleManager _userTittleManager;

        /// <summary>
        /// Every form field, each tagged with an InputFieldType. Revenue calculation needs one
        /// Juros, one NominalValue and one Revenue entry. When a type occurs twice, CreatPDFInfo
        /// keeps the later field.
        /// </summary>
        [SerializeField] private List<InputFieldController> _nameInputFieldController;
        /// <summary>
        /// True from a non-empty path in HandleUploadButton until cancel-upload or StartPanel.
        /// While it is true, the create button uploads instead of rendering.
        /// </summary>
        private bool _enableToUpload;
        private string _currentUploadPath;
        /// <summary>
        /// Set by OpenPanel and EditPanel. CreatPDFInfo reads its Email, and a successful save
        /// passes it on, so one of them must run before either button.
        /// </summary>
        private UserInfo _currentUserInfo;
        private PdfReader _currentPdfReader;
        /// <summary>
        /// Both are given by Initialize. Every popup, the save request and the upload request go
        /// through them.
        /// </summary>
        private LambdaRequestManager _lambdaRequest;
        private ErrorWarningPopup _errorWarningPopup;

        /// <summary>
        /// Selected enum values, changed only by the dropdown handlers and copied as they are into
        /// each PDFInfo. Until a handler runs they hold the enum default, except _cuponType, which
        /// Initialize sets.
        /// </summary>
        private AssuranceType _assuranceType;
        private ProductUnitType _productUnitType;
        private ProductType _productType;
        private SituationType _situationType;
        private ProductionType _productionType;
        private CuponType _cuponType;

        /// <summary>
        /// Texts swapped between render and attach modes: the file label when nothing is attached,
        /// and the two create button labels.
        /// </summary>
        private const string DefaultUploadFileName = "Nenhum arquivo escolhido";
        private const string GeneratePDF = "Salvar";
        private const string AttachPDF = "Anexar PDF";

        /// <summary>
        /// Listeners are added with AddListener, not replaced, so they are registered again on each
        /// call.
        /// </summary>
        public void Initialize(LambdaRequestManager lambdaRequest, ErrorWarningPopup errorWarningPopup)
        {
            _lambdaRequest = lambdaRequest;
            _errorWarningPopup = errorWarningPopup;

            foreach (var input in _nameInputFieldController)
            {
                input.Initialize();

                switch (input.Type)
                {
                    case InputFieldType.NominalValue:
                    case InputFieldType.Juros:
                        // The new text passed by these events is not used in the calculation;
                        // HandleCalculateRevenue reads NumberValue from the fields.
                        input.InputField.onValueChanged.AddListener(HandleCalculateRevenue);
                        break;
                }
            }

            _saveButton.onClick.AddListener(HandleSaveCPRDocument);
            _createButton.onClick.AddListener(HandleGeneratePDFButton);
            _cancelButton.onClick.AddListener(HandleCancelButton);
            _cancelUploadButton.onClick.AddListener(HandleCancelUploadButton);
            _uploadButton.onClick.AddListener(HandleUploadButton);

            // These three dropdowns show names from DefinitionsStrings, but their handlers feed
            // the caption to Enum.Parse. Those names must therefore equal the enum member names,
            // or a change throws ArgumentException.
            List<string> sourceList = new List<string>(DefinitionsStrings.GetAssuranceName());
            _assuranceDropDown.AddOptions(sourceList);
            _assuranceDropDown.onValueChanged.AddListener(HandleAssuranceOnValueChanged);

            sourceList = new List<string>(DefinitionsStrings.GetProductUnitName());
            _productUnitDropDown.AddOptions(sourceList);
            _productUnitDropDown.onValueChanged.AddListener(HandleProductUnitOnValueChanged);

            sourceList = new List<string>(DefinitionsStrings.GetProductTypetName());
            _productTypeDropDown.AddOptions(sourceList);
            _productTypeDropDown.onValueChanged.AddListener(HandleProductOnValueChanged);

            // These options are the enum names themselves, listed by Enum.GetNames in order of
            // underlying value. EditPanel casts situation and production to int, which matches the
            // option index when the values run 0, 1, 2 and so on.
            sourceList = new List<string>(Enum.GetNames(typeof(SituationType)));
            _situationDropDown.AddOptions(sourceList);
            _situationDropDown.onValueChanged.AddListener(HandleSituationOnValueChanged);

            sourceList = new List<string>(Enum.GetNames(typeof(ProductionType)));
            _productionDropDown.AddOptions(sourceList);
            _productionDropDown.onValueChanged.AddListener(HandleProductionOnValueChanged);

            sourceList = new List<string>(Enum.GetNames(typeof(CuponType)));
            _cuponDropDown.AddOptions(sourceList);
            _cuponDropDown.onValueChanged.AddListener(HandleCuponOnValueChanged);
            // Set directly because the coupon handler runs only on a change. Until the user picks
            // a coupon, revenue divides by the ANUAL divider of 1.
            _cuponType = CuponType.ANUAL;
        }

        /// <summary>
        /// Starts a new title. Each field is initialized again, then the emitter bank fields and
        /// the farm location get template text, and StartPanel resets the upload controls.
        /// </summary>
        public void OpenPanel(UserInfo userInfo)
        {
            _currentUserInfo = userInfo;

            foreach (var input in _nameInputFieldController)
            {
                input.Initialize();
                switch (input.Type)
                {
                    case InputFieldType.EmitterBankName:
                        input.InputField.text = DefinitionsStrings.EmitterBankNameTemplate;
                        break;
                    case InputFieldType.EmitterBankAgencia:
                        input.InputField.text = DefinitionsStrings.EmitterBankAgenciaTemplate;
                        break;
                    case InputFieldType.EmitterBankAccount:
                        input.InputField.text = DefinitionsStrings.EmitterBankAccountTemplate;
                        break;
                    case InputFieldType.EmitterFarmLoc:
                        input.InputField.text = "Fazenda Exemplo, devidamente registrada no livro 2 do Cartório de Registro de Imóveis de Cidade Exemplo, sob a matrícula nº 00.000, localizada no município de Cidade Exemplo, com área destinada ao plantio de Mogno Africano de 0,40ha.";
                        break;
                }
            }

            StartPanel();
        }

        /// <summary>
        /// Loads a stored title for editing. ClearAllFields runs first so that nothing from the
        /// previous title stays behind in any field.
        /// </summary>
        public void EditPanel(PDFInfo pdfInfo, UserInfo userInfo)
        {
            _currentUserInfo = userInfo;
            ClearAllFields();

            // Assigning value fires each dropdown's handler when the index changes, and the
            // handler updates the matching enum field. The first five use the enum value as the
            // index, so option order must follow the enum values.
            _assuranceDropDown.value = (int)pdfInfo.AssuranceType;
            _productUnitDropDown.value = (int)pdfInfo.ProductUnitType;
            _productTypeDropDown.value = (int)pdfInfo.ProductType;
            _situationDropDown.value = (int)pdfInfo.SituationType;
            _productionDropDown.value = (int)pdfInfo.ProductionType;
            // The coupon index is looked up by name, since those options are the names from
            // Enum.GetNames.
            _cuponDropDown.value = Array.IndexOf(Enum.GetNames(typeof(CuponType)), pdfInfo.CuponType.ToString());

            foreach (var input in _nameInputFieldController)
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
                        // The stored text is shown as it is, and CreatPDFInfo reads it back as
                        // entered.
                        input.InputField.text = pdfInfo.EmissionDate;
                        break;
                    case InputFieldType.GoalDate:
                        input.InputField.text = pdfInfo.GoalDate;
                        break;
                    case InputFieldType.CPRNumber:
                        input.InputField.text = pdfInfo.CprNumber;
                        break;
                    case InputFieldType.Quantity:
                        // NumberValue is set beside the text because CreatPDFInfo takes quantity
                        // from NumberValue, not from the text.
                        input.NumberValue = pdfInfo.Quantity;
                        input.InputField.text = pdfInfo.Quantity.ToString();
                        break;
                    case InputFieldType.CPF:
                        input.InputField.text = pdfInfo.Cpf;
                        break;
                    case InputFieldType.Juros:
                        // Writing juros and nominal value fires their listeners and recomputes
                        // revenue. Whichever of these and Revenue comes later in the list decides
                        // the value that is kept. Their numbers are set first, from the stored
                        // "12%" and "R$ 18.000,00", so that revenue comes from this title.
                        input.NumberValue = decimal.Parse(pdfInfo.Juros.TrimEnd('%'), new CultureInfo("pt-BR"));
                        input.InputField.text = pdfInfo.Juros;
                        break;
                    case InputFieldType.NominalValue:
                        // Currency style accepts the R$ symbol, dot grouping and comma decimals,
                        // so the stored display text parses back to its amount.
                        input.NumberValue = decimal.Parse(pdfInfo.NominalValue, NumberStyles.Currency, new CultureInfo("pt-BR"));
                        input.InputField.text = pdfInfo.NominalValue;
                        break;
                }
            }

            StartPanel();
        }

        /// <summary>
        /// Puts the upload controls back into render mode and shows the form. Because the path and
        /// flag are cleared here, a file chosen while the form was last open is not uploaded.
        /// </summary>
        private void StartPanel()
        {
            _uploadFileNameText.text = DefaultUploadFileName;
            _generateButtonText.text = GeneratePDF;
            _currentUploadPath = "";
            _enableToUpload = false;
            _cancelUploadButton.gameObject.SetActive(false);
            EnableCanvasGroup(_canvasGroup, true);
        }

        /// <summary>
        /// Alpha, interactable and blocksRaycasts change together, so a hidden group neither draws
        /// nor takes clicks.
        /// </summary>
        private void EnableCanvasGroup(CanvasGroup canvasGroup, bool state)
        {
            canvasGroup.alpha = state ? 1 : 0;
            canvasGroup.interactable = state;
            canvasGroup.blocksRaycasts = state;
        }

        /// <summary>
        /// Renders locally from the current fields without saving. The completion popup is shown
        /// right after CreatePDFFile returns, so it reports no failure from that call. With a PDF
        /// attached, that file is uploaded under the title's CprNumber instead.
        /// </summary>
        private async void HandleGeneratePDFButton()
        {
            // When the check fails, the empty fields have already been marked and nothing else
            // happens.
            if (CheckInputs())
            {
                var pdfInfo = CreatPDFInfo();
                if (_enableToUpload)
                {
                    EnableCanvasGroup(_waitingPanel, true);
                    // The CPR number typed in the form becomes the file key. No save request is
                    // sent on this path.
                    var request = new TryUploadPDFRequest { Path = _currentUploadPath, FileKeyName = pdfInfo.CprNumber };
                    TryUploadPDFResponse response = await _lambdaRequest.TryUploadArchiveAsync(request);
                    // An error type from the response is shown in place of UploadComplete.
                    _errorWarningPopup.DisplayWarningMessage(response.ErrorType != FormErrorType.None ? response.ErrorType : FormErrorType.UploadComplete);
                    EnableCanvasGroup(_waitingPanel, false);
                    // Returning here skips local rendering, so attach mode does not also create a
                    // local PDF.
                    return;
                }
                _pdfeneratorSystem.CreatePDFFile(pdfInfo);
                _errorWarningPopup.DisplayWarningMessage(FormErrorType.PDFGenerateComplete);
            }
        }

        /// <summary>
        /// Checks the fields, sends the title with the current access token, and on success closes
        /// the form and opens the user title panel.
        /// </summary>
        private async void HandleSaveCPRDocument()
        {
            if (CheckInputs())
            {
                // The waiting panel goes up before the request is built and stays up across the
                // await.
                EnableCanvasGroup(_waitingPanel, true);
                var pdfInfo = CreatPDFInfo();
                CreateCPRDocRequest request = new CreateCPRDocRequest()
                {
                    AccessToken = _lambdaRequest.AccessToken,
                    PdfInfo = pdfInfo
                };

                // Success leaves the waiting panel for OpenPanel to hide. This path hides the form
                // and opens the user title panel, while the error path below hides the waiting
                // panel so the user can retry.
                CPRDocResponse response = await _lambdaRequest.CreateOrUpdateCPRDocAsync(request);

                if(response.ErrorType != FormErrorType.None)
                {
                    // The form stays open with its values, so the user can correct them and save
                    // again.
                    _errorWarningPopup.DisplayWarningMessage(response.ErrorType);
                    EnableCanvasGroup(_waitingPanel, false);
                    return;
                }

                // Every field is cleared before leaving, so the next OpenPanel or EditPanel starts
                // from empty inputs.
                HandleCancelButton();
                EnableCanvasGroup(_canvasGroup, false);
                // Passes on the user kept since OpenPanel or EditPanel.
                _userTittleManager.OpenPanel(_currentUserInfo);
            }
        }

        /// <summary>
        /// Asks for the signed PDF of the title and keeps it to be uploaded by the create button.
        /// </summary>
        private void HandleUploadButton()
        {
            string fileName;
            (_currentUploadPath, fileName) = _pdfeneratorSystem.GetUploadFilePath();
            // Only a non-empty path turns attach mode on. It loads the file, switches the create
            // button label and shows the file name with its cancel button.
            if (!string.IsNullOrEmpty(_currentUploadPath))
            {
                _currentPdfReader = _pdfeneratorSystem.LoadPDF(_currentUploadPath);
                _enableToUpload = true;
                _generateButtonText.text = AttachPDF;
                _uploadFileNameText.text = fileName;
                _cancelUploadButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Turns attach mode off. The stored path is kept but not read while the flag is false.
        /// </summary>
        private void HandleCancelUploadButton()
        {
            _currentPdfReader = null;
            _enableToUpload = false;
            _generateButtonText.text = GeneratePDF;
            _uploadFileNameText.text = DefaultUploadFileName;
            _cancelUploadButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears and hides the form without saving. The upload state is left for StartPanel to
        /// reset on the next open.
        /// </summary>
        private void HandleCancelButton()
        {
            ClearAllFields();
            EnableCanvasGroup(_canvasGroup, false);
        }

        /// <summary>
        /// The int argument is unused. The enum is parsed from the caption, which the dropdown has
        /// already updated when the event fires.
        /// </summary>
        private void HandleAssuranceOnValueChanged(int value)
        {
            _assuranceType = (AssuranceType)Enum.Parse(typeof(AssuranceType), _assuranceDropDown.captionText.text);
        }

        private void HandleProductUnitOnValueChanged(int value)
        {
            _productUnitType = (ProductUnitType)Enum.Parse(typeof(ProductUnitType), _productUnitDropDown.captionText.text);
        }

        private void HandleProductOnValueChanged(int value)
        {
            _productType = (ProductType)Enum.Parse(typeof(ProductType), _productTypeDropDown.captionText.text);
        }

        private void HandleSituationOnValueChanged(int value)
        {
            _situationType = (SituationType)Enum.Parse(typeof(SituationType), _situationDropDown.captionText.text);
        }

        private void HandleProductionOnValueChanged(int value)
        {
            _productionType = (ProductionType)Enum.Parse(typeof(ProductionType), _productionDropDown.captionText.text);
        }

        private void HandleCuponOnValueChanged(int value)
        {
            // A coupon change changes the divider, so revenue is recomputed at once. The argument
            // passed is not used by the calculation.
            _cuponType = (CuponType)Enum.Parse(typeof(CuponType), _cuponDropDown.captionText.text);
            HandleCalculateRevenue(" ");
        }

        /// <summary>
        /// Recalculates the revenue field of the title from the juros and nominal value fields.
        /// </summary>
        private void HandleCalculateRevenue(string arg0)
        {
            // Find returns null when no field has the type, and the NumberValue access then throws
            // NullReferenceException.
            var juros = _nameInputFieldController.Find((x) => x.Type == InputFieldType.Juros).NumberValue;
            var nominalValue = _nameInputFieldController.Find((x) => x.Type == InputFieldType.NominalValue).NumberValue;

            // Juros and nominal value are read through NumberValue, so a rate such as 12,5 counts
            // in full.
            var revenue = CalculateTitleValue(nominalValue, juros, _cuponType);

            _nameInputFieldController.Find((x) => x.Type == InputFieldType.Revenue).InputField.text = revenue;
        }

        /// <summary>
        /// Calculates the revenues of the title.
        /// Receipe: (Valor Nominal / 100 * Juros) divided by the number of coupons per year,
        /// example: 12 means mensal
        /// </summary>
        private string CalculateTitleValue(decimal value, decimal juros, CuponType cuponType)
        {
            // Stays 0 for any CuponType outside the four listed cases; the division then throws.
            int dividerValue = 0;

            // The divider is the number of coupons per year. For example, 18000 nominal at 12
            // juros, TRIMESTRAL: 18000 / 100 * 12 = 2160, then 2160 / 4 = 540, shown as R$ 540,00.
            switch (cuponType)
            {
                default: break;
                case CuponType.MENSAL:
                    dividerValue = 12;
                    break;
                case CuponType.TRIMESTRAL:
                    dividerValue = 4;
                    break;
                case CuponType.SEMESTRAL:
                    dividerValue = 2;
                    break;
                case CuponType.ANUAL:
                    dividerValue = 1;
                    break;
            }

            // 10000 nominal at 12 juros gives 10000 / 100 * 12 = 1200, and 1200 / 12 for MENSAL =
            // 100. The pt-BR currency string rounds to cents, so 1250 / 12 shows as R$ 104,17.
            var result = (value / 100 * juros) / dividerValue;
            // Only the formatted text leaves this method. It fills the Revenue field and, through
            // CreatPDFInfo, RevenueValue.
            return result.ToString("C", new CultureInfo("pt-BR"));
        }

        /// <summary>
        /// Used both by cancel and before EditPanel fills in a stored title.
        /// </summary>
        private void ClearAllFields()
        {
            foreach (var input in _nameInputFieldController)
                input.ClearFields();
        }

        private bool CheckInputs()
        {
            // The flag is set when any field is empty and is inverted on return. The loop does not
            // stop early, so every empty field gets its error mark, not only the first.
            bool anyError = false;
            foreach (var input in _nameInputFieldController)
            {
                if (IsNullInput(input))
                {
                    input.SetError(InputFieldErrorType.NullOrEmpty);
                    anyError = true;
                }
            }

            return !anyError;
        }

        /// <summary>
        /// Only empty text fails, so a field holding just spaces passes.
        /// </summary>
        private bool IsNullInput(InputFieldController input)
        {
            return string.IsNullOrEmpty(input.InputField.text);
        }

        /// <summary>
        /// Collects the form into a PDFInfo in one pass over the fields, keyed by type. A type with
        /// no field leaves its value empty, and quantity stays 0. Juros and nominal value keep
        /// their display text, which EditPanel later parses back, so that text must stay in pt-BR
        /// number form.
        /// </summary>
        private PDFInfo CreatPDFInfo()
        {
            string name = "",
                   country = "",
                   job = "",
                   address = "",
                   cpf = "",
                   emissionDate = "",
                   goalDate = "",
                   nominalValue = "",
                   revenueValue = "",
                   clientBankName = "",
                   clientBankAgent = "",
                   clientBankAccount = "",
                   emitterBankName = "",
                   emitterBankAgent = "",
                   emitterBankAccount = "",
                   assuranceQuantity = "",
                   meterCubic = "",
                   localization = "",
                   juros = "",
                   cprNumber = "";
            int quantity = 0;

            foreach (var input in _nameInputFieldController)
            {
                switch (input.Type)
                {
                    case InputFieldType.EmitterFarmLoc:
                        localization = input.InputField.text;
                        break;
                    case InputFieldType.Revenue:
                        revenueValue = input.InputField.text;
                        break;
                    case InputFieldType.CubicMeters:
                        meterCubic = input.InputField.text;
                        break;
                    case InputFieldType.AssuranceQuantity:
                        assuranceQuantity = input.InputField.text;
                        break;
                    case InputFieldType.EmitterBankAccount:
                        emitterBankAccount = input.InputField.text;
                        break;
                    case InputFieldType.EmitterBankAgencia:
                        emitterBankAgent = input.InputField.text;
                        break;
                    case InputFieldType.EmitterBankName:
                        emitterBankName = input.InputField.text;
                        break;
                    case InputFieldType.ClientBankAccount:
                        clientBankAccount = input.InputField.text;
                        break;
                    case InputFieldType.ClientBankAgencia:
                        clientBankAgent = input.InputField.text;
                        break;
                    case InputFieldType.ClientBankName:
                        clientBankName = input.InputField.text;
                        break;
                    case InputFieldType.Name:
                        name = input.InputField.text;
                        break;
                    case InputFieldType.Job:
                        job = input.InputField.text;
                        break;
                    case InputFieldType.Address:
                        address = input.InputField.text;
                        break;
                    case InputFieldType.Country:
                        country = input.InputField.text;
                        break;
                    case InputFieldType.EmissionDate:
                        emissionDate = input.InputField.text;
                        break;
                    case InputFieldType.GoalDate:
                        goalDate = input.InputField.text;
                        break;
                    case InputFieldType.CPRNumber:
                        cprNumber = input.InputField.text;
                        break;
                    case InputFieldType.Quantity:
                        // The decimal is cut toward zero, so 3,9 becomes 3. A value outside the
                        // int range throws OverflowException.
                        quantity = (int)input.NumberValue;
                        break;
                    case InputFieldType.CPF:
                        cpf = input.InputField.text;
                        break;
                    case InputFieldType.Juros:
                        juros = input.InputField.text;
                        break;
                    case InputFieldType.NominalValue:
                        nominalValue = input.InputField.text;
                        break;
                }
            }

            // _currentUserInfo must be set here or this throws. The six enum values come from the
            // handler-kept fields, not read from the dropdowns.
            return new PDFInfo
            {
                UserEmail = _currentUserInfo.Email,
                Name = name,
                Job = job,
                Address = address,
                Country = country,
                EmissionDate = emissionDate,
                GoalDate = goalDate,
                NominalValue = nominalValue,
                Cpf = cpf,
                CprNumber = cprNumber,
                Quantity = quantity,
                Juros = juros,
                RevenueValue = revenueValue,
                ClientBankName = clientBankName,
                ClientBankAgent = clientBankAgent,
                ClientBankAccount = clientBankAccount,
                EmitterBankName = emitterBankName,
                EmitterBankAgent = emitterBankAgent,
                EmitterBankAccount = emitterBankAccount,
                AssuranceQuantity = assuranceQuantity,
                MeterCubic = meterCubic,
                Localization = localization,
                AssuranceType = _assuranceType,
                ProductUnitType = _productUnitType,
                ProductType = _productType,
                SituationType = _situationType,
                ProductionType = _productionType,
                CuponType = _cuponType
            };
        }
    }
}
