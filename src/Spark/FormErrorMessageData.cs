/*
 * Asset that maps each FormErrorType to display text, edited as a list in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using AWS.Core;

namespace Spark
{
    [CreateAssetMenu(fileName = "FormErrorMessageData", menuName = "Data/Form Error Message")]
    public class FormErrorMessageData : ScriptableObject
    {
        [SerializeField] private List<FormErrorMessage> _inputMessages;

        public string GetMessage(FormErrorType type)
        {
            // If the list has no entry for the type, Find returns null and reading Message throws.
            return _inputMessages.Find(x => x.Type == type).Message;
        }
    }

    [System.Serializable]
    public class FormErrorMessage
    {
        [TextArea]public string Message;
        public FormErrorType Type;
    }
}
