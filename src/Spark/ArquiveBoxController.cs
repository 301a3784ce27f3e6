/*
 * Shows one archive as a list row and turns its button clicks into OnUseAction events that carry
 * the row's ArchiveInfo and an action. Initialize stores the info, sets which buttons show and
 * attaches the listeners, so it must run before any click. ValidateArchive later switches the
 * markers to the verified state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AWS.Core;

namespace Spark
{
    public class ArquiveBoxController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private GameObject _verfiedGameObject;
        [SerializeField] private GameObject _unverfiedGameObject;
        [SerializeField] private Image _secondColorImage;
        [SerializeField] private Button _deleteButton;
        [SerializeField] private Button _downloadButton;
        [SerializeField] private Button _uploadButton;
        [SerializeField] private Color _secondColor;

        /// <summary>
        /// Upload sends Check, delete sends Delete and download sends Download, each with the
        /// stored ArchiveInfo.
        /// </summary>
        public event Action<ArchiveInfo, PDFBoxAction> OnUseAction;

        public ArchiveInfo ArchiveInfo { get; private set; }

        public void Initialize(ArchiveInfo info, bool isAdmin, bool isScondColor)
        {
            ArchiveInfo = info;
            _nameText.text = info.ArchiveName;
            // For non-admins, download shows only on verified archives. The admin branch below
            // turns it on in every case.
            _downloadButton.gameObject.SetActive(info.IsVerified);
            _deleteButton.gameObject.SetActive(isAdmin);
            _uploadButton.gameObject.SetActive(isAdmin);

            // The verified markers and the upload and delete listeners are set only for admins, so
            // for other users the markers keep their scene state.
            if (isAdmin)
            {
                _verfiedGameObject.SetActive(info.IsVerified);
                _unverfiedGameObject.SetActive(!info.IsVerified);
                _downloadButton.gameObject.SetActive(true);
                _uploadButton.onClick.AddListener(HandleUploadButton);
                _deleteButton.onClick.AddListener(HandleDeleteButton);
            }

            _downloadButton.onClick.AddListener(HandleDownloadButton);

            if (isScondColor)
            {
                _secondColorImage.color = _secondColor;
            }
        }

        public void ValidateArchive()
        {
            _verfiedGameObject.SetActive(true);
            _unverfiedGameObject.SetActive(false);
        }

        private void HandleUploadButton()
        {
            OnUseAction?.Invoke(ArchiveInfo, PDFBoxAction.Check);
        }

        private void HandleDeleteButton()
        {
            OnUseAction?.Invoke(ArchiveInfo, PDFBoxAction.Delete);
        }

        private void HandleDownloadButton()
        {
            OnUseAction?.Invoke(ArchiveInfo, PDFBoxAction.Download);
        }
    }
}
