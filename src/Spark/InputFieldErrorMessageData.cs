/*
 * Asset that maps each InputFieldErrorType to the error text InputFieldController shows under a
 * field.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Spark
{
    [CreateAssetMenu(fileName = "InputFieldErrorMessageData", menuName = "Data/Create InputField Error Message")]
    public class InputFieldErrorMessageData : ScriptableObject
    {
        [SerializeField] private List<InputMessage> _inputMessages;
        
        public string GetMessage(InputFieldErrorType type)
        {
            // Only the first entry with the type is used. A type with no entry makes Find return
            // null, and reading Message then throws.
            return _inputMessages.Find(x => x.Type == type).Message;
        }
    }

    [System.Serializable]
    public class InputMessage
    {
        [TextArea]public string Message;
        public InputFieldErrorType Type;
    }
}
