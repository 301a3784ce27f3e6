/*
 * Asset holding one long text, edited in a text area of 100 to 500 lines.
 */
using UnityEngine;

namespace Spark
{
    [CreateAssetMenu(fileName = "MinutaDoc", menuName = "Data/New Minuta Doc")]
    public class MinutaPDFData : ScriptableObject
    {
        [SerializeField, TextArea(100, 500)]private string _minutaText;
        public string MinutaText => _minutaText;
    }
}
