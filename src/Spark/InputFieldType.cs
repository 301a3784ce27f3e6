/*
 * Enums that name kinds of form input field and the validation errors such a field can report.
 * Many of the field kinds mirror PDFInfo fields.
 */
using System;
using Random = UnityEngine.Random;

namespace Spark
{
    public enum InputFieldType
    {
        Common,
        Name,
        Email,
        Phone,
        Password,
        
        CPRNumber,
        EmissionDate,
        GoalDate,
        NominalValue,
        Quantity,
        CPF,
        Juros,
        
        Country,
        Job,
        Address,
        Revenue,
        
        AssuranceQuantity,
        CubicMeters,
        ClientBankName,
        ClientBankAgencia,
        ClientBankAccount,
        EmitterBankName, 
        EmitterBankAgencia,
        EmitterBankAccount,
        EmitterFarmLoc
    }

    /// <summary>
    /// Values follow declaration order, so NullOrEmpty is 0 and the default.
    /// </summary>
    public enum InputFieldErrorType
    {
        NullOrEmpty,
        PasswordMinChar,
        EmailAlreadyExist
    }
}
