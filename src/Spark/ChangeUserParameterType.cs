/*
 * Selects which user field a ChangeUserParametersRequest replaces: email, phone, name or password.
 */
using System;
using Random = UnityEngine.Random;

namespace Spark
{
    public enum ChangeUserParameterType
    {
        Email,
        Phone,
        Name,
        Password
    }
}
