/*
 * Five actions for a PDF entry, numbered 0 to 4 in order, with View the default.
 */
using System;
using Random = UnityEngine.Random;

namespace Spark
{
    public enum PDFBoxAction
    {
        View,
        Check,
        Edit,
        Delete,
        Download
    }
}
