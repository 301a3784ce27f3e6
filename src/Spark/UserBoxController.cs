/*
 * Shows one user as a list row and reports edit and delete clicks together with that user's data.
 */
using AWS.Core;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Spark
{
    public class UserBoxController : MonoBehaviour
    {
        public event Action<UserInfo> OnEditButtonClick;
        public event Action<UserInfo> OnDeleteButtonClick;

		public UserInfo UserInfo { get; private set; }

        [SerializeField] private TMP_Text _numberText;
		[SerializeField] private TMP_Text _nameText;
		[SerializeField] private TMP_Text _emailText;
		[SerializeField] private TMP_Text _phoneText;

		[SerializeField] private GameObject _unverfiedGameObject;
		[SerializeField] private GameObject _verfiedGameObject;


        [SerializeField] private Image _backgroundColor;
        [SerializeField] private Button _editbutton;
        [SerializeField] private Button _deleteButton;
		[SerializeField] private Color _secondColor;

		/// <summary>
		/// Call this once per row, because each call adds another click listener. Only a true
		/// secondColor changes the background; otherwise the prefab's colour stays.
		/// </summary>
		public void Initialize(UserInfo info, bool secondColor)
		{
			UserInfo = info;

			_numberText.text = info.UserNumber.ToString();
			_nameText.text = info.Name;
			_emailText.text = info.Email;
			_phoneText.text = info.Phone;

			_verfiedGameObject.SetActive(info.IsVerified);
			_unverfiedGameObject.SetActive(!info.IsVerified);

			_editbutton.onClick.AddListener(HandleEditButton);
			_deleteButton.onClick.AddListener(HandleDeleteButton);

			if (secondColor) 
			{
				_backgroundColor.color = _secondColor;
			}
		}

        /// <summary>
        /// The ?. makes a click with no subscribers do nothing.
        /// </summary>
        private void HandleEditButton()
        {
            OnEditButtonClick?.Invoke(UserInfo);
        }

        private void HandleDeleteButton()
        {
            OnDeleteButtonClick?.Invoke(UserInfo);
        }
    }
}
