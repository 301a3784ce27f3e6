/*
 * Shows one PDF record as a list row with its number, dates, value and coupon type. It turns
 * button clicks into OnUseAction events that carry the row's PDFInfo and an action. Initialize
 * stores the info, sets which buttons show and attaches the listeners, so it must run before any
 * click. ValidateCPR later moves the row into the verified state.
 */
using AWS.Core;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Spark
{
	public class PDFBoxController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _numberText;
        [SerializeField] private TMP_Text _emissionDateText;
        [SerializeField] private TMP_Text _goalDateText;
        [SerializeField] private TMP_Text _nominalValueText;
        [SerializeField] private TMP_Text _cuponText;
        [SerializeField] private GameObject _verfiedGameObject;
        [SerializeField] private GameObject _unverfiedGameObject;
        [SerializeField] private Image _secondColorImage;
        [SerializeField] private Button _checkbutton;
        [SerializeField] private Button _viewbutton;
        [SerializeField] private Button _editbutton;
        [SerializeField] private Button _deleteButton;
        [SerializeField] private Button _downloadButton;

        [SerializeField] private Color _secondColor;

        public event Action<PDFInfo, PDFBoxAction> OnUseAction;

		public PDFInfo PdfInfo { get; private set; }

        public void Initialize(PDFInfo info, bool isAdmin, bool isScondColor)
		{
			PdfInfo = info;

			_numberText.text = info.CprNumber;
	        _emissionDateText.text = info.EmissionDate;
	        _goalDateText.text = info.GoalDate;
	        _nominalValueText.text = info.NominalValue;
	        _cuponText.text = info.CuponType.ToString();

			// Unverified rows show the check and edit buttons, and verified rows hide them. Delete
			// shows only for admins, while view and download keep the state set in the scene.
			_verfiedGameObject.SetActive(info.IsVerified);
            _unverfiedGameObject.SetActive(!info.IsVerified);
            _checkbutton.gameObject.SetActive(!info.IsVerified);
            _editbutton.gameObject.SetActive(!info.IsVerified);
            _deleteButton.gameObject.SetActive(isAdmin);


			// Listeners are attached on every call, so calling Initialize again on the same row
			// makes each click raise the event more than once.
			_checkbutton.onClick.AddListener(HandleCheckButton);
			_viewbutton.onClick.AddListener(HandleViewButton);
			_editbutton.onClick.AddListener(HandleEditButton);
			_deleteButton.onClick.AddListener(HandleDeleteButton);
			_downloadButton.onClick.AddListener(HandleDownloadButton);

			if (isScondColor)
			{
				_secondColorImage.color = _secondColor;
			}
		}

		/// <summary>
		/// Matches what Initialize shows for a verified record, but PdfInfo is not changed, so its
		/// IsVerified keeps its old value.
		/// </summary>
		public void ValidateCPR()
		{
            _verfiedGameObject.SetActive(true);
            _unverfiedGameObject.SetActive(false);
            _checkbutton.gameObject.SetActive(false);
            _editbutton.gameObject.SetActive(false);
        }

		private void HandleCheckButton()
        {
            OnUseAction?.Invoke(PdfInfo, PDFBoxAction.Check);
        }

        private void HandleViewButton()
        {
            OnUseAction?.Invoke(PdfInfo, PDFBoxAction.View);
        }

        private void HandleEditButton()
        {
            OnUseAction?.Invoke(PdfInfo, PDFBoxAction.Edit);
        }

        private void HandleDeleteButton()
        {
            OnUseAction?.Invoke(PdfInfo, PDFBoxAction.Delete);
        }

        private void HandleDownloadButton()
        {
            OnUseAction?.Invoke(PdfInfo, PDFBoxAction.Download);
        }
    }
}
