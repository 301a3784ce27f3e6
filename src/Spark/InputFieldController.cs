using System;
using UnityEngine;
using TMPro;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Spark
{
    /// <summary>
    /// Wraps a TMP input field. When the user leaves or submits the field, it reformats the text by
    /// field type and stores the parsed number in NumberValue.
    /// </summary>
    public class InputFieldController : MonoBehaviour
    {
        [SerializeField] private bool _isSubimmited;
        [SerializeField] private InputFieldType _type;
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private TMP_Text _errorText;
        [SerializeField] private InputFieldErrorMessageData _inputFieldErrorData;

        public TMP_InputField InputField => _inputField;
        public InputFieldType Type => _type;
        public decimal NumberValue { get; set; }

        public void Initialize()
        {
            // Submit and deselect share one handler, so pressing Enter reformats the same way as
            // clicking away.
            _inputField.onSubmit.AddListener(HandleOnDeselect);
            // Any edit clears the error text, and that includes the text set by the formatting
            // below.
            _inputField.onValueChanged.AddListener(HandleClearError);
            _inputField.onDeselect.AddListener(HandleOnDeselect);
        }

        public void ClearFields()
        {
            _inputField.text = "";
            _errorText.text = "";
        }

        public void SetError(InputFieldErrorType type)
        {
            _errorText.text = _inputFieldErrorData.GetMessage(type);
        }

        private void HandleOnDeselect(string arg0)
        {
            // Text with no digits is left as it is, so an empty field stays empty for the form's
            // check to mark.
            if (!Regex.IsMatch(arg0, @"\d"))
                return;

            switch (_type)
            {
                case InputFieldType.Phone:
                    string number = Regex.Replace(arg0, @"\D", "");
                    // The digits go through a mask, so 11987654321 becomes "(11) 98765-4321".
                    _inputField.text = Convert.ToUInt64(number).ToString(@"(00) 00000-0000");
                    break;
                case InputFieldType.EmissionDate:
                case InputFieldType.GoalDate:
                    string nonDateNumber = Regex.Replace(arg0, @"\D", "");
                    // int.Parse throws on more than 10 digits or values above int.MaxValue.
                    NumberValue = int.Parse(nonDateNumber);

                    _inputField.text = DefinitionsStrings.GetDateString(nonDateNumber);
                    break;
                case InputFieldType.NominalValue:
                    // The text is read as pt-BR currency, so once it shows "R$ 1.000,00" a later
                    // deselect reads 1000 again.
                    NumberValue = decimal.Parse(arg0, NumberStyles.Currency, new CultureInfo("pt-BR"));
                    _inputField.text = NumberValue.ToString("C",
                                          new CultureInfo("pt-BR"));
                    break;
                case InputFieldType.CPRNumber:
                case InputFieldType.Quantity:
                    string numeros = Regex.Replace(arg0, @"[^\d]", "");
                    // Only NumberValue is stored for these types. The text on screen is left as
                    // typed.
                    NumberValue = int.Parse(numeros);
                    break;
                case InputFieldType.CPF:
                    _inputField.text = DefinitionsStrings.GetCPFString(Regex.Replace(arg0, @"[^\d]", ""));
                    break;
                case InputFieldType.Juros:
                    string numero = Regex.Replace(arg0, @"[^\d,.]", "").Replace('.', ',');
                    NumberValue = decimal.Parse(numero, new CultureInfo("pt-BR"));
                    // Digits and the decimal comma are kept, so "2.5" becomes "2,5%".
                    _inputField.text = string.Format("{0}%", numero);
                    break;
                case InputFieldType.CubicMeters:
                    string nonMetersNumber = Regex.Replace(arg0, @"\D", "");
                    NumberValue = int.Parse(nonMetersNumber);

                    _inputField.text = string.Format("{0}m³", nonMetersNumber);
                    break;
                case InputFieldType.Email:
                case InputFieldType.Password:
                case InputFieldType.Country:
                case InputFieldType.Job:
                case InputFieldType.Address:
                case InputFieldType.Revenue:
                case InputFieldType.AssuranceQuantity:
                // These types are never reformatted, and NumberValue is left unchanged.
                default:
                    return;
            }
        }

        private void HandleClearError(string arg0)
        {
            _errorText.text = "";
        }
    }
}
