/*
 * On each button click, switches a TMP input field between plain and masked text and swaps the two
 * icons to match.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Spark
{
    public class ShowPasswordButton : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private GameObject _enableImage;
        [SerializeField] private GameObject _disableImage;
        [SerializeField] private TMP_InputField _inputField;

        private bool _isShowing;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            _button.onClick.AddListener(HandleOnButtonClick);
        }

        private void HandleOnButtonClick()
        {
            // _isShowing starts false, so the first click reveals the text. ForceLabelUpdate
            // redraws the text at once with the new content type.
            _isShowing = !_isShowing;

            if (_isShowing)
            {
                _inputField.contentType = TMP_InputField.ContentType.Standard;
            }
            else
            {
                _inputField.contentType = TMP_InputField.ContentType.Password;
            }

            _inputField.ForceLabelUpdate();

            _enableImage.SetActive(_isShowing);
            _disableImage.SetActive(!_isShowing);
        }
    }
}
